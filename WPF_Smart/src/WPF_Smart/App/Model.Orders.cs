using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using WPF_Smart.Controls;
using static WPF_Smart.DNoteDrafts;

namespace WPF_Smart
{
    /// <summary>
    /// Orders: the order lists, the orders and delivery notes the user has seen, the dispatch
    /// timeline (span lists of the assets, span types, the period shown and what is selected in
    /// it) and the availabilities.
    /// </summary>
    public partial class Model
    {
        private const string KnownOrdersKey = "KNOWNORDERS";
        private const string KnownDeliveriesKey = "KNOWNDELIVERIES";
        private const string SpanColorKey = "SPANCOLOR_";

        #region orders
        private EntityCollection<Order> _fullOrderList;
        private EntityCollection<Order> _orderList;
        private EntityCollection<Order> _orderTemplates;

        /// <summary>
        /// All orders but the templates.
        /// </summary>
        public EntityCollection<Order> FullOrderList
        {
            get { return _fullOrderList ?? (_fullOrderList = new EntityCollection<Order>(DataCache, o => !o.IsTemplate)); }
        }

        /// <summary>
        /// The orders still to plan: not completed, no templates.
        /// </summary>
        public EntityCollection<Order> OrderList
        {
            get { return _orderList ?? (_orderList = new EntityCollection<Order>(DataCache, o => !o.IsTemplate && o.CompletedAt == null)); }
        }

        /// <summary>
        /// The orders kept as templates for new orders.
        /// </summary>
        public EntityCollection<Order> OrderTemplates
        {
            get { return _orderTemplates ?? (_orderTemplates = new EntityCollection<Order>(DataCache, o => o.IsTemplate)); }
        }

        /// <summary>
        /// Sends the new order to the server; order is then the stored order. When the server
        /// refuses it, the reason is shown and order stays as it was.
        /// </summary>
        public void AddOrder(ref Order order)
        {
            Order created = Client.CreateOrder(order);
            if (created == null)
            {
                MessageBox.Show(Client.LastError_Message, GetSR("Fehler"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            order = created;
            UpdateNewOrders();
        }

        /// <summary>
        /// Opens the order on the planning tab.
        /// </summary>
        public void GoToOrderPlaning(Order order)
        {
            if (order == null || MainWindow == null)
                return;
            if (MainWindow.OpenTab("OrderPlaningTabItem"))
                MainWindow.PlanOrdersTab.EditOrder(order);
        }

        /// <summary>
        /// The IDs of the orders the user has looked at (user configuration KNOWNORDERS).
        /// </summary>
        public HashSet<long> KnownOrders { get; set; } = new HashSet<long>();

        /// <summary>
        /// The open orders the user has not looked at yet.
        /// </summary>
        public int NewOrderCount { get; private set; }

        public void LoadKnownOrders()
        {
            KnownOrders = ParseIDs(GetUserConfiguration(KnownOrdersKey));
            UpdateNewOrders();
            OrderListChanged();
        }

        public void SaveKnownOrders()
        {
            SetUserConfiguration(KnownOrdersKey, string.Join(",", KnownOrders));
        }

        public void UpdateNewOrders()
        {
            NewOrderCount = FullOrderList.Count(o => o.CompletedAt == null && !KnownOrders.Contains(o.OrderID));
            OnPropertyChanged(nameof(NewOrderCount));
        }

        /// <summary>
        /// Announces that orders or the orders seen changed, so what shows them looks again.
        /// </summary>
        public void OrderListChanged()
        {
            OnPropertyChanged(nameof(KnownOrders));
        }

        private static HashSet<long> ParseIDs(string ids)
        {
            var result = new HashSet<long>();
            long id;
            foreach (string part in (ids ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                if (long.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                    result.Add(id);
            return result;
        }
        #endregion

        #region delivery notes
        private EntityCollection<Delivery> _deliveryList;

        /// <summary>
        /// All delivery notes and picking lists.
        /// </summary>
        public EntityCollection<Delivery> DeliveryList
        {
            get { return _deliveryList ?? (_deliveryList = new EntityCollection<Delivery>(DataCache)); }
        }

        /// <summary>
        /// The IDs of the delivery notes the user has looked at (user configuration
        /// KNOWNDELIVERIES).
        /// </summary>
        public HashSet<long> KnownDeliveries { get; set; } = new HashSet<long>();

        /// <summary>
        /// The unconfirmed delivery notes the user has not looked at yet.
        /// </summary>
        public int NewDeliveryCount { get; private set; }

        public void LoadKnownDeliveries()
        {
            KnownDeliveries = ParseIDs(GetUserConfiguration(KnownDeliveriesKey));
            UpdateNewDeliveries();
            UpdateKnownDeliveries();
        }

        public void SaveKnownDeliveries()
        {
            SetUserConfiguration(KnownDeliveriesKey, string.Join(",", KnownDeliveries));
        }

        public void UpdateNewDeliveries()
        {
            NewDeliveryCount = DeliveryList.Count(d => d.ConfirmedOn == null && !KnownDeliveries.Contains(d.DeliveryID));
            OnPropertyChanged(nameof(NewDeliveryCount));
        }

        /// <summary>
        /// Announces the delivery list as changed, so the pages that show it filter it again.
        /// </summary>
        public void UpdateKnownDeliveries()
        {
            OnPropertyChanged(nameof(DeliveryList));
        }

        /// <summary>
        /// The comment of the span's order item, "" without one.
        /// </summary>
        public string GetOrderItemComment(TimeLineSpan span)
        {
            OrderItem item = span.OrderItemID.HasValue ? DataCache.GetOrderItem(span.OrderItemID.Value) : null;
            return item == null || item.Comment == null ? "" : item.Comment;
        }

        /// <summary>
        /// The address of the span's order; null when it has none (no street and no city).
        /// </summary>
        public Address GetOrderAdress(TimeLineSpan span)
        {
            Order order = span.Order;
            if (order == null || order.Address == null)
                return null;
            return string.IsNullOrEmpty(order.Address.Street) && string.IsNullOrEmpty(order.Address.City) ? null : order.Address;
        }

        /// <summary>
        /// Adds the comment of the span's order to the note; false when the note has that order's
        /// comment already or the span has no order.
        /// </summary>
        public bool SetOrderComment(TimeLineSpan span, ref DraftDelivery note)
        {
            Order order = span.Order;
            return order != null && note.AddComment(order.Comment, order.OrderID);
        }

        /// <summary>
        /// The items of the span's order that are only a comment (no item chosen).
        /// </summary>
        public List<OrderItem> GetCommentItems(TimeLineSpan span)
        {
            Order order = span.Order;
            if (order == null || order.OrderItems == null)
                return new List<OrderItem>();
            return order.OrderItems.Where(i => i.ItemID == null && !string.IsNullOrEmpty(i.Comment)).ToList();
        }
        #endregion

        #region dispatch timeline
        private List<SpanType> _spanTypes;
        private TimeLineSpan _selectedTimeLineSpan;
        private ViewPeriod _globalViewPeriod = new ViewPeriod();
        private TimePeriod _globalLimits;
        private string _globalDispoFilter;
        private int _globalDispoSort;
        private Location _globalDispoLocationFilter;
        private bool _followsAssetTimestamps;

        /// <summary>
        /// Times of the timeline are kept to the second, so a time and its copy find the same key.
        /// </summary>
        public static DateTime CleanTime(DateTime dt)
        {
            return new DateTime(dt.Ticks - dt.Ticks % TimeSpan.TicksPerSecond, dt.Kind);
        }

        /// <summary>
        /// The types of the spans, in the order of their IDs (a timestamp's State is the ID, the
        /// index is State - 1), in their default colours until the user's are read.
        /// </summary>
        public List<SpanType> SpanTypes
        {
            get
            {
                if (_spanTypes == null)
                    _spanTypes = DefaultSpanTypes();
                return _spanTypes;
            }
        }

        private static List<SpanType> DefaultSpanTypes()
        {
            return new List<SpanType>
            {
                NewSpanType(TimeLineSpan.TimeLineSpanTypes.TLST_Released, "Freigegeben", Colors.LightGray),
                NewSpanType(TimeLineSpan.TimeLineSpanTypes.TLST_Reserved, "Reserviert", Colors.Gold),
                NewSpanType(TimeLineSpan.TimeLineSpanTypes.TLST_FixReserved, "Fest reserviert", Colors.Orange),
                NewSpanType(TimeLineSpan.TimeLineSpanTypes.TLST_Delivered, "Ausgeliefert", Colors.LimeGreen),
                NewSpanType(TimeLineSpan.TimeLineSpanTypes.TLST_Maintenance, "Wartung", Colors.IndianRed),
                NewSpanType(TimeLineSpan.TimeLineSpanTypes.TLST_Transport, "Transport", Colors.SteelBlue)
            };
        }

        /// <summary>
        /// Gives the span types the colours of the user configuration (SPANCOLOR_ and the type),
        /// the default where there is none; the span types stay the same objects, which the spans
        /// hold.
        /// </summary>
        public void ReadColors()
        {
            List<SpanType> defaults = DefaultSpanTypes();
            for (int i = 0; i < defaults.Count; i++)
            {
                string stored = GetUserConfiguration(SpanColorKey + defaults[i].typeid);
                SpanTypes[i].color = string.IsNullOrEmpty(stored) ? defaults[i].color : (Color)ColorConverter.ConvertFromString(stored);
            }
            OnPropertyChanged(nameof(SpanTypes));
        }

        /// <summary>
        /// Stores the colour the user chose for the span type.
        /// </summary>
        public void SetSpanColor(SpanType type, Color color)
        {
            if (type.color != color && SetUserConfiguration(SpanColorKey + type.typeid, color.ToString()))
                type.color = color;
        }

        /// <summary>
        /// Gives the span types their default colours again, also in the user configuration.
        /// </summary>
        public void ResetColors()
        {
            foreach (SpanType type in SpanTypes)
                SetUserConfiguration(SpanColorKey + type.typeid, "");
            ReadColors();
        }

        private static SpanType NewSpanType(TimeLineSpan.TimeLineSpanTypes id, string name, Color color)
        {
            return new SpanType { typeid = id, typename = name, typedescription = name, color = color, hide = false };
        }

        public SpanType GetSpanType(TimeLineSpan.TimeLineSpanTypes type)
        {
            return SpanTypes.FirstOrDefault(t => t.typeid == type);
        }

        /// <summary>
        /// The spans of the asset, loaded from its timestamps on first use.
        /// </summary>
        public TimeLineSpanList GetSpanList(Asset asset)
        {
            if (asset == null)
                return null;
            if (!_followsAssetTimestamps)
            {
                DataCache.OnAssetTimestampsChanged += DataCache_OnAssetTimestampsChanged;
                _followsAssetTimestamps = true;
            }
            if (asset.SpanList == null && Client != null)
            {
                var spanlist = new TimeLineSpanList(asset);
                AssetTimestamps stamps = (Client.GetAssetTimestamps(asset.AssetID) ?? new List<AssetTimestamps>()).FirstOrDefault(s => s.AssetID == asset.AssetID);
                spanlist.InsertTimestamps(stamps == null || stamps.Timestamps == null ? new List<AssetTimestamp>() : stamps.Timestamps);
                asset.SpanList = spanlist;
            }
            return asset.SpanList;
        }

        /// <summary>
        /// Timestamps written by others (or by this client) go into the span lists already loaded.
        /// </summary>
        private void DataCache_OnAssetTimestampsChanged(List<EntityBase> changedEntities)
        {
            var changed = new HashSet<TimeLineSpanList>();
            foreach (AssetTimestamp stamp in changedEntities.OfType<AssetTimestamp>())
            {
                Asset asset = GetAsset(stamp.AssetID);
                if (asset == null || asset.SpanList == null)
                    continue;
                asset.SpanList.UpdateTimestamp(stamp);
                changed.Add(asset.SpanList);
            }
            foreach (TimeLineSpanList list in changed.Where(l => l.NeedsUpdate))
                list.UpdateSpans();
            if (changed.Count > 0)
                RaiseAssetListChangedEvent();
        }

        /// <summary>
        /// Sends what the span lists still hold back; true when nothing is left to send.
        /// </summary>
        public bool TimeLineWriteCacheEmpty()
        {
            return AssetList.ToList().All(a => a.SpanList == null || a.SpanList.IsCacheEmpty());
        }

        /// <summary>
        /// The span selected in the timeline, shared by all its rows.
        /// </summary>
        public TimeLineSpan SelectedTimeLineSpan
        {
            get { return _selectedTimeLineSpan; }
            set
            {
                _selectedTimeLineSpan = value;
                OnPropertyChanged(nameof(SelectedTimeLineSpan));
            }
        }

        /// <summary>
        /// The row whose context menu was opened last; the timeline commands act on it.
        /// </summary>
        public TimeLineControl GlobalCurrentTimeLineControl { get; set; }

        /// <summary>
        /// The period the timelines show.
        /// </summary>
        public ViewPeriod GlobalViewPeriod
        {
            get { return _globalViewPeriod; }
            set
            {
                _globalViewPeriod = value ?? new ViewPeriod();
                OnPropertyChanged(nameof(GlobalViewPeriod));
            }
        }

        /// <summary>
        /// Raised by RaiseViewPeriodChangedEvent: the views that show GlobalViewPeriod move with it.
        /// </summary>
        public event RoutedEventHandler ViewPeriodChanged;

        public void RaiseViewPeriodChangedEvent()
        {
            ViewPeriodChanged?.Invoke(this, new RoutedEventArgs());
        }

        /// <summary>
        /// The period being planned, shown in the timeline rows; null when none is.
        /// </summary>
        public TimePeriod GlobalLimits
        {
            get { return _globalLimits; }
            set
            {
                _globalLimits = value;
                OnPropertyChanged(nameof(GlobalLimits));
            }
        }

        /// <summary>
        /// The location of the order being planned, -1 when none is.
        /// </summary>
        public long GlobalPlannedLocationID { get; set; } = -1;

        /// <summary>
        /// Filter, sort and location filter of the timeline, shared by its views when the user
        /// configuration SyncDispo is set.
        /// </summary>
        public string GlobalDispoFilter
        {
            get { return _globalDispoFilter; }
            set
            {
                if (_globalDispoFilter == value)
                    return;
                _globalDispoFilter = value;
                OnPropertyChanged(nameof(GlobalDispoFilter));
            }
        }

        public int GlobalDispoSort
        {
            get { return _globalDispoSort; }
            set
            {
                if (_globalDispoSort == value)
                    return;
                _globalDispoSort = value;
                OnPropertyChanged(nameof(GlobalDispoSort));
            }
        }

        public Location GlobalDispoLocationFilter
        {
            get { return _globalDispoLocationFilter; }
            set
            {
                if (_globalDispoLocationFilter == value)
                    return;
                _globalDispoLocationFilter = value;
                OnPropertyChanged(nameof(GlobalDispoLocationFilter));
            }
        }

        /// <summary>
        /// Whether the timelines, told of a change under this name, draw all their rows anew.
        /// </summary>
        public bool GlobalDispoRecalc { get; private set; }

        /// <summary>
        /// Tells the timelines that spans of any asset changed: they draw all rows anew.
        /// </summary>
        public void RaiseAssetListChangedEvent()
        {
            GlobalDispoRecalc = true;
            OnPropertyChanged(nameof(GlobalDispoRecalc));
        }
        #endregion

        #region availabilities
        public EntityCollection<AssetAvailability> AssetAvailabilities { get { return DataModel.Instance.AssetAvailabilities; } }
        #endregion

        #region shared helpers
        public Location GetLocation(long locationID)
        {
            return DataCache.GetLocation(locationID);
        }

        /// <summary>
        /// The path of the category ("Fahrzeuge / Bagger"), null without one.
        /// </summary>
        public string getPath(long? categoryID)
        {
            Category category = getCat(categoryID);
            return category == null ? null : category.CategoryPath;
        }

        /// <summary>
        /// Shows the asset on the asset page; with edit its form is opened for editing.
        /// </summary>
        public void GoToAsset(Asset asset, bool edit)
        {
            Controller.GoToAsset(asset);
            if (edit && MainWindow != null)
                MainWindow.AssetTab.ViewModel.Edit();
        }

        /// <summary>
        /// Shows the category of the asset on the asset page.
        /// </summary>
        public void GoToAssetCat(Asset asset)
        {
            Controller.GoToAsset(asset);
            if (asset == null || MainWindow == null)
                return;
            AssetViewModel viewModel = MainWindow.AssetTab.ViewModel;
            CategoryTreeNode node = CategoryTreeNode.FindAsset(viewModel.Nodes, asset.AssetID);
            if (node != null && node.Parent != null)
                viewModel.SelectedNodes = new object[] { node.Parent };
        }

        /// <summary>
        /// Shows the wait cursor until Finished; text says what is being waited for.
        /// </summary>
        public void setWaiting(string text)
        {
            WaitingText = text;
            OnPropertyChanged(nameof(WaitingText));
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Finished()
        {
            WaitingText = null;
            OnPropertyChanged(nameof(WaitingText));
            Mouse.OverrideCursor = null;
        }

        public string WaitingText { get; private set; }
        #endregion
    }
}
