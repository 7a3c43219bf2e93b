/*
 * Carries the terms of a license: holder, expiry, user and asset limits, and the list of enabled
 * features. It is a data contract without change notification. The three flags are computed from
 * the feature list on each read and are left out of serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class LicenseInfo
    {
        private string _customer;
        private DateTime _validUntil;
        private int _userCount;
        private int _assetCount;
        /// <summary>
        /// Starts empty, so every flag is false until features are added or a list is assigned.
        /// </summary>
        private List<LicenseFeatures> _features = new List<LicenseFeatures>();

        public LicenseInfo()
        {

        }

        [DataMember]
        public string Customer
        {
            get { return _customer; }
            set { _customer = value; }
        }

        [DataMember]
        public DateTime ValidUntil
        {
            get { return _validUntil; }
            set { _validUntil = value; }
        }

        [DataMember]
        public int UserCount
        {
            get { return _userCount; }
            set { _userCount = value; }
        }

        [DataMember]
        public int AssetCount
        {
            get { return _assetCount; }
            set { _assetCount = value; }
        }

        [DataMember]
        public List<LicenseFeatures> Features
        {
            get { return _features; }
            set { _features = value; }
        }

        /// <summary>
        /// Each flag is true when the list holds its feature at least once; duplicates make no
        /// difference.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public bool DispoEnabled => _features.Contains(LicenseFeatures.lfDispo);

        [IgnoreDataMember]
        [XmlIgnore]
        public bool TrackingEnabled => _features.Contains(LicenseFeatures.lfTracking);

        [IgnoreDataMember]
        [XmlIgnore]
        public bool ServiceEnabled => _features.Contains(LicenseFeatures.lfService);
    }
}
