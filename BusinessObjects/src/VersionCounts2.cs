/*
 * Holds per-table version counts in a list, with a lookup by table name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class VersionCounts2
    {
        public VersionCounts2()
        {
            Counts = new List<TableVersionCounts>();
        }


        [DataMember]
        public List<TableVersionCounts> Counts { get; set; }

        [DataMember]
        public long CurrentVersion { get; set; }

        /// <summary>
        /// Returns the first case-insensitive match found via ToLower, or null when Counts is null
        /// or nothing matches. For example, "Asset" finds an entry named "asset".
        /// </summary>
        public TableVersionCounts GetCounts(string table)
        {
            if (Counts != null)
                foreach (var x in Counts)
                    if (x.Name.ToLower() == table.ToLower())
                        return x;

            return null;
        }
    }
}
