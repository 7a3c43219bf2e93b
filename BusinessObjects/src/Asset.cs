/*
 * Models an asset record: a data-contract entity whose serializable properties mirror most of the
 * names in Columns, plus derived properties that are computed on read and never serialized. Every
 * setter stores its field and then calls OnPropertyChanged for that property and for each derived
 * property that depends on it, so these refresh together. Related asset types, trackers,
 * locations, users, categories and availability are resolved by ID through Common.DatabaseHelper;
 * most of those getters return null, false or an empty result when no helper is set. Two notifiers
 * are registered lazily, on the first reads of AssetType and AssignedTrackers, and are released in
 * the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// Only members marked DataMember take part in data contract serialization. The derived
    /// properties below opt out with IgnoreDataMember, and also with XmlIgnore for XML
    /// serialization.
    /// </summary>
    [DataContract]
    public class Asset : EntityBase
    {
        /// <summary>
        /// TableName, Columns and PrimaryKey are static and mutable, so every Asset shares them.
        /// GetTableName, GetColumns and GetPrimaryKey hand them out by reference, so a change made
        /// through any of them is seen by all instances.
        /// </summary>
        public static string TableName = "asset";
        /// <summary>
        /// Column names returned by GetColumns. Besides the backed properties, the list names
        /// ImportKey, Status, Version and the Created, Deleted and Modified columns, which have no
        /// field in this class.
        /// </summary>
        public static List<string> Columns = new List<string>()
        {
            "AssetID", "ErpID", "Name", "Amount", "AssetTypeID", "CategoryID", "NotPlanable", "State", "Identifier",
            "Origin", "LastMaintenance", "Notes", "LastPositionLongitude", "LastPositionLatitude", "LastPositionID",
            "LastPositionAt", "LastPositionBy",
            "LastTimestampID", "LastTimestamp", "LastTimestampBy", "ServiceState", "CostCenter",
            "DefaultLocationID", "RentalEquipment", "RentalPeriodStart", "RentalPeriodEnd",
            "ImportKey", "Status", "Version", "CreatedAt", "CreatedBy", "DeletedAt",
            "DeletedBy", "ModifiedAt", "ModifiedBy"
        };
        public static string PrimaryKey = "AssetID";

        private long _assetID;
        private string _erpID;
        private string _name;
        private int _amount;
        private long? _assetTypeID;
        private long? _categoryID;
        /// <summary>
        /// Cached result of the last category lookup. ParentCategory fetches again when this is
        /// null or when its CategoryID no longer matches _categoryID.
        /// </summary>
        private Category _parentCategory;
        /// <summary>
        /// Nullable, but both constructors give it a value: false for a new asset and the source's
        /// value for a copy.
        /// </summary>
        private bool? _NotPlanable;

        private string _state;
        private string _identifier;
        private string _origin;
        private DateTime? _lastMaintenance;
        private string _notes;
        /// <summary>
        /// Coordinates are plain doubles, so there is no null position. LastPositionLocal treats a
        /// zero in either coordinate as having no position.
        /// </summary>
        private double _lastPositionLongitude;
        private double _lastPositionLatitude;
        private long? _lastPositionID;
        private DateTime? _lastPositionAt;
        private long? _lastPositionBy;
        private long? _lastTimestampID;
        private DateTime? _lastTimestamp;
        private long? _lastTimestampBy;
        private ServiceStates _ServiceState;
        private string _CostCenter;
        private long? _defaultLocationID;
        private bool _rentalEquipment;
        private DateTime? _rentalPeriodStart;
        private DateTime? _rentalPeriodEnd;

        /// <summary>
        /// TrackerAsset link entries. AssignedTrackers turns their TrackerID values into Tracker
        /// entities.
        /// </summary>
        private List<TrackerAsset> _tracker;
        /// <summary>
        /// Holds the list last built by AssignedTrackers. It is null until that getter runs and is
        /// reset to null whenever Tracker is replaced.
        /// </summary>
        private List<Tracker> _assignedTrackers;
        private List<AssetCosts> _assetCosts;
        /// <summary>
        /// Location entries, each with a LocationID and an Amount. The Location property reads and
        /// writes this list only when it holds exactly one entry.
        /// </summary>
        private List<AssetLocations> _assetLocations;

        private bool _isSelected;
        /// <summary>
        /// Registered on the first read of AssetType and of AssignedTrackers respectively. The copy
        /// constructor does not copy them, and the finalizer unregisters them.
        /// </summary>
        private IEntityChangedNotifier _assetTypeNotifier;
        private IEntityChangedNotifier _trackersNotifier;

        /// <summary>
        /// Not serialized and not loaded here, so it stays null until assigned.
        /// LastTrackerTimestamp scans this collection.
        /// </summary>
        private ObservableCollection<TrackerTimestamp> _Timestamps;
        private double? _distanceToTargetLocation;

        /// <summary>
        /// Starts with empty tracker, location and cost lists, empty strings for the text fields
        /// and an Amount of 1, the only amount for which the Location setter does anything.
        /// _assignedTrackers stays null until AssignedTrackers is read.
        /// </summary>
        public Asset()
            : base()
        {
            _tracker = new List<TrackerAsset>();
            _assignedTrackers = null;
            _assetLocations = new List<AssetLocations>();
            _assetCosts = new List<AssetCosts>();

            // default _values
            _state = "";
            _identifier = "";
            _origin = "";
            _notes = "";
            _erpID = "";
            _name = "";
            _CostCenter = "";
            _amount = 1;
            _parentCategory = null;
            _NotPlanable = false;
        }
        /// <summary>
        /// Used by Clone. Scalar fields are copied, but the tracker, cost, location and timestamp
        /// collections are the same instances as in node, so adding to a list through either object
        /// changes both. The category cache and both notifiers start empty, so the copy does its
        /// own lookups and registrations on first read. ReportAssetType, SpanList and
        /// DistanceToTargetLocation are not copied.
        /// </summary>
        public Asset(Asset node)
            : base((EntityBase)node)
        {
            _assetID = node._assetID;
            _erpID = node._erpID;
            _name = node._name;
            _amount = node._amount;
            _assetTypeID = node._assetTypeID;
            _categoryID = node._categoryID;
            _state = node._state;
            _identifier = node._identifier;
            _origin = node._origin;
            _lastMaintenance = node._lastMaintenance;
            _notes = node._notes;
            _lastPositionLongitude = node._lastPositionLongitude;
            _lastPositionLatitude = node._lastPositionLatitude;
            _lastPositionID = node._lastPositionID;
            _lastPositionAt = node._lastPositionAt;
            _lastPositionBy = node._lastPositionBy;
            _lastTimestampID = node._lastTimestampID;
            _lastTimestamp = node._lastTimestamp;
            _lastTimestampBy = node._lastTimestampBy;
            _isSelected = node._isSelected;
            _tracker = node._tracker;
            _assignedTrackers = node._assignedTrackers;
            _assetCosts = node._assetCosts;
            _assetLocations = node._assetLocations;
            _Timestamps = node._Timestamps;

            _parentCategory = null;
            _NotPlanable = node._NotPlanable;
            _ServiceState = node._ServiceState;
            _CostCenter = node._CostCenter;
            _defaultLocationID = node._defaultLocationID;
            _rentalEquipment = node._rentalEquipment;
            _rentalPeriodStart = node._rentalPeriodStart;
            _rentalPeriodEnd = node._rentalPeriodEnd;
        }

        /// <summary>
        /// Releases whichever notifier the AssetType or AssignedTrackers getters registered. Each
        /// is checked for null because either getter may never have run on this instance.
        /// </summary>
        ~Asset()
        {
            if (_assetTypeNotifier != null)
                _assetTypeNotifier.Unregister();
            _assetTypeNotifier = null;
            if (_trackersNotifier != null)
                _trackersNotifier.Unregister();
            _trackersNotifier = null;
        }

        /// <summary>
        /// Returns a copy built by the copy constructor, so the clone shares its collections with
        /// this asset.
        /// </summary>
        override public EntityBase Clone()
        {
            return new Asset(this);
        }

        /// <summary>
        /// These overrides give EntityBase this asset's ID, entity type, name and the static table
        /// metadata above.
        /// </summary>
        override protected long GetEntityID()
        {
            return _assetID;
        }

        override protected EntityTypes GetEntityType()
        {
            return EntityTypes.etAsset;
        }

        /// <summary>
        /// The hash uses AssetID alone, matching Equals for saved assets. Changing AssetID while
        /// the asset sits in a hash-based collection changes its hash, so later lookups no longer
        /// find it. Every asset with ID 0 shares one hash code.
        /// </summary>
        override public int GetHashCode()
        {
            return _assetID.GetHashCode();
        }

        /// <summary>
        /// Any object that is not an Asset, including null, compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Asset && this.Equals((Asset)obj);
        }

        /// <summary>
        /// A saved asset (AssetID above 0) equals any asset with the same ID, so a clone equals its
        /// source. An unsaved asset, with an ID of 0 or less, falls back to reference equality.
        /// Example: two new assets with ID 0 are unequal, but once both are given ID 7 they are
        /// equal.
        /// </summary>
        public bool Equals(Asset other)
        {
            return _assetID > 0 ? _assetID == other._assetID : (object)this == (object)other;
        }

        override protected string GetName()
        {
            return _name;
        }

        override protected string GetTableName()
        {
            return Asset.TableName;
        }

        override protected List<string> GetColumns()
        {
            return Asset.Columns;
        }

        override protected string GetPrimaryKey()
        {
            return Asset.PrimaryKey;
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
        public string ErpID
        {
            get { return _erpID; }
            set
            {
                _erpID = value;
                OnPropertyChanged("ErpID");
            }
        }

        [DataMember]
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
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
        public long? AssetTypeID
        {
            get { return _assetTypeID; }
            set
            {
                // Also notifies AssetType, because that getter resolves the type from this ID on
                // every read.
                _assetTypeID = value;
                OnPropertyChanged("AssetTypeID");
                OnPropertyChanged("AssetType");
            }
        }

        [DataMember]
        public long? CategoryID
        {
            get { return _categoryID; }
            set
            {
                _categoryID = value;
                OnPropertyChanged("CategoryID");
            }
        }

        [DataMember]
        public bool? NotPlanable
        {
            get { return _NotPlanable; }
            set
            {
                _NotPlanable = value;
                OnPropertyChanged("NotPlanable");
            }
        }

        [DataMember]
        public string State
        {
            get { return _state; }
            set
            {
                _state = value;
                OnPropertyChanged("State");
            }
        }

        [DataMember]
        public string Identifier
        {
            get { return _identifier; }
            set
            {
                _identifier = value;
                OnPropertyChanged("Identifier");
            }
        }

        /// <summary>
        /// Marked Obsolete, so any use raises a compiler warning. It is still a DataMember and is
        /// still listed in Columns.
        /// </summary>
        [DataMember]
        [Obsolete]
        public string Origin
        {
            get { return _origin; }
            set
            {
                _origin = value;
                OnPropertyChanged("Origin");
            }
        }

        [DataMember]
        public DateTime? LastMaintenance
        {
            get { return _lastMaintenance; }
            set
            {
                _lastMaintenance = value;
                OnPropertyChanged("LastMaintenance");
                OnPropertyChanged("LastMaintenanceLocal");
            }
        }

        /// <summary>
        /// Local-time view of the stored UTC value. The setter converts back with ToUniversalTime
        /// and assigns through LastMaintenance, so both change notifications fire. A DateTime of
        /// Unspecified kind is treated as UTC by ToLocalTime and as local time by ToUniversalTime.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public DateTime? LastMaintenanceLocal
        {
            get
            {
                if (_lastMaintenance.HasValue)
                    return _lastMaintenance.Value.ToLocalTime();
                else
                    return null;
            }
            set
            {
                if (value.HasValue)
                    LastMaintenance = value.Value.ToUniversalTime();
                else
                    LastMaintenance = null;
            }
        }

        [DataMember]
        [Obsolete]
        public string Notes
        {
            get { return _notes; }
            set
            {
                _notes = value;
                OnPropertyChanged("Notes");
            }
        }

        /// <summary>
        /// A change to either coordinate also notifies LastPosition and LastPositionLocal, because
        /// both are computed from the two values together.
        /// </summary>
        [DataMember]
        public double LastPositionLongitude
        {
            get { return _lastPositionLongitude; }
            set
            {
                _lastPositionLongitude = value;
                OnPropertyChanged("LastPositionLongitude");
                OnPropertyChanged("LastPosition");
                OnPropertyChanged("LastPositionLocal");
            }
        }

        [DataMember]
        public double LastPositionLatitude
        {
            get { return _lastPositionLatitude; }
            set
            {
                _lastPositionLatitude = value;
                OnPropertyChanged("LastPositionLatitude");
                OnPropertyChanged("LastPosition");
                OnPropertyChanged("LastPositionLocal");
            }
        }

        [DataMember]
        public long? LastPositionID
        {
            get { return _lastPositionID; }
            set
            {
                _lastPositionID = value;
                OnPropertyChanged("LastPositionID");
            }
        }

        [DataMember]
        public DateTime? LastPositionAt
        {
            get { return _lastPositionAt; }
            set
            {
                _lastPositionAt = value;
                OnPropertyChanged("LastPositionAt");
                OnPropertyChanged("LastPositionAtLocal");
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public DateTime? LastPositionAtLocal
        {
            get
            {
                if (_lastPositionAt.HasValue)
                    return _lastPositionAt.Value.ToLocalTime();
                else
                    return null;
            }
            set
            {
                if (value.HasValue)
                    LastPositionAt = value.Value.ToUniversalTime();
                else
                    LastPositionAt = null;
            }
        }

        [DataMember]
        public long? LastPositionBy
        {
            get { return _lastPositionBy; }
            set
            {
                _lastPositionBy = value;
                OnPropertyChanged("LastPositionBy");
            }
        }

        [DataMember]
        public long? LastTimestampID
        {
            get { return _lastTimestampID; }
            set
            {
                _lastTimestampID = value;
                OnPropertyChanged("LastTimestampID");
            }
        }

        /// <summary>
        /// DaysSinceLastTimestamp subtracts this value from DateTime.UtcNow, so it is kept in UTC.
        /// LastTimestampLocal's setter converts its value to UTC before storing it here.
        /// </summary>
        [DataMember]
        public DateTime? LastTimestamp
        {
            get { return _lastTimestamp; }
            set
            {
                _lastTimestamp = value;
                OnPropertyChanged("LastTimestamp");
                OnPropertyChanged("LastTimestampLocal");
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public DateTime? LastTimestampLocal
        {
            get
            {
                if (_lastTimestamp.HasValue)
                    return _lastTimestamp.Value.ToLocalTime();
                else
                    return null;
            }
            set
            {
                if (value.HasValue)
                    LastTimestamp = value.Value.ToUniversalTime();
                else
                    LastTimestamp = null;
            }
        }

        [DataMember]
        public long? LastTimestampBy
        {
            get { return _lastTimestampBy; }
            set
            {
                _lastTimestampBy = value;
                OnPropertyChanged("LastTimestampBy");
            }
        }

        [DataMember]
        public ServiceStates ServiceState
        {
            get { return _ServiceState; }
            set
            {
                _ServiceState = value;
                OnPropertyChanged("ServiceState");
            }
        }

        [DataMember]
        public string CostCenter
        {
            get { return _CostCenter; }
            set
            {
                _CostCenter = value;
                OnPropertyChanged("CostCenter");
            }
        }

        /// <summary>
        /// The location the asset goes back to when it is not planned elsewhere.
        /// </summary>
        [DataMember]
        public long? DefaultLocationID
        {
            get { return _defaultLocationID; }
            set
            {
                _defaultLocationID = value;
                OnPropertyChanged("DefaultLocationID");
                OnPropertyChanged("DefaultLocation");
            }
        }

        /// <summary>
        /// Resolved from DefaultLocationID on every read; setting null clears the ID.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public Location DefaultLocation
        {
            // Unlike ParentCategory, nothing is cached: each read asks the helper again. An unset
            // ID or a missing helper gives null.
            get
            {
                if (_defaultLocationID.HasValue && Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetLocation(_defaultLocationID.Value);
                return null;
            }
            // Only the LocationID of the assigned Location is stored; the object itself is not
            // kept.
            set { DefaultLocationID = value == null ? (long?)null : value.LocationID; }
        }

        /// <summary>
        /// Marks rented equipment; RentalPeriodStart and RentalPeriodEnd (UTC) give the rental
        /// period.
        /// </summary>
        [DataMember]
        public bool RentalEquipment
        {
            get { return _rentalEquipment; }
            set
            {
                _rentalEquipment = value;
                OnPropertyChanged("RentalEquipment");
            }
        }

        [DataMember]
        public DateTime? RentalPeriodStart
        {
            get { return _rentalPeriodStart; }
            set
            {
                _rentalPeriodStart = value;
                OnPropertyChanged("RentalPeriodStart");
                OnPropertyChanged("RentalPeriodStartLocal");
            }
        }

        /// <summary>
        /// Uses the same local-to-UTC conversion as the other Local properties. The setter routes
        /// through RentalPeriodStart so that both of its notifications fire.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public DateTime? RentalPeriodStartLocal
        {
            get { return _rentalPeriodStart.HasValue ? _rentalPeriodStart.Value.ToLocalTime() : (DateTime?)null; }
            set { RentalPeriodStart = value.HasValue ? value.Value.ToUniversalTime() : (DateTime?)null; }
        }

        [DataMember]
        public DateTime? RentalPeriodEnd
        {
            get { return _rentalPeriodEnd; }
            set
            {
                _rentalPeriodEnd = value;
                OnPropertyChanged("RentalPeriodEnd");
                OnPropertyChanged("RentalPeriodEndLocal");
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public DateTime? RentalPeriodEndLocal
        {
            get { return _rentalPeriodEnd.HasValue ? _rentalPeriodEnd.Value.ToLocalTime() : (DateTime?)null; }
            set { RentalPeriodEnd = value.HasValue ? value.Value.ToUniversalTime() : (DateTime?)null; }
        }

        /// <summary>
        /// Looks up the user whose ID is in LastTimestampBy on every read, and gives null when the
        /// ID is unset or no helper is available. The LastTimestampBy setter notifies only its own
        /// name, not this property.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public User LastTimestampByUser
        {
            get
            {
                if (_lastTimestampBy.HasValue && Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetUser(_lastTimestampBy.Value);
                else
                    return null;
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public User LastPositionByUser
        {
            get
            {
                if (_lastPositionBy.HasValue && Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetUser(_lastPositionBy.Value);
                else
                    return null;
            }
        }

        /// <summary>
        /// Builds a new Coordinate on every read, passing longitude first. Unlike
        /// LastPositionLocal, it does not check for zero.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public Coordinate LastPosition
        {
            get { return new Coordinate(LastPositionLongitude, LastPositionLatitude); }
        }

        [XmlIgnore, IgnoreDataMember]
        public string LastPositionLocal
        {
            get
            {
                // A zero latitude or longitude counts as having no position, so the result is null
                // rather than formatted text.
                if (LastPositionLatitude == 0 || LastPositionLongitude == 0) return null;
                Coordinate c = new Coordinate(LastPositionLongitude, LastPositionLatitude);
                return c.Str(true);
            }
        }

        [DataMember]
        public List<TrackerAsset> Tracker
        {
            get { return _tracker; }
            set
            {
                _tracker = value;
                // The cached tracker list is dropped, and TrackerIDs and AssignedTrackers are
                // notified, because both are derived from this list.
                _assignedTrackers = null;
                OnPropertyChanged("Tracker");
                OnPropertyChanged("TrackerIDs");
                OnPropertyChanged("AssignedTrackers");
            }
        }

        /// <summary>
        /// Compares id with TrackerAssetID, the ID of the link entry, not with TrackerID, which is
        /// the value TrackerIDs collects. A null list gives false.
        /// </summary>
        public bool HasTracker(long id)
        {
            if (_tracker != null)
                foreach (TrackerAsset ele in _tracker)
                    if (ele.TrackerAssetID == id)
                        return true;

            return false;
        }

        /// <summary>
        /// Rebuilt from scratch on every read. Each entry's TrackerID is looked up through the
        /// helper, and IDs that resolve to null are skipped, so the result can be shorter than
        /// Tracker. The getter returns null, and clears the cached list, when Tracker is null or no
        /// helper is set.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public List<Tracker> AssignedTrackers
        {
            get
            {
                if (_tracker == null || Common.DatabaseHelper == null)
                    _assignedTrackers = null;
                else
                {
                    // Registered once per instance, naming TrackerIDs and AssignedTrackers for
                    // tracker entities. The notifier stays registered until the finalizer releases
                    // it.
                    if (_trackersNotifier == null)
                        _trackersNotifier = Common.DatabaseHelper.RegisterListNotification(this, EntityTypes.etTracker,
                            "TrackerIDs", "AssignedTrackers");
                    _assignedTrackers = new List<Tracker>();
                    foreach (TrackerAsset ta in this.Tracker)
                    {
                        Tracker tracker = Common.DatabaseHelper.GetTracker(ta.TrackerID);
                        if (tracker != null)
                        {
                            _assignedTrackers.Add(tracker);
                        }
                    }

                }

                return _assignedTrackers;
            }
        }

        /// <summary>
        /// Returns a new list on each read, empty rather than null when Tracker is null. It needs
        /// no helper lookup, so it still works when AssignedTrackers returns null.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public List<long> TrackerIDs
        {
            get
            {
                List<long> trackerids = new List<long>();

                if (this.Tracker != null)
                {
                    foreach (TrackerAsset trackerAsset in this.Tracker)
                    {
                        trackerids.Add(trackerAsset.TrackerID);
                    }
                }

                return trackerids;
            }
        }

        /// <summary>
        /// Keeps the assigned trackers for which IsQRTracker is true. AssignedTrackers is read once
        /// for the null check and again for the loop, and each read rebuilds it through the helper.
        /// The result is an empty list, never null.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public List<Tracker> AssignedQRTrackers
        {
            get
            {
                List<Tracker> list = new List<Tracker>();

                if (AssignedTrackers == null)
                    return list;

                foreach (Tracker track in AssignedTrackers)
                {
                    if (track != null)
                    {
                        if (track.IsQRTracker())
                        {
                            list.Add(track);
                        }
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Same rules as AssignedQRTrackers, but keeps the trackers for which IsQRTracker is false.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public List<Tracker> AssignedNonQRTrackers
        {
            get
            {
                List<Tracker> list = new List<Tracker>();

                if (AssignedTrackers == null)
                    return list;

                foreach (Tracker track in AssignedTrackers)
                {
                    if (track != null)
                    {
                        if (!track.IsQRTracker())
                        {
                            list.Add(track);
                        }
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Joins the TrackerIdentifier of each QR tracker with ", " in list order. Example:
        /// identifiers A and B give "A, B". The result is null, not an empty string, when there are
        /// none or AssignedTrackers is null.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public string AssignedQRTrackerString
        {
            get
            {
                string str = null;

                if (AssignedTrackers == null)
                    return null;

                foreach (Tracker track in AssignedTrackers)
                {
                    if (track != null)
                    {
                        if (track.IsQRTracker())
                        {
                            if (str == null)
                            {
                                str = track.TrackerIdentifier;
                            }
                            else
                                str += ", " + track.TrackerIdentifier;
                        }
                    }
                }

                return str;
            }
        }

        /// <summary>
        /// Stops at the first QR tracker found. Gives false when there are none or there is no
        /// tracker list.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public bool HasAssignedQRTracker
        {
            get
            {
                if (AssignedTrackers == null)
                    return false;

                foreach (Tracker track in AssignedTrackers)
                {
                    if (track != null)
                    {
                        if (track.IsQRTracker())
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Joins the identifiers of non-QR trackers the same way as AssignedQRTrackerString, with
        /// the same null result when nothing matches.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public string AssignedNonQRTrackerString
        {
            get
            {
                string str = null;

                if (AssignedTrackers == null)
                    return null;

                foreach (Tracker track in AssignedTrackers)
                {
                    if (track != null)
                    {
                        if (!track.IsQRTracker())
                        {
                            if (str == null)
                            {
                                str = track.TrackerIdentifier;
                            }
                            else
                                str += ", " + track.TrackerIdentifier;
                        }
                    }
                }

                return str;
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public bool HasAssignedNonQRTracker
        {
            get
            {
                if (AssignedTrackers == null)
                    return false;

                foreach (Tracker track in AssignedTrackers)
                {
                    if (track != null)
                    {
                        if (!track.IsQRTracker())
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Resolves the type from AssetTypeID on every read, without caching. The first read that
        /// reaches the helper registers a notifier for asset type entities that names AssetTypeID
        /// and AssetType.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public AssetType AssetType
        {
            get
            {
                if (!_assetTypeID.HasValue || Common.DatabaseHelper == null)
                    return null;
                if (_assetTypeNotifier == null)
                    _assetTypeNotifier = Common.DatabaseHelper.RegisterNotification(this, EntityTypes.etAssetType,
                        "AssetTypeID", "AssetType");
                return Common.DatabaseHelper.GetAssetType(_assetTypeID.Value);
            }
            set
            {
                if ((_assetTypeNotifier != null) && (_assetTypeNotifier.InCacheUpdate))
                {
                    // don't update the reference id on cache updates
                    return;
                }
                // Outside a cache update, the value's AssetTypeID, or null, is stored through
                // AssetTypeID, so both change notifications fire.
                if (value == null)
                    AssetTypeID = null;
                else
                    AssetTypeID = value.AssetTypeID;
            }
        }

        /// <summary>
        /// Stored independently of AssetTypeID; it is never resolved or notified here.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public AssetType ReportAssetType { get; set; }

        /// <summary>
        /// True only for an entry with this LocationID and a positive Amount; null entries are
        /// skipped. Unlike HasLocation, an entry with an amount of zero does not count.
        /// </summary>
        public bool IsOnLocation(long locationid)
        {
            foreach (AssetLocations al in _assetLocations)
            {
                if (al != null)
                {
                    if (al.LocationID == locationid && al.Amount > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        [XmlIgnore, IgnoreDataMember]
        public Location Location
        {
            get
            {
                // Defined only when there is exactly one location entry. Zero or several entries,
                // or a null list, give null.
                if (_assetLocations != null && _assetLocations.Count == 1)
                    return _assetLocations[0].Location;
                else
                    return null;
            }
            set
            {
                // setting is only allowed if we have single asset
                if (Amount != 1)
                    return;

                // Example: with Amount 1 and an empty list, assigning a location first adds an
                // entry carrying this AssetID and Amount 1, and the Count == 1 branch below then
                // fills in its LocationID. Assigning null when there is one entry clears the list.
                // With two or more entries nothing changes.
                if (_assetLocations == null)
                    _assetLocations = new List<AssetLocations>();
                if (_assetLocations.Count == 0)
                {
                    // no location entity, so insert it
                    // but only if the user wants a real location id
                    if (value != null)
                    {
                        _assetLocations.Add(new AssetLocations() { AssetID = this.AssetID, Amount = 1 });
                    }
                }

                // Location is notified only in the update branch, while Locations is notified on
                // every path that gets past the Amount check.
                if (_assetLocations.Count == 1 && value == null)
                {
                    // remove location entity	
                    _assetLocations.Clear();
                }
                else if (_assetLocations.Count == 1)
                {
                    // only if we don't delete the entity
                    _assetLocations[0].LocationID = value.LocationID;
                    // update only if we have a valid assetlocation
                    OnPropertyChanged("Location");
                }
                OnPropertyChanged("Locations");
            }
        }

        [DataMember]
        public List<AssetLocations> Locations
        {
            get { return _assetLocations; }
            set
            {
                // Replacing the list also notifies Location, because its single-entry result
                // depends on the new list.
                _assetLocations = value;
                OnPropertyChanged("Locations");
                OnPropertyChanged("Location");
            }
        }

        /// <summary>
        /// Matches on LocationID regardless of Amount. A null list gives false.
        /// </summary>
        public bool HasLocation(long id)
        {
            if (_assetLocations != null)
                foreach (AssetLocations ele in _assetLocations)
                    if (ele.LocationID == id)
                        return true;

            return false;
        }

        [DataMember]
        public List<AssetCosts> AssetCosts
        {
            get { return _assetCosts; }
            set
            {
                _assetCosts = value;
                OnPropertyChanged("AssetCosts");
            }
        }

        /// <summary>
        /// Matches on AssetCostsID. A null list gives false.
        /// </summary>
        public bool HasCosts(long id)
        {
            if (_assetCosts != null)
                foreach (AssetCosts ele in _assetCosts)
                    if (ele.AssetCostsID == id)
                        return true;

            return false;
        }

        /// <summary>
        /// Keeps at most one cost per exact Date value. An entry whose Date equals cost.Date is
        /// replaced in place and the method returns; otherwise the cost is appended. A null cost is
        /// ignored. Example: adding a cost with the same Date as the second entry overwrites that
        /// entry and leaves the count unchanged.
        /// </summary>
        public void AddCosts(AssetCosts cost)
        {
            if (cost == null)
                return;

            for (int i = 0; i < AssetCosts.Count; i++)
            {
                if (AssetCosts[i].Date == cost.Date)
                {
                    AssetCosts[i] = cost;
                    return;
                }
            }
            AssetCosts.Add(cost);
        }

        /// <summary>
        /// Selection state that is not serialized, though the copy constructor does copy it.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public TimeLineSpanList SpanList { get; set; }

        [XmlIgnore, IgnoreDataMember]
        public ObservableCollection<TrackerTimestamp> Timestamps
        {
            get { return _Timestamps; }
            set
            {
                _Timestamps = value;
                OnPropertyChanged("Timestamps");
                OnPropertyChanged("LastTrackerTimestamp");
            }
        }

        /// <summary>
        /// Scans linearly for the greatest Timestamp, so the order of the collection does not
        /// matter. On a tie the earlier item is kept, and a null or empty collection gives null.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public TrackerTimestamp LastTrackerTimestamp
        {
            get
            {
                if (_Timestamps == null || _Timestamps.Count == 0)
                    return null;
                TrackerTimestamp last = _Timestamps[0];
                foreach (TrackerTimestamp ts in _Timestamps)
                    if (ts.Timestamp > last.Timestamp)
                        last = ts;
                return last;
            }
        }

        /// <summary>
        /// Gives ", " plus Identifier, ready to append to other text, or an empty string when
        /// Identifier is null or empty. Example: Identifier X gives ", X".
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public string AttachedSerial
        {
            get
            {
                if (Identifier == null)
                    return "";
                if (Identifier.Length > 0)
                    return ", " + Identifier;
                return "";
            }
        }
        /// <summary>
        /// Always false. The setter discards its value and raises no notification, so writes to it
        /// have no effect; IsExpandedLocal behaves the same way.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public bool IsExpanded
        {
            get { return false; }
            set { }
        }

        [XmlIgnore, IgnoreDataMember]
        public bool IsExpandedLocal
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Days elapsed since LastTimestamp, measured against DateTime.UtcNow and rounded to three
        /// decimals; -1 means there is no timestamp. Example: a timestamp 36 hours old gives 1.5. A
        /// timestamp in the future gives a negative value.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public double DaysSinceLastTimestamp
        {
            get
            {
                if (!LastTimestamp.HasValue)
                    return -1;

                return Math.Round((DateTime.UtcNow - LastTimestamp.Value).TotalDays, 3);
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public Category ParentCategory
        {
            // Fetches the category only when nothing is cached or the cached CategoryID differs
            // from _categoryID, so a changed CategoryID leads to a new lookup on the next read.
            // ClearParentCategory also forces one. The CategoryID setter does not notify
            // ParentCategory.
            get
            {
                if (_categoryID != null && Common.DatabaseHelper != null)
                {
                    if (_parentCategory == null || _parentCategory.CategoryID != _categoryID)
                        _parentCategory = Common.DatabaseHelper.GetCategory((long)_categoryID);
                    return _parentCategory;
                }
                else
                    return null;
            }
            set
            {
                if (value == null)
                    CategoryID = null;
                else
                    CategoryID = value.CategoryID;
            }
        }

        /// <summary>
        /// Joins the distinct tracker type names of the assigned trackers in first-seen order,
        /// removing duplicates by TrackerTypeID and skipping trackers without a type. Example:
        /// types with IDs 2, 5 and 2 give two names. The result is null when nothing qualifies.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public string AssignedTrackerTypesString
        {
            get
            {
                string str = null;
                HashSet<long> set = new HashSet<long>();
                if (AssignedTrackers == null)
                    return null;

                foreach (Tracker track in AssignedTrackers)
                {
                    if (track != null)
                    {
                        if (track.TrackerType != null)
                        {
                            long id = track.TrackerType.TrackerTypeID;

                            if (!set.Contains(id))
                            {
                                set.Add(id);
                                if (str == null)
                                {
                                    str = track.TrackerType.Name;
                                }
                                else
                                    str += ", " + track.TrackerType.Name;
                            }
                        }
                    }
                }

                return str;
            }
        }

        /// <summary>
        /// Chooses the cost with the latest Date that is not after DateTime.UtcNow, so future-dated
        /// costs are ignored until their date passes. Example: costs dated last month, last week
        /// and next week give last week's cost. On equal dates the earlier entry wins because the
        /// comparison is strict.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public AssetCosts CurrentCost
        {
            get
            {
                // get the latest cost from the list
                if (this.AssetCosts == null)
                {
                    return null;
                }

                if (this.AssetCosts.Count == 0)
                {
                    return null;
                }

                AssetCosts latest = null;

                foreach (AssetCosts cost in this.AssetCosts)
                {
                    // Dates are compared with UtcNow, so cost dates are treated as UTC.
                    // CurrentCostStartDateLocal shows the chosen cost's DateLocal instead.
                    if (cost.Date <= DateTime.UtcNow)
                    {
                        if (latest == null || latest.Date < cost.Date)
                        {
                            latest = cost;
                        }
                    }


                }

                if (latest == null)
                    return null;
                else
                    return latest;
            }
        }

        /// <summary>
        /// Gives 0 when no cost applies yet, whereas CurrentCostType and CurrentCostStartDateLocal
        /// give null in that case. Each of these three getters runs the CurrentCost scan again.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public double CurrentCostPerHour
        {
            get
            {
                AssetCosts cost = this.CurrentCost;

                if (cost == null)
                    return 0;
                else
                    return cost.CostPerHour;
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public CalculationMethods? CurrentCostType
        {
            get
            {
                AssetCosts cost = this.CurrentCost;

                if (cost == null)
                    return null;
                else
                    return cost.CalculationMethod;
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public DateTime? CurrentCostStartDateLocal
        {
            get
            {
                AssetCosts cost = this.CurrentCost;

                if (cost == null)
                    return null;
                else
                    return cost.DateLocal;
            }
        }

        /// <summary>
        /// Drops the cached category so the next ParentCategory read fetches it again. It is
        /// internal, so only code in this assembly can call it.
        /// </summary>
        internal void ClearParentCategory()
        {
            _parentCategory = null;
        }

        /// <summary>
        /// A plain stored value with a change notification. Nothing in this class computes or
        /// copies it.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public double? DistanceToTargetLocation
        {
            get
            {
                return _distanceToTargetLocation;
            }

            set
            {
                _distanceToTargetLocation = value;
                OnPropertyChanged("DistanceToTargetLocation");
            }
        }

        /// <summary>
        /// Asks the helper on every read. The setter ignores its value and only raises the change
        /// notification, so assigning anything makes bindings read the current availability again.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public AssetAvailability CurrentAvailability
        {
            get
            {
                if (Common.DatabaseHelper != null)
                {
                    return Common.DatabaseHelper.GetCurrentAvailability(this.AssetID);
                }
                else
                {
                    return null;
                }
            }
            set
            {
                OnPropertyChanged("CurrentAvailability");
            }
        }

        /// <summary>
        /// True when the helper returns an availability for this AssetID, and false when it returns
        /// null or there is no helper. Nothing notifies this property, including the
        /// CurrentAvailability setter.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public bool CurrentAvailable
        {
            get
            {
                if (Common.DatabaseHelper != null)
                {
                    return Common.DatabaseHelper.GetCurrentAvailability(this.AssetID) != null;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
