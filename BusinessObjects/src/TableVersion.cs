/*
 * Plain data contracts that pair a table name with a version number, or with a count and a total
 * count.
 */
using System;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class TableVersion 
    {
        [DataMember]
       public string Name { get; set; }

        [DataMember]
        public long Version { get; set; }

        public TableVersion()
        {

        }

        public TableVersion(string name, long version)
        {
            Name = name;
            Version = version;
        }
    };

    /// <summary>
    /// Name, Count and TotalCount are independent values, and nothing here relates Count to
    /// TotalCount.
    /// </summary>
    [DataContract]
    public class TableVersionCounts
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public long Count { get; set; }

        [DataMember]
        public long TotalCount { get; set; }

    };
}
