/*
 * Describes a period in which an asset is available at a location, as an EntityBase record mapped
 * to the assetavailability table. The copy constructor feeds Clone. The GetEntityID,
 * GetEntityType, GetTableName, GetColumns and GetPrimaryKey overrides give the base class the key,
 * the type and the column list. Dates are handled as UTC, with local-time views on top. Asset and
 * Location are looked up from the stored IDs through Common.DatabaseHelper on every read, so only
 * the IDs are serialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Xml.Serialization;
using ElneRel.SmartDispo.BusinessObjects.Services;
using ElneRel.SmartDispo.BusinessObjects.MSSql;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class AssetAvailability : EntityBase
    {
        public static string TableName = "assetavailability";
        /// <summary>
        /// Column names of the table. GetColumns hands this one shared static list to the base
        /// class, so a change here affects every instance.
        /// </summary>
        public static List<string> Columns = new List<string>() { "AssetAvailabilityID", "AssetID", "LocationID", "Description", "StartDate", "EndDate", "GroupID", "ImportKey", "Status", "Version", "CreatedAt", "CreatedBy", "DeletedAt", "DeletedBy", "ModifiedAt", "ModifiedBy" };
        public static string PrimaryKey = "AssetAvailabilityID";

        private long _assetAvailabilityID;
        private long _assetID;
        private long _locationID;
        private string _description;
        private DateTime _startDate;
        private DateTime _endDate;
        private long? _groupID;

        /// <summary>
        /// Code-created instances start with an empty Description rather than null.
        /// DataContractSerializer does not run constructors, so deserialized objects hold whatever
        /// the payload carries.
        /// </summary>
        public AssetAvailability()
        { _description = ""; }

        /// <summary>
        /// Copies every field, and base(aa) copies the base state. There are no cached objects to
        /// copy, because Asset and Location are looked up on each read.
        /// </summary>
        public AssetAvailability(AssetAvailability aa) : base(aa)
        {
            _assetAvailabilityID = aa._assetAvailabilityID;
            _assetID = aa._assetID;
            _locationID = aa._locationID;
            _description = aa._description;
            _startDate = aa._startDate;
            _endDate = aa._endDate;
            _groupID = aa._groupID;
        }

        public override EntityBase Clone()
        {
            return new AssetAvailability(this);
        }

        protected override long GetEntityID()
        {
            return _assetAvailabilityID;
        }

        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etAssetAvailability;
        }

        #region Properties

        [DataMember]
        public long AssetAvailabilityID
        {
            get { return _assetAvailabilityID; }
            set
            {
                _assetAvailabilityID = value;
                OnPropertyChanged("AssetAvailabilityID");
            }
        }

        [DataMember]
        public long AssetID
        {
            get { return _assetID; }
            set
            {
                _assetID = value;
                OnPropertyChanged("AssetID");
                // Asset is derived from this ID, so its listeners are told as well.
                OnPropertyChanged("Asset");
            }
        }

        [DataMember]
        public long LocationID
        {
            get { return _locationID; }
            set
            {
                _locationID = value;
                OnPropertyChanged("LocationID");
                OnPropertyChanged("Location");
            }
        }

        [DataMember]
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        [DataMember]
        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                _startDate = value;
                OnPropertyChanged("StartDate");
                // StartDateLocal reads the same field, so it is announced too.
                OnPropertyChanged("StartDateLocal");
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public DateTime StartDateLocal
        {
            // The stored value is treated as UTC. In a UTC+1 zone a stored 09:00 reads as 10:00
            // here, and setting 10:00 stores 09:00 through the StartDate setter, which raises both
            // notifications.
            get { return _startDate.ToLocalTime(); }
            set { StartDate = value.ToUniversalTime(); }
        }

        [DataMember]
        public DateTime EndDate
        {
            get { return _endDate; }
            set
            {
                _endDate = value;
                OnPropertyChanged("EndDate");
                OnPropertyChanged("EndDateLocal");
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public DateTime EndDateLocal
        {
            // Same conversion as StartDateLocal, applied to EndDate.
            get { return _endDate.ToLocalTime(); }
            set { EndDate = value.ToUniversalTime(); }
        }

        [DataMember]
        public long? GroupID
        {
            get { return _groupID; }
            set
            {
                _groupID = value;
                OnPropertyChanged("GroupID");
            }
        }

        #endregion



        [XmlIgnore]
        [IgnoreDataMember]
        public Asset Asset
        {
            get
            {
                // Fetched anew on every read with no cache, so it follows AssetID changes. It
                // returns null when no DatabaseHelper is set.
                if (Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetAsset(AssetID);
                return null;
            }
            set
            {
                // Accepts only persisted assets: null or an ID of zero or below throws. Only the
                // ID is stored, and the AssetID setter then announces both AssetID and Asset.
                if (value == null)
                    throw new InvalidOperationException("Null is not allowed");
                if (value.AssetID <= 0)
                    throw new InvalidOperationException("Value has no valid ID");
                AssetID = value.AssetID;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public Location Location
        {
            get
            {
                if (Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetLocation(LocationID);
                return null;
            }
            set
            {
                // Same rules as the Asset setter: null or a non-positive LocationID throws,
                // otherwise only the ID is kept.
                if (value == null)
                    throw new InvalidOperationException("Null is not allowed");
                if (value.LocationID <= 0)
                    throw new InvalidOperationException("Value has no valid ID");
                LocationID = value.LocationID;
            }
        }

        protected override string GetName()
        {
            // Display name made of a fixed prefix and both dates, each converted to local time and
            // shown in the current culture's short date format.
            return "Freimeldung " + StartDate.ToLocalTime().ToShortDateString() + " - " + EndDate.ToLocalTime().ToShortDateString();
        }

        protected override string GetTableName()
        {
            return TableName;
        }

        protected override List<string> GetColumns()
        {
            return Columns;
        }

        protected override string GetPrimaryKey()
        {
            return PrimaryKey;
        }

        #region IEquatable<AssetAvailability>

        public override int GetHashCode()
        {
            // Hashes only the ID. All unsaved records with ID 0 therefore share one hash value,
            // while Equals still tells them apart by reference.
            return _assetAvailabilityID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is AssetAvailability)) return false;
            return Equals((AssetAvailability)obj);
        }

        public bool Equals(AssetAvailability other)
        {
            // Saved records compare by ID alone, so two instances with ID 7 are equal even if
            // their dates differ. With an ID of 0 or below, only the same instance is equal.
            if (_assetAvailabilityID > 0)
                return _assetAvailabilityID == other._assetAvailabilityID;
            return ReferenceEquals(this, other);
        }

        #endregion
    }
}
