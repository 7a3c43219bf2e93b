/*
 * Groups the timestamp entries of one asset for transfer as a data contract. The constructor
 * starts with an empty list, but deserialization does not run it and takes the list from the
 * payload.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using ElneRel.SmartDispo.BusinessObjects.Helpers;
using ElneRel.SmartDispo.BusinessObjects.MSSql;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class AssetTimestamps
    {
        public AssetTimestamps()
        {
            Timestamps = new List<AssetTimestamp>();
        }

        [DataMember]
        public long AssetID { get; set; }
        [DataMember]
        public List<AssetTimestamp> Timestamps { get; set; }
    }
}
