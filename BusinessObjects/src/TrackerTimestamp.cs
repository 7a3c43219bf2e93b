/*
 * Records one tracker reading or booking: when it happened (kept in UTC), which tracker and asset,
 * where, and the status, user, relation, amount and correction flag. The plain ID properties are
 * serialized, while the Asset, Tracker, Location and User properties resolve those IDs on demand
 * through Common.DatabaseHelper, caching the first three. Setting AssetID or TrackerID clears the
 * matching cached object, so the next read fetches the object for the new ID. Derived views such
 * as TimestampLocal, TrackerStatusEnum, RelationEnum and Position are not serialized and get their
 * own change notifications whenever the field behind them changes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContractAttribute]
    public class TrackerTimestamp : EntityBase
    {

        #region Constructors

        public TrackerTimestamp()
        {
        }

        /// <summary>
        /// The base constructor copies the shared entity state and this body copies every
        /// serialized field; the cached Asset, Tracker and Location objects and TimestampSelected
        /// are not copied, so a clone starts unselected and loads related objects again on first
        /// access.
        /// </summary>
        public TrackerTimestamp(TrackerTimestamp tt)
            : base(tt)
        {
            this._trackerTimestampID = tt._trackerTimestampID;
            this._timestamp = tt._timestamp;
            this._assetID = tt._assetID;
            this._trackerID = tt._trackerID;
            this._longitude = tt._longitude;
            this._latitude = tt._latitude;
            this._elevation = tt._elevation;
            this._locationID = tt._locationID;
            this._trackerStatus = tt._trackerStatus;
            this._userID = tt._userID;
            this._relation = tt._relation;
            this._amount = tt._amount;
            this._isCorrection = tt._isCorrection;
        }
        #endregion

        #region Properties

        /// <summary>
        /// -1 marks an unsaved stamp; Equals treats any ID of 0 or below as having no identity and
        /// falls back to reference equality.
        /// </summary>
        private long _trackerTimestampID = -1;
        [DataMemberAttribute()]
        public long TrackerTimestampID
        {
            get { return _trackerTimestampID; }
            set
            {
                _trackerTimestampID = value;
                OnPropertyChanged("TrackerTimestampID");
            }
        }

        /// <summary>
        /// Starts at zero ticks with UTC kind, so ToLocalTime in TimestampLocal converts it as a
        /// UTC value instead of treating it as local time.
        /// </summary>
        private DateTime _timestamp = new DateTime(0, DateTimeKind.Utc);
        [DataMemberAttribute()]
        public DateTime Timestamp
        {
            get { return _timestamp; }
            set
            {
                _timestamp = value;
                OnPropertyChanged("Timestamp");
                // TimestampLocal is computed from this field, so its bindings must refresh as
                // well.
                OnPropertyChanged("TimestampLocal");
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public DateTime TimestampLocal
        {
            get
            {
                // Converts the stored UTC value to the local zone on every read; no local value is
                // stored.
                return _timestamp.ToLocalTime();
            }
            set
            {
                // Goes through the Timestamp setter so both notifications fire; a value with
                // Unspecified kind is treated as local by ToUniversalTime and shifted by the local
                // offset.
                Timestamp = value.ToUniversalTime();
            }
        }

        private long? _assetID = null;
        private Asset _asset;
        [DataMemberAttribute()]
        public long? AssetID
        {
            get { return _assetID; }
            set
            {
                _assetID = value;
                // Dropping the cached object makes the next read of Asset load the asset for the
                // new ID instead of returning the one for the old ID.
                _asset = null;
                OnPropertyChanged("AssetID");
                OnPropertyChanged("Asset");
            }
        }

        /// <summary>
        /// Not nullable: a new stamp carries -1, and the Tracker getter still queries with that
        /// value when a database helper exists.
        /// </summary>
        private long _trackerID = -1;
        private Tracker _tracker;
        [DataMemberAttribute()]
        public long TrackerID
        {
            get { return _trackerID; }
            set
            {
                _trackerID = value;
                // Same as for AssetID: the next read of Tracker fetches the tracker for the new
                // ID.
                _tracker = null;
                OnPropertyChanged("TrackerID");
                OnPropertyChanged("Tracker");
            }
        }

        /// <summary>
        /// Cache behind the Location property, filled by its getter on first read or directly by
        /// its setter.
        /// </summary>
        private Location _location;

        private double _longitude = 0.0;
        [DataMemberAttribute()]
        public double Longitude
        {
            get { return _longitude; }
            set
            {
                _longitude = value;
                OnPropertyChanged("Longitude");
                // Position is built from Longitude and Latitude, so its bindings refresh on a
                // change to either.
                OnPropertyChanged("Position");
            }
        }

        private double _latitude = 0.0;
        [DataMemberAttribute()]
        public double Latitude
        {
            get { return _latitude; }
            set
            {
                _latitude = value;
                OnPropertyChanged("Latitude");
                OnPropertyChanged("Position");
            }
        }

        private double _elevation = 0.0;
        [DataMemberAttribute()]
        public double Elevation
        {
            get { return _elevation; }
            set
            {
                _elevation = value;
                OnPropertyChanged("Elevation");
            }
        }

        private long? _locationID = null;
        [DataMemberAttribute()]
        public long? LocationID
        {
            get { return _locationID; }
            set
            {
                _locationID = value;
                OnPropertyChanged("LocationID");
            }
        }

        private int _trackerStatus = 0;
        [DataMemberAttribute()]
        public int TrackerStatus
        {
            get { return _trackerStatus; }
            set
            {
                _trackerStatus = value;
                OnPropertyChanged("TrackerStatus");
                OnPropertyChanged("TrackerStatusEnum");
            }
        }

        [IgnoreDataMember, XmlIgnore]
        public TrackerStatus TrackerStatusEnum
        {
            // Casts the stored int without a range check, so a value with no named member still
            // converts, e.g. 99 yields (TrackerStatus)99.
            get { return (TrackerStatus) _trackerStatus; }
            set { TrackerStatus = (int) value; }
        }

        private long? _userID = -1;
        [DataMemberAttribute()]
        public long? UserID
        {
            get { return _userID; }
            set
            {
                _userID = value;
                OnPropertyChanged("UserID");
            }
        }

        private int? _relation = null;
        [DataMemberAttribute()]
        /// <summary>
        /// Istwert auf der Datenbank => RelationType-Enum als int
        /// <see cref="RelationType"/>
        /// </summary>
        public int? Relation
        {
            get { return _relation; }
            set
            {
                _relation = value;
                OnPropertyChanged("Relation");
                OnPropertyChanged("RelationEnum");
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public RelationType? RelationEnum
        {
            // Null stays null; any other int is cast to RelationType without a check, e.g. 2
            // becomes (RelationType)2.
            get { return _relation == null ? (RelationType?) null : (RelationType) _relation.Value; }
            set
            {
                // Routes through Relation so that both the Relation and RelationEnum notifications
                // fire.
                if (value == null)
                    Relation = null;
                else
                    Relation = (int) value.Value;
            }
        }

        private int? _amount = 0;
        [DataMemberAttribute()]
        public int? Amount
        {
            get { return _amount; }
            set
            {
                _amount = value;
                OnPropertyChanged("Amount");
            }
        }

        /// <summary>
        /// Marks a stamp entered or changed by hand to correct the recorded data.
        /// </summary>
        private bool _isCorrection = false;
        [DataMemberAttribute()]
        public bool IsCorrection
        {
            get { return _isCorrection; }
            set
            {
                _isCorrection = value;
                OnPropertyChanged("IsCorrection");
            }
        }

        #region Ignored Properties
        [XmlIgnore, IgnoreDataMember]
        public Coordinate Position
        {
            get
            {
                // A new Coordinate is built from the current longitude and latitude on each read;
                // changing the returned value does not change this stamp.
                return new Coordinate(Longitude, Latitude);
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public Asset Asset
        {
            get 
            {
                // Loads only when nothing is cached, an asset ID is set and a database helper
                // exists; without a helper this returns null even though AssetID holds a value.
                if ((_asset == null) && _assetID.HasValue && (Common.DatabaseHelper != null))
                    _asset = Common.DatabaseHelper.GetAsset(_assetID.Value);
                return _asset;
            }
            set 
            {
                if (value == null)
                {
                    // Clearing acts only when an ID is set, so assigning null repeatedly raises no
                    // further notifications.
                    if (_assetID.HasValue)
                    {
                        _asset = null;
                        _assetID = null;
                        OnPropertyChanged("AssetID");
                        OnPropertyChanged("Asset");
                    }
                }
                else
                {
                    // An asset with the ID already set is ignored: the cached object is not
                    // replaced and no notification fires.
                    if (_assetID.HasValue && (_assetID.Value == value.AssetID))
                        return;
                    _asset = value;
                    _assetID = _asset.AssetID;
                    OnPropertyChanged("AssetID");
                    OnPropertyChanged("Asset");
                }
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public Tracker Tracker
        {
            get 
            {
                // Unlike Asset, this needs no ID check because TrackerID always holds a value; it
                // loads whenever nothing is cached and a helper exists.
                if ((_tracker == null) && (Common.DatabaseHelper != null))
                    _tracker = Common.DatabaseHelper.GetTracker(_trackerID);
                return _tracker;
            }
            set 
            { 
                // Drops the cached tracker so the next read fetches by TrackerID; with a null
                // value the ID stays as it was, so the same tracker is fetched again.
                _tracker = null;
                if (value == null)
                    return;
                _trackerID = value.TrackerID;
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public Location Location
        {
            get
            {
                // Same lazy load as Asset, keyed by LocationID and skipped when no location ID is
                // set.
                if ((_location == null) && _locationID.HasValue && (Common.DatabaseHelper != null))
                    _location = Common.DatabaseHelper.GetLocation(_locationID.Value);
                return _location;
            }
            set
            {
                if (value == null)
                {
                    if (_locationID.HasValue)
                    {
                        _location = null;
                        _locationID = null;
                        OnPropertyChanged("LocationID");
                        OnPropertyChanged("Location");
                    }
                }
                else
                {
                    // A location with the ID already set is ignored, keeping the cached object and
                    // raising no notification.
                    if (_locationID.HasValue && (_locationID.Value == value.LocationID))
                        return;
                    _location = value;
                    _locationID = _location.LocationID;
                    OnPropertyChanged("LocationID");
                    OnPropertyChanged("Location");
                }
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public User User
        {
            get
            {
                // Nothing is cached: each read asks the database helper again, and the result is
                // null when no user ID is set or no helper exists.
                if (_userID.HasValue && (Common.DatabaseHelper != null))
                    return Common.DatabaseHelper.GetUser(_userID.Value);
                return null;
            }
            set
            {
                // Both notifications fire on every assignment, even when the ID stays the same;
                // null clears the user ID.
                if (value == null)
                {
                    _userID = null;
                }
                else
                {
                    _userID = value.UserID;
                }
                OnPropertyChanged("UserID");
                OnPropertyChanged("User");
            }
        }

        private bool _TimestampSelected = false;
        [XmlIgnore, IgnoreDataMember]
        public bool TimestampSelected
        {
            get { return _TimestampSelected; }
            set
            {
                // Notifies only on an actual change; the flag is kept out of serialization.
                if (value != _TimestampSelected)
                {
                    _TimestampSelected = value;
                    OnPropertyChanged("TimestampSelected");
                }
            }
        }
        #endregion
        #endregion

        #region Virtuals

        public override EntityBase Clone()
        {
            // Duplicates the stamp through the copy constructor, returned as EntityBase.
            return new TrackerTimestamp(this);
        }
        #endregion

        #region Abstracts

        protected override long GetEntityID()
        {
            // The row key, -1 until saved, is what the base class sees as the entity ID.
            return _trackerTimestampID;
        }

        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etTrackerTimestamp;
        }

        #endregion

        #region Database
        /// <summary>
        /// Der Name der korrespondierenden Datenbank Tabelle auf Serverseite.
        /// </summary>
        public static string TableName = "trackertimestamp";

        /// <summary>
        /// Liste der Eigenschaften die referenziert auf die Datenbank zugreifen muessen (im exakt richtigen Reihenfolge).
        /// </summary>
        public static List<string> Columns = new List<string>
            { "TrackerTimestampID", 
                "Timestamp", 
                "AssetID", 
                "TrackerID", 
                "Longitude", 
                "Latitude", 
                "Elevation", 
                "LocationID", 
                "TrackerStatus", 
                "UserID", 
                "Relation", 
                "Amount", 
                "IsCorrection", 
                "ImportKey", 
                "Status",
                "Version", 
                "CreatedAt", 
                "CreatedBy", 
                "DeletedAt", 
                "DeletedBy", 
                "ModifiedAt", 
                "ModifiedBy"
            };
        /// <summary>
        /// Name der Primary Key Spalte auf Serverseite.
        /// </summary>
        public static string PrimaryKey = "TrackerTimestampID"; // Primary Key

        #endregion

        #region Overrides

        protected override string GetName()
        {
            // Shows the stored UTC value, not TimestampLocal, with seconds; a stamp at 14:05:09
            // UTC shows 14:05:09 whatever the local zone.
            return _timestamp.ToString("yyyy-MM-dd HH:mm:ss");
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


        public override int GetHashCode()
        {
            return _trackerTimestampID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is TrackerTimestamp))
                return false;
            return Equals((TrackerTimestamp)obj);
        }

        public bool Equals(TrackerTimestamp other)
        {
            // Unsaved stamps (ID 0 or below) equal only themselves; saved stamps with the same ID
            // are equal even if their other fields differ.
            if (_trackerTimestampID <= 0)
                return object.ReferenceEquals(this, other);
            return _trackerTimestampID == other._trackerTimestampID;
        }
        #endregion
    }
}
