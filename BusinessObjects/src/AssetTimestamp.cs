/*
 * Represents one timestamped entry for an asset: an amount, a state, and an optional location,
 * order item and owner, stored in the assettimestamp table through EntityBase. The related Asset,
 * Location and OrderItem objects are cached in private fields. They are reloaded through
 * Common.DatabaseHelper whenever the cached object's ID no longer matches the stored ID, while
 * Owner is fetched on every read. Equals identifies records by AssetTimestampID and Same compares
 * their data fields, so callers can tell "same record" apart from "same content".
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using ElneRel.SmartDispo.BusinessObjects.Helpers;
using ElneRel.SmartDispo.BusinessObjects.MSSql;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class AssetTimestamp : EntityBase
    {
        public static string TableName = "assettimestamp";
        public static List<string> Columns = new List<string>() { "AssetTimestampID", "AssetID", "LocationID", "OrderItemID", "Timestamp", "Amount", "State", "OwnerID", "ProcessingState", "ImportKey", "Status", "Version", "CreatedAt", "CreatedBy", "DeletedAt", "DeletedBy", "ModifiedAt", "ModifiedBy" };
        public static string PrimaryKey = "AssetTimestampID";

        private long _assetTimestampID;
        private long _assetID;
        /// <summary>
        /// These caches back the navigation properties. They are neither serialized nor copied, and
        /// each read checks them against the ID fields.
        /// </summary>
        private Asset _asset;
        private long? _locationID;
        private Location _location;
        private long? _orderItemID;
        private OrderItem _orderItem;
        private DateTime _timestamp;
        private int _amount;
        private int _state;
        private long? _ownerID;
        private int _processingState;

        public AssetTimestamp()
        {
        }

        /// <summary>
        /// Copies only the ID and value fields. The caches stay null, so the clone loads its own
        /// objects on first access.
        /// </summary>
        public AssetTimestamp(AssetTimestamp at) : base(at)
        {
            _assetTimestampID = at._assetTimestampID;
            _assetID = at._assetID;
            _locationID = at._locationID;
            _orderItemID = at._orderItemID;
            _timestamp = at._timestamp;
            _amount = at._amount;
            _state = at._state;
            _ownerID = at._ownerID;
            _processingState = at._processingState;
        }

        /// <summary>
        /// Compares field by field and leaves out AssetTimestampID and the base state. A saved
        /// record and an unsaved one with the same asset, location, time, amount, state, owner and
        /// processing state give true here, while Equals gives false. Nullable fields match when
        /// both are null.
        /// </summary>
        public bool Same(AssetTimestamp at)
        {
            if (_assetID != at._assetID)
                return false;
            if (_locationID != at._locationID)
                return false;
            if (_orderItemID != at._orderItemID)
                return false;
            if (_timestamp != at._timestamp)
                return false;
            if (_amount != at._amount)
                return false;
            if (_state != at._state)
                return false;
            if (_ownerID != at._ownerID)
                return false;
            if (_processingState != at._processingState)
                return false;
            return true;
        }

        public override EntityBase Clone()
        {
            return new AssetTimestamp(this);
        }

        protected override long GetEntityID()
        {
            return _assetTimestampID;
        }

        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etAssetTimestamp;
        }

        #region Properties

        [DataMember]
        public long AssetTimestampID
        {
            get { return _assetTimestampID; }
            set
            {
                _assetTimestampID = value;
                OnPropertyChanged("AssetTimestampID");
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
            }
        }

        [DataMember]
        public long? LocationID
        {
            get { return _locationID; }
            set
            {
                _locationID = value;
                OnPropertyChanged("LocationID");
                // Location is derived from this ID, so it is announced too. The cache itself is
                // refreshed lazily by the getter.
                OnPropertyChanged("Location");
            }
        }

        [DataMember]
        public long? OrderItemID
        {
            get { return _orderItemID; }
            set
            {
                _orderItemID = value;
                OnPropertyChanged("OrderItemID");
                // OrderItem is derived from this ID and is announced with it.
                OnPropertyChanged("OrderItem");
            }
        }

        [DataMember]
        public DateTime Timestamp
        {
            get { return _timestamp; }
            set
            {
                _timestamp = value;
                OnPropertyChanged("Timestamp");
                OnPropertyChanged("TimestampLocal");
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public DateTime TimestampLocal
        {
            get { return _timestamp.ToLocalTime(); }
            // The local value is converted to UTC and stored through Timestamp, which raises both
            // notifications.
            set { Timestamp = value.ToUniversalTime(); }
        }

        [DataMember]
        public int Amount
        {
            get { return _amount; }
            set
            {
                _amount = value;
                OnPropertyChanged("Amount");
            }
        }

        [DataMember]
        public int State
        {
            get { return _state; }
            set
            {
                _state = value;
                OnPropertyChanged("State");
            }
        }

        [DataMember]
        public long? OwnerID
        {
            get { return _ownerID; }
            set
            {
                _ownerID = value;
                OnPropertyChanged("OwnerID");
            }
        }

        [DataMember]
        public int ProcessingState
        {
            get { return _processingState; }
            set
            {
                _processingState = value;
                OnPropertyChanged("ProcessingState");
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public Asset Asset
        {
            get
            {
                // Reloads when nothing is cached or the cached object belongs to another asset,
                // for example after AssetID changed from 5 to 6. Without a DatabaseHelper the
                // cache is left as it is and returned.
                if (_asset == null || _asset.AssetID != AssetID)
                {
                    if (Common.DatabaseHelper != null)
                        _asset = Common.DatabaseHelper.GetAsset(AssetID);
                }
                return _asset;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public Location Location
        {
            get
            {
                // Loads only for a non-null ID whose cached object is missing or carries a
                // different LocationID.
                if (_locationID != null && (_location == null || _location.LocationID != _locationID.Value))
                {
                    if (Common.DatabaseHelper != null)
                        _location = Common.DatabaseHelper.GetLocation(LocationID.Value);
                }
                // A null LocationID always gives null and drops any cached Location.
                if (_locationID == null)
                    _location = null;
                return _location;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public User Owner
        {
            get
            {
                // Not cached: each read asks the helper. The result is null when there is no owner
                // ID or no helper.
                if (_ownerID != null && Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetUser(_ownerID.Value);
                return null;
            }
        }     

        [XmlIgnore]
        [IgnoreDataMember]
        public OrderItem OrderItem
        {
            get
            {
                // Returns null whenever OrderItemID is null or no helper is set, even if an object
                // is still cached. Otherwise the cache is refreshed when its ID differs.
                if (_orderItemID != null && Common.DatabaseHelper != null)
                {
                    if (_orderItem == null || _orderItem.OrderItemID != _orderItemID.Value)
                        _orderItem = Common.DatabaseHelper.GetOrderItem(_orderItemID.Value);
                    return _orderItem;
                }
                return null;
            }
        }

        #endregion
        #region IEquatable<AssetTimestamps>

        public override int GetHashCode()
        {
            return _assetTimestampID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is AssetTimestamp)) return false;
            return Equals((AssetTimestamp)obj);
        }

        public bool Equals(AssetTimestamp other)
        {
            // Saved entries compare by AssetTimestampID only. Entries with an ID of 0 or below
            // equal only themselves.
            if (_assetTimestampID > 0)
                return _assetTimestampID == other._assetTimestampID;
            return ReferenceEquals(this, other);
        }

        #endregion
        #region IToString

        public override string ToString()
        {
            // Debug text such as (ID:12 Asset:5 Loc:3 Date:…), with the date in the culture's
            // default format. A null LocationID prints as nothing after Loc:.
            return "(ID:" + AssetTimestampID + " Asset:" + AssetID + " Loc:" + LocationID + " Date:" + Timestamp + ")";
        }

        #endregion

        protected override string GetName()
        {
            // Timestamp entries carry no display name.
            return "";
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
    }
}
