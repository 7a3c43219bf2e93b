/*
 * Models one line item of an order as a data-contract entity mapped to the "orderitem" table,
 * whose name, column list and key column are returned to EntityBase through the protected
 * overrides. Persisted values sit in private fields behind [DataMember] properties whose setters
 * raise OnPropertyChanged for themselves and for every derived property that depends on them.
 * Navigation properties (Order, Item, Asset and the user lookups) are excluded from serialization
 * and are loaded from Common.DatabaseHelper on read; when no helper is set they return null or,
 * for Order, whatever is cached. The Local date properties convert between local and universal
 * time, and the Secured date properties fall back to the owning Order's dates when the item has
 * none of its own.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace ElneRel.SmartDispo.BusinessObjects {
  [DataContract]
  public class OrderItem : EntityBase {
    
    public static string TableName = "orderitem";

    /// <summary>
    /// Lists the persisted column names, including audit columns such as Status, Version and
    /// CreatedAt that have no field in this class; GetColumns returns this same shared list
    /// instance.
    /// </summary>
    public static List<string> Columns = new List<string>() { "OrderItemID", "OrderID", "Position", "ItemID", "ItemType", "AssetID", "SchedulerID", 
                                                              "Amount", "StartDate", "EndDate", "Comment", "ScheduledAt", "CompletedAt", "CancelledAt",
                                                              "ScheduledBy", "CancelledBy", "CompletedBy", "Immutable", "ImportKey", 
                                                              "Status", "Version", "CreatedAt", "CreatedBy", "DeletedAt", "DeletedBy", "ModifiedAt", "ModifiedBy" };

    public static string PrimaryKey = "OrderItemID";
    

    private long _orderItemID;
    private long _orderID;
    /// <summary>
    /// Cached owning order, reloaded by the Order getter whenever its OrderID no longer matches
    /// _orderID.
    /// </summary>
    private Order _order;
    private string _position;
    private long? _itemID;
    private int? _itemType;
    /// <summary>
    /// Cached item entity; the ItemID and ItemType setters clear it so the Item getter loads again
    /// on next read.
    /// </summary>
    private EntityBase _item;
    private long? _assetID;
    /// <summary>
    /// Cached asset, reloaded when its AssetID differs from _assetID.
    /// </summary>
    private Asset _asset;
    private long? _schedulerID;
    private int _amount;
    private DateTime? _startDate;
    private DateTime? _endDate;
    private string _comment;
    private DateTime? _scheduledAt;
    private DateTime? _completedAt;
    private DateTime? _cancelledAt;
    private long? _scheduledBy;
    private long? _cancelledBy;
    private long? _completedBy;
    private bool _immutable;



    /// <summary>
    /// Comment and Position start as empty strings rather than null; _orderItemID stays 0, which
    /// Equals treats as an unsaved item.
    /// </summary>
    public OrderItem() {
      _comment = "";
      _position = "";
    }

    /// <summary>
    /// Copies only the scalar fields, not the cached _order, _item and _asset, so a copy loads its
    /// related entities afresh on first access.
    /// </summary>
    public OrderItem(OrderItem oi) : base(oi) {
      _orderItemID = oi._orderItemID;
      _orderID = oi._orderID;
      _position = oi._position;
      _itemID = oi._itemID;
      _itemType = oi._itemType;
      _assetID = oi._assetID;
      _schedulerID = oi._schedulerID;
      _amount = oi._amount;
      _startDate = oi._startDate;
      _endDate = oi._endDate;
      _comment = oi._comment;
      _scheduledAt = oi._scheduledAt;
      _completedAt = oi._completedAt;
      _cancelledAt = oi._cancelledAt;
      _scheduledBy = oi._scheduledBy;
      _completedBy = oi._completedBy;
      _cancelledBy = oi._cancelledBy;
      _immutable = oi._immutable;
    }

    public override EntityBase Clone() { return new OrderItem(this); }

    protected override long GetEntityID() {
      return _orderItemID;
    }

    protected override EntityTypes GetEntityType() {
      return EntityTypes.etOrderItem;
    }

    /// <summary>
    /// Hash comes from the ID alone, so all unsaved items (ID 0) share one hash value and are then
    /// told apart by Equals.
    /// </summary>
    public override int GetHashCode() {
      return _orderItemID.GetHashCode();
    }

    public override bool Equals(object obj) {
      if (!(obj is OrderItem))
        return false;

      return Equals((OrderItem)obj);
    }

    public bool Equals(OrderItem other) {
      // An ID of 0 or below means the item has not been saved, so only the same instance counts as
      // equal; two new items both with ID 0 are not equal, while two saved instances with ID 42
      // are.
      if (_orderItemID <= 0) return object.ReferenceEquals(this, other);
      return _orderItemID == other._orderItemID;
    }

    /// <summary>
    /// Order items have no display name of their own here; LongName derives one from the referenced
    /// item instead.
    /// </summary>
    protected override string GetName() {
      return "";
    }

    protected override string GetTableName() {
      return TableName;
    }

    protected override List<string> GetColumns() {
      return Columns;
    }

    protected override string GetPrimaryKey() {
      return PrimaryKey;
    }

    [DataMember]
    public long OrderItemID {
      get {
        return _orderItemID;
      }
      set {
        _orderItemID = value;
        OnPropertyChanged("OrderItemID");
      }
    }

    [DataMember]
    public long OrderID {
      get {
        return _orderID;
      }
      set {
        _orderID = value;
        OnPropertyChanged("OrderID");
        // Order is raised too because the Order getter notices the changed ID and loads a
        // different order.
        OnPropertyChanged("Order");
      }
    }

    [XmlIgnore, IgnoreDataMember]
    public Order Order {
      get {
        // Without a DatabaseHelper the cached _order is returned unchanged, even if it belongs to
        // a previous OrderID.
        if (Common.DatabaseHelper != null) {
          if (_order == null || _order.OrderID != _orderID)
            _order = Common.DatabaseHelper.GetOrder(_orderID);
        }
        return _order;
      }
    }

    [DataMember]
    public string Position {
      get {
        return _position;
      }
      set {
        _position = value;
        OnPropertyChanged("Position");
      }
    }

    [DataMember]
    public long? ItemID {
      get {
        return _itemID;
      }
      set {
        _itemID = value;
        OnPropertyChanged("ItemID");
        // Clearing the cache forces the Item getter to look up the entity for the new ID.
        _item = null;
        OnPropertyChanged("Item");
      }
    }

    [DataMember]
    public int? ItemType {
      get {
        return _itemType;
      }
      set {
        _itemType = value;
        OnPropertyChanged("ItemType");
        // Clears the cache because the same ID looked up under a different type yields a different
        // entity.
        _item = null;
      }
    }

    [XmlIgnore, IgnoreDataMember]
    public EntityBase Item {
      get {
        // Both the ID and the type are required; the stored int is cast to EntityTypes to pick the
        // table to load from.
        if (_itemID != null && _itemType != null && Common.DatabaseHelper != null) {
          // Unlike Order and Asset, the cache is not checked against the current ID, so it stays
          // correct only because the ItemID and ItemType setters null it.
          if (_item == null) {
            _item = Common.DatabaseHelper.GetEntity((EntityTypes)_itemType.Value, _itemID.Value);
          }
          return _item;
        }
        return null;
      }
    }

    [DataMember]
    public long? AssetID {
      get {
        return _assetID;
      }
      set {
        _assetID = value;
        OnPropertyChanged("AssetID");
        _asset = null;
        OnPropertyChanged("Asset");
      }
    }


    [XmlIgnore, IgnoreDataMember]
    public Asset Asset {
      get {
        // Reloads when nothing is cached or the cached asset's ID no longer matches, covering a
        // changed AssetID.
        if (_assetID != null && Common.DatabaseHelper != null) {
          if (_asset == null || _asset.AssetID != _assetID.Value)
            _asset = Common.DatabaseHelper.GetAsset(_assetID.Value);

          return _asset;
        }

        return null;
      }
    }


    [DataMember]
    public long? SchedulerID {
      get {
        return _schedulerID;
      }
      set {
        _schedulerID = value;
        OnPropertyChanged("SchedulerID");
        OnPropertyChanged("Scheduler");
      }
    }

    [XmlIgnore, IgnoreDataMember]
    public User Scheduler {
      get {
        if (_schedulerID != null && Common.DatabaseHelper != null) {
          // Not cached: every read calls GetUser again.
          return Common.DatabaseHelper.GetUser(_schedulerID.Value);
        }

        return null;
      }
    }

    [DataMember]
    public int Amount {
      get {
        return _amount;
      }
      set {
        _amount = value;
        OnPropertyChanged("Amount");
      }
    }

    [DataMember]
    public DateTime? StartDate {
      get {
        return _startDate;
      }
      set {
        _startDate = value;
        OnPropertyChanged("StartDate");
        OnPropertyChanged("StartDateLocal");
        OnPropertyChanged("StartDateSecured");
        OnPropertyChanged("StartDateLocalSecured");
      }
    }

    /// <summary>
    /// Converts the stored value with ToLocalTime on read; the setter converts to universal time
    /// and goes through StartDate so all four start-date notifications fire.
    /// </summary>
    [XmlIgnore, IgnoreDataMember]
    public DateTime? StartDateLocal {
      get {
        if (_startDate != null)
          return _startDate.Value.ToLocalTime();
        return null;
      }
      set {
        if (value != null)
          StartDate = value.Value.ToUniversalTime();
        else
          StartDate = value;
      }
    }


    /// <summary>
    /// The item's own start date wins; if it is null the owning order's StartDate is used, which
    /// may load the order from the database. Setting writes only the item's own date, so assigning
    /// null makes the getter fall back to the order again.
    /// </summary>
    [XmlIgnore, IgnoreDataMember]
    public DateTime? StartDateSecured {
      get {
        if (_startDate != null)
          return _startDate;
        else if (Order != null)
          return Order.StartDate;

        return null;
      }
      set {
        StartDate = value;
      }
    }

    /// <summary>
    /// Tests the raw _startDate, then returns the local form of whichever date applies, the item's
    /// or the order's.
    /// </summary>
    [XmlIgnore, IgnoreDataMember]
    public DateTime? StartDateLocalSecured {
      get {
        if (_startDate != null)
          return StartDateLocal;
        else if (Order != null)
          return Order.StartDateLocal;

        return null;
      }
      set {
        StartDateLocal = value;
      }
    }

    [DataMember]
    public DateTime? EndDate {
      get {
        return _endDate;
      }
      set {
        _endDate = value;
        OnPropertyChanged("EndDate");
        OnPropertyChanged("EndDateLocal");
        OnPropertyChanged("EndDateSecured");
        OnPropertyChanged("EndDateLocalSecured");
      }
    }

    [XmlIgnore, IgnoreDataMember]
    public DateTime? EndDateLocal {
      get {
        if (_endDate != null)
          return _endDate.Value.ToLocalTime();
        return null;
      }
      set {
        if (value != null)
          EndDate = value.Value.ToUniversalTime();
        else
          EndDate = value;
      }
    }


    /// <summary>
    /// Same fallback as StartDateSecured: the item's end date if set, otherwise the owning order's
    /// EndDate.
    /// </summary>
    [XmlIgnore, IgnoreDataMember]
    public DateTime? EndDateSecured {
      get {
        if (_endDate != null)
          return _endDate;
        else if (Order != null)
          return Order.EndDate;

        return null;
      }
      set {
        EndDate = value;
      }
    }


    [XmlIgnore, IgnoreDataMember]
    public DateTime? EndDateLocalSecured {
      get {
        if (_endDate != null)
          return EndDateLocal;
        else if (Order != null)
          return Order.EndDateLocal;

        return null;
      }
      set {
        EndDateLocal = value;
      }
    }

    [DataMember]
    public string Comment {
      get {
        return _comment;
      }
      set {
        _comment = value;
        OnPropertyChanged("Comment");
      }
    }

    [DataMember]
    public DateTime? ScheduledAt {
      get {
        return _scheduledAt;
      }
      set {
        _scheduledAt = value;
        OnPropertyChanged("ScheduledAt");
        OnPropertyChanged("ScheduledAtLocal");
      }
    }

    [XmlIgnore, IgnoreDataMember]
    public DateTime? ScheduledAtLocal {
      get {
        if (_scheduledAt != null)
          return _scheduledAt.Value.ToLocalTime();
        return null;
      }
      set {
        if (value != null)
          ScheduledAt = value.Value.ToUniversalTime();
        else
          ScheduledAt = value;
      }
    }

    [DataMember]
    public DateTime? CompletedAt {
      get {
        return _completedAt;
      }
      set {
        _completedAt = value;
        OnPropertyChanged("CompletedAt");
        OnPropertyChanged("CompletedAtLocal");
      }
    }

    [XmlIgnore, IgnoreDataMember]
    public DateTime? CompletedAtLocal {
      get {
        if (_completedAt != null)
          return _completedAt.Value.ToLocalTime();
        return null;
      }
      set {
        if (value != null)
          CompletedAt = value.Value.ToUniversalTime();
        else
          CompletedAt = value;
      }
    }


    [DataMember]
    public DateTime? CancelledAt {
      get {
        return _cancelledAt;
      }
      set {
        _cancelledAt = value;
        OnPropertyChanged("CancelledAt");
        OnPropertyChanged("CancelledAtLocal");
      }
    }

    [XmlIgnore, IgnoreDataMember]
    public DateTime? CancelledAtLocal {
      get {
        if (_cancelledAt != null)
          return _cancelledAt.Value.ToLocalTime();
        return null;
      }
      set {
        if (value != null)
          CancelledAt = value.Value.ToUniversalTime();
        else
          CancelledAt = value;
      }
    }

    [DataMember]
    public long? ScheduledBy {
      get {
        return _scheduledBy;
      }
      set {
        _scheduledBy = value;
        OnPropertyChanged("ScheduledBy");
        OnPropertyChanged("ScheduledByUser");
      }
    }


    /// <summary>
    /// Resolves the user on every read without caching; returns null when no ID is set or no
    /// DatabaseHelper exists.
    /// </summary>
    [XmlIgnore, IgnoreDataMember]
    public User ScheduledByUser {
      get {
        if (_scheduledBy != null && Common.DatabaseHelper != null) {
          return Common.DatabaseHelper.GetUser(_scheduledBy.Value);
        }

        return null;
      }
    }

    [DataMember]
    public long? CancelledBy {
      get {
        return _cancelledBy;
      }
      set {
        _cancelledBy = value;
        OnPropertyChanged("CancelledBy");
        OnPropertyChanged("CancelledByUser");
      }
    }

    [XmlIgnore, IgnoreDataMember]
    public User CancelledByUser {
      get {
        if (_cancelledBy != null && Common.DatabaseHelper != null) {
          return Common.DatabaseHelper.GetUser(_cancelledBy.Value);
        }

        return null;
      }
    }

    [DataMember]
    public long? CompletedBy {
      get {
        return _completedBy;
      }
      set {
        _completedBy = value;
        OnPropertyChanged("CompletedBy");
        OnPropertyChanged("CompletedByUser");
      }
    }

    [XmlIgnore, IgnoreDataMember]
    public User CompletedByUser {
      get {
        if (_completedBy != null && Common.DatabaseHelper != null) {
          return Common.DatabaseHelper.GetUser(_completedBy.Value);
        }

        return null;
      }
    }

    [DataMember]
    public bool Immutable {
      get {
        return _immutable;
      }
      set {
        _immutable = value;
        OnPropertyChanged("Immutable");
      }
    }

    /// <summary>
    /// Chooses the text by ItemType: for example, when ItemType equals (int)EntityTypes.etAsset,
    /// Item is cast to Asset and its Name is returned; a category gives its Name and an asset type
    /// its combinedName2. Any other type, or no loadable item, yields null.
    /// </summary>
    [XmlIgnore, IgnoreDataMember]
    public string LongName {
      get {
        // Reading Item here may trigger a database lookup through Common.DatabaseHelper on first
        // access.
        if (Item != null)
        {
          if (ItemType == (int)EntityTypes.etCategory)
            return ((Category)Item).Name;
          else if (ItemType == (int)EntityTypes.etAssetType)
            return ((AssetType)Item).combinedName2;
          else if (ItemType == (int)EntityTypes.etAsset)
            return ((Asset)Item).Name;
        }
        return null;
      }
    }
  }
}
