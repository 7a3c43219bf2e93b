/*
 * Shows the model's asset list as a grid with one row per asset: a path or location cell, a name
 * cell and a timeline of spans. Rows are only built for the lines scrolled into view. A
 * CollectionView over the list filters by status, text and location and sorts either by property
 * sort descriptions or by a location comparer. Recalc maps the scroll offset to row indices,
 * deletes rows that have left the view, builds missing ones and loads their tracker timestamps;
 * model, cache, scroll and input events mostly end in Reset and Recalc. Filter, sort and location
 * choices are written to shared model settings, so controls with SyncDispo on follow each other.
 * Routed commands act on the globally selected span under per-asset locks, and a bubbling
 * SelectionMade event reports chosen assets and spans.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;


namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaction logic for ScrollListControl.xaml
    /// </summary>
    public partial class ScrollListControl : UserControl
    {
        /// <summary>
        /// Public count of assets passing the filter, set on every Recalc that finds a view, so
        /// outside code can bind to it.
        /// </summary>
        public static readonly DependencyProperty NumAssetsProperty = DependencyProperty.Register("NumAssets", typeof(int), typeof(ScrollListControl), new PropertyMetadata(0));
        
        /// <summary>
        /// Row count that clist and ItemGrid's row definitions were last built for. Reset sets it
        /// to -1, which no view count can equal, so the next Recalc always rebuilds them.
        /// </summary>
        private int numassets = 0;
        /// <summary>
        /// Wraps the model's AssetList; its view is the filtered, sorted sequence whose positions
        /// are the grid's row indices.
        /// </summary>
        private CollectionViewSource cvs = new CollectionViewSource();
        private readonly CollectionViewSource cvsTypes = new CollectionViewSource();

        /// <summary>
        /// Sort choice last applied by UpdateSorting. RowElement reads it to decide whether the
        /// first column shows today's location or the category path.
        /// </summary>
        public SortComboItems CurrentSortItem;

        /// <summary>
        /// ItemsView and ItemPuffer hold the same view object. ItemPuffer is cast to
        /// ListCollectionView to read Count and set CustomSort, and ItemsView is used for Filter,
        /// SortDescriptions and GetItemAt.
        /// </summary>
        public CollectionView ItemsView { get; set; }
        public System.Collections.IEnumerable ItemPuffer { get; set; }
        public CollectionView ItemsViewTypes { get; set; }

        public int NumAssets
        {
            get => (int)GetValue(NumAssetsProperty);
            set => SetValue(NumAssetsProperty, value);
        }

        /// <summary>
        /// Holds the three grid cells of one asset row and the asset it shows: the path or location
        /// border in column 0, the name panel in column 1 and the timeline in column 2. Recalc
        /// creates rows only for visible lines, and DeleteTLCfromList tears them down.
        /// </summary>
        class RowElement
        {
            /// <summary>
            /// Static, so it is shared by every row of every ScrollListControl and holds the asset
            /// of the row whose path or name cell the mouse entered last. The context menu handlers
            /// MI_JUMP_Click and MI_CATJUMP_Click act on this asset, not on the element that opened
            /// the menu.
            /// </summary>
            public static Asset LastEnteredElement;

            public Asset Asset { get; set; }
            public TimeLineControl TLC { get; set; }
            public Border PathNameBorder { get; set; }
            public TextBlock PathName { get; set; }
            public Border AssetNameBorder { get; set; }
            public StackPanel AssetNamePanel { get; set; }
            public ServiceStateControl ServiceStateControl { get; set; }
            public Image RentalIcon { get; set; }
            public TextBlock AssetName { get; set; }
            public TextBlock ErpLabel { get; set; }
            public TextBlock TypeName { get; set; }
            public bool IsMarked { get; set; }

            /// <summary>
            /// Builds all visuals, wires the timeline's bindings and applies the marked and
            /// selected-span colors. The control supplies resources, ShowSelectButtons and
            /// CurrentSortItem. Locked assets draw all their text in red, whether marked or not.
            /// </summary>
            public RowElement(Asset asset, bool isMarked, ScrollListControl control)
            {
                Asset = asset;
                IsMarked = isMarked;

                // The path border gets no Grid.SetColumn call, so it stays in column 0.
                PathNameBorder = new Border();
                PathName = new TextBlock {
                    Foreground = asset.IsLocked ? Brushes.Red : Brushes.Gray,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(2,0,15,0)
                };
                PathNameBorder.Child = PathName;
                PathNameBorder.ContextMenu = (ContextMenu)control.Resources["CatContextMenu"];

                // Hovering either cell records this row's asset in LastEnteredElement for the
                // context menus.
                PathNameBorder.MouseEnter += AssetNameBorder_MouseEnter;


                AssetNameBorder = new Border();
                Grid.SetColumn(AssetNameBorder, 1);
                AssetNamePanel = new StackPanel {
                    Orientation = Orientation.Horizontal,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(2, 0, 15, 0)
                };

                // The select button is added only if ShowSelectButtons is on when the row is
                // built. SelectionButton_Click later finds the row by the button's parent being
                // this AssetNamePanel.
                if (control.ShowSelectButtons)
                {
                    AssetNamePanel.Children.Add((Button)control.Resources["SelectButton"]);
                }

                ServiceStateControl =
                    new ServiceStateControl {Margin = new Thickness(0, 0, 0, 0), MinWidth = 20};

                AssetNamePanel.Children.Add(ServiceStateControl);


                // Rental equipment gets an extra icon from the application's image resources,
                // placed after the service state and before the ERP label.
                if (asset.RentalEquipment)
                {
                    Uri resourceUri = new Uri("/Smart;component/Bilder/mieten_grau-01.png", UriKind.Relative);
                    RentalIcon = new Image
                    {
                        Source = new BitmapImage(resourceUri),
                        Margin = new Thickness(3,0,3,0),
                        Height = 16
                    };
                    AssetNamePanel.Children.Add(RentalIcon);
                }
                // Children are added left to right: optional select button, service state,
                // optional rental icon, ERP id, name, type.
                ErpLabel = new TextBlock {Margin = new Thickness(0,0,5,0), Foreground = asset.IsLocked ? Brushes.Red : Brushes.Green};
                AssetNamePanel.Children.Add(ErpLabel);

                AssetName = new TextBlock {Margin = new Thickness(0, 0, 5, 0), Foreground = asset.IsLocked ? Brushes.Red : Brushes.Black};
                AssetNamePanel.Children.Add(AssetName);

                TypeName = new TextBlock {Foreground = asset.IsLocked ? Brushes.Red : Brushes.Green};
                AssetNamePanel.Children.Add(TypeName);

                AssetNameBorder.ContextMenu = (ContextMenu)control.Resources["FrontContextMenu"];

                AssetNameBorder.MouseEnter += AssetNameBorder_MouseEnter;

                AssetNameBorder.Child = AssetNamePanel;

                // The timeline sits in column 2, and its height equals LineHeight so it fills the
                // row exactly.
                TLC = new TimeLineControl();
                Grid.SetColumn(TLC, 2);
                TLC.Height = LineHeight;
                // The scale spans the rows' timelines only, right of the name columns, so rows and
                // scale centre the period on the same width and their dates line up.
                TLC.SizeChanged += (s, e) => control.Scale.Margin = new Thickness(control.ItemGrid.ColumnDefinitions[0].ActualWidth + control.ItemGrid.ColumnDefinitions[1].ActualWidth, 0, 0, 0);
                TLC.RAsset = asset;
                // Two-way binding to the model's selected span: a span selected in any row's
                // timeline updates the model, and every other timeline bound to it sees the same
                // selection.
                Binding binding1 = new Binding
                {
                    Source = Model.Instance,
                    Path = new PropertyPath("SelectedTimeLineSpan"),
                    Mode = BindingMode.TwoWay
                };
                TLC.SetBinding(TimeLineControl.SelectedSpanProperty, binding1);
                // Two-way with a PropertyChanged trigger, so span edits in the timeline are
                // written straight back to the asset's SpanList. DeleteTLCfromList clears this
                // binding before setting the timeline's list to null, so that null is not written
                // back to the asset.
                Binding binding2 = new Binding
                {
                    Source = TLC.RAsset,
                    Path = new PropertyPath("SpanList"),
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };
                TLC.SetBinding(TimeLineControl.SpanListProperty, binding2);

                if (asset != null)
                {
                    AssetName.Text = asset.Name;
                    ErpLabel.Text = asset.ErpID;

                    ServiceStateControl.ServiceState = asset.ServiceState;

                    if (asset.AssetType != null)
                        TypeName.Text = asset.AssetType.combinedName2;

                    // Under either location sort, the first column shows the asset's location for
                    // today as computed by LocationComparer.GetLoc. The direction does not affect
                    // GetLoc; the comparer is built only to call it. A null location leaves the
                    // text empty.
                    if (control.CurrentSortItem == SortComboItems.SORTBYLOCATION || control.CurrentSortItem == SortComboItems.SORTBYLOCATIONDESC)
                    {
                        LocationComparer lc = null;
                        if (control.CurrentSortItem == SortComboItems.SORTBYLOCATION) lc = new LocationComparer(ListSortDirection.Ascending);
                        else lc = new LocationComparer(ListSortDirection.Descending);

                        var loc = lc.GetLoc(asset, DateTime.Now.Date);
                        PathName.Text = loc?.Name;
                    }
                    else
                    {
                        // Under every other sort, the first column shows the category path of the
                        // asset.
                        PathName.Text = Model.Instance.getPath(asset.CategoryID);
                    }
                    
                    // Marked rows use the system highlight background, with lighter text colors so
                    // the text stays readable on it.
                    if (IsMarked)
                    {
                        TLC.Background = SystemColors.HighlightBrush;
                        ErpLabel.Foreground = asset.IsLocked ? Brushes.Red : Brushes.Lime;
                        AssetName.Foreground = asset.IsLocked ? Brushes.Red : Brushes.White;
                        PathName.Foreground = asset.IsLocked ? Brushes.Red : Brushes.LightGray;                        
                        TypeName.Foreground = asset.IsLocked ? Brushes.Red : Brushes.Lime;
                        PathNameBorder.Background = SystemColors.HighlightBrush;
                        AssetNameBorder.Background = SystemColors.HighlightBrush;
                    }

                    // The row owning the globally selected span is tinted translucent orange
                    // (alpha 100 of 255), or an opaque fixed color when the row is also marked.
                    // This is decided once here; a change of SelectedTimeLineSpan triggers
                    // Recalc(true), which rebuilds every visible row.
                    if (Model.Instance.SelectedTimeLineSpan != null && Model.Instance.SelectedTimeLineSpan.asset.AssetID == asset.AssetID)
                    {
                        Color colorc = Colors.Orange;
                        colorc.A = 100;
                        if (isMarked)
                        {
                            colorc.R = 0x7B;
                            colorc.G = 0x90;
                            colorc.B = 0x7B;
                            colorc.A = 255;
                        }
                        var brush = new SolidColorBrush(colorc);

                        TLC.Background = brush;
                        PathNameBorder.Background = brush;
                        AssetNameBorder.Background = brush;                  
                    }
                }
                TLC.IsMarked = isMarked;

            }

            ~RowElement()
            {
            }

            private void AssetNameBorder_MouseEnter(object sender, MouseEventArgs e)
            {
                LastEnteredElement = Asset;
            }

            /// <summary>
            /// Puts the three cells on the given row; their columns were fixed in the constructor.
            /// WPF throws when an element that already has a parent is added, so call this once per
            /// row object, or call RemoveFromGrid first.
            /// </summary>
            public void AddToGrid(Grid g, int row)
            {
                Grid.SetRow(PathNameBorder, row);
                Grid.SetRow(AssetNameBorder, row);
                Grid.SetRow(TLC, row);

                g.Children.Add(PathNameBorder);
                g.Children.Add(AssetNameBorder);
                g.Children.Add(TLC);
            }

            /// <summary>
            /// Only detaches the cells. DeleteTLCfromList also clears the timeline's bindings and
            /// cleans it up.
            /// </summary>
            public void RemoveFromGrid(Grid g)
            {
                g.Children.Remove(PathNameBorder);
                g.Children.Remove(AssetNameBorder);
                g.Children.Remove(TLC);
            }
        }

        /// <summary>
        /// One slot per row of the filtered view: a RowElement for built rows, null for rows
        /// outside the visible range. After a rebuilding Recalc its length equals numassets and the
        /// number of row definitions.
        /// </summary>
        private List<RowElement> clist = new List<RowElement>();
        /// <summary>
        /// Fixed row height in device-independent pixels. All mapping between scroll offset and row
        /// index divides by it, so it must match the row definitions and the timeline height.
        /// </summary>
        private const int LineHeight = 26;

        /// <summary>
        /// Inclusive range of rows built by the previous Recalc. With lastfirst 0 and lastlast -1,
        /// the cleanup loop in Recalc runs zero times.
        /// </summary>
        private int lastfirst = 0;
        private int lastlast = -1;

        /// <summary>
        /// Pixel offset ShowAsset last asked to bring into view, replayed in UserControl_Loaded; -1
        /// means nothing is pending.
        /// </summary>
        private int scrolltolater = -1;

        /// <summary>
        /// Per-asset cache of tracker timestamps, block-loaded for rows coming into view and read
        /// per row by UpdateTimeStampList.
        /// </summary>
        private TimestampCache TimestampCache = new TimestampCache();

        /// <summary>
        /// Builds the view and sets a name-ascending sort plus the filter, then subscribes to
        /// model, user-config, data-cache and list changes. Rows are first built when Loaded or a
        /// size or scroll change calls Recalc.
        /// </summary>
        public ScrollListControl()
        {
            InitializeComponent();

            // The source is bound to Model.Instance.AssetList, so the view follows whatever list
            // the model exposes under that name.
            BindingOperations.SetBinding(cvs, CollectionViewSource.SourceProperty, new Binding("AssetList") { Source = Model.Instance });            
            ItemsView = (CollectionView)cvs.View;
            ItemPuffer = ItemsView;
            
            ItemsView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            // The filter runs again only when ItemsView.Refresh is called, as the text and
            // location handlers do.
            ItemsView.Filter = AssetFilter;

            Model.Instance.PropertyChanged += Instance_PropertyChanged;
            Model.Instance.UserConfig.PropertyChanged += UserConfig_PropertyChanged;

            Model.Instance.DataCache.OnAssetTimestampsChanged += DataCache_OnAssetTimestampsChanged;
            Model.Instance.DataCache.OnAssetsChanged += DataCache_OnAssetsChanged;
            Model.Instance.AssetList.CollectionChanged += AssetList_CollectionChanged;
        }

        /// <summary>
        /// Cache changes are applied only while the control is visible. RecalcPart rebuilds just
        /// the affected rows when the view count is unchanged.
        /// </summary>
        private void DataCache_OnAssetsChanged(List<EntityBase> changedEntities)
        {
            if(IsVisible)
                RecalcPart(changedEntities);
        }

        private void DataCache_OnAssetTimestampsChanged(List<EntityBase> changedEntities)
        {
        }

        /// <summary>
        /// Accepts only SpanType items whose hide flag is off; null and any other type are
        /// rejected.
        /// </summary>
        private bool TypesFilter(object obj)
        {
            if (!(obj is SpanType)) return false;
            if (((SpanType) obj).hide) return false;
            return true;
        }

        /// <summary>
        /// Switching SyncDispo on copies the shared filter text and sort index into this control's
        /// inputs. The shared location filter is copied too, except while the tracking table is
        /// shown. The timelines are then refreshed. Switching it off keeps the local values as they
        /// are.
        /// </summary>
        private void UserConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SyncDispo")
            {
                if (Model.Instance.UserConfig.SyncDispo)
                {
                    FilterInput.Text = Model.Instance.GlobalDispoFilter;
                    SortCombo.SelectedIndex = Model.Instance.GlobalDispoSort;
                    if (!ShowTrackingTable) LocationFilterCombo.SelectedLocation = Model.Instance.GlobalDispoLocationFilter;
                }

                UpdateAll();
            }
        }

        /// <summary>
        /// Period and selection changes apply whatever SyncDispo is. Shared filter, sort and
        /// location changes are copied in only while SyncDispo is on, and the location is skipped
        /// while the tracking table is shown.
        /// </summary>
        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "GlobalViewPeriod")
            {
                UpdateAll();
            }
            else if (e.PropertyName == "GlobalDispoRecalc")
            {
                // The stored index is read first because UpdateSorting writes the combo's current
                // index back into GlobalDispoSort. The combo is moved to another index and back,
                // so the sort descriptions are rebuilt and re-applied even if the index itself is
                // unchanged. For example, stored 0 goes to 1 and back; stored 3 goes to 0 and
                // back.
                int sort = Model.Instance.GlobalDispoSort;
                SortCombo.SelectedIndex = (sort == 0) ? 1 : 0;
                UpdateSorting();
                SortCombo.SelectedIndex = sort;
                UpdateSorting();
                // GlobalDispoRecalc is passed as the forced flag: true rebuilds every visible row,
                // false only fills rows that are missing.
                Recalc(Model.Instance.GlobalDispoRecalc);
            }
            else if (e.PropertyName == "SelectedTimeLineSpan")
            {
                // Forces every visible row to be rebuilt so the selected-span tint moves to the
                // right row.
                Recalc(true);
            }
            else if (Model.Instance.UserConfig.SyncDispo)
            {
                if (e.PropertyName == "GlobalDispoFilter")
                {
                    FilterInput.Text = Model.Instance.GlobalDispoFilter;
                    UpdateAll();
                }
                else if (e.PropertyName == "GlobalDispoSort")
                {
                    SortCombo.SelectedIndex = Model.Instance.GlobalDispoSort;
                    UpdateSorting();
                    UpdateAll();
                }
                else if (e.PropertyName == "GlobalDispoLocationFilter")
                {
                    if (!ShowTrackingTable)
                    {
                        LocationFilterCombo.SelectedLocation = Model.Instance.GlobalDispoLocationFilter;
                        UpdateAll();
                    }
                }
            }
        }

        /// <summary>
        /// Only built rows are told about the new period; the null slots of rows out of view are
        /// skipped.
        /// </summary>
        public void PeriodChanged()
        {
            foreach (RowElement re in clist)
            {
                re?.TLC.PeriodChanged();
            }
        }

        public bool IsSelectable
        {
            get => (bool)GetValue(IsSelectableProperty);
            set => SetValue(IsSelectableProperty, value);
        }

        /// <summary>
        /// Bubbling routed event. It is raised with a null span when an asset name is
        /// double-clicked or its select button is pressed, and with the span when a row's timeline
        /// reports a selection.
        /// </summary>
        public event SelectionMadeEventHandler SelectionMade
        {
            add { AddHandler(SelectionMadeEvent, value); }
            remove { RemoveHandler(SelectionMadeEvent, value); }
        }
        
        public static readonly DependencyProperty IsSelectableProperty = DependencyProperty.Register("IsSelectable", typeof(bool), typeof(ScrollListControl), new PropertyMetadata(false));
        
        public static readonly RoutedEvent SelectionMadeEvent = 
            EventManager.RegisterRoutedEvent("SelectionMade", RoutingStrategy.Bubble, 
                typeof(SelectionMadeEventHandler), typeof(ScrollListControl));

        private void RaiseSelectionMadeEvent(Asset asset, TimeLineSpan span)
        {
            var selectionargs = new SelectionMadeEventArgs(SelectionMadeEvent, asset, span);
            RaiseEvent(selectionargs);
        }

        public bool ShowComparison
        {
            get => (bool)GetValue(ShowComparisonProperty);
            set => SetValue(ShowComparisonProperty, value);
        }

        public static readonly DependencyProperty ShowComparisonProperty = DependencyProperty.Register("ShowComparison", typeof(bool), typeof(ScrollListControl), new PropertyMetadata(false, ShowComparisonChanged));

        private static void ShowComparisonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool ShowTrackingTable
        {
            get => (bool)GetValue(ShowTrackingTableProperty);
            set => SetValue(ShowTrackingTableProperty, value);
        }

        public bool ShowTracker
        {
            get => (bool)GetValue(ShowTrackerProperty);
            set => SetValue(ShowTrackerProperty, value);
        }

        public bool CanBeEdited
        {
            get => (bool)GetValue(CanBeEditedProperty);
            set => SetValue(CanBeEditedProperty, value);
        }

        public bool ShowSelectButtons
        {
            get
            {
                return (bool)GetValue(ShowSelectButtonsProperty);
            }
            set
            {
                SetValue(ShowSelectButtonsProperty, value);
            }
        }

        public bool ShowHelp
        {
            get => (bool)GetValue(ShowHelpProperty);
            set => SetValue(ShowHelpProperty, value);
        }

        public bool hasLimits
        {
            get => (bool) GetValue(hasLimitsProperty);
            set => SetValue(hasLimitsProperty, value);
        }

        /// <summary>
        /// ShowTrackingTable, ShowTracker, CanBeEdited, ShowSelectButtons and hasLimits have no
        /// change callback. They are read when a row is built (ShowTrackingTable also by the filter
        /// and the sync handlers), so changing one reaches existing rows only when they are
        /// rebuilt.
        /// </summary>
        public static readonly DependencyProperty ShowTrackingTableProperty = DependencyProperty.Register("ShowTrackingTable", typeof(bool), typeof(ScrollListControl), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowTrackerProperty = DependencyProperty.Register("ShowTracker", typeof(bool), typeof(ScrollListControl), new PropertyMetadata(false));
        public static readonly DependencyProperty CanBeEditedProperty = DependencyProperty.Register("CanBeEdited", typeof(bool), typeof(ScrollListControl), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowSelectButtonsProperty = DependencyProperty.Register("ShowSelectButtons", typeof(bool), typeof(ScrollListControl), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowHelpProperty = DependencyProperty.Register("ShowHelp", typeof(bool), typeof(ScrollListControl), new PropertyMetadata(true, ShowHelpChangedStatic));
        public static readonly DependencyProperty hasLimitsProperty = DependencyProperty.Register("hasLimits", typeof(bool), typeof(ScrollListControl), new PropertyMetadata(false));


        /// <summary>
        /// Asset IDs that callers marked; these rows get the highlight colors whenever they are
        /// built.
        /// </summary>
        private HashSet<long> markedlist = new HashSet<long>();
        /// <summary>
        /// Asset IDs whose row flashes red the next time it is built. The ID is removed at that
        /// point, so the flash plays only once.
        /// </summary>
        private HashSet<long> highlighted = new HashSet<long>();

        /// <summary>
        /// Adds or removes the ID to match the marked flag. Setting the current state again leaves
        /// the set unchanged but still rebuilds all rows through Reset and Recalc, because colors
        /// are fixed when a row is built. A null asset returns before any rebuild.
        /// </summary>
        public void SetAssetMarked(Asset asset, bool marked)
        {
            if (asset == null) return;
            long id = asset.AssetID;
            if (markedlist.Contains(id))
            {
                if (!marked) markedlist.Remove(id);
            }
            else
            {
                if (marked) markedlist.Add(id);
            }
            Reset();
            Recalc();
        }

        public bool IsAssetMarked(Asset asset)
        {
            if (asset == null) return false;
            return markedlist.Contains(asset.AssetID);
        }

        public void ClearAssetsMarked()
        {
            markedlist.Clear();
            Reset();
            Recalc();
        }
        
        /// <summary>
        /// Same add-or-remove logic as SetAssetMarked. The Reset and Recalc here rebuild the
        /// visible rows at once, so a highlighted asset that is in view flashes immediately.
        /// </summary>
        public void SetAssetHighlighted(Asset asset, bool marked)
        {
            if (asset == null) return;
            long id = asset.AssetID;
            if (highlighted.Contains(id))
            {
                if (!marked) highlighted.Remove(id);
            }
            else
            {
                if (marked) highlighted.Add(id);
            }
            Reset();
            Recalc();
        }

        public void ClearAssetsHighlighted()
        {
            highlighted.Clear();
            Reset();
            Recalc();
        }

        public bool IsAssetHighlighted(Asset asset)
        {
            if (asset == null) return false;
            return highlighted.Contains(asset.AssetID);
        }

        /// <summary>
        /// View filter. An asset is hidden when it is not plannable (unless the tracking table is
        /// shown), archived, has an Amount above 1, or fails the location or text filter.
        /// </summary>
        private bool AssetFilter(object item)
        {
            if (item == null) return false;

            try
            {
                Asset asset = item as Asset;
                
                if (asset.NotPlanable == true && !ShowTrackingTable) return false;

                if (asset.Status == (int)StatusValues.svArchive) return false;

                if (asset.Amount > 1) return false;

                // With a location chosen, an asset passes only if its SpanList.WasThere reports
                // true for that location between today and a far-future end date. An asset with no
                // span list is hidden.
                if (LocationFilterCombo.SelectedLocation != null)
                    if (asset.SpanList == null || 
                        !asset.SpanList.WasThere(LocationFilterCombo.SelectedLocation.LocationID,DateTime.Now.Date,new DateTime(2100,1,1))) return false;

                // An empty search text accepts every asset that passed the checks above.
                if (string.IsNullOrEmpty(FilterInput.Text)) return true;

                // Builds the searched text as ERP id, " : ", name, ", ", type name, then a space
                // and the category path, with each optional part left out when null. For example
                // ERP "A1", name "Drill" and type "T" give "A1 : Drill, T" followed by the path.
                string st = asset.Name;

                if (asset.ErpID != null)
                {
                    st = asset.ErpID + " : "+ st;
                }

                if (asset.AssetType != null)
                {
                    st = st + ", " + asset.AssetType.combinedName;
                }

                var path =  Model.Instance.getPath(asset.CategoryID);
                if (path != null)
                    st = st + " " + path;

                return Common.SearchCompare(FilterInput.Text, st);
            }
            catch { }
            return false;
        }

        private void ButtonClearSearch_Click(object sender, RoutedEventArgs e)
        {
            if (FilterInput != null)
            {
                FilterInput.Text = "";
            }
        }

        /// <summary>
        /// Any change to the model list drops all rows. Reset sets numassets to -1, so the
        /// following Recalc rebuilds the row definitions even though it is not forced.
        /// </summary>
        private void AssetList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Reset();
            Recalc(false);
        }

        /// <summary>
        /// An end time that falls exactly on local midnight is moved to one second before the next
        /// local midnight, so the end covers the whole day. That result is returned in UTC; any
        /// other input is returned as given.
        /// </summary>
        public DateTime EndTimeCorrected(DateTime datetime)
        {
            var localTime = datetime.ToLocalTime();
            if (localTime.TimeOfDay.TotalMilliseconds == 0)
            {
                 localTime = datetime.ToLocalTime();
                 localTime = localTime.AddDays(1.0);
                 localTime = localTime.AddSeconds(-1.0);
                 return localTime.ToUniversalTime();
            }
            return datetime;
        }

        /// <summary>
        /// An end time on exact local midnight is moved back one local day and returned in UTC; any
        /// other input is returned as given.
        /// </summary>
        public DateTime InverseEndTimeCorrection(DateTime datetime)
        {
            var localtime = datetime.ToLocalTime();
            if (localtime.TimeOfDay.TotalMilliseconds == 0)
            {
                localtime = datetime.ToLocalTime();
                localtime = localtime.AddDays(-1.0);
                return localtime.ToUniversalTime();
            }
            return datetime;
        }

        public double GetDiagramWidth()
        {
            return Scale.CanvasWidth;
        }

        /// <summary>
        /// Creates a reserved span on the order item's asset for its local start and end, with the
        /// item's amount and ID. It returns false, without creating anything, if any item data is
        /// missing, the start is below a fixed lower bound or after the end, the asset has no built
        /// row, the range collides, or the timeline refuses the span.
        /// </summary>
        public bool TryCreateSpan(OrderItem orderItem, Location location, User user)
        {
            if (orderItem == null)
                return false;

            if (orderItem.Asset == null)
                return false;

            if (orderItem.StartDate == null)
                return false;

            if (orderItem.StartDate < new DateTime(1970, 1, 1))
                return false;

            if (orderItem.EndDate == null)
                return false;

            if (orderItem.StartDate > orderItem.EndDate)
                return false;

            // Only built rows have a timeline, so an asset that is scrolled out of view or
            // filtered out makes this return false.
            var tlc = GetTimeLineControl(orderItem.Asset);
            if(tlc == null)
                return false;

            // The collision test runs first so that a colliding range never reaches CreateSpan.
            if(tlc.hasAnyCollision(orderItem.StartDateLocal.Value, orderItem.EndDateLocal.Value))
                return false;

            if(!tlc.CreateSpan(orderItem.StartDateLocal.Value, orderItem.EndDateLocal.Value, location, orderItem.Amount, Model.Instance.GetSpanType(TimeLineSpan.TimeLineSpanTypes.TLST_Reserved), user, 0, orderItem.OrderItemID))
                return false;

            return true;
        }

        /// <summary>
        /// The scale is updated before the rows' timelines, both for the current model period.
        /// </summary>
        public void UpdateAll()
        {
            Scale.PeriodChanged();
            PeriodChanged();
        }

        public void SetSortOrder(SortComboItems sortitem)
        {
            SetSortType(sortitem);
        }


        /// <summary>
        /// Detaches every built row and empties clist but keeps ItemGrid's row definitions; setting
        /// numassets to -1 makes the next Recalc rebuild those as well. Every caller follows it
        /// with Recalc, since on its own it leaves the grid empty.
        /// </summary>
        private void Reset()
        {
            for (int i = 0; i < clist.Count; i++)
            {
                if (clist[i] != null)
                    clist[i].RemoveFromGrid(ItemGrid);
            }
            clist.Clear();
            numassets = -1;

            lastfirst = 0;
            lastlast = -1;
        }

        /// <summary>
        /// Rows are indexed by view position, and the refresh changes those positions, so the old
        /// rows are dropped first. The text is then published as the shared filter for synced
        /// controls, and Recalc builds rows for the new result.
        /// </summary>
        private void txtFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            Reset();
            if(ItemsView != null)
                ItemsView.Refresh();

            Model.Instance.GlobalDispoFilter = FilterInput.Text;
            Recalc();
        }

        /// <summary>
        /// Loads tracker timestamps for all the given assets in one block, then pushes each asset's
        /// list into its row if that row still exists. A null or empty list returns at once.
        /// </summary>
        private async Task GetTimestamps(List<long> assetids)
        {
            if (assetids == null)
                return;

            if (assetids.Count < 1)
                return;

            await TimestampCache.BlockLoadTimestampsAsync(assetids, null, null);
               
            foreach (var id in assetids)
            {
                //Angezeigt ist noch die vorhandene Lise. Erst jetzt updaten
                UpdateTimeStampList(id);
            }
        }

        /*
         * ruft nach Änderungen in der Matrix auf
         */
        private void RecalcPart(List<EntityBase> list)
        {
            // If the view count still matches the built grid, only the rows whose asset, or one of
            // whose asset timestamps, is in the change list are deleted, and the plain Recalc
            // below rebuilds those empty visible slots. For example, a changed asset in row 7
            // while rows 5 to 15 are visible rebuilds row 7 only. If the count differs, the whole
            // grid is rebuilt.
            if (numassets == ((ListCollectionView)ItemPuffer).Count)
            {
                if (clist != null)
                {
                    HashSet<long> corrected = new HashSet<long>();
                    foreach (var e in list)
                    {
                        if (e is Asset)
                        {
                            Asset a = (Asset)e;
                            corrected.Add(((Asset)e).AssetID);
                        }
                        else if (e is AssetTimestamp)
                        {
                            AssetTimestamp at = (AssetTimestamp)e;
                            if (corrected.Contains(at.AssetID)) continue;
                            corrected.Add(at.AssetID);
                        }
                    }

                    // A list with no Asset or AssetTimestamp entries changes nothing and skips the
                    // Recalc as well.
                    if (corrected.Count == 0)
                        return;

                    for (int i = 0; i < numassets; i++)
                    {
                        RowElement rel = clist[i];
                        if (rel != null)
                        {
                            long cid = rel.Asset.AssetID;
                            if (corrected.Contains(cid))
                            {
                                DeleteTLCfromList(i);
                            }
                        }
                    }
                }
                Recalc();
            }
            else
            {
                Recalc(true);
            }
        }

        /// <summary>
        /// Keeps the grid in step with the view and the scroll position. It rebuilds the row
        /// definitions when the count changed or always is set, deletes rows that left the visible
        /// range, and builds rows for visible slots that are empty. With always set, every visible
        /// row is built anew.
        /// </summary>
        private void Recalc(bool always = false)
        {
            if (ItemPuffer == null)
            {
                Reset();
                return;
            }

            // The view's Count is the number of assets passing the filter, in sort order.
            int anum = ((ListCollectionView)ItemPuffer).Count;
            if (anum != numassets || always)
            {
                // Tear down every built row before the row definitions are cleared, so no timeline
                // keeps its bindings.
                for (int i = 0; i < clist.Count; i++)
                    DeleteTLCfromList(i);

                ItemGrid.RowDefinitions.Clear();

                // Fresh list of null slots, one row definition of LineHeight each, so clist, the
                // row definitions and numassets all agree.
                clist = new List<RowElement>(anum);
                for (int i = 0; i < anum; i++)
                {
                    clist.Add(null);
                    ItemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(LineHeight) });
                }
                numassets = anum;

                // The splitters span every row; Math.Max keeps the span at 1 or more, since WPF
                // rejects a RowSpan of 0.
                Grid.SetRowSpan(splitter1, Math.Max(1, anum));
                Grid.SetRowSpan(splitter2, Math.Max(1, anum));
            }

            NumAssets = anum;

            // With no rows there is nothing to build, and lastfirst and lastlast are left as they
            // were.
            if (numassets < 1)
                return;

            // Forces layout so the scroller's offset and height reflect the row definitions just
            // added.
            Scroller.UpdateLayout();
            double vos0 = Scroller.VerticalOffset;
            double vos1 = vos0 + Scroller.ActualHeight;
            // Maps the visible pixel band to row indices. For example, offset 130 with height 260
            // gives visfirst 130/26 = 5 and vislast 390/26 = 15; with 12 assets, vislast is
            // clamped to 11.
            int visfirst = (int)Math.Floor(vos0 / LineHeight);
            int vislast = (int)Math.Floor(vos1 / LineHeight);
            if (vislast >= numassets - 1) vislast = numassets - 1;
            // If the offset lies beyond the shrunken content, visfirst can exceed vislast. For
            // example, 3 assets at offset 260 give 10 and 2, and visfirst becomes 2, so at least
            // the last row is built.
            if (visfirst > vislast) visfirst = vislast;

            // Rows from the previous pass that fall outside the new range are deleted.
            // DeleteTLCfromList ignores indices beyond a list that has since shrunk.
            for (int i = lastfirst; i <= lastlast; i++)
            {
                if (i < visfirst || i > vislast)
                {
                    DeleteTLCfromList(i);
                }
            }

            List<long> assetIds = new List<long>();

            // Collects the IDs of rows about to be built, or of every visible row when forced.
            for (int i = visfirst; i <= vislast; i++)
            {
                if(clist[i] == null || always)
                {
                    var asset = (Asset)ItemsView.GetItemAt(i);
                    assetIds.Add(asset.AssetID);
                }
            }

            // Starts the block load of tracker timestamps for those IDs; the build loop below does
            // not wait for it.
            GetTimestamps(assetIds);

            for (int i = visfirst; i <= vislast; i++)
            {
                if (clist[i] == null)
                {
                    Asset asset = (Asset)ItemsView.GetItemAt(i);
                    RowElement nRow = new RowElement(asset, IsAssetMarked(asset), this);
                    // Marked rows get the highlight brush; other rows alternate White for even
                    // indices and WhiteSmoke for odd ones.
                    nRow.TLC.Background = IsAssetMarked(asset) ? SystemColors.HighlightBrush : i % 2 == 0 ? Brushes.White : Brushes.WhiteSmoke;
                    // Fades the timeline background from red to the row's normal color over 5
                    // seconds, playing once.
                    if (IsAssetHighlighted(asset))
                    {
                        ColorAnimation animateBrushColor = new ColorAnimation
                        {
                            From = Colors.Red,
                            To = IsAssetMarked(asset) ? SystemColors.HighlightColor : i % 2 == 0 ? Colors.White : Colors.WhiteSmoke,
                            Duration = new Duration(TimeSpan.FromSeconds(5.0d)),
                            RepeatBehavior = new RepeatBehavior(1)
                        };
                        var storyBoard = new Storyboard();
                        storyBoard.Children.Add(animateBrushColor);
                        Storyboard.SetTarget(animateBrushColor, nRow.TLC);
                        Storyboard.SetTargetProperty(animateBrushColor, new PropertyPath("(Background).(SolidColorBrush.Color)"));
                        storyBoard.Begin(this);
                        // The flag is taken off directly: SetAssetHighlighted would re-enter Reset
                        // and Recalc while this pass is still building rows.
                        highlighted.Remove(asset.AssetID);
                    }

                    // Copies the control's display flags into the timeline and forwards its
                    // selections. A double-click on the name cell selects the asset.
                    SetupTLCinRow(nRow);
                    nRow.AssetNameBorder.MouseDown += AssetName_MouseDown;

                    clist[i] = nRow;
                    nRow.AddToGrid(ItemGrid, i);

                    // Fills the row from whatever the cache holds now, without waiting for the
                    // block load above.
                    UpdateTimeStampList(asset.AssetID);
                }
            }
            
            // Remember the built range so the next pass can delete rows that scroll out of it.
            lastfirst = visfirst;
            lastlast = vislast;
        }

        /// <summary>
        /// Pushes the current flag values into a new row's timeline; existing rows are not updated
        /// when the flags change later.
        /// </summary>
        private void SetupTLCinRow(RowElement nRow)
        {
            nRow.TLC.ShowLimits = hasLimits;
            nRow.TLC.IsSelectable = IsSelectable;
            nRow.TLC.ShowComparison = ShowComparison;
            nRow.TLC.ShowTrackingTable = ShowTrackingTable;
            nRow.TLC.ShowTracker = ShowTracker;
            nRow.TLC.CanBeEdited = CanBeEdited;
            nRow.TLC.SelectionMade += TimeLineControl_SelectionMade;
        }

        /// <summary>
        /// Deletes row i if it is built; out-of-range indices and empty slots are ignored. The
        /// bindings are cleared before SpanList is set to null, so the null does not flow back
        /// through the two-way binding into the asset. The timeline is then cleaned up and the slot
        /// set to null.
        /// </summary>
        private void DeleteTLCfromList(int i)
        {
            if (clist != null && i >= 0 && i < clist.Count && clist[i] != null)
            {
                if (clist[i].TLC != null)
                {
                    BindingOperations.ClearAllBindings(clist[i].TLC);

                    clist[i].RemoveFromGrid(ItemGrid);

                    clist[i].TLC.SpanList = null;
                    clist[i].TLC.CleanUp();
                    clist[i].TLC = null;
                }
                clist[i] = null;
            }
        }

        /// <summary>
        /// A left double-click (ClickCount above 1) on a name cell raises SelectionMade with no
        /// span, but only while IsSelectable is on. The row is found by matching the sender to its
        /// name border.
        /// </summary>
        private void AssetName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount > 1 && IsSelectable)
            {
                for (int i = 0; i < clist.Count; i++)
                {
                    if (clist[i] != null && clist[i].AssetNameBorder == sender)
                    {
                        RaiseSelectionMadeEvent(clist[i].Asset, null);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Re-raises a timeline's selection as this control's routed event, keeping the asset and
        /// span.
        /// </summary>
        private void TimeLineControl_SelectionMade(object sender, SelectionMadeEventArgs e)
        {
            RaiseSelectionMadeEvent(e.asset, e.span);
        }

        /// <summary>
        /// The grid is made as wide as the scroller. A new height changes which rows are visible,
        /// so all rows are rebuilt.
        /// </summary>
        private void Scroller_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ItemGrid.Width = Scroller.ActualWidth;
            Reset();
            Recalc();
        }

        /// <summary>
        /// A plain Recalc: with an unchanged count it only builds rows that came into view and
        /// deletes rows that left it.
        /// </summary>
        private void Scroller_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            Recalc();
        }

        private void SortCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSorting();
        }

        /// <summary>
        /// Publishes the combo index as the shared sort, then replaces the view's sorting with the
        /// chosen property sort or location comparer, and rebuilds all rows because their positions
        /// change.
        /// </summary>
        private void UpdateSorting()
        {
            if (ItemsView == null)
                return;

            Model.Instance.GlobalDispoSort = SortCombo.SelectedIndex;
            
            // Both are cleared because the view uses CustomSort instead of SortDescriptions
            // whenever it is set.
            ItemsView.SortDescriptions.Clear();
            ((ListCollectionView)ItemPuffer).CustomSort = null;

            if (SortCombo.SelectedItem != null)
            {
                SortComboItems sortitem = SortComboItems.GetSortItemByString(((ComboBoxItem)SortCombo.SelectedItem).Name);
                // CurrentSortItem is set even when the lookup fails. In that case the view stays
                // unsorted and the method returns without rebuilding rows.
                CurrentSortItem = sortitem;
                if (sortitem == null) return;
                if (sortitem == SortComboItems.SORTBYNAME)
                {
                    ItemsView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                }
                else if (sortitem == SortComboItems.SORTBYNAMEDESC)
                {
                    ItemsView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Descending));
                }
                else if (sortitem == SortComboItems.SORTBYTYPE)
                {
                    // Type sorts use the asset type's combinedName2 and then ascending Name, which
                    // orders assets of the same type.
                    ItemsView.SortDescriptions.Add(new SortDescription("AssetType.combinedName2", ListSortDirection.Ascending));
                    ItemsView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                }
                else if (sortitem == SortComboItems.SORTBYTYPEDESC)
                {
                    ItemsView.SortDescriptions.Add(new SortDescription("AssetType.combinedName2", ListSortDirection.Descending));
                    ItemsView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                }
                else if (sortitem == SortComboItems.SORTBYCAT)
                {
                    // Category sort uses the parent category's path, with ascending Name as the
                    // tie-breaker.
                    ItemsView.SortDescriptions.Add(new SortDescription("ParentCategory.CategoryPath", ListSortDirection.Ascending));
                    ItemsView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                }
                else if (sortitem == SortComboItems.SORTBYLOCATION)
                {
                    ((ListCollectionView)ItemPuffer).CustomSort = new LocationComparer(ListSortDirection.Ascending);
                }
                else if (sortitem == SortComboItems.SORTBYLOCATIONDESC)
                {
                    ((ListCollectionView)ItemPuffer).CustomSort = new LocationComparer(ListSortDirection.Descending);
                }
                else if (sortitem == SortComboItems.SORTBYERP)
                {
                    ItemsView.SortDescriptions.Add(new SortDescription("ErpID", ListSortDirection.Ascending));
                }
                else if (sortitem == SortComboItems.SORTBYERPDESC)
                {
                    ItemsView.SortDescriptions.Add(new SortDescription("ErpID", ListSortDirection.Descending));
                }
            }
            // Rows are indexed by view position, so a forced rebuild follows any sort change.
            Reset();
            Recalc(true);
        }

        /// <summary>
        /// Selects the combo item whose Name equals the sort item's string form and changes nothing
        /// if none matches; the sort itself is applied by UpdateSorting.
        /// </summary>
        public void SetSortType(SortComboItems sortitem)
        {
            foreach (var o in SortCombo.Items.SourceCollection)
            {
                if(o is ComboBoxItem)
                {
                    var c = o as ComboBoxItem;
                    if (String.Compare(c.Name, sortitem.ToString()) == 0)
                    {
                        SortCombo.SelectedItem = c;
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Finds the asset's position in the view by ID and scrolls its row into view. For example,
        /// index 10 gives y = 260. The offset is also kept in scrolltolater so UserControl_Loaded
        /// can repeat the scroll.
        /// </summary>
        public void ShowAsset(Asset asset)
        {
            for (int i = 0; i < ItemsView.Count; i++)
            {
                if (((Asset)ItemsView.GetItemAt(i)).AssetID == asset.AssetID)
                {
                    int pos = i * LineHeight;
                    ItemGrid.BringIntoView(new Rect(0, pos, 10, LineHeight));
                    scrolltolater = pos;
                    break;
                }
            }
        }

        /// <summary>
        /// Scrolls so the rows of all listed assets that are in the view are shown, matching by
        /// object reference rather than ID. For example, matches at indices 2 and 5 give a band
        /// from 52 to 155; the sentinel 100000000 remains when nothing matched, and then nothing
        /// scrolls.
        /// </summary>
        public void ShowAssets(List<Asset> assets)
        {
            int minpos = 100000000;
            int maxpos = 0;
            for (int i = 0; i < ItemsView.Count; i++)
            {
                foreach (var myasset in assets)
                {
                    if ((Asset)ItemsView.GetItemAt(i) == myasset)
                    {
                        int pos = i * LineHeight;
                        if (minpos > pos) minpos = pos;
                        if (maxpos < pos + LineHeight - 1) maxpos = pos + LineHeight - 1;
                    }
                }
            }
            if (minpos < 100000000)
            {
                ItemGrid.BringIntoView(new Rect(0, minpos, 10, maxpos - minpos));
            }
        }

        /// <summary>
        /// Searches only built rows, so an asset out of view yields null. Every non-null slot has a
        /// timeline, because DeleteTLCfromList nulls the slot together with its timeline.
        /// </summary>
        public TimeLineControl GetTimeLineControl(Asset asset)
        {
            if (asset == null) return null;

            foreach (RowElement re in clist)
            {
                if (re != null && re.TLC.RAsset.AssetID == asset.AssetID)
                {
                    return re.TLC;
                }
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the rows once the control is loaded, replays any scroll ShowAsset requested and
        /// brings the rows' timelines up to the current period.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Reset();
            Recalc();

            if (scrolltolater >= 0)
            {
                ItemGrid.BringIntoView(new Rect(0, scrolltolater, 10, LineHeight));
                scrolltolater = -1;
            }

            PeriodChanged();
        }

        private void ButtonClearFilter_Click(object sender, RoutedEventArgs e)
        {
            LocationFilterCombo.SelectedLocation = null;
        }

        /// <summary>
        /// Same order as the text filter: drop rows, publish the shared location filter, refresh
        /// the view, rebuild.
        /// </summary>
        private void LocationFilterCombo_LocationChanged(object sender, RoutedEventArgs e)
        {
            Reset();
            Model.Instance.GlobalDispoLocationFilter = LocationFilterCombo.SelectedLocation;
            if (ItemsView != null)
            {
                ItemsView.Refresh();
            }
            
            Recalc();
        }

        /// <summary>
        /// Opens the editor for the selected span on this control's own row of that asset. The lock
        /// is taken on the span itself and released after the edit, even when the edit changed
        /// nothing.
        /// </summary>
        private void EditTimeSpanCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (Model.Instance.SelectedTimeLineSpan == null) return;
            if (Model.Instance.SelectedTimeLineSpan.list == null) return;
            if (Model.Instance.SelectedTimeLineSpan.list.asset == null) return;

            TimeLineControl tlc = GetTimeLineControl(Model.Instance.SelectedTimeLineSpan.list.asset);
            if (tlc == null) return;

            // A lock that cannot be taken plays the fail sound and leaves the span untouched.
            if (!TimeLineControl.GetLock(Model.Instance.SelectedTimeLineSpan))
            {
                tlc.FailSound();
                return;
            }

            tlc.EditSpanIntern(Model.Instance.SelectedTimeLineSpan);

            TimeLineControl.ReleaseAll();
        }

        /// <summary>
        /// Editing needs a selected span in a list, a logged-in user and the right to write asset
        /// timestamps.
        /// </summary>
        private void EditTimeSpanCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Model.Instance.SelectedTimeLineSpan == null)
            {
                e.CanExecute = false;
                return;
            }
            if (Model.Instance.SelectedTimeLineSpan.list == null)
            {
                e.CanExecute = false;
                return;
            }
            if (Model.Instance.CurrentUser == null)
            {
                e.CanExecute = false;
                return;
            }
            if (!Model.Instance.CurrentUserRights.CanWriteAssetTimestamp)
            {
                e.CanExecute = false;
                return;
            }
            
            e.CanExecute = true;
        }

        /// <summary>
        /// Moves the selected span to the timeline held in GlobalCurrentTimeLineControl, using its
        /// mmovex value. Locks are taken on the source asset and then the target asset. If the
        /// second lock fails, ReleaseAll drops the first one before the fail sound plays.
        /// </summary>
        private void MoveTimeSpanCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (Model.Instance.SelectedTimeLineSpan == null) return;
            if (Model.Instance.SelectedTimeLineSpan.list == null) return;
            if (Model.Instance.SelectedTimeLineSpan.list.asset == null) return;

            TimeLineControl ntlc = Model.Instance.GlobalCurrentTimeLineControl;
            if (ntlc == null) return;

            if (!TimeLineControl.GetLock(Model.Instance.SelectedTimeLineSpan.list.asset))
            {
                ntlc.FailSound();
                return;
            }

            if (!TimeLineControl.GetLock(ntlc.RAsset))
            {
                TimeLineControl.ReleaseAll();
                ntlc.FailSound();
                return;
            }

            ntlc.Replan(ntlc.mmovex);
            TimeLineControl.ReleaseAll();
        }

        /// <summary>
        /// Moving needs the write right and the delete right on asset timestamps as well as a
        /// selected span and a user; the copy, delete, split and join checks below use the same
        /// conditions.
        /// </summary>
        private void MoveTimeSpanCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Model.Instance.SelectedTimeLineSpan == null)
            {
                e.CanExecute = false;
                return;
            }
            if (Model.Instance.SelectedTimeLineSpan.list == null)
            {
                e.CanExecute = false;
                return;
            }
            if (Model.Instance.CurrentUser == null)
            {
                e.CanExecute = false;
                return;
            }
            if (!Model.Instance.CurrentUserRights.CanWriteAssetTimestamp)
            {
                e.CanExecute = false;
                return;
            }
            if (!Model.Instance.CurrentUserRights.CanDeleteAssetTimestamp)
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = true;
        }

        /// <summary>
        /// Same locking as the move command, but calls MoveSpan, which takes no mmovex value.
        /// </summary>
        private void MoveFixedTimeSpanCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (Model.Instance.SelectedTimeLineSpan == null) return;
            if (Model.Instance.SelectedTimeLineSpan.list == null) return;
            if (Model.Instance.SelectedTimeLineSpan.list.asset == null) return;

            TimeLineControl ntlc = Model.Instance.GlobalCurrentTimeLineControl;
            if (ntlc == null) return;

            if (!TimeLineControl.GetLock(Model.Instance.SelectedTimeLineSpan.list.asset))
            {
                ntlc.FailSound();
                return;
            }

            if (!TimeLineControl.GetLock(ntlc.RAsset))
            {
                TimeLineControl.ReleaseAll();
                ntlc.FailSound();
                return;
            }

            ntlc.MoveSpan();
            TimeLineControl.ReleaseAll();
        }

        private void MoveFixedTimeSpanCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Model.Instance.SelectedTimeLineSpan == null)
            {
                e.CanExecute = false;
                return;
            }
            if (Model.Instance.SelectedTimeLineSpan.list == null)
            {
                e.CanExecute = false;
                return;
            }
            if (Model.Instance.CurrentUser == null)
            {
                e.CanExecute = false;
                return;
            }
            if (!Model.Instance.CurrentUserRights.CanWriteAssetTimestamp)
            {
                e.CanExecute = false;
                return;
            }
            if (!Model.Instance.CurrentUserRights.CanDeleteAssetTimestamp)
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = true;
        }

        /// <summary>
        /// Same locking as the move command, but replans a copy of the span at mmovex, so the span
        /// at its old place is kept.
        /// </summary>
        private void CopyTimeSpanCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (Model.Instance.SelectedTimeLineSpan == null) return;
            if (Model.Instance.SelectedTimeLineSpan.list == null) return;
            if (Model.Instance.SelectedTimeLineSpan.list.asset == null) return;

            TimeLineControl ntlc = Model.Instance.GlobalCurrentTimeLineControl;
            if (ntlc == null) return;

            if (!TimeLineControl.GetLock(Model.Instance.SelectedTimeLineSpan.list.asset))
            {
                ntlc.FailSound();
                return;
            }

            if (!TimeLineControl.GetLock(ntlc.RAsset))
            {
                TimeLineControl.ReleaseAll();
                ntlc.FailSound();
                return;
            }
            
            ntlc.ReplanCopy(ntlc.mmovex);
            TimeLineControl.ReleaseAll();
        }

        private void CopyTimeSpanCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Model.Instance.SelectedTimeLineSpan == null)
            {
                e.CanExecute = false;
                return;
            }
            if (Model.Instance.SelectedTimeLineSpan.list == null)
            {
                e.CanExecute = false;
                return;
            }
            if (Model.Instance.CurrentUser == null)
            {
                e.CanExecute = false;
                return;
            }
            if (!Model.Instance.CurrentUserRights.CanWriteAssetTimestamp)
            {
                e.CanExecute = false;
                return;
            }
            if (!Model.Instance.CurrentUserRights.CanDeleteAssetTimestamp)
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = true;
        }

        /// <summary>
        /// Same locking as the move command, but calls CopySpan, which takes no mmovex value.
        /// </summary>
        private void CopyFixedTimeSpanCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (Model.Instance.SelectedTimeLineSpan == null) return;
            if (Model.Instance.SelectedTimeLineSpan.list == null) return;
            if (Model.Instance.SelectedTimeLineSpan.list.asset == null) return;

            TimeLineControl ntlc = Model.Instance.GlobalCurrentTimeLineControl;
            if (ntlc == null) return;

            if (!TimeLineControl.GetLock(Model.Instance.SelectedTimeLineSpan.list.asset))
            {
                ntlc.FailSound();
                return;
            }

            if (!TimeLineControl.GetLock(ntlc.RAsset))
            {
                TimeLineControl.ReleaseAll();
                ntlc.FailSound();
                return;
            }

            ntlc.CopySpan();
            TimeLineControl.ReleaseAll();
        }

        private void CopyFixedTimeSpanCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Model.Instance.SelectedTimeLineSpan == null)
            {
                e.CanExecute = false;
                return;
            }
            if (Model.Instance.SelectedTimeLineSpan.list == null)
            {
                e.CanExecute = false;
                return;
            }
            if (Model.Instance.CurrentUser == null)
            {
                e.CanExecute = false;
                return;
            }
            if (!Model.Instance.CurrentUserRights.CanWriteAssetTimestamp)
            {
                e.CanExecute = false;
                return;
            }
            if (!Model.Instance.CurrentUserRights.CanDeleteAssetTimestamp)
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = true;
        }

        /// <summary>
        /// Deletes the selected span in the current timeline. Only that timeline's asset is locked,
        /// because no second asset is involved.
        /// </summary>
        private void DeleteSpanCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (Model.Instance.SelectedTimeLineSpan == null) return;
            if (Model.Instance.SelectedTimeLineSpan.list == null) return;
            if (Model.Instance.SelectedTimeLineSpan.list.asset == null) return;

            TimeLineControl ntlc = Model.Instance.GlobalCurrentTimeLineControl;
            if (ntlc == null) return;

            if (!TimeLineControl.GetLock(ntlc.RAsset))
            {
                ntlc.FailSound();
                return;
            }

            ntlc.DeleteSelectedSpan();
            TimeLineControl.ReleaseAll();
        }

        private void DeleteSpanCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Model.Instance.SelectedTimeLineSpan == null)
            {
                e.CanExecute = false;
                return;
            }
            if (Model.Instance.SelectedTimeLineSpan.list == null)
            {
                e.CanExecute = false;
                return;
            }
            if (Model.Instance.CurrentUser == null)
            {
                e.CanExecute = false;
                return;
            }
            if (!Model.Instance.CurrentUserRights.CanWriteAssetTimestamp)
            {
                e.CanExecute = false;
                return;
            }
            if (!Model.Instance.CurrentUserRights.CanDeleteAssetTimestamp)
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = true;
        }

        /// <summary>
        /// Splits the span in the current timeline at mmovex, locking only that timeline's asset.
        /// </summary>
        private void SplitSpanCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (Model.Instance.SelectedTimeLineSpan == null) return;
            if (Model.Instance.SelectedTimeLineSpan.list == null) return;
            if (Model.Instance.SelectedTimeLineSpan.list.asset == null) return;

            TimeLineControl ntlc = Model.Instance.GlobalCurrentTimeLineControl;
            if (ntlc == null) return;

            if (!TimeLineControl.GetLock(ntlc.RAsset))
            {
                ntlc.FailSound();
                return;
            }

            ntlc.SplitSpan(ntlc.mmovex);
            TimeLineControl.ReleaseAll();
        }

        private void SplitSpanCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Model.Instance.SelectedTimeLineSpan == null)
            {
                e.CanExecute = false;
                return;
            }
            if (Model.Instance.SelectedTimeLineSpan.list == null)
            {
                e.CanExecute = false;
                return;
            }
            if (Model.Instance.CurrentUser == null)
            {
                e.CanExecute = false;
                return;
            }
            if (!Model.Instance.CurrentUserRights.CanWriteAssetTimestamp)
            {
                e.CanExecute = false;
                return;
            }
            if (!Model.Instance.CurrentUserRights.CanDeleteAssetTimestamp)
            {
                e.CanExecute = false;
                return;
            }
            
            e.CanExecute = true;
        }

        /// <summary>
        /// Joins spans in the current timeline through FuseSpans at mmovex, locking only that
        /// timeline's asset.
        /// </summary>
        private void JoinSpansCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (Model.Instance.SelectedTimeLineSpan == null) return;
            if (Model.Instance.SelectedTimeLineSpan.list == null) return;
            if (Model.Instance.SelectedTimeLineSpan.list.asset == null) return;

            TimeLineControl ntlc = Model.Instance.GlobalCurrentTimeLineControl;
            if (ntlc == null) return;

            if (!TimeLineControl.GetLock(ntlc.RAsset))
            {
                ntlc.FailSound();
                return;
            }

            ntlc.FuseSpans(ntlc.mmovex);
            TimeLineControl.ReleaseAll();
        }

        private void JoinSpansCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Model.Instance.SelectedTimeLineSpan == null)
            {
                e.CanExecute = false;
                return;
            }
            if (Model.Instance.SelectedTimeLineSpan.list == null)
            {
                e.CanExecute = false;
                return;
            }
            if (Model.Instance.CurrentUser == null)
            {
                e.CanExecute = false;
                return;
            }
            if (!Model.Instance.CurrentUserRights.CanWriteAssetTimestamp)
            {
                e.CanExecute = false;
                return;
            }
            if (!Model.Instance.CurrentUserRights.CanDeleteAssetTimestamp)
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = true;
        }

        /// <summary>
        /// Fetches the asset's timestamps from the cache and hands them to the first built row for
        /// that asset. If the row was deleted during the await, the list is dropped.
        /// </summary>
        private async Task UpdateTimeStampList(long assetid)
        {
            List<TrackerTimestamp> loc_list = null;
            loc_list = await TimestampCache.GetTimestampsAsync(assetid, null, null);

            foreach (RowElement rel in clist)
            {
                if ((rel != null) && (rel.Asset != null) && (rel.Asset.AssetID == assetid))
                {
                    if (rel.TLC != null)
                    {
                        rel.TLC.SetTrackerTimestampList(loc_list);
                    }
                    return;
                }
            }
        }


        /// <summary>
        /// Block-loads timestamps for every built row, then runs a plain Recalc. The IDs are
        /// collected from a copy of clist taken before the await.
        /// </summary>
        private async Task LoadAllTrackerTimestamps()
        {
            List<RowElement> temp_clist = new List<RowElement>();
            temp_clist.AddRange(clist);

            List<long> assetids = new List<long>();
            foreach (RowElement rel in temp_clist)
            {
                if (rel != null)
                {
                    if (rel.TLC != null)
                    {
                        assetids.Add(rel.Asset.AssetID);
                    }
                }
            }

            await TimestampCache.BlockLoadTimestampsAsync(assetids, null, null);
            Recalc(false);
        }

        /// <summary>
        /// Starts the load and returns without waiting for it to finish.
        /// </summary>
        internal void LoadTrackerTimestamps()
        {
            LoadAllTrackerTimestamps();
        }

        /// <summary>
        /// Jumps to the asset of the row the mouse entered last, since the shared menu does not
        /// carry its row.
        /// </summary>
        private void MI_JUMP_Click(object sender, RoutedEventArgs e)
        {
            if (RowElement.LastEnteredElement != null)
            {
                Model.Instance.GoToAsset(RowElement.LastEnteredElement, false);
            }
        }

        private void MI_CATJUMP_Click(object sender, RoutedEventArgs e)
        {
            if (RowElement.LastEnteredElement != null)
            {
                Model.Instance.GoToAssetCat(RowElement.LastEnteredElement);
            }
        }

        private void LegendePopup_Opened(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Finds the row whose name panel contains the clicked button and raises SelectionMade for
        /// its asset with no span.
        /// </summary>
        private void SelectionButton_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button)) return;
            object target = (sender as Button).Parent;
            for (int i = 0; i < clist.Count; i++)
            {
                if (clist[i] != null && clist[i].AssetNamePanel == target)
                {
                    RaiseSelectionMadeEvent(clist[i].Asset,null);
                    return;
                }
            }
        }

        private static void ShowHelpChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ScrollListControl)d).ShowHelpChanged();
        }

        /// <summary>
        /// Collapses the legend button when ShowHelp is off; the value is applied through the
        /// registered property callback.
        /// </summary>
        private void ShowHelpChanged()
        {
            LegendeButton.Visibility = ShowHelp ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Orders assets by the name of their location today, for the location sorts of the view.
        /// It also supplies the location text shown in the first column.
        /// </summary>
        public class LocationComparer : System.Collections.IComparer
        {
            private readonly ListSortDirection _sortDirection;

            public LocationComparer(ListSortDirection direction)
            {
                this._sortDirection = direction;
            }

            /// <summary>
            /// Finds the location of an asset on day w. It starts from the configured default and
            /// prefers the asset's own default when set. If a span lies at w, or failing that the
            /// last span before w, its location is used when it still counts, as decided below. It
            /// returns null when no location ID is left.
            /// </summary>
            public Location GetLoc(Asset a, DateTime w)
            {
                if(a == null) return null;
                long? lid = Model.Instance.Config.DefaultLocationID;
                if (a.DefaultLocationID.HasValue) lid = a.DefaultLocationID;
                var slist = a.SpanList;
                if (slist != null)
                {
                    // getHit returns the span covering w; without one, the last span before w is
                    // used.
                    var ts = slist.getHit(w);
                    if(ts == null)
                        ts = slist.getBefore(w);                    

                    if (ts != null)
                    {
                        if (ts.location != null)
                        {
                            // Without immediate pickup, the span's location counts while that
                            // location has no end or ends after w. With immediate pickup, it
                            // counts until the span's until date plus DaysToPicking days. For
                            // example, until on day 10 with DaysToPicking 3 keeps it on day 12; on
                            // day 14 the default applies.
                            if (!Model.Instance.Config.ImmediatePickup)
                            {
                                if (ts.location.EndDateLocal == null || ts.location.EndDateLocal > w)
                                {
                                    lid = ts.LocationID;
                                }
                            }
                            else
                            {
                                if (w <= ts.until)
                                    lid = ts.LocationID;
                                else if (w <= ts.until.AddDays(Model.Instance.Config.DaysToPicking))
                                    lid = ts.LocationID;
                            }
                        }
                    }
                }

                if (lid != null)
                    return Model.Instance.GetLocation((long)lid);
                else
                    return null;
            }

            /// <summary>
            /// Computes both locations afresh on each comparison, for today's date.
            /// </summary>
            public int Compare(object x, object y)
            {
                var xx = x as Asset;
                var yy = y as Asset;

                int res = 0;
                int invert = (_sortDirection == ListSortDirection.Ascending) ? 1 : -1;

                DateTime now = DateTime.Now.Date;
                var loc1 = GetLoc(xx, now);
                var loc2 = GetLoc(yy, now);

                // Assets without a location come first when ascending and last when descending.
                // Two without a location compare equal.
                if (loc1 == null)
                {
                    if (loc2 == null) return 0;
                    res = -1;
                }
                else
                {
                    if (loc2 == null) return invert;
                    // Names are compared with String.CompareTo, which depends on the current
                    // culture; the direction then flips the result for descending order.
                    res = loc1.Name.CompareTo(loc2.Name);
                }

                return invert * res;
            }
        }
    }
}
