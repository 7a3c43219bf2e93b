/*
 * Wraps a category tree (dtCategory) and a search list for choosing an asset, mirroring its
 * dependency properties into the AssetSelectModel held in DataContext. SelectedItem flows both
 * ways: the property callback pushes a new value into the view model and raises the bubbling
 * SelectionChanged event, and the view model's PropertyChanged for SelectedItem writes back into
 * the property. WPF skips the callback when the value is unchanged, which ends that round trip.
 * ShowJumpToMap and JumpMenu are also bound two-way to the view model. The constructor reads
 * ViewModel right after InitializeComponent, so DataContext must be an AssetSelectModel by then.
 */
using Infragistics.Controls.Menus;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WPF_Smart.Controls
{
	public partial class AssetSelectControl : UserControl
	{
    public static readonly DependencyProperty ShowTrackerTypeFilterProperty =
				DependencyProperty.Register("ShowTrackerTypeFilter", typeof(bool), typeof(AssetSelectControl),
				new PropertyMetadata(false, (o, e) =>
				{
					(o as AssetSelectControl).ViewModel.ShowTrackerTypeFilter = (bool)e.NewValue;
				}));

		public static readonly DependencyProperty ShowJumpToMapProperty =
				DependencyProperty.Register("ShowJumpToMap", typeof(bool), typeof(AssetSelectControl),
				new PropertyMetadata(true, (o, e) =>
				{
					(o as AssetSelectControl).ViewModel.ShowJumpToMap = (bool)e.NewValue;
				}));


		public static readonly DependencyProperty JumpMenuProperty =
				DependencyProperty.Register("JumpMenu", typeof(bool), typeof(AssetSelectControl),
				new PropertyMetadata(true, (o, e) =>
				{
					(o as AssetSelectControl).ViewModel.JumpMenu = (bool)e.NewValue;
				}));

		/// <summary>
		/// Raises SelectionChanged on every change, whether the value came from outside or from the
		/// view model.
		/// </summary>
		public static readonly DependencyProperty SelectedItemProperty =
				DependencyProperty.Register("SelectedItem", typeof(Object), typeof(AssetSelectControl),
				new PropertyMetadata(null, (o, e) =>
				{
					(o as AssetSelectControl).ViewModel.SelectedItem = e.NewValue;
					(o as AssetSelectControl).RaiseSelectionChangedEvent();
				}));

		/// <summary>
		/// Has no callback and is not passed to the view model; it defaults to Auto.
		/// </summary>
		public static readonly DependencyProperty HorizontalScrollBarVisibilityValueProperty =
			DependencyProperty.Register("HorizontalScrollBarVisibilityValue", typeof(ScrollBarVisibility), typeof(AssetSelectControl),
			new PropertyMetadata(ScrollBarVisibility.Auto));

		/// <summary>
		/// Bubbling lets parent elements handle a selection change without a direct handler on this
		/// control.
		/// </summary>
		public static readonly RoutedEvent SelectionChangedEvent =
				EventManager.RegisterRoutedEvent(
				"SelectionChanged",
				RoutingStrategy.Bubble,
				typeof(RoutedEventHandler),
				typeof(AssetSelectControl));

		public AssetSelectControl()
		{
			InitializeComponent();

			// The view model gets direct access to the search list grid.
			ViewModel.AssetListDataGrid = SearchSelectList;
			ViewModel.ScrollToSelectedNode += ViewModel_ScrollToSelectedNode;
			this.SetBinding(ShowJumpToMapProperty, new Binding("ShowJumpToMap") { Source = ViewModel, Mode = BindingMode.TwoWay });
			this.SetBinding(JumpMenuProperty, new Binding("JumpMenu") { Source = ViewModel, Mode = BindingMode.TwoWay });
			ViewModel.PropertyChanged += ViewModel_PropertyChanged;

			this.Loaded += AssetSelectControl_Loaded;
		}

		private void AssetSelectControl_Loaded(object sender, RoutedEventArgs e)
		{
			// reselect old item on reload
			var saveSelectedItem = SelectedItem;
			dtCategory.SelectedDataItems = null;
			SelectedItem = saveSelectedItem;
		}

		// update two way binded SelectedItem property to trigger SelectionChangedEvent as well
		private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SelectedItem")
			{
				this.SelectedItem = ViewModel.SelectedItem;
			}
		}

		// xamtree lib doesn't scroll to item selected by binded SelectedDataItems, expand with nodes into view method
		private void ViewModel_ScrollToSelectedNode(CategoryTreeNode node)
		{
			// Scrolls to the first matching tree node only, and does nothing when no node matches.
			var xamtreenodes = this.dtCategory.GetNodesFromItems(new object[] { node }, true);
			if (xamtreenodes != null && xamtreenodes.Length > 0) this.dtCategory.ScrollNodeIntoView(xamtreenodes[0]);
		}

		internal AssetSelectModel ViewModel
		{
			get
			{
				return this.DataContext as AssetSelectModel;
			}
		}

		public bool ShowTrackerTypeFilter
		{
			get { return (bool)GetValue(ShowTrackerTypeFilterProperty); }
			set { SetValue(ShowTrackerTypeFilterProperty, value); }
		}

		public bool ShowJumpToMap
		{
			get { return (bool)GetValue(ShowJumpToMapProperty); }
			set { SetValue(ShowJumpToMapProperty, value); }
		}

		public bool JumpMenu
		{
			get { return (bool)GetValue(JumpMenuProperty); }
			set { SetValue(JumpMenuProperty, value); }
		}

		public Object SelectedItem
		{
			get
			{
				return GetValue(SelectedItemProperty);
			}
			set
			{
				SetValue(SelectedItemProperty, value);
			}
		}

		/// <summary>
		/// Handlers are stored on the view model's event, so subscribing requires DataContext to be
		/// set already.
		/// </summary>
		public event AssetSelectModel.DoubleClickedHandler DoubleClicked
		{
			add
			{
				ViewModel.DoubleClicked += value;
			}
			remove
			{
				ViewModel.DoubleClicked -= value;
			}
		}

		public ScrollBarVisibility HorizontalScrollBarVisibilityValue
		{
			get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityValueProperty); }
			set { SetValue(HorizontalScrollBarVisibilityValueProperty, value); }
		}

		public event RoutedEventHandler SelectionChanged
		{
			add { AddHandler(SelectionChangedEvent, value); }
			remove { RemoveHandler(SelectionChangedEvent, value); }
		}

		private void RaiseSelectionChangedEvent()
		{
			RoutedEventArgs newArgs = new RoutedEventArgs(AssetSelectControl.SelectionChangedEvent);
			RaiseEvent(newArgs);
		}

		private void CopyAllClick(object sender, RoutedEventArgs e)
		{
			// Both copy actions work on the search list grid, not on the category tree.
			SearchSelectList.CopyAllCommand.Execute(this);
		}

		private void CopySelectedClick(object sender, RoutedEventArgs e)
		{
			SearchSelectList.CopySelectedCommand.Execute(this);
		}
	}
}
