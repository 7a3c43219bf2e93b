/*
 * Carries one asset's ID together with its list of tracker stamps as a single serializable unit;
 * the constructor starts the list empty rather than null.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContractAttribute]
    public class TrackerTimestamps
    {
        public TrackerTimestamps()
        {
            Timestamps = new List<TrackerTimestamp>();
        }
        [DataMemberAttribute]
        public long AssetID { get; set; }

        [DataMemberAttribute]
        public List<TrackerTimestamp> Timestamps { get; set; }

    }
}
