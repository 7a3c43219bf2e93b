/*
 * Links an asset type to a service type as one row of the assettype_serviceplan table, keyed by
 * AssetTypeServicePlanID. It derives from NotifyBase, so each property setter raises a change
 * notification. AssetType's copy constructor uses the copy constructor here to deep-copy its
 * ServicePlan list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class AssetType_Serviceplan : NotifyBase
    {
        public static string TableName = "assettype_serviceplan";
        public static List<string> Columns = new List<string>() { "AssetTypeServicePlanID", "AssetTypeID", "ServiceTypeID" };
        public static string PrimaryKey = "AssetTypeServicePlanID";

        private long _AssetTypeServicePlanID;
        private long _AssetTypeID;
        private long _ServiceTypeID;

        public AssetType_Serviceplan()
        { }

        /// <summary>
        /// Copies all three IDs. AssetType calls this for each item when it is cloned.
        /// </summary>
        public AssetType_Serviceplan(AssetType_Serviceplan s)
        {
            _AssetTypeServicePlanID = s._AssetTypeServicePlanID;
            _AssetTypeID = s._AssetTypeID;
            _ServiceTypeID = s._ServiceTypeID;
        }

        #region Properties

        [DataMember]
        public long AssetTypeServicePlanID
        {
            get { return _AssetTypeServicePlanID; }
            set
            {
                _AssetTypeServicePlanID = value;
                OnPropertyChanged("AssetTypeServicePlanID");
            }
        }

        [DataMember]
        public long AssetTypeID
        {
            get { return _AssetTypeID; }
            set
            {
                _AssetTypeID = value;
                OnPropertyChanged("AssetTypeID");
            }
        }

        [DataMember]
        public long ServiceTypeID
        {
            get { return _ServiceTypeID; }
            set
            {
                _ServiceTypeID = value;
                OnPropertyChanged("ServiceTypeID");
            }
        }

        #endregion
        #region IEquatable<AssetType_Serviceplan>

        public override int GetHashCode()
        {
            return _AssetTypeServicePlanID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is AssetType_Serviceplan)) return false;
            return Equals((AssetType_Serviceplan)obj);
        }

        public bool Equals(AssetType_Serviceplan other)
        {
            // Links with a positive key compare by key, so two loaded copies of the same row are
            // equal. Unsaved links with key 0 equal only themselves, though they all hash alike.
            if (_AssetTypeServicePlanID > 0)
                return _AssetTypeServicePlanID == other._AssetTypeServicePlanID;
            return ReferenceEquals(this, other);
        }

        #endregion
    }
}
