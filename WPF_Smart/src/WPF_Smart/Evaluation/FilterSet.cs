/*
 * Holds one named filter set, with its content as a string in Data, plus creator, last editor,
 * change date, version and ID.
 */
using System;

namespace WPF_Smart.Evaluation
{
    public class FilterSet
    {
        public string Name { get; set; }
        public string Data { get; set; }
        public long CreatorID { get; set; }
        public long LastChangedByID { get; set; }
        public DateTime LastChangedDate { get; set; }
        public long Version { get; set; }
        public long ID { get; set; }
    }
}
