/*
 * Holds one tracker record: its id, identifier, type id, name, last report time and battery level,
 * plus the list of TrackerAsset links to assets. Each public setter raises a property-change
 * notification through the base class, and the table name, column list and primary key are handed
 * to EntityBase through the overrides. TrackerType and AssignedAssets are not stored; they are
 * looked up through Common.DatabaseHelper, with the asset lookup cached in _assignedAssets until
 * the links change. Two trackers are equal by id once the id is positive, and otherwise only when
 * they are the same object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContractAttribute]
    public class Tracker : EntityBase
    {
        private long _trackerID;
        private string _trackerIdentifier;
        private long? _trackerTypeID;
        private string _name;
        private DateTime? _lastTimestamp;
        private double? _batteryLevel;
        private List<TrackerAsset> _assets;
        /// <summary>
        /// Cache of the Asset objects behind _assets, in the same order; null means it has not been
        /// built yet.
        /// </summary>
        private List<Asset> _assignedAssets;

        public Tracker() : base()
        {
            _assets = new List<TrackerAsset>();
            // Left null so the first read of AssignedAssets fills it from the links.
            _assignedAssets = null;
        }

        /// <summary>
        /// Deep-copies the links by building a new TrackerAsset for each entry, so changing the
        /// copy's list does not touch the source; the asset cache is not copied and is rebuilt on
        /// first read.
        /// </summary>
        public Tracker(Tracker node) : base(node)
        {
            _trackerID = node._trackerID;
            _trackerIdentifier = node._trackerIdentifier;
            _trackerTypeID = node._trackerTypeID;
            _name = node._name;
            _lastTimestamp = node._lastTimestamp;
            _batteryLevel = node._batteryLevel;
            // A null node._assets leaves the copy with an empty list.
            _assets = new List<TrackerAsset>();
            if (node._assets != null)
            {
                foreach (TrackerAsset l in node._assets)
                {
                    _assets.Add(new TrackerAsset(l));
                }
            }
        }

        public override EntityBase Clone()
        {
            return (new Tracker(this));
        }

        ////////////////////////////////////////////////
        // Properties
        public static string TableName = "tracker";
        /// <summary>
        /// Static and shared by every tracker; GetColumns returns this same list object rather than
        /// a copy.
        /// </summary>
        public static List<string> Columns = new List<string> {
            "TrackerID",
            "TrackerIdentifier",
            "TrackerTypeID",
            "Name",
            "LastTimestamp",
            "BatteryLevel",
            "ImportKey",
            "Status",
            "Version",
            "CreatedAt",
            "CreatedBy",
            "DeletedAt",
            "DeletedBy",
            "ModifiedAt",
            "ModifiedBy",
        };

        public static string PrimaryKey = "TrackerID";

        ////////////////////////////////////////////////
        // Implementation
        protected override long GetEntityID()
        {
            return _trackerID;
        }

        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etTracker;
        }

        /// <summary>
        /// Hashes only the id, so all unsaved trackers with id 0 share one hash code while Equals
        /// still tells them apart by reference.
        /// </summary>
        public override int GetHashCode()
        {
            return _trackerID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // only trackers can be equal to a tracker
            if (!(obj is Tracker)) return false;
            return (Equals((Tracker)obj));
        }

        /// <summary>
        /// With id 0 or below only the same instance matches, so two new trackers are never equal;
        /// with id 7 on both sides they are equal whatever their names.
        /// </summary>
        public bool Equals(Tracker other)
        {
            // when the id is not set, check whether it is the same object itself
            if (_trackerID <= 0) return ((Object)this == (Object)other);
            // otherwise id is the key
            return (_trackerID == other._trackerID);
        }

        protected override string GetName()
        {
            return (_name);
        }

        protected override string GetTableName()
        {
            return (TableName);
        }

        protected override List<string> GetColumns()
        {
            return (Columns);
        }

        protected override string GetPrimaryKey()
        {
            return (PrimaryKey);
        }

        ////////////////////////////////////////////////
        // Data access

        [DataMember]
        public long TrackerID
        {
            get { return _trackerID; }
            set
            {
                _trackerID = value;
                OnPropertyChanged("TrackerID");
            }
        }

        [DataMember]
        public string TrackerIdentifier
        {
            get { return _trackerIdentifier; }
            set
            {
                _trackerIdentifier = value;
                OnPropertyChanged("TrackerIdentifier");
            }
        }

        [DataMember]
        public long? TrackerTypeID
        {
            get { return _trackerTypeID; }
            set
            {
                // Notifies only on a real change, and also raises TrackerType because that
                // property is derived from this id.
                if (_trackerTypeID != value)
                {
                    _trackerTypeID = value;
                    OnPropertyChanged("TrackerTypeID");
                    OnPropertyChanged("TrackerType");
                }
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
        public DateTime? LastTimestamp
        {
            get { return _lastTimestamp; }
            set
            {
                _lastTimestamp = value;
                OnPropertyChanged("LastTimestamp");
            }
        }

        /// <summary>
        /// The battery level the tracker last reported; null when it reports none.
        /// </summary>
        [DataMember]
        public double? BatteryLevel
        {
            get { return _batteryLevel; }
            set
            {
                _batteryLevel = value;
                OnPropertyChanged("BatteryLevel");
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public DateTime? LastTimestampLocal
        {
            // The stored value is treated as UTC: reading converts it to local time, and writing
            // converts back and goes through LastTimestamp, so the same notification fires.
            get
            {
                if (_lastTimestamp.HasValue)
                {
                    return _lastTimestamp.Value.ToLocalTime();
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value.HasValue)
                {
                    LastTimestamp = value.Value.ToUniversalTime();
                }
                else
                {
                    LastTimestamp = null;
                }
            }
        }

        [DataMember]
        public List<TrackerAsset> Assets
        {
            get { return _assets; }
            // Clearing the cache here makes the next AssignedAssets read look the assets up again
            // for the new list.
            set
            {
                _assets = value;
                _assignedAssets = null;
                OnPropertyChanged("Assets");
                OnPropertyChanged("AssignedAssets");
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public TrackerType TrackerType
        {
            get
            {
                // Looked up anew on every read; null when no type id is set or no database helper
                // exists.
                if (_trackerTypeID.HasValue && Common.DatabaseHelper != null)
                {
                    return Common.DatabaseHelper.GetTrackerType((long)_trackerTypeID);
                }
                return null;
            }
            // Only the type's id is kept, and the TrackerTypeID setter then raises both
            // notifications.
            set
            {
                if (value == null)
                {
                    TrackerTypeID = null;
                    return;
                }
                if (value != null)
                {
                    TrackerTypeID = value.TrackerTypeID;
                }
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public List<Asset> AssignedAssets
        {
            get
            {
                // Rebuilds when there is no cache or the counts differ, e.g. 3 links against 2
                // cached assets gives 3 fresh lookups; a list edited in place without a count
                // change is not looked up again unless Assets is set.
                if (_assignedAssets == null || (_assets != null && _assets.Count != _assignedAssets.Count))
                {
                    if (_assets != null && Common.DatabaseHelper != null)
                    {
                        if (_assignedAssets == null)
                        {
                            _assignedAssets = new List<Asset>();
                        }
                        _assignedAssets.Clear();
                        foreach (TrackerAsset ta in _assets)
                        {
                            // Whatever GetAsset returns is added as is, one entry per link.
                            _assignedAssets.Add(Common.DatabaseHelper.GetAsset(ta.AssetID));
                        }
                    }
                    else
                    {
                        // Without links or a database helper the getter returns null rather than
                        // an empty list.
                        _assignedAssets = null;
                    }
                }
                return _assignedAssets;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public bool IsPassive
        {
            // A tracker with no resolvable type counts as not passive.
            get
            {
                if (this.TrackerType == null)
                {
                    return false;
                }
                else
                {
                    return(this.TrackerType.IsPassive);
                }
            }
        }

        /// <summary>
        /// checks whether this tracker is a QR code tracker
        /// </summary>
        /// <returns>true is it is a QR code tracker</returns>
        public bool IsQRTracker()
        {
            if (this.TrackerType == null)
            {
                return false;
            }
            else
            {
                if (this.TrackerType.Type == null )
                {
                    return false;
                }

                // Case-insensitive substring test, so a type named "QR-Code" or "PassiveQr" both
                // count.
                if (this.TrackerType.Type.ToLower().Contains("qr"))
                {
                    return (true);
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
