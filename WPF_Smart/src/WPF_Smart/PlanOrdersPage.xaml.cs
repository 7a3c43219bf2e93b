/*
 * Lets the user plan one order at a time by assigning timeline assets to its items. Selecting an
 * order in the combo sets the globally planned location. Selecting a form item zooms the timeline
 * to that item's period and marks matching assets. Clicking an asset or span then assigns it
 * through AssignSelectedAsset. The fields itemstart, itemend and hasspan are written by
 * ZoomOnTimePeriod and read by the assignment code, so zooming must happen before any assignment.
 * The finish button saves the order and moves on to the next one.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WPF_Smart.Controls;

namespace WPF_Smart
{
	/// <summary>
	/// Interaktionslogik für PlanOrdersPage.xaml
	/// </summary>
	public partial class PlanOrdersPage : UserControl, INotifyPropertyChanged
	{
		#region Dependency Properties
		public static readonly DependencyProperty StartTimeProperty =
			DependencyProperty.Register("StartTime", typeof(DateTime), typeof(PlanOrdersPage));
		public static readonly DependencyProperty EndTimeProperty =
			DependencyProperty.Register("EndTime", typeof(DateTime), typeof(PlanOrdersPage));
		#endregion
		#region SelectedOrder Property
		/// <summary>
		/// Wraps the selected order as an entity observed through the model's order list; the
		/// SelectedOrder property reads and writes it via Entity.
		/// </summary>
		private ObservedEntity<Order> _SelectedOrder;
		public Order SelectedOrder {
			get { return _SelectedOrder.Entity; }
			// Raises PropertyChanged only when a different order reference is set.
			set { if (value != _SelectedOrder.Entity) { _SelectedOrder.Entity = value; NotifyPropertyChanged("SelectedOrder"); } }
		}
		#endregion

		public PlanOrdersPage() {
			// Created before InitializeComponent so that _SelectedOrder is not null when XAML
			// bindings first read SelectedOrder, since its getter dereferences it.
			_SelectedOrder = Model.Instance.OrderList.GetObservedEntity(this, "SelectedOrder", true);
			InitializeComponent();
		}
		#region public Dependency accessors
		public DateTime StartTime {
			get { return (DateTime)this.GetValue(StartTimeProperty); }
			set { this.SetValue(StartTimeProperty, value); }
		}
		public DateTime EndTime {
			get { return (DateTime)this.GetValue(EndTimeProperty); }
			set { this.SetValue(EndTimeProperty, value); }
		}
		/// <summary>
		/// Local-time period of the current form item, as computed by ZoomOnTimePeriod;
		/// AssignSelectedAsset and DeleteOldAssignment reuse it.
		/// </summary>
		DateTime itemstart;
		DateTime itemend;
		#endregion
		private void ZoomOnTimePeriod(OrderItem item) {
			itemstart = new DateTime();
			itemend = new DateTime();
			// Reset first so that any early return leaves hasspan false, which makes
			// TimeLineTableControl_SelectionMade ignore timeline clicks.
			hasspan = false;
			if (item == null)
				return;
			if (SelectedOrder == null)
				return;
			// Item dates win; when an item date is missing, the order's date is used instead, and
			// if both are missing the method gives up.
			if (item.StartDate != null)
				itemstart = (DateTime)(item.StartDateLocal);
			else if (SelectedOrder.StartDate != null)
				itemstart = (DateTime)(SelectedOrder.StartDateLocal);
			else
				return;
			if (item.EndDate != null)
				itemend = TimeLineTable.EndTimeCorrected((DateTime)item.EndDateLocal);
			else if (SelectedOrder.EndDate != null)
				itemend = TimeLineTable.EndTimeCorrected((DateTime)SelectedOrder.EndDateLocal);
			else
				return;
			// Rejects periods starting before 1970 or reversed periods; hasspan stays false for
			// them.
			if (itemstart < new DateTime(1970, 1, 1))
				return;
			if (itemstart > itemend)
				return;
			double frameExtension = 0.25;
			double minExtension = 1.0;
			TimeSpan totaltime = (itemend - itemstart);
			// The zoom adds a 25% margin plus one day. For a 4-day item: center = itemend + 0.5 -
			// 1.25/2*4 = itemend - 2 days, which is the item's midpoint.
			var center = itemend.AddDays(0.5 * minExtension - (minExtension + frameExtension) / 2.0 * totaltime.TotalDays);
			double diagramWidth;
			diagramWidth = TimeLineTable.GetDiagramWidth();
			// For the same 4-day item, days = 4*1.25 + 1 = 6, so a 1200-pixel diagram gets a scale
			// of 200 per day.
			double days = totaltime.TotalDays * (minExtension + frameExtension) + minExtension;
			var scale = diagramWidth / days;
			ViewPeriod timePeriod = new ViewPeriod(center, scale);
			Model.Instance.GlobalViewPeriod = timePeriod;
			// Limits the timeline to the item period; OrderFormControl_SelectionChanged clears
			// this to null before each new zoom.
			Model.Instance.GlobalLimits = new TimePeriod(itemstart, itemend);
			hasspan = true;
		}

		// will delete an old assignment from the timeline (case: new assignment is requested on a different asset)
		// BUT: will not call WS.DB
		private void DeleteOldAssignment(ref OrderItem item) {
			// The span is removed only if it matches on every check: its start equals itemstart,
			// its end equals the item's corrected end date, it has the order's location and
			// orderer, and it is a reservation. Spans that differ in any way stay on the timeline.
			if (item.AssetID != null) {
				Asset oldAsset = Model.Instance.GetAsset((long)item.AssetID);
				TimeLineSpanList spanlist = Model.Instance.GetSpanList(oldAsset);
				if (spanlist != null) {
					TimeLineSpan span = spanlist.getCollision(itemstart.ToLocalTime(), TimeLineTable.EndTimeCorrected(itemend).ToLocalTime(), null);
					if (span != null)
						if (span.from == itemstart.ToLocalTime())
							if (span.until == TimeLineTable.EndTimeCorrected((DateTime)item.EndDate).ToLocalTime())
								if (span.LocationID == SelectedOrder.Location.LocationID)
									if (span.OwnerID == SelectedOrder.Orderer.UserID)
										if (span.spantype.typeid == TimeLineSpan.TimeLineSpanTypes.TLST_Reserved)
											if (spanlist.Contains(span)) {
												spanlist.Remove(span);
											}
				}
				// Cleared whenever the item had an asset, whether or not a matching span was
				// found.
				item.AssetID = null;
			}
		}



		// Will assign item to the selected asset (e.asset or e.span.asset)
		private void AssignSelectedAsset(SelectionMadeEventArgs e) {
			// The caller calls this only when exactly one form item is selected.
			OrderItem item = orderformcontrol.SelectedItems[0];
			if (e.asset == null)
			{
				return;
			}
			// Choosing the asset the item already has does nothing.
			if ((item.AssetID != null) && (item.AssetID == e.asset.AssetID)) {
				return;
			}
			//Verbindlichkeitsprüfung
			if(e.asset.RentalEquipment && e.asset.RentalPeriodEnd != null)
			{
				TimeLineSpan newSpan = e.span;

				if(newSpan == null && SelectedOrder != null && SelectedOrder.StartDate != null && SelectedOrder.EndDate != null) //Ganztags auf den Bauhof!
				{
					newSpan = new TimeLineSpan(null);
					newSpan.from = (DateTime)SelectedOrder.StartDateLocal;
					newSpan.until = (DateTime)(SelectedOrder.EndDateLocal);
				}

				// Without a span and without full order dates, nothing is assigned.
				if(newSpan == null)
					return;

				// If the rental ends inside the period, the RentalShort question is asked; if it
				// ends before the period starts, RentalOut is asked. Any answer other than Yes
				// aborts.
				if ((DateTime)e.asset.RentalPeriodEndLocal < newSpan.until)
				{
					if ((DateTime)e.asset.RentalPeriodEndLocal > newSpan.from)
					{
						if(MessageBox.Show((string)FindResource("RentalShort"), (string)FindResource("Question"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
							return;
					}
					else
					{
						if (MessageBox.Show((string)FindResource("RentalOut"), (string)FindResource("Question"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
							return;
					}
				}
			}

			// When an existing span was clicked, the asset is refused silently if any item of this
			// order already uses it. A span that does not overlap the item period at all needs
			// confirmation.
			if (e.span != null)
			{
				foreach (OrderItem op in SelectedOrder.OrderItems)
					if (op.AssetID == e.asset.AssetID)
						return;

				if((itemstart >= e.span.until) || (TimeLineTable.EndTimeCorrected(itemend) <= e.span.from))
					if (MessageBox.Show((string)FindResource("NoFit"), (string)FindResource("Question"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
						return;
			}

			// remove old assignment of OrderItem
			DeleteOldAssignment(ref item);


			// The new asset is sent to the server asynchronously before the timeline is changed.
			item.AssetID = e.asset.AssetID;
			// reflect AssetID change to server for the OrderItem
			Model.Instance.Client.UpdateOrderItemAsync2(item);

			if (e.span!=null)
			{
				// fit Item to timeline
				// inform user in case of over-/underallocation
				if((itemstart < (e.span.from.AddHours(-4))) ||
					((TimeLineTable.EndTimeCorrected(itemend) > (e.span.until.AddHours(4)))))
				{
					// Uncovered on both sides: on Yes, unassigned copies with id 0 are made for
					// the front and back parts.
					if ((itemstart < (e.span.from.AddHours(-4))) && (TimeLineTable.EndTimeCorrected(itemend) > (e.span.until.AddHours(4)))) {
						// warn in case of overallocation - both front and back
						if (MessageBox.Show(String.Format((string)FindResource("MissingTwo"),
							((DateTime)(itemstart.ToLocalTime())).ToString(),
							e.span.from.ToString(),
							e.span.until.ToString(),
							((DateTime)(TimeLineTable.EndTimeCorrected(itemend).ToLocalTime())).ToString()),
							(string)FindResource("Question"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes) {
							OrderItem openingItem = new OrderItem(item);
							openingItem.AssetID = null;
							openingItem.OrderItemID = 0;
							openingItem.EndDate = TimeLineTable.InverseEndTimeCorrection(e.span.from);
							OrderItem closingItem = new OrderItem(item);
							closingItem.AssetID = null;
							closingItem.OrderItemID = 0;
							closingItem.StartDate = e.span.until;
							int index = SelectedOrder.OrderItems.IndexOf(item);
							// The opening item goes at the item's index, which pushes the item to
							// index+1, so index+2 places the closing item directly after it.
							SelectedOrder.OrderItems.Insert(index, openingItem);
							SelectedOrder.OrderItems.Insert(index + 2, closingItem);
							orderformcontrol.Refresh();
						}
					}
					// inform user in case of overallocation at the beginning
					else if (itemstart < (e.span.from.AddHours(-4))) {
						if (MessageBox.Show(String.Format((string)FindResource("MissingOne"), ((DateTime)(itemstart.ToLocalTime())).ToString(),
							e.span.from.ToString()),
								(string)FindResource("Question"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes){
							OrderItem openingItem = new OrderItem(item);
							openingItem.AssetID = null;
							// The span start is passed through InverseEndTimeCorrection because it
							// becomes an end date, which the timeline later corrects again.
							openingItem.EndDate = TimeLineTable.InverseEndTimeCorrection( e.span.from);
							openingItem.OrderItemID = 0;
							int index = SelectedOrder.OrderItems.IndexOf(item);
							SelectedOrder.OrderItems.Insert(index, openingItem);
							orderformcontrol.Refresh();
						}
					}

					else { // inform user in case of overallocation at the end
						if (MessageBox.Show(String.Format((string)FindResource("MissingOne"),
							e.span.until.ToString(), ((DateTime)(TimeLineTable.EndTimeCorrected(itemend).ToLocalTime())).ToString()),
							(string)FindResource("Question"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes) {
							OrderItem closingItem = new OrderItem(item);
							closingItem.AssetID = null;
							closingItem.OrderItemID = 0;
							closingItem.StartDate = e.span.until;
							int index = SelectedOrder.OrderItems.IndexOf(item);
							// A closing part alone is inserted directly after the item.
							SelectedOrder.OrderItems.Insert(index + 1, closingItem);
							orderformcontrol.Refresh();
						}
					}

				}
				// The item takes the span's exact period whatever the user answered above.
				item.StartDate = e.span.from;
				item.EndDate = e.span.until;

				// adjust span
				TimeLineSpan newspan = new TimeLineSpan(e.span);
				newspan.location = SelectedOrder.Location;

				e.span.ChangeTo(newspan);

				// update Order
				Model.Instance.Client.UpdateOrderAsync2(SelectedOrder);
				return;
			}
			else
			{
				// no collidiung span, create new one
				item.StartDate = itemstart;
				item.EndDate = itemend;
				if (!TimeLineTable.TryCreateSpan(item, SelectedOrder.Location, SelectedOrder.Orderer))
				{
					// Fallback when span creation fails: if the asset's row reports availability
					// for the period, the spans in between are removed, availability is blocked in
					// the cache, and creation is tried once more. Either way the method returns
					// without advancing the form.
					TimeLineControl control = TimeLineTable.GetTimeLineControl(item.Asset);
					if (control!=null && control.IsAvailable(itemstart, itemend) && control.SpanList != null)
					{
						control.SpanList.RemoveBetween(itemstart, itemend);
						AvailabilityCache.Instance.BlockAvailableBetween((long)item.AssetID, SelectedOrder.LocationID, itemstart, itemend);
						if (!TimeLineTable.TryCreateSpan(item, SelectedOrder.Location, SelectedOrder.Orderer))
						{
							item.AssetID = null;
							MessageBox.Show((string)FindResource("Collision"), (string)FindResource("WarnungStr"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
						}
						return;
					}

					// If the asset is not available, the item is unassigned locally and the
					// Collision warning is shown.
					item.AssetID = null;
					MessageBox.Show((string)FindResource("Collision"), (string)FindResource("WarnungStr"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
					return;
				}
			}
			// Reached only when the first TryCreateSpan succeeds; it moves the form to the next
			// item.
			int idx = orderformcontrol.getSelectedIndex();
			if (idx >= 0)
				orderformcontrol.setSelectedIndex(idx + 1);

		}


		// request to asssign the selected form item to an asset of the timeline
		private void TimeLineTableControl_SelectionMade(object sender, SelectionMadeEventArgs e) {
			// Clicks are ignored until ZoomOnTimePeriod has found a valid period.
			if (!hasspan)
				return;
			if (SelectedOrder == null) {
				MessageBox.Show((string)FindResource("NoOrder"), (string)FindResource("HinweisStr"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
			if (SelectedOrder.Orderer == null) {
				MessageBox.Show((string)FindResource("NoOwner"), (string)FindResource("HinweisStr"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
			if (SelectedOrder.Location == null) {
				MessageBox.Show((string)FindResource("NoLocation"), (string)FindResource("HinweisStr"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
			if (e.asset != null)
			{
				if (orderformcontrol.SelectedItems == null) {
					MessageBox.Show((string)FindResource("NoItem"), (string)FindResource("HinweisStr"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
					return;
				}
				if (orderformcontrol.SelectedItems.Count == 0) {
					MessageBox.Show((string)FindResource("NoItem"), (string)FindResource("HinweisStr"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
					return;
				}
				// With several items selected, nothing is assigned, but the timeline is still
				// refreshed below.
				if (orderformcontrol.SelectedItems.Count == 1)
					AssignSelectedAsset(e);
			}
			TimeLineTable.UpdateAll();
		}

		// user selects another order
		private void OrderCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			TimeLineTable.ClearAssetsMarked();
			if (OrderCombo.SelectedItem == null)
			{
				// -1 stands for no planned location when no order is selected.
				Model.Instance.GlobalPlannedLocationID = -1;
				return;
			}
			Model.Instance.GlobalPlannedLocationID = ((Order)OrderCombo.SelectedItem).LocationID;
		}

		// item at form was changed, adjust display
		private void OrderFormControl_SelectionChanged(object sender, RoutedEventArgs e) {
			// The marks, the filter text and the limits are cleared first, so a selection without
			// items leaves an unfiltered timeline.
			TimeLineTable.ClearAssetsMarked();
			TimeLineTable.FilterInput.Text = "";
			Model.Instance.GlobalLimits = null;
			if (orderformcontrol.SelectedItems == null) {
				return;
			}
			if (orderformcontrol.SelectedItems.Count == 0) {
				return;
			}
			// Pairs with Model.Instance.Finished at the end; the early returns above happen before
			// setWaiting.
			Model.Instance.setWaiting("");
			OrderItem orderItem = orderformcontrol.SelectedItems[0];
			ZoomOnTimePeriod(orderItem);
			// notfound stays true until a plannable matching asset is shown; found records that
			// matching assets exist but are all marked NotPlanable.
			bool notfound = true;
			bool found = false;

			// Items are matched by AssetID, CategoryID or AssetTypeID against ItemID, depending on
			// ItemType; deleted assets are skipped in every case.
			switch (orderItem.ItemType)
			{
				case (int)EntityTypes.etAsset:
					{
						// order is concrete asset
						TimeLineTable.SetSortOrder(SortComboItems.SORTBYNAME);
							foreach (Asset asset in Model.Instance.AssetList)
							{
								if (asset.Status != (int)StatusValues.svDeleted) {
									if (asset.AssetID == orderItem.ItemID) {
										if (asset.NotPlanable == true) {
											found = true;
										}
										else {
											notfound = false;
											TimeLineTable.SetAssetMarked(asset, true);
											TimeLineTable.ShowAsset(asset);
										}
									}
								}
							}
						break;
					}

					case (int)EntityTypes.etCategory:
					{
						// order is category
						List<Asset> showassets = new List<Asset>();
						foreach (Asset asset in Model.Instance.AssetList)
						{
							if (asset.Status != (int)StatusValues.svDeleted) {
								if (asset.CategoryID == orderItem.ItemID) {
									if (asset.NotPlanable == true) {
										found = true;
									}
									else {
										TimeLineTable.SetAssetMarked(asset, true);
										showassets.Add(asset);
										notfound = false;
									}
								}
							}
						}
						TimeLineTable.SetSortOrder(SortComboItems.SORTBYCAT);
						TimeLineTable.ShowAssets(showassets);

						break;
					}

					case (int)EntityTypes.etAssetType:
					{
						// order is assettype
						List<Asset> showassets = new List<Asset>();
						TimeLineTable.SetSortOrder(SortComboItems.SORTBYTYPE);
						foreach (Asset asset in Model.Instance.AssetList) {
							if (asset.Status != (int)StatusValues.svDeleted && asset.AssetType != null) {
								// only show type of order
								if (asset.AssetTypeID == orderItem.ItemID) {
									if (asset.NotPlanable == true) {
										found = true;
									}
									else {
										TimeLineTable.SetAssetMarked(asset, true);
										showassets.Add(asset);
										notfound = false;
									}
								}
							}
						}
						TimeLineTable.ShowAssets(showassets);

						break;
					}

					default:
					{
						TimeLineTable.SetSortOrder(SortComboItems.SORTBYNAME);
						break;
					}
			}

			// If nothing matched, the asset already assigned to the item is shown instead.
			if (notfound)
			{
				if (orderItem.Asset != null)
				{
					TimeLineTable.SetAssetMarked(orderItem.Asset, true);
					TimeLineTable.ShowAsset(orderItem.Asset);
					notfound = false;
				}

				if (notfound)
				{
					NoFitLabel.Visibility = Visibility.Visible;
					// NoDispoLabel is only shown when unplannable matches existed. The timer then
					// waits 1500 ms instead of 800 ms.
					NoDispoLabel.Visibility = found ? Visibility.Visible : Visibility.Collapsed;
					timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(800 + (found ? 700 : 0)) };
					timer.Tick += new EventHandler(HideNoFitLabel);
					timer.Start();
				}
			}
			Model.Instance.Finished();
		}
		private DispatcherTimer timer;
		private void HideNoFitLabel(object sender, EventArgs e) {
			// Stopped at once so the tick runs a single time. Only NoFitLabel is hidden;
			// NoDispoLabel stays until the next selection resets it.
			timer.Stop();
			NoFitLabel.Visibility = Visibility.Collapsed;
		}

		#region ComboSelectedIndex dependency property
		public int ComboSelectedIndex {
			get { return (int)this.GetValue(ComboSelectedIndexProperty); }
			set { this.SetValue(ComboSelectedIndexProperty, value); }
		}
		/// <summary>
		/// Defaults to 0; each change updates the enabled state of the previous and next buttons.
		/// </summary>
		public static readonly DependencyProperty ComboSelectedIndexProperty =
			DependencyProperty.Register("ComboSelectedIndex", typeof(int), typeof(PlanOrdersPage),
				new PropertyMetadata(0, new PropertyChangedCallback(PlanOrdersPage.ComboSelectedIndexChangedStatic)));
		static private void ComboSelectedIndexChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			((PlanOrdersPage)d).ComboSelectedIndexChanged();
		}
		private void ComboSelectedIndexChanged() {
			OrderBefore.IsEnabled = ComboSelectedIndex > 0;
			// With 5 orders, index 4 or -1 disables the next button, and index 0 disables the
			// previous button.
			OrderAfter.IsEnabled = ((ComboSelectedIndex != OrderCombo.Items.Count - 1) && (ComboSelectedIndex != -1));
		}
		#endregion

		#region buttons
		private void OrderBefore_Click(object sender, RoutedEventArgs e) {
			// Clamped at 0, so on the first order the click just reselects it and its first item.
			int index = OrderCombo.SelectedIndex - 1;
			if (index < 0)
				index = 0;
			Model.Instance.setWaiting("");
			OrderCombo.SelectedIndex = index;
			orderformcontrol.setSelectedIndex(0);
			Model.Instance.Finished();
		}
		private void OrderAfter_Click(object sender, RoutedEventArgs e) {
			NextOrder();
		}
		private void NextOrder()
		{
			Model.Instance.setWaiting("");
			int idx = OrderCombo.SelectedIndex;
			// With no order selected, idx becomes Count-1 and then Count, so the selection stays
			// at -1. From the last order, the selection is cleared. With 3 orders, index 1 moves
			// to 2 and index 2 moves to -1.
			if (idx < 0)
				idx = OrderCombo.Items.Count - 1;
			idx++;
			if (idx >= OrderCombo.Items.Count)
				OrderCombo.SelectedIndex = -1;
			else {
				OrderCombo.SelectedIndex = idx;
				orderformcontrol.setSelectedIndex(0);
			}
			Model.Instance.Finished();
		}
		private void FinishButton_Click(object sender, RoutedEventArgs e) {
			if (SelectedOrder == null)
				return;
			// Immutable is set on the local order before the question below, so it stays set even
			// if the user declines.
			if (!SelectedOrder.Immutable)
				SelectedOrder.Immutable = true;
			// Counts items that refer to an item but have no asset, with AssetID null or 0; the
			// user must confirm finishing with them.
			int count = 0;
			foreach (OrderItem oi in SelectedOrder.OrderItems)
				if (oi.ItemID != null) {
					if (oi.AssetID == null)
						count++;
					else {
						if (oi.AssetID == 0)
							count++;
					}
				}
			if (count > 0) {
				if (MessageBox.Show(String.Format((string)FindResource("StillUndefined"), count), (string)FindResource("FrageStr"),
					MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
					return;
			}
			SendOrderConfirmation(SelectedOrder);
			SelectedOrder.CompletedAt = DateTime.Now;
			// This is a synchronous call; its result replaces the selected order, and its items
			// are then saved one by one.
			SelectedOrder = Model.Instance.Client.UpdateOrder(SelectedOrder);
			if (SelectedOrder != null) {
				foreach (OrderItem oi in SelectedOrder.OrderItems) {
					Model.Instance.Client.UpdateOrderItem(oi);
				}
			}
			NextOrder();
		}

		private void SendOrderConfirmation(Order selectedOrder)
		{
		}

		#endregion
		#region window state
		private void planorders_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
			// When the page becomes visible with orders listed but none selected, the first order
			// is chosen.
			if ((SelectedOrder == null) && (OrderCombo.Items.Count > 0))
				OrderCombo.SelectedIndex = 0;
		}
		#endregion

		internal void EditOrder(Order order) {
			if (order == null)
				return;
			// Orders are matched by OrderID rather than by reference; with no match, the selection
			// stays unchanged.
			foreach (Order oorder in OrderCombo.Items) {
				if (oorder.OrderID == order.OrderID) {
					OrderCombo.SelectedItem = oorder;
					return;
				}
			}
		}

		private void TimeLineTableControl_SelectionMade(object sender, object e) {

		}

		/// <summary>
		/// True only after ZoomOnTimePeriod found a usable period for the current item.
		/// </summary>
		bool hasspan=false;
		public event PropertyChangedEventHandler PropertyChanged;

		public void NotifyPropertyChanged(String propName)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}
	}
}
