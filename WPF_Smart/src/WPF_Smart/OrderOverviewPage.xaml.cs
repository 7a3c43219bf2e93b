/*
 * A WPF user control that shows the orders from Model.Instance.FullOrderList in a grid, sorted by
 * name and filtered by the show-old checkbox, a location combo and a free-text search. Each filter
 * input only calls view.Refresh, which re-runs OrderFilter over every item. Grid selection is
 * copied into SelectedOrders, which derives SingleSelection. SingleSelection gates the edit, save,
 * double-click and template actions. Selecting an open order adds its ID to the model's
 * known-order set. EditMode switches the enabled state of the page so that only save and cancel
 * stay usable while an order is being edited.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using WPF_Smart.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Selection;
using Visibility = System.Windows.Visibility;

namespace WPF_Smart
{
    /// <summary>
    /// Interaktionslogik für OrderOverviewPage.xaml
    /// </summary>
    public partial class OrderOverviewPage : UserControl
    {
        /// <summary>
        /// Holds the sorted, filtered view over FullOrderList built in the constructor; every
        /// refresh in this class goes through this view.
        /// </summary>
        public static readonly DependencyProperty viewProperty = DependencyProperty.Register("view", typeof(CollectionView), typeof(OrderOverviewPage), new PropertyMetadata(null));

        public CollectionView view
        {
            get { return (CollectionView)GetValue(viewProperty); }
            set { SetValue(viewProperty, value); }
        }

        /// <summary>
        /// Its Source is bound to the model's FullOrderList, and its View is what the view property
        /// points to.
        /// </summary>
        CollectionViewSource cvs = new CollectionViewSource();

        public OrderOverviewPage()
        {
            InitializeComponent();


            // Binding rather than assigning the list directly lets cvs follow a replaced
            // FullOrderList, if the model raises a change notification for that property.
            Binding b = new Binding("FullOrderList")
            {
                Source = Model.Instance
            };
            BindingOperations.SetBinding(cvs, CollectionViewSource.SourceProperty, b);

            // FullOrderList must be non-null when the page is constructed, because view is used
            // right after this line.
            view = (CollectionView)cvs.View;


            // Sorting is by Name ascending; the filter predicate is then evaluated per item on
            // each Refresh.
            view.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            view.Filter = OrderFilter;
        }

        /// <summary>
        /// OrderFilter reads the checkbox state itself, so refreshing is all that is needed; focus
        /// then goes back to the grid.
        /// </summary>
        private void CheckShowOld_Click(object sender, RoutedEventArgs e)
        {
            view.Refresh();
            OrderListGrid.Focus();
        }
        /// <summary>
        /// Only refreshes; the search term used by the filter comes from _SearchText, which is set
        /// through the SearchText property, not from this event.
        /// </summary>
        private void txtFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            view.Refresh();
        }
        /// <summary>
        /// Rejects null items and non-Order items, since the as-cast yields null and
        /// OrderCurrentlyShown returns false for that. Any exception during evaluation also hides
        /// the item instead of aborting the refresh.
        /// </summary>
        private bool OrderFilter(object item)
        {
            if (item == null)
            {
                return false;
            }

            try
            {
                Order c = item as Order;
                return OrderCurrentlyShown(c);
            }
            catch
            {
                return false;
            }
        }

        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.Register("SearchText", typeof(string), typeof(OrderOverviewPage), new PropertyMetadata(null, SearchTextChangedStatic));


        private static void SearchTextChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((OrderOverviewPage)d).SearchTextChanged();
        }

        /// <summary>
        /// Copy of SearchText, updated before each refresh; OrderCurrentlyShown reads it for every
        /// item.
        /// </summary>
        string _SearchText;
        void SearchTextChanged()
        {
            _SearchText = SearchText;
            view.Refresh();
        }



        /// <summary>
        /// Checks run in order: checkbox present and not indeterminate, then location, then
        /// completion, then text. Example: with the checkbox unchecked, an order with CompletedAt
        /// set is hidden whatever the search text. With the checkbox checked, no location and an
        /// empty search, every order is shown.
        /// </summary>
        public bool OrderCurrentlyShown(Order order)
        {
            if (CheckShowOld is null || !CheckShowOld.IsChecked.HasValue)
                return false;
            if (order is null)
                return false;

            // The location filter applies only when a location is selected; the order's LocationID
            // must equal that location's ID.
            if ((LocationCombo?.SelectedLocation is not null) && !order.LocationID.Equals(LocationCombo?.SelectedLocation.LocationID))
                return false;


            if (CheckShowOld?.IsChecked == false)
            {
                if (order.CompletedAt.HasValue)
                    return false;
            }
            string filter = _SearchText;

            if (string.IsNullOrWhiteSpace(filter))
                return true;

            // Matching runs against all of the order's grid row values joined by spaces, so the
            // search covers whatever the grid shows for that order.
            string FullText = string.Join(" ", OrderListGrid.GetRowValues(order));

            return Common.SearchCompare(filter, FullText);


        }

        /// <summary>
        /// Only the location is cleared; the search text and the checkbox are left as they are.
        /// </summary>
        private void ButtonClearFilter_Click(object sender, RoutedEventArgs e)
        {
            LocationCombo.SelectedLocation = null;
        }

        private void LocationCombo_LocationChanged(object sender, RoutedEventArgs e)
        {
            view.Refresh();
        }
        private void OrderList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {



            view.Refresh();
        }

        private void UserConfigurations_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The known-order set is reloaded whenever the user configurations collection changes.
            Model.Instance.LoadKnownOrders(); // config is reloaded
        }

        private void OrderOverviewPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        public Order SelectedOrder
        {
            get { return (Order)GetValue(SelectedOrderProperty); }
            set { SetValue(SelectedOrderProperty, value); }
        }
        /// <summary>
        /// Changing the selected order runs SelectedOrderChanged, which can mark the order as
        /// known.
        /// </summary>
        public static readonly DependencyProperty SelectedOrderProperty = DependencyProperty.Register("SelectedOrder", typeof(Order), typeof(OrderOverviewPage), new PropertyMetadata(null, SelectedOrderChangedIntern));
        private static void SelectedOrderChangedIntern(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as OrderOverviewPage).SelectedOrderChanged();
        }

        public void UpdateGridview()
        {
            view.Refresh();
        }
        /// <summary>
        /// Marks an open order as known the first time it is selected. Orders with OrderID 0 or
        /// with CompletedAt set are skipped. The set is saved, new orders recomputed, the model
        /// notified and the grid refreshed, and only when the ID was not already present.
        /// </summary>
        private void SelectedOrderChanged()
        {
            if (SelectedOrder is null)
                return;
            if (SelectedOrder.OrderID == 0)
                return;
            if (SelectedOrder.CompletedAt != null)
                return;
            if (!Model.Instance.KnownOrders.Contains(SelectedOrder.OrderID))
            {
                Model.Instance.KnownOrders.Add(SelectedOrder.OrderID);
                Model.Instance.SaveKnownOrders();
                Model.Instance.UpdateNewOrders();
                Model.Instance.OrderListChanged();
                UpdateGridview();
            }
        }
        /// <summary>
        /// A new List instance is built each time. Assigning a new reference is what makes the
        /// dependency property register a change and run SelectedOrdersListChanged.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            List<Order> allSelected = new List<Order>();
            foreach (Order ord in OrderListGrid.SelectedItems)
            {
                allSelected.Add(ord);
            }

            SelectedOrders = allSelected;
        }



        public List<Order> SelectedOrders
        {
            get { return (List<Order>)GetValue(SelectedOrdersProperty); }
            set { SetValue(SelectedOrdersProperty, value); }
        }
        public static readonly DependencyProperty SelectedOrdersProperty = DependencyProperty.Register("SelectedOrders", typeof(List<Order>), typeof(OrderOverviewPage), new PropertyMetadata(null, SelectedOrdersChanged));
        private static void SelectedOrdersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as OrderOverviewPage).SelectedOrdersListChanged();
        }

        /// <summary>
        /// A null list, or 0 or 1 selected orders, gives SingleSelection true. Example: 3 selected
        /// orders give false, which blocks edit, save, double-click editing and template creation.
        /// </summary>
        private void SelectedOrdersListChanged()
        {
            if (SelectedOrders == null)
            {
                SingleSelection = true;
                return;
            }

            SingleSelection = (SelectedOrders.Count == 0) || (SelectedOrders.Count == 1);
        }

        public bool SingleSelection
        {
            get { return (bool)GetValue(SingleSelectionProperty); }
            set { SetValue(SingleSelectionProperty, value); }
        }
        /// <summary>
        /// Defaults to true, matching the state where SelectedOrders is still null.
        /// </summary>
        public static readonly DependencyProperty SingleSelectionProperty = DependencyProperty.Register("SingleSelection", typeof(bool), typeof(OrderOverviewPage), new PropertyMetadata(true, null));


        public bool EditMode
        {
            get { return (bool)GetValue(EditModeProperty); }
            set { SetValue(EditModeProperty, value); }
        }



        public static readonly DependencyProperty EditModeProperty = DependencyProperty.Register("EditMode", typeof(bool), typeof(OrderOverviewPage), new PropertyMetadata(false, EditModeChangedStatic));



        private static void EditModeChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as OrderOverviewPage).EditModeChanged();
        }

        /// <summary>
        /// While editing, the main window UI, the grid, the edit and plan buttons and the bottom
        /// dock are disabled, and only save and cancel are enabled; setting EditMode false reverses
        /// every one of these.
        /// </summary>
        private void EditModeChanged()
        {
            bool edit = EditMode;

            Model.Instance.MainWindow.DisableMainUI(edit);
            OrderListGrid.IsEnabled = !edit;
            btCancel.IsEnabled = edit;
            btEditOrder.IsEnabled = !edit;
            btSaveOrder.IsEnabled = edit;
            BottomDock.IsEnabled = !edit;
            btPlanOrder.IsEnabled = !edit;
        }

        private void DataGrid_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                DeleteSelectedOrder();
            }
        }


        /// <summary>
        /// Requires SelectedOrder, but works on SelectedOrders when that is set, falling back to
        /// the single order otherwise. Per order, No skips it, Cancel stops the remaining orders,
        /// and Yes deletes it. Example: three orders answered Yes, No, Cancel delete only the
        /// first.
        /// </summary>
        private void DeleteSelectedOrder()
        {
            if (SelectedOrder != null)
            {

                List<Order> allSelected = SelectedOrders;
                if (allSelected == null)
                {
                    allSelected = new List<Order>();
                    allSelected.Add(SelectedOrder);
                }

                foreach (Order r in allSelected)
                {

                    if (r.CompletedAt.HasValue)
                    {
                        // A non-admin hitting a completed order gets a warning and the method
                        // returns at once. Orders deleted earlier in the loop stay deleted, and
                        // SelectedOrder is not cleared.
                        if (DataModel.Instance.CurrentUser.IsAdmin == false)
                        {
                            // Format arguments are creation time, orderer legal name, location
                            // name, item count and completion time, filled into the resource text.
                            MessageBox.Show(string.Format((string)FindResource("Text1Str"), r.CreatedAt.ToString(), r.Orderer?.LegalName, r.Location?.Name, r.OrderItems.Count, r.CompletedAt.ToString()), (string)FindResource("Titel2Str"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return;
                        }
                        else
                        {
                            MessageBoxResult result = MessageBox.Show(string.Format((string)FindResource("Frage2Str"), r.CreatedAt.ToString(), r.Orderer?.LegalName, r.Location?.Name, r.OrderItems.Count, r.CompletedAt.ToString()), (string)FindResource("Titel1Str"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                            if (result == MessageBoxResult.No)
                                continue;

                            if (result == MessageBoxResult.Cancel)
                                break;
                        }
                    }
                    else
                    {
                        MessageBoxResult result = MessageBox.Show(string.Format((string)FindResource("Frage1Str"), r.CreatedAt.ToString(), r.Orderer?.LegalName, r.Location?.Name, r.OrderItems.Count), (string)FindResource("Titel1Str"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                        if (result == MessageBoxResult.No)
                            continue;

                        if (result == MessageBoxResult.Cancel)
                            break;
                    }
                    Model.Instance.Client.DeleteOrder(r);

                }


                // After the loop the selection is cleared and the model is told the order list
                // changed.
                SelectedOrder = null;
                Model.Instance.OrderListChanged();
            }


        }

        private void CMI_Delete_Click(object sender, RoutedEventArgs e)
        {
            DeleteSelectedOrder();
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Editing needs exactly one selected order.
            if (SelectedOrder == null || SingleSelection == false)
                return;


            // The order is reloaded from the client by ID before edit mode starts, so editing
            // begins from the stored copy.
            SelectedOrder = Model.Instance.Client.GetOrder(SelectedOrder.OrderID);
            EditMode = true;
        }
        /// <summary>
        /// Only open orders can be planned.
        /// </summary>
        private void PlanSelectedOrder()
        {
            if (SelectedOrder != null)
            {
                if (SelectedOrder.CompletedAt != null)
                {
                    return;
                }

                // A zero-interval DispatcherTimer defers GoToOrderPlaning to a later dispatcher
                // tick, after the current event handling finishes. The timer stops itself after
                // its first tick.
                DispatcherTimer switchTabTimer = new DispatcherTimer()
                {
                    Interval = new TimeSpan(0)
                };
                switchTabTimer.Tick += (timerSender, timerE) =>
                {
                    // SelectedOrder is read when the tick runs, not when the timer was started.
                    Model.Instance.GoToOrderPlaning(SelectedOrder);
                    switchTabTimer.Stop();
                };
                switchTabTimer.Start();
            }
        }
        #region Context Menu

        private void CMI_NewNumber_Click(object sender, RoutedEventArgs e)
        {
            Order o = SelectedOrder;
            if (o == null)
                return;
        }

        /// <summary>
        /// Stamps CompletedAt with the local time and sends one UpdateOrder per order. Already
        /// completed orders are stamped again. The model is notified once at the end.
        /// </summary>
        private void CompleteSelected()
        {
            if (SelectedOrder != null)
            {

                if (SelectedOrders == null)
                {
                    Order o = SelectedOrder;
                    o.CompletedAt = DateTime.Now;
                    Model.Instance.Client.UpdateOrder(o);
                }
                else
                {
                    foreach (Order o in SelectedOrders)
                    {
                        // DateTime.Now is read separately per order, so timestamps within one
                        // batch can differ slightly.
                        o.CompletedAt = DateTime.Now;
                        Model.Instance.Client.UpdateOrder(o);
                    }

                }

                Model.Instance.OrderListChanged();



            }
        }


        private void CMI_Complete_Click(object sender, RoutedEventArgs e)
        {
            CompleteSelected();
        }


        private void CMI_CreateTemplate_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedOrder == null)
                return;
            // The template sub-tab is focused before the order is handed to the template editor.
            Model.Instance.MainWindow.EditTemplateSubTab.Focus();
            Model.Instance.MainWindow.EditTemplateTab.CreateFromOrder(SelectedOrder);
        }
        #endregion

        #region Order Buttons

        private void DelOrderButton_Click(object sender, RoutedEventArgs e)
        {
            DeleteSelectedOrder();
        }

        private void OrderPlannedButton_Click(object sender, RoutedEventArgs e)
        {
            CompleteSelected();
        }
        #endregion

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Template creation is enabled only for a single selection.
            CMI_CreateTemplate.IsEnabled = SingleSelection;
            bool debugMode = true;
            // With debugMode set to true, the reset item is collapsed.
            CMI_ResetKnown.Visibility = (debugMode ? Visibility.Collapsed : Visibility.Visible);
        }

        /// <summary>
        /// Rejects everything while the checkbox is missing or indeterminate. When checked, it
        /// accepts every item, including non-Order items. When unchecked, it accepts only Orders
        /// without CompletedAt.
        /// </summary>
        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            if (CheckShowOld is null)
            {
                e.Accepted = false;
                return;
            }

            bool? ShowOld = CheckShowOld.IsChecked;
            bool? ShowCompleted = ShowOld;

            if (ShowCompleted is null)
            {
                e.Accepted = false;
                return;
            }

            bool showCompleted = ShowCompleted ?? false;
            if (showCompleted)
            {
                e.Accepted = true;
                return;
            }


            if (e.Item is null)
            {
                e.Accepted = false;
                return;
            }
            if (e.Item is not Order)
            {
                e.Accepted = false;
                return;
            }
            if (!(e.Item as Order).CompletedAt.HasValue)
            {
                e.Accepted = true;
                return;
            }
            // Reached only for a completed order while showCompleted is false, so this rejects it.
            e.Accepted = showCompleted;
        }



        #region Bottom Buttons

        private void BtEditOrder_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedOrder == null || SingleSelection == false)
                return;

            // Same flow as double-clicking: reload by ID, then enter edit mode.
            SelectedOrder = Model.Instance.Client.GetOrder(SelectedOrder.OrderID);

            EditMode = true;
        }

        private void BtSaveOrder_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedOrder == null || SingleSelection == false)
                return;

            // UpdateOrder's return value replaces SelectedOrder. The items saved below come from
            // that returned order.
            SelectedOrder = Model.Instance.Client.UpdateOrder(SelectedOrder);

            if (SelectedOrder != null)
            {
                foreach (OrderItem oi in SelectedOrder.OrderItems)
                {
                    Model.Instance.Client.UpdateOrderItem(oi);
                }
            }

            // Edit mode ends and the grid refreshes even when UpdateOrder returned null.
            EditMode = false;
            UpdateGridview();
        }

        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedOrder == null)
                return;
            // Reloading from the client discards local edits. Only a non-null selection is
            // required here, not a single selection.
            SelectedOrder = Model.Instance.Client.GetOrder(SelectedOrder.OrderID);

            EditMode = false;
        }

        private void Orderoverview_Loaded(object sender, RoutedEventArgs e)
        {
            // The model's collection events are subscribed here on Loaded, not in the constructor.
            this.IsVisibleChanged += OrderOverviewPage_IsVisibleChanged;
            Model.Instance.UserConfigurations.CollectionChanged += UserConfigurations_CollectionChanged;
            Model.Instance.FullOrderList.CollectionChanged += FullOrderList_CollectionChanged;

        }

        private void FullOrderList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // New orders are recomputed before the grid refreshes, so the filter and grid see the
            // updated state.
            Model.Instance.UpdateNewOrders();
            UpdateGridview();
        }

        private void CMI_ResetKnown_Click(object sender, RoutedEventArgs e)
        {
            // Clears the known set without calling SaveKnownOrders, unlike CMI_SetUnKnown_Click.
            Model.Instance.KnownOrders.Clear();
            Model.Instance.OrderListChanged();
            Model.Instance.UpdateNewOrders();
            UpdateGridview();
        }
        #endregion

        private void CMI_SetKnown_Click(object sender, RoutedEventArgs e)
        {
            // Replaces the known set with the IDs of all open orders in the full list; completed
            // orders are left out and the set is not saved here.
            HashSet<long> newKnown = new HashSet<long>();
            foreach (Order o in Model.Instance.FullOrderList)
            {
                if (!o.CompletedAt.HasValue)
                    newKnown.Add(o.OrderID);
            }
            Model.Instance.KnownOrders = newKnown;

            Model.Instance.OrderListChanged();
            Model.Instance.UpdateNewOrders();
            UpdateGridview();
        }

        private void CMI_PlanCurrent_Click(object sender, RoutedEventArgs e)
        {
            PlanSelectedOrder();
        }

        private void CMI_Edit_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedOrder == null)
                return;
            if (SingleSelection == false)
                return;


            SelectedOrder = Model.Instance.Client.GetOrder(SelectedOrder.OrderID);
            EditMode = true;
        }

        private void BtPlanOrder_Click(object sender, RoutedEventArgs e)
        {
            PlanSelectedOrder();

        }

        private void OrderListGrid_SelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
        {

        }

        private void CMI_SetUnKnown_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same guards as SelectedOrderChanged, but removes the ID from the known set
            // and saves it.
            if (SelectedOrder == null)
                return;
            if (SelectedOrder.OrderID == 0)
                return;
            if (SelectedOrder.CompletedAt != null)
                return;


            if (Model.Instance.KnownOrders.Contains(SelectedOrder.OrderID))
            {
                // The order stays unknown until SelectedOrder changes to it again, which would
                // re-add it.
                Model.Instance.KnownOrders.Remove(SelectedOrder.OrderID);
                Model.Instance.SaveKnownOrders();
                Model.Instance.UpdateNewOrders();
                Model.Instance.OrderListChanged();
                UpdateGridview();
            }
        }

        private void MI_CopyAll_Click(object sender, RoutedEventArgs e)
        {
            // Copying is delegated to the grid: all rows here, only the selected rows in
            // MI_CopySelected_Click.
            OrderListGrid.CopyAll();
        }

        private void MI_CopySelected_Click(object sender, RoutedEventArgs e)
        {
            OrderListGrid.CopySelected();
        }
    }
}
