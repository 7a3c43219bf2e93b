/*
 * Carries, for each of seventeen entity kinds, a Count and a TotalCount integer, plus a
 * CurrentVersion number, as one data contract. It has no logic: every member is an auto-property
 * that the serializer fills by name.
 */
using System;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// Marked Obsolete without a message, so each use compiles with a warning. VersionCounts2
    /// carries the same CurrentVersion next to a list of per-table entries instead of fixed
    /// properties.
    /// </summary>
    [DataContract]
    [Obsolete]
    public class VersionCounts
    {
        #region Members

        /// <summary>
        /// Data member names default to the property names, so renaming any of these changes the
        /// contract, and a peer that still uses the old name leaves the value at zero.
        /// </summary>
        [DataMember]
        public int AssetCount { get; set; }

        [DataMember]
        public int AssetTotalCount { get; set; }

        [DataMember]
        public int AssetTypeCount { get; set; }

        [DataMember]
        public int AssetTypeTotalCount { get; set; }

        [DataMember]
        public int AttributeTypeCount { get; set; }

        [DataMember]
        public int AttributeTypeTotalCount { get; set; }

        [DataMember]
        public int CategoryCount { get; set; }

        [DataMember]
        public int CategoryTotalCount { get; set; }

        [DataMember]
        public int ConfigurationCount { get; set; }

        [DataMember]
        public int ConfigurationTotalCount { get; set; }

        [DataMember]
        public int LocationCount { get; set; }

        [DataMember]
        public int LocationTotalCount { get; set; }

        [DataMember]
        public int TrackerCount { get; set; }

        [DataMember]
        public int TrackerTotalCount { get; set; }

        [DataMember]
        public int TrackerTypeCount { get; set; }

        [DataMember]
        public int TrackerTypeTotalCount { get; set; }

        [DataMember]
        public int TrackerTimestampCount { get; set; }

        [DataMember]
        public int TrackerTimestampTotalCount { get; set; }

        [DataMember]
        public int UserCount { get; set; }

        [DataMember]
        public int UserTotalCount { get; set; }

        [DataMember]
        public int UserGroupCount { get; set; }

        [DataMember]
        public int UserGroupTotalCount { get; set; }

        [DataMember]
        public int AttributeGroupCount { get; set; }

        [DataMember]
        public int AttributeGroupTotalCount { get; set; }

        [DataMember]
        public int AssetTimestampCount { get; set; }

        [DataMember]
        public int AssetTimestampTotalCount { get; set; }

        [DataMember]
        public int OrderCount { get; set; }

        [DataMember]
        public int OrderTotalCount { get; set; }

        [DataMember]
        public int DeliveryCount { get; set; }

        [DataMember]
        public int DeliveryTotalCount { get; set; }

        [DataMember]
        public int OrderItemCount { get; set; }

        [DataMember]
        public int OrderItemTotalCount { get; set; }

        [DataMember]
        public int DeliveryItemCount { get; set; }

        [DataMember]
        public int DeliveryItemTotalCount { get; set; }

        /// <summary>
        /// Unlike the int counts, the version is a long, so it can exceed the int range.
        /// </summary>
        [DataMember]
        public long CurrentVersion { get; set; }

        #endregion
    }
}
