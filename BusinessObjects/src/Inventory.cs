/*
 * Models a stocktaking as a bindable entity that owns three child lists: the items to count, the
 * tracker types and the users or groups. Setters store the field or the whole list and announce
 * the property, and the date setters also name their local twins. Items sit in an
 * ObservableCollection, so adds and removes raise that collection's own events, while the two
 * plain lists raise nothing when they change. The copy constructor copies each child, the static
 * table data reach the shared base through the Get overrides, and equality follows the ID once it
 * is positive.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// A stocktaking from StartDate to EndDate (UTC). Items are the assets to be counted, with the
    /// scans reported for them; TrackerTypes are the tracker types whose scans count, and Users
    /// the users or user groups doing the count.
    /// </summary>
    [DataContract]
    public class Inventory : EntityBase
    {
        private long _inventoryID;
        private string _name;
        private DateTime _startDate;
        /// <summary>
        /// Both dates are UTC, and the Local properties convert on every access; for example, 23:30
        /// UTC shows as 00:30 of the next day in a UTC+1 zone.
        /// </summary>
        private DateTime _endDate;
        private ObservableCollection<InventoryItem> _items;
        private List<InventoryTrackerType> _trackerTypes;
        private List<InventoryUser> _users;

        /// <summary>
        /// Starts with empty lists so callers can add at once; DataContractSerializer does not run
        /// constructors, so a deserialized Inventory may still hold null lists.
        /// </summary>
        public Inventory()
        {
            _items = new ObservableCollection<InventoryItem>();
            _trackerTypes = new List<InventoryTrackerType>();
            _users = new List<InventoryUser>();
        }

        /// <summary>
        /// Items, tracker types and users are copied one by one.
        /// </summary>
        public Inventory(Inventory i) : base(i)
        {
            _inventoryID = i._inventoryID;
            _name = i._name;
            _startDate = i._startDate;
            _endDate = i._endDate;
            // Fresh lists holding new child objects mean that adding, removing or replacing
            // entries in the clone leaves the source's lists untouched.
            _items = new ObservableCollection<InventoryItem>();
            // Guards against null lists, which both the setters and deserialization allow; in that
            // case the copy gets an empty list, never null.
            if (i._items != null)
                foreach (InventoryItem item in i._items)
                    _items.Add(new InventoryItem(item));
            _trackerTypes = new List<InventoryTrackerType>();
            if (i._trackerTypes != null)
                foreach (InventoryTrackerType t in i._trackerTypes)
                    _trackerTypes.Add(new InventoryTrackerType(t));
            _users = new List<InventoryUser>();
            if (i._users != null)
                foreach (InventoryUser u in i._users)
                    _users.Add(new InventoryUser(u));
        }

        public override EntityBase Clone()
        {
            return new Inventory(this);
        }

        #region Database

        public static string TableName = "inventory";

        /// <summary>
        /// Only the inventory row itself is listed; items, tracker types and users are not columns
        /// of this table.
        /// </summary>
        public static List<string> Columns = new List<string> {
            "InventoryID",
            "Name",
            "StartDate",
            "EndDate",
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

        public static string PrimaryKey = "InventoryID";

        #endregion

        #region Properties

        [DataMember]
        public long InventoryID
        {
            get { return _inventoryID; }
            set
            {
                _inventoryID = value;
                OnPropertyChanged("InventoryID");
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
        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                _startDate = value;
                OnPropertyChanged("StartDate");
                OnPropertyChanged("StartDateLocal");
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public DateTime StartDateLocal
        {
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

        [XmlIgnore, IgnoreDataMember]
        public DateTime EndDateLocal
        {
            get { return _endDate.ToLocalTime(); }
            set { EndDate = value.ToUniversalTime(); }
        }

        [DataMember]
        public ObservableCollection<InventoryItem> Items
        {
            get { return _items; }
            set
            {
                // Replacing the whole collection is announced as Items; changes inside the
                // collection are not announced by this class.
                _items = value;
                OnPropertyChanged("Items");
            }
        }

        [DataMember]
        public List<InventoryTrackerType> TrackerTypes
        {
            get { return _trackerTypes; }
            set
            {
                // A plain List: adding or removing a tracker type raises no notice, and only
                // replacing the list through this setter announces anything.
                _trackerTypes = value;
                OnPropertyChanged("TrackerTypes");
            }
        }

        [DataMember]
        public List<InventoryUser> Users
        {
            get { return _users; }
            set
            {
                _users = value;
                OnPropertyChanged("Users");
            }
        }

        #endregion

        #region Overrides

        protected override long GetEntityID()
        {
            return _inventoryID;
        }

        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etInventory;
        }

        protected override string GetName()
        {
            return _name;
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
            return _inventoryID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Inventory)) return false;
            return Equals((Inventory)obj);
        }

        public bool Equals(Inventory other)
        {
            // Example: a new, unsaved inventory equals only itself, while two objects loaded for
            // ID 12 are equal even if their item lists differ.
            if (_inventoryID <= 0)
                return ReferenceEquals(this, other);
            return _inventoryID == other._inventoryID;
        }

        #endregion
    }

    /// <summary>
    /// A tracker type whose scans count for an inventory.
    /// </summary>
    [DataContract]
    public class InventoryTrackerType
    {
        public InventoryTrackerType()
        {
        }

        public InventoryTrackerType(InventoryTrackerType t)
        {
            TrackerTypeID = t.TrackerTypeID;
        }

        [DataMember]
        public long TrackerTypeID { get; set; }
    }

    /// <summary>
    /// A user or user group (EntityTypeEnum etUser or etUserGroup) taking part in an inventory.
    /// </summary>
    [DataContract]
    public class InventoryUser
    {
        public InventoryUser()
        {
        }

        /// <summary>
        /// Copies both fields; Entity is not stored, so the copy looks it up again on each read.
        /// </summary>
        public InventoryUser(InventoryUser u)
        {
            EntityType = u.EntityType;
            EntityID = u.EntityID;
        }

        [DataMember]
        public int EntityType { get; set; }

        [XmlIgnore, IgnoreDataMember]
        public EntityTypes EntityTypeEnum
        {
            // A plain cast in both directions: any int is accepted, and a value outside the enum
            // simply shows up as that number.
            get { return (EntityTypes)EntityType; }
            set { EntityType = (int)value; }
        }

        [DataMember]
        public long EntityID { get; set; }

        /// <summary>
        /// Looked up on every read; null without a database helper or for an unknown entity.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public EntityBase Entity
        {
            get
            {
                if (Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetEntity(EntityTypeEnum, EntityID);
                return null;
            }
        }
    }
}
