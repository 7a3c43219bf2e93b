/*
 * Holds one inventory line for an asset: the amount reported, the manual-entry and checked flags,
 * and the tracker timestamps behind it, along with a static table description (TableName, Columns,
 * PrimaryKey) that the EntityBase overrides hand back. Every setter stores its field and then
 * raises a change notification. The AssetID setter also announces Asset, whose getter looks the
 * asset up through Common.DatabaseHelper on each read instead of keeping it. Identity rests on
 * InventoryItemID once it is positive, and on the instance itself before that.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// One asset of an inventory: the scans reported for it (Timestamps), the amount they report,
    /// whether it was entered by hand, and whether it has been checked.
    /// </summary>
    [DataContract]
    public class InventoryItem : EntityBase
    {
        /// <summary>
        /// Primary key; a value of 0 or below makes Equals fall back to instance identity.
        /// </summary>
        private long _inventoryItemID;
        private long _inventoryID;
        private long _assetID;
        private int _reportedAmount;
        private bool _isManualEntry;
        private bool _isChecked;
        private List<TrackerTimestamp> _timestamps;

        public InventoryItem()
        {
            // Starts with an empty list so Timestamps is not null on a new item, though the setter
            // can still store null.
            _timestamps = new List<TrackerTimestamp>();
        }

        public InventoryItem(InventoryItem i) : base(i)
        {
            _inventoryItemID = i._inventoryItemID;
            _inventoryID = i._inventoryID;
            _assetID = i._assetID;
            _reportedAmount = i._reportedAmount;
            _isManualEntry = i._isManualEntry;
            _isChecked = i._isChecked;
            // The copy gets its own list, so adding or removing timestamps on one item leaves the
            // other's list as it was; a null source list becomes an empty one.
            _timestamps = i._timestamps != null ? new List<TrackerTimestamp>(i._timestamps) : new List<TrackerTimestamp>();
        }

        public override EntityBase Clone()
        {
            return new InventoryItem(this);
        }

        #region Database

        public static string TableName = "inventoryitem";

        /// <summary>
        /// The first six names match the fields declared here; GetColumns returns this same list
        /// instance rather than a copy.
        /// </summary>
        public static List<string> Columns = new List<string> {
            "InventoryItemID",
            "InventoryID",
            "AssetID",
            "ReportedAmount",
            "IsManualEntry",
            "IsChecked",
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

        public static string PrimaryKey = "InventoryItemID";

        #endregion

        #region Properties

        [DataMember]
        public long InventoryItemID
        {
            get { return _inventoryItemID; }
            set
            {
                _inventoryItemID = value;
                OnPropertyChanged("InventoryItemID");
            }
        }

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
        public long AssetID
        {
            get { return _assetID; }
            set
            {
                _assetID = value;
                OnPropertyChanged("AssetID");
                // Asset is derived from _assetID, so bindings to it are told to read it again.
                OnPropertyChanged("Asset");
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public Asset Asset
        {
            get
            {
                // Resolved on every read: with no helper set the item has no asset, otherwise the
                // result is whatever GetAsset returns for the current ID.
                if (Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetAsset(_assetID);
                return null;
            }
        }

        [DataMember]
        public int ReportedAmount
        {
            get { return _reportedAmount; }
            set
            {
                _reportedAmount = value;
                OnPropertyChanged("ReportedAmount");
            }
        }

        [DataMember]
        public bool IsManualEntry
        {
            get { return _isManualEntry; }
            set
            {
                _isManualEntry = value;
                OnPropertyChanged("IsManualEntry");
            }
        }

        [DataMember]
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// The scans of the asset within the inventory's period.
        /// </summary>
        [DataMember]
        public List<TrackerTimestamp> Timestamps
        {
            get { return _timestamps; }
            set
            {
                _timestamps = value;
                OnPropertyChanged("Timestamps");
            }
        }

        #endregion

        #region Overrides

        protected override long GetEntityID()
        {
            return _inventoryItemID;
        }

        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etInventoryItem;
        }

        protected override string GetName()
        {
            Asset a = Asset;
            // Falls back to an empty string when no asset resolves, so this name is never null.
            return a != null ? a.EntityName : "";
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
            // Hash and Equals both rest on the ID: all items with ID 0 share hash 0, yet each is
            // equal only to itself.
            return _inventoryItemID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is InventoryItem)) return false;
            return Equals((InventoryItem)obj);
        }

        public bool Equals(InventoryItem other)
        {
            // Example: two distinct items with ID 0 are not equal unless they are the same
            // instance, while two separate objects that both carry ID 42 are equal.
            if (_inventoryItemID <= 0)
                return ReferenceEquals(this, other);
            return _inventoryItemID == other._inventoryItemID;
        }

        #endregion
    }
}
