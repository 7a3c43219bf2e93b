/*
 * Describes one line of a delivery: how many units of which asset, optionally linked to the order
 * item it came from, with who ordered it and when. The parent delivery, the asset and the order
 * item are kept as IDs and loaded on demand through Common.DatabaseHelper; only the IDs are
 * serialized and persisted. Setters raise OnPropertyChanged, and equality and hashing follow
 * DeliveryItemID the same way Delivery does.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// Über die DeliveryItems kann der Inhalt einer Lieferung bestimmt werden.
    /// </summary>
    [DataContract]
    public class DeliveryItem : EntityBase
    {
        /// <summary>
        /// Persistence metadata returned by the GetTableName, GetColumns and GetPrimaryKey
        /// overrides.
        /// </summary>
        public static string TableName = "deliveryitem";

        public static List<string> Columns = new List<string>() {
            "DeliveryItemID",
            "DeliveryID",
            "Amount",
            "ItemID",
            "RefOrderItemID",
            "Comment",
            "OrderedBy",
            "OrderedAt",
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

        public static string PrimaryKey = "DeliveryItemID";

        private Int64 _deliveryItemID;
        private Int64 _deliveryID;
        /// <summary>
        /// Together with _item and _refOrderItem, a cache filled by a read-only getter; these
        /// caches are neither serialized nor copied.
        /// </summary>
        private Delivery _delivery;
        private Int32 _amount;
        private Int64?   _itemID;
         private Asset _item;
        private Int64?   _refOrderItemID;
        private OrderItem _refOrderItem;
        private string _comment;
        private Int64? _orderedBy;
        private DateTime? _orderedAt;

	    /// <summary>
	    /// Amount starts at 1, so a new item stands for one unit unless set otherwise.
	    /// </summary>
	    public DeliveryItem() 
        { 
            this._comment = "";
            this._amount = 1;
        }

	    /// <summary>
	    /// Copies IDs and plain values only; the cached related objects stay null and are loaded
	    /// again on first access.
	    /// </summary>
	    public DeliveryItem(DeliveryItem d) : base(d)
        {
            this._deliveryItemID    = d._deliveryItemID;
            this._deliveryID        = d._deliveryID;
            this._amount            = d._amount;
            this._itemID            = d._itemID;
            this._refOrderItemID    = d._refOrderItemID;
            this._comment           = d._comment;
            this._orderedBy         = d._orderedBy;
            this._orderedAt         = d._orderedAt;
        }

        public override EntityBase Clone() { return new DeliveryItem(this); }

        protected override Int64 GetEntityID()        { return this._deliveryItemID;          }
        protected override EntityTypes GetEntityType()  { return EntityTypes.etDeliveryItem;    }

        /// <summary>
        /// Hash and equality use DeliveryItemID, as in Delivery: items with the same positive ID
        /// are equal, items with ID 0 or below only by ==.
        /// </summary>
        public override int GetHashCode()
        {
            return this._deliveryItemID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is DeliveryItem))
            {
                return false;
            }

            return Equals((DeliveryItem) obj);
        }

        public bool Equals(DeliveryItem other)
        {
            if (this._deliveryItemID > 0)
            {
                return (this._deliveryItemID == other._deliveryItemID);
            }
            else
            {
                return (this == other);
            }
        }

        /// <summary>
        /// Items carry no name of their own, so the base type gets an empty string.
        /// </summary>
        protected override string GetName() { return ""; }

        protected override string GetTableName()    { return DeliveryItem.TableName;    }
        protected override List<string> GetColumns()  { return DeliveryItem.Columns;      }
        protected override string GetPrimaryKey()   { return DeliveryItem.PrimaryKey; }

        [DataMember]
        public Int64 DeliveryItemID
        {
            get { return this._deliveryItemID; }
            set
            {
                this._deliveryItemID = value;
                this.OnPropertyChanged("DeliveryItemID");
            }
        }

        [DataMember]
        public Int64 DeliveryID
        {
            get { return this._deliveryID; }
            set
            {
                this._deliveryID = value;
                this.OnPropertyChanged("DeliveryID");
            }
        }
        [XmlIgnore]
        [IgnoreDataMember]
        public Delivery Delivery
        {
            // Loads the parent on first access and then keeps it; while no DatabaseHelper is set
            // or the lookup returns null, it returns null and tries again on the next read.
            get
            {
                if ((this._delivery == null) && (Common.DatabaseHelper != null))
                {
                    this._delivery = Common.DatabaseHelper.GetDelivery(this._deliveryID);
                }

                return this._delivery;
            }
        }

        [DataMember]
        /// <summary>
        /// gibt an, wieviele Einheiten des Items bei der Lieferung mitgeführt oder transportiert werden
        /// (ganzzahlig)
        /// </summary>
        public Int32 Amount
        {
            get { return this._amount; }
            set
            {
                this._amount = value;
                this.OnPropertyChanged("Amount");
            }
        }

        [DataMember]
        public Int64? ItemID
        {
            get { return this._itemID; }
            set
            {
                this._itemID = value;
                this.OnPropertyChanged("ItemID");
            }
        }
        [XmlIgnore]
        [IgnoreDataMember]
        public Asset Item
        {
            // Reloads when ItemID no longer matches the cached asset's AssetID, e.g. after ItemID
            // changes from 3 to 8; returns null for no ItemID or no DatabaseHelper. It is
            // read-only, so the asset is changed by setting ItemID.
            get
            {
                if ((this._itemID != null) && (Common.DatabaseHelper != null))
                {
                    if ((this._item == null) || (this._item.AssetID != this._itemID))
                    {
                        this._item = Common.DatabaseHelper.GetAsset(this._itemID.Value);
                    }

                    return this._item;
                }
                else
                {
                    return null;
                }
            }
        }

        [DataMember]
        public Int64? RefOrderItemID
        {
            get { return this._refOrderItemID; }
            set
            {
                this._refOrderItemID = value;
                this.OnPropertyChanged("RefOrderItemID");
            }
        }
        [XmlIgnore]
        [IgnoreDataMember]
        public OrderItem RefOrderItem
        {
            // Same lazy, ID-checked loading as Item, through GetOrderItem and OrderItemID.
            get
            {
                if ((this._refOrderItemID != null) && (Common.DatabaseHelper != null))
                {
                    if ((this._refOrderItem == null) || (this._refOrderItem.OrderItemID != this._refOrderItemID))
                    {
                        this._refOrderItem = Common.DatabaseHelper.GetOrderItem(this._refOrderItemID.Value);
                    }

                    return this._refOrderItem;
                }
                else
                {
                    return null;
                }
            }
        }

        [DataMember]
        public string Comment
        {
            get { return this._comment; }
            set
            {
                this._comment = value;
                this.OnPropertyChanged("Comment");
            }
        }

        /// <summary>
        /// ID of the user who ordered the item, and when (UTC).
        /// </summary>
        [DataMember]
        public Int64? OrderedBy
        {
            get { return this._orderedBy; }
            set
            {
                this._orderedBy = value;
                this.OnPropertyChanged("OrderedBy");
            }
        }

        [DataMember]
        public DateTime? OrderedAt
        {
            get { return this._orderedAt; }
            set
            {
                this._orderedAt = value;
                this.OnPropertyChanged("OrderedAt");
                this.OnPropertyChanged("OrderedAtLocal");
            }
        }

        /// <summary>
        /// Local view of the UTC OrderedAt; setting it converts back and goes through OrderedAt, so
        /// both change events fire, and null stays null.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public DateTime? OrderedAtLocal
        {
            get { return this._orderedAt.HasValue ? this._orderedAt.Value.ToLocalTime() : (DateTime?)null; }
            set { OrderedAt = value.HasValue ? value.Value.ToUniversalTime() : (DateTime?)null; }
        }
    }
}
