/*
 * A WPF user control for picking an asset or a category. The picker is a tree bound to the shared
 * category tree of Model.Instance, or a flat search list. The pick is reported as SelectedItem and
 * through the bubbling SelectionChanged and SelectionClicked routed events. Search text, location
 * and tracker filters and the current node are pushed into the view model held in the "viewmodel"
 * resource, and search runs are debounced through one reused deferred action. Lookup helpers walk
 * the view model's top-level nodes and each Category's Assets and Children to find assets,
 * categories and their TreeViewItem containers. Context menu handlers pass the selected asset to
 * the shared controller.
 */
#pragma warning disable 1591

namespace WPF_Smart {
    using Infragistics.Windows.DataPresenter.Events;
    using Infragistics.Windows.Editors.Events;
    using ElneRel.SmartDispo.BusinessObjects;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.Remoting.Channels;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using WPF_Smart.Controls;

    /// <summary>
    /// Interaction logic for AssetSelectControl.xaml
    /// </summary>
    public partial class AssetSelectControl : UserControl {
        #region DependencyProperties
        /// <summary>
        /// Defaults to Auto, and Instance_PropertyChanged switches it from
        /// Model.Instance.CatTreeHS: true gives Disabled, false gives Auto.
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollBarVisibilityValueProperty =
            DependencyProperty.Register("HorizontalScrollBarVisibilityValue", typeof(ScrollBarVisibility), typeof(AssetSelectControl), new PropertyMetadata(ScrollBarVisibility.Auto));

        /// <summary>
        /// Any change of this flag, in either direction, clears the view model's tracker filter, so
        /// showing or hiding the tracker combo always starts with no tracker filter.
        /// </summary>
        public static readonly DependencyProperty ShowTrackerTypeFilterProperty = DependencyProperty.Register("ShowTrackerTypeFilter",
                                                                                                                            typeof(bool),
                                                                                                                            typeof(AssetSelectControl),
                                                                                                                            new PropertyMetadata(false,
                                                                                                                                                 (o,
                                                                                                                                                  e) => { ((AssetSelectControl)o).model.SelectedTrackerFilter = null; }));

        /// <summary>
        /// Defaults to true; the change callback copies the value into the view model, and
        /// ContextMenu_Opened_1 reads it to show or hide ShowTrackingMenu2.
        /// </summary>
        public static readonly DependencyProperty ShowJumpToMapProperty = DependencyProperty.Register("ShowJumpToMap",
            typeof(bool), typeof(AssetSelectControl), new PropertyMetadata(true, ShowJumpToMapChangedStatic));

        #endregion DependencyProperties

        /// <summary>
        /// Both events bubble, so any ancestor can handle them; SelectionChanged follows a
        /// selection change in the tree or the search list, SelectionClicked follows a double click
        /// in either.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AssetSelectControl));
        public static readonly RoutedEvent SelectionClickedEvent = EventManager.RegisterRoutedEvent("SelectionClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AssetSelectControl));

        /// <summary>
        /// Holds whatever the tree or the search list last selected, an Asset or a Category from
        /// the tree or the list's data item, and is null until something is selected.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(AssetSelectControl), new PropertyMetadata(null));
        /// <summary>
        /// When false, right-clicking an asset leaves the tree's ContextMenu as it was instead of
        /// switching to AssetContext; categories still get CatContext.
        /// </summary>
        public static readonly DependencyProperty JumpMenuProperty = DependencyProperty.Register("JumpMenu", typeof(bool), typeof(AssetSelectControl), new PropertyMetadata(true));
        /// <summary>
        /// Created on the first filter trigger and then reused, with each later trigger calling
        /// Defer again with 250 ms.
        /// </summary>
        DeferredAction deferredAction;

        /// <summary>
        /// Looked up in the control's resources on every access, so it is only usable after
        /// InitializeComponent has loaded the XAML resources.
        /// </summary>
        public AssetSelectionViewModel model {
            get {
                return (AssetSelectionViewModel)Resources["viewmodel"];
            }
        }

        /// <summary>
        /// InitializeComponent must come first, since the named elements and the "viewmodel"
        /// resource only exist after it; the view model's node is then seeded from the tree's
        /// current selection before the change handlers are attached.
        /// </summary>
        public AssetSelectControl() {
            InitializeComponent();
            AssetSelectTree.ItemsSource = Model.Instance.CategoryTree.TreeChildren;
            model.selectedNode = AssetSelectTree.SelectedItem;
            model.PropertyChanged += Model_PropertyChanged;
            AssetSelectTree.SelectedItemChanged += AssetSelectTree_SelectedItemChanged;
            Model.Instance.PropertyChanged += Instance_PropertyChanged;
            Model.Instance.OnFinishedLoading += Instance_OnFinishedLoading;
        }

        /// <summary>
        /// Depth-first search by AssetID. With no category given it scans the view model's
        /// top-level nodes: assets are compared directly and other nodes are searched as
        /// categories. Inside a category, direct Assets are checked before recursing into Children,
        /// and the first match is returned, or null.
        /// </summary>
        Asset FindAssetInTree(long assetid,Category cat = null) {
            if (cat == null) {
                foreach( object o in model) {
                    if (o is Asset) {
                        if ((o as Asset).AssetID != assetid) continue;
                        return o as Asset;
                    }
                    var asset = FindAssetInTree(assetid,o as Category);
                    if (asset != null) {
                        return asset;
                    }
                }
            } else {
                foreach(Asset a in cat.Assets) {
                    if (a.AssetID == assetid) return a;
                }
                foreach(Category c in cat.Children) {
                    var asset = FindAssetInTree(assetid, c);
                    if (asset != null) {
                        return asset;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// After a search finishes with the flat list shown, the current SelectedItem is reselected
        /// in SearchSelectList. Invoke at ApplicationIdle blocks the caller until the assignment
        /// has run behind pending higher-priority dispatcher work.
        /// </summary>
        void Model_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "SearchFinished") {
                if (!model.ShowSearchTree) {
                    Dispatcher.Invoke(new Action(() => {
                                                     SearchSelectList.SelectedDataItem = SelectedItem;
                                                 }),
                                      DispatcherPriority.ApplicationIdle);
                }
            }
        }

        /// <summary>
        /// Once the shared model has loaded, the search is re-run with always set, still through
        /// the 250 ms debounce.
        /// </summary>
        void Instance_OnFinishedLoading() {
            TriggerFilterUpdate(true);
        }

        void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName.Equals("CatTreeHS")) {
                var b = Model.Instance.CatTreeHS;
                HorizontalScrollBarVisibilityValue = b ? ScrollBarVisibility.Disabled : ScrollBarVisibility.Auto;
            }
        }

        /// <summary>
        /// Builds a style for the search list's record cell areas. The style binds each cell area
        /// to itself through AssetIsLockedConverter and sets bold text when the converter yields
        /// true. It replaces any earlier DataRecordCellAreaStyle.
        /// </summary>
        void ApplyRecordAreaStyle() {
            Style style = new Style(typeof(Infragistics.Windows.DataPresenter.DataRecordCellArea));

            DataTrigger trigger = new DataTrigger {
                                                      Binding = new Binding {
                                                                                RelativeSource = new RelativeSource(RelativeSourceMode.Self),
                                                                                Converter = new AssetIsLockedConverter()
                                                                            },
                                                      Value = true
                                                  };

            trigger.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
            style.Triggers.Add(trigger);

            SearchSelectList.FieldLayoutSettings.DataRecordCellAreaStyle = style;
        }

        public ScrollBarVisibility HorizontalScrollBarVisibilityValue {
            get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityValueProperty); }
            set { SetValue(HorizontalScrollBarVisibilityValueProperty, value); }
        }

        public bool ShowTrackerTypeFilter {
            get { return (bool)GetValue(ShowTrackerTypeFilterProperty); }
            set { SetValue(ShowTrackerTypeFilterProperty, value); }
        }

        public bool ShowJumpToMap {
            get { return (bool)GetValue(ShowJumpToMapProperty); }
            set { SetValue(ShowJumpToMapProperty, value); }
        }

        /// <summary>
        /// Static change callback required by PropertyMetadata; it forwards to the instance method
        /// on the control whose value changed.
        /// </summary>
        static void ShowJumpToMapChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((AssetSelectControl)d).ShowJumpToMapChanged();
        }

        void ShowJumpToMapChanged() {
            model.ShowJumpToMap = ShowJumpToMap;
        }

        /// <summary>
        /// The view model's node and SelectedItem are updated before the event is raised, so
        /// handlers read the new selection.
        /// </summary>
        void AssetSelectTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            model.selectedNode = AssetSelectTree.SelectedItem;
            SelectedItem = AssetSelectTree.SelectedItem;
            RaiseSelectionChangedEvent();
        }

        /// <summary>
        /// Every text change goes through the debounce with always false rather than searching per
        /// keystroke.
        /// </summary>
        void AssetSearch_TextChanged(object sender, TextChangedEventArgs e) {
            TriggerFilterUpdate(false);
        }

        /// <summary>
        /// The deferred lambda reads AssetSearch.Text when it runs, not when it was scheduled, so
        /// the search uses the text present after the delay.
        /// </summary>
        void TriggerFilterUpdate(bool always=false) {
            if (deferredAction == null) {
                deferredAction = DeferredAction.Create(() => { model.SearchChanged(AssetSearch.Text,always); });
            }
            deferredAction.Defer(TimeSpan.FromMilliseconds(250));
        }

        #region Selected Changed Event

        /// <summary>
        /// CLR wrapper that registers handlers with the routed event system instead of a delegate
        /// field.
        /// </summary>
        public event RoutedEventHandler SelectionChanged {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        void RaiseSelectionChangedEvent() {
            RoutedEventArgs eventArgs = new RoutedEventArgs(SelectionChangedEvent);
            RaiseEvent(eventArgs);
        }

        #endregion Selected Changed Event

        #region Selected Clicked Event

        public event RoutedEventHandler SelectionClicked {
            add { AddHandler(SelectionClickedEvent, value); }
            remove { RemoveHandler(SelectionClickedEvent, value); }
        }

        /// <summary>
        /// Raised from this control and bubbling up from it, with no data beyond the routed event
        /// itself.
        /// </summary>
        void RaiseSelectionClickedEvent() {
            RoutedEventArgs eventArgs = new RoutedEventArgs(SelectionClickedEvent);
            RaiseEvent(eventArgs);
        }

        #endregion Selected Clicked Event
        public object SelectedItem {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Only resets the combo; the view model's SelectedFilter changes through
        /// LocationCombo_LocationChanged.
        /// </summary>
        public void ClearFilter() {
            LocationCombo.SelectedLocation = null;
        }

        void ButtonClearFilter_Click(object sender, RoutedEventArgs e) {
            ClearFilter();
        }

        /// <summary>
        /// Only resets the combo; the view model's tracker filter changes through
        /// TrackerCombo_SelectionChanged.
        /// </summary>
        public void ClearTrackerFilter() {
            TrackerCombo.SelectedItem = null;
        }

        void ButtonClearTrackerFilter_Click(object sender, RoutedEventArgs e) {
            ClearTrackerFilter();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        public void NotifyPropertyChanged(string propName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        
        void LocationCombo_LocationChanged(object sender, RoutedEventArgs e) {
            model.SelectedFilter = LocationCombo.SelectedLocation;
        }

        /// <summary>
        /// Two nodes are equal only if they have the same runtime type and the same ID. For
        /// example, two Asset objects with AssetID 7 are equal, but Asset 7 and Category 7 are not.
        /// Any other type gives false, even for the same instance, and a null first argument
        /// throws.
        /// </summary>
        bool IsEqual(object o1, object o2) {
            if (o1.GetType() != o2.GetType()) {
                return false;
            }

            if (o1 is Asset) {
                if (((Asset)o1).AssetID == ((Asset)o2).AssetID) {
                    return true;
                }

                return false;
            }

            if (o1 is Category) {
                if (((Category)o1).CategoryID == ((Category)o2).CategoryID) {
                    return true;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Walks the generated containers down the chain returned by GetParentCategories, looking
        /// each category up in the previous level. It never expands anything, so it returns null as
        /// soon as a level has no generated container. ShowAssetAsync expands and waits before
        /// calling it.
        /// </summary>
        TreeViewItem GetItem2(Asset asset) {
            if (asset == null) return null;
            var parents = Model.Instance.CategoryTree.GetParentCategories(asset.AssetID);
            ItemsControl current = AssetSelectTree;
            foreach(var item in parents) {
                if (!(current.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem child)) { return null; }
                current = child;
            }
            if (current != null) return current.ItemContainerGenerator.ContainerFromItem(asset) as TreeViewItem;
            return null;
        }

        /// <summary>
        /// Builds a stack from the node up through CategoryID or ParentID, resolving each ID with
        /// GetCatIntern until a lookup gives null. Example: an asset in category 5 whose parent 2
        /// has no parent pushes asset, 5, 2. Popping then starts at root 2 and walks down through 5
        /// to the asset.
        /// </summary>
        TreeViewItem getItem(object node) {
            var stack = new Stack<object>();
            while (node != null) {
                stack.Push(node);
                long? x = null;
                if (node is Asset)
                    x = (node as Asset).CategoryID;
                else
                    x = (node as Category).ParentID;
                node = GetCatIntern(x);
            }

            node = stack.Pop();
            if (!(AssetSelectTree.ItemContainerGenerator.ContainerFromItem(node) is TreeViewItem con)) {
                return null;
            }

            // The root container's Header must be the same instance as the popped node; an equal
            // copy with the same ID gives null.
            if (con.Header != node) {
                return null;
            }

            while (stack.Count > 0) {
                if (con == null) {
                    return null;
                }
                // Expanding and calling UpdateLayout at once forces the child containers to be
                // generated, so ContainerFromItem below can find them.
                if (!con.IsExpanded) {
                    con.IsExpanded = true;
                    con.UpdateLayout();
                }
                node = stack.Pop();
                // Children are matched by IsEqual (type and ID), not by reference, and the matched
                // child's container becomes the next level.
                foreach(object o in con.Items) {
                    if (IsEqual(o,node)) {
                        con = con.ItemContainerGenerator.ContainerFromItem(o) as TreeViewItem;
                        break;
                    }
                }
            }

            return con;
        }

        /// <summary>
        /// Tries each top-level node in turn and returns the first category found; null or 0 IDs
        /// always give null.
        /// </summary>
        Category GetCatIntern(long? catid) {
            Category cat = null;
            foreach (object c in model) {
                cat = localCat(catid, c);
                if (cat != null) {
                    break;
                }
            }

            return cat;
        }


        public TreeViewItem getItemFromNode(object node) {
            return getItem(node);
        }

        /// <summary>
        /// Clears the search text and forces an unfiltered search so the asset is present in the
        /// tree. The asset is then fetched again by ID, so the instance selected is the one the
        /// tree currently holds, and the method returns if that ID is gone.
        /// </summary>
        async Task ShowAssetAsync(Asset asset) {
            #region Check for updated version of asset

            if (asset == null) {
                return;
            }

            // for items that are not in the current tree, we need to reset the filter and reselect them
            AssetSearch.Text = "";
            model.SearchChanged("", true);
            model.WaitForSearchComplete();

            asset = Model.Instance.CategoryTree.GetAsset(asset.AssetID);
            if(asset == null) {
                return;
            }

            #endregion Check for updated version of asset

            // Each await resumes on the UI thread, and the two 250 ms pauses leave time for the
            // expanded categories and the selection to produce containers before GetItem2 looks
            // for them.
            Model.Instance.CategoryTree.ExpandToCategory(asset.CategoryID);
            await Task.Delay(250);
            asset.IsSelected = true;
            await Task.Delay(250);
            TreeViewItem item = GetItem2(asset);

            // The container may still be missing; the asset stays selected but is not scrolled to
            // or focused.
            if (item == null) {
                return;
            }

            item.BringIntoView();
            item.Focus();
        }

        
        /// <summary>
        /// The task is not awaited, so this returns before the asset is shown and callers never see
        /// exceptions from ShowAssetAsync.
        /// </summary>
        public void ShowAsset(Asset asset) {
            ShowAssetAsync(asset);
        }

        /// <summary>
        /// Looks the asset up by AssetID across the top-level nodes and returns the instance held
        /// in the view model, which may differ from the argument, or null.
        /// </summary>
        Asset GetAssetIntern(Asset asset) {
            Asset a = null;
            foreach (object c in model) {
                a = localAsset(asset, c);
                if (a != null) {
                    break;
                }
            }

            return a;
        }

        /// <summary>
        /// Any node that is not an Asset is treated as a Category: its direct Assets are checked
        /// first, then each child category recursively.
        /// </summary>
        Asset localAsset(Asset asset, object node) {
            if (node == null) {
                return null;
            }

            if (node is Asset) {
                return (node as Asset).AssetID == asset.AssetID ? node as Asset : null;
            }

            foreach (Asset a in (node as Category).Assets) {
                if (a.AssetID == asset.AssetID) {
                    return a;
                }
            }

            foreach (Category c in (node as Category).Children) {
                Asset a = localAsset(asset, c);
                if (a != null) {
                    return a;
                }
            }

            return null;
        }

        /// <summary>
        /// Null and 0 both mean no category, which is what ends getItem's upward walk at the root.
        /// Assets never match. The node itself is checked, then each child directly and
        /// recursively.
        /// </summary>
        Category localCat(long? catid, object node) {
            if (!catid.HasValue) {
                return null;
            }

            if (catid == 0) {
                return null;
            }

            if (node == null) {
                return null;
            }

            if (node is Asset) {
                return null;
            }

            if (node is Category) {
                if (((Category)node).CategoryID == catid) {
                    return node as Category;
                }
            }

            foreach (Category childcat in (node as Category).Children) {
                if (childcat.CategoryID == catid) {
                    return childcat;
                }

                Category cat = localCat(catid, childcat);
                if (cat != null) {
                    return cat;
                }
            }

            return null;
        }

        /// <summary>
        /// Selection was already handled by SelectedItemChanged; a double click only adds
        /// SelectionClicked.
        /// </summary>
        void AssetSelectTree_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            RaiseSelectionClickedEvent();
        }

        /// <summary>
        /// Re-runs the view model's search, re-reads the tree's item views and forces layout at
        /// once, so containers match the new data.
        /// </summary>
        public void UpdateTree() {
            model.updateSearch();
            AssetSelectTree.Items.Refresh();
            AssetSelectTree.UpdateLayout();
        }

        /// <summary>
        /// The tree refreshes each time the control becomes visible; hiding it does nothing.
        /// </summary>
        void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if ((bool)e.NewValue) {
                UpdateTree();
            }
        }

        TreeViewItem GetNearestContainer(UIElement element) {
            // Walk up the element tree to the nearest tree view item.
            TreeViewItem node = element as TreeViewItem;
            // Climbs visual parents until a TreeViewItem is found; a parent that is not a
            // UIElement ends the walk with null, as does a source that is not a UIElement.
            while (node == null && element != null) {
                element = VisualTreeHelper.GetParent(element) as UIElement;
                node = element as TreeViewItem;
            }

            return node;
        }

        public bool JumpMenu {
            get { return (bool)GetValue(JumpMenuProperty); }
            set { SetValue(JumpMenuProperty, value); }
        }

        /// <summary>
        /// On right click, the item under the mouse is selected first, which updates the view
        /// model's node through SelectedItemChanged, so the menu handlers act on it. The menu is
        /// then chosen from the header type.
        /// </summary>
        void AssetSelectTree_MouseDown(object sender, MouseButtonEventArgs e) {
            var click = e.ChangedButton;
            if (click == MouseButton.Right) {
                var node = GetNearestContainer(e.OriginalSource as UIElement);
                if (node != null) {
                    var el = node.Header;
                    node.IsSelected = true;
                    if (el is Category) {
                        AssetSelectTree.ContextMenu = AssetSelectTree.Resources["CatContext"] as ContextMenu;
                    } else {
                        if (JumpMenu) {
                            AssetSelectTree.ContextMenu = AssetSelectTree.Resources["AssetContext"] as ContextMenu;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// GoToAssetType gets false here, while EditTypeMenu_Click passes true for the same asset
        /// type.
        /// </summary>
        void JumpToTypeMenu_Click(object sender, RoutedEventArgs e) {
            var node = model.selectedNode as Asset;

            if (node?.AssetType != null) {
                Model.Instance.Controller.GoToAssetType(node.AssetType, false);
            }
        }

        void EditTypeMenu_Click(object sender, RoutedEventArgs e) {
            var node = model.selectedNode as Asset;

            if (node?.AssetType != null) {
                Model.Instance.Controller.GoToAssetType(node.AssetType, true);
            }
        }

        /// <summary>
        /// When a category is selected the cast gives null, and that null is passed on unchanged.
        /// </summary>
        void EditDispoMenu_Click(object sender, RoutedEventArgs e) {
            Model.Instance.Controller.GoToPlaning(model.selectedNode as Asset);
        }

        /// <summary>
        /// Acts only when the selected node is an Asset; categories are ignored.
        /// </summary>
        void ShowInTreeMenu_Click(object sender, RoutedEventArgs e) {
            var node = model.selectedNode;
            if (node is Asset t) {
                Model.Instance.Controller.GoToAsset(t);
            }
        }

        /// <summary>
        /// Clearing the box raises its TextChanged, which is what re-runs the search; the null
        /// check covers a missing AssetSearch element.
        /// </summary>
        void ButtonClearSearch_Click(object sender, RoutedEventArgs e) {
            if (AssetSearch != null) {
                AssetSearch.Text = "";
            }
        }

        void ShowServicesMenu_Click(object sender, RoutedEventArgs e) {
            Model.Instance.Controller.GoToServices(model.selectedNode as Asset);
        }

        void ShowTrackingMenu_Click(object sender, RoutedEventArgs e) {
            Model.Instance.GoToTracking(model.selectedNode as Asset);
        }

        /// <summary>
        /// The cast throws if the combo holds anything other than a TrackerType.
        /// </summary>
        void TrackerCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            model.SelectedTrackerFilter = (TrackerType)TrackerCombo.SelectedItem;
        }

        /// <summary>
        /// Mirrors AssetSelectTree_SelectedItemChanged for the flat search list, keeping the view
        /// model's node and SelectedItem in step.
        /// </summary>
        void AssetSearchSelectList_SelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e) {
            model.selectedNode = SearchSelectList.SelectedDataItem;
            SelectedItem = SearchSelectList.SelectedDataItem;
            RaiseSelectionChangedEvent();
        }

        void AssetSearchSelectList_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            RaiseSelectionClickedEvent();
        }

        /// <summary>
        /// Children are expanded or collapsed before their parent, and only containers that already
        /// exist are touched. Items inside collapsed, never-generated branches are skipped.
        /// </summary>
        void ExpandAll(ItemsControl items, bool expand) {
            foreach (object o in items.Items) {
                var treeViewItem = items.ItemContainerGenerator.ContainerFromItem(o) as ItemsControl;

                if (treeViewItem != null) {
                    ExpandAll(treeViewItem, expand);
                }

                if (treeViewItem is TreeViewItem t) {
                    t.IsExpanded = expand;
                }
            }
        }

        /// <summary>
        /// A single pass only reaches containers already generated. Each Invoke at ApplicationIdle
        /// runs after layout has created the containers opened by the previous pass, so each repeat
        /// can go one level deeper. setWaiting and Finished bracket the whole operation.
        /// </summary>
        void OpenAllMenu_Click(object sender, RoutedEventArgs e) {
            Model.Instance.setWaiting("");
            ExpandAll(AssetSelectTree, true);
            this.Dispatcher.Invoke(new Action(() => { ExpandAll(AssetSelectTree, true); }),
                                   DispatcherPriority.ApplicationIdle);
            this.Dispatcher.Invoke(new Action(() => { ExpandAll(AssetSelectTree, true); }),
                                   DispatcherPriority.ApplicationIdle);
            this.Dispatcher.Invoke(new Action(() => { ExpandAll(AssetSelectTree, true); }),
                                   DispatcherPriority.ApplicationIdle);
            Model.Instance.Finished();
        }

        void ContextMenu_Opened(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// Collapsing needs one pass, since every expanded item already has a container.
        /// </summary>
        void CloseAllMenu_Click(object sender, RoutedEventArgs e) {
            Model.Instance.setWaiting("");
            ExpandAll(AssetSelectTree, false);
            Model.Instance.Finished();
        }

        /// <summary>
        /// Checked each time the menu opens, so a later change to ShowJumpToMap takes effect on the
        /// next opening.
        /// </summary>
        void ContextMenu_Opened_1(object sender, RoutedEventArgs e) {
            ShowTrackingMenu2.Visibility = ShowJumpToMap ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
