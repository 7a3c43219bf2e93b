using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using WWS.Common;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// View model of the asset picker (AssetSelectControl): the category tree of the assets that
    /// pass the search text, location and tracker type filters, the same assets as a flat list,
    /// and the selected asset or category.
    /// </summary>
    public class AssetSelectModel : ViewModelBase
    {
        public delegate void DoubleClickedHandler(object selectedItem);

        public event DoubleClickedHandler DoubleClicked;

        /// <summary>
        /// Raised when a selection made from outside has to be scrolled into view in the tree.
        /// </summary>
        public event Action<CategoryTreeNode> ScrollToSelectedNode;

        private ObservableCollection<CategoryTreeNode> _nodes;
        private object[] _selectedNodes;
        private object _selectedItem;
        private string _searchText = "";
        private Location _filterLocation;
        private TrackerType _filterTrackerType;
        private bool _showTrackerTypeFilter;
        private bool _showJumpToMap = true;
        private bool _jumpMenu = true;
        private readonly DeferredAction deferredRefresh;

        public AssetSelectModel()
        {
            SearchResults = new ObservableCollectionEx<Asset>();
            deferredRefresh = DeferredAction.Create(Refresh);
            AppModel.PropertyChanged += AppModel_PropertyChanged;
            Refresh();
        }

        private void AppModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CategoryTree")
                Refresh();
        }

        public ISmartDataGrid AssetListDataGrid { get; set; }

        public ObservableCollection<CategoryTreeNode> Nodes
        {
            get { return _nodes; }
            private set { _nodes = value; OnPropertyChanged("Nodes"); }
        }

        /// <summary>
        /// The assets of the tree as one list, for the result grid.
        /// </summary>
        public ObservableCollectionEx<Asset> SearchResults { get; private set; }

        public ObservableCollection<TrackerType> TrackerTypes
        {
            get { return AppModel.TrackerTypes; }
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value ?? "";
                OnPropertyChanged("SearchText");
                deferredRefresh.Defer(TimeSpan.FromMilliseconds(300));
            }
        }

        public Location FilterLocation
        {
            get { return _filterLocation; }
            set { _filterLocation = value; OnPropertyChanged("FilterLocation"); Refresh(); }
        }

        public TrackerType FilterTrackerType
        {
            get { return _filterTrackerType; }
            set { _filterTrackerType = value; OnPropertyChanged("FilterTrackerType"); Refresh(); }
        }

        public bool ShowTrackerTypeFilter
        {
            get { return _showTrackerTypeFilter; }
            set
            {
                _showTrackerTypeFilter = value;
                OnPropertyChanged("ShowTrackerTypeFilter");
                // A hidden filter must not restrict the list.
                if (!value && _filterTrackerType != null)
                    FilterTrackerType = null;
            }
        }

        public bool ShowJumpToMap
        {
            get { return _showJumpToMap; }
            set { _showJumpToMap = value; OnPropertyChanged("ShowJumpToMap"); }
        }

        public bool JumpMenu
        {
            get { return _jumpMenu; }
            set { _jumpMenu = value; OnPropertyChanged("JumpMenu"); }
        }

        /// <summary>
        /// The tree's selection (bound to XamDataTree.SelectedDataItems).
        /// </summary>
        public object[] SelectedNodes
        {
            get { return _selectedNodes; }
            set
            {
                _selectedNodes = value;
                OnPropertyChanged("SelectedNodes");
                var node = value?.FirstOrDefault() as CategoryTreeNode;
                if (node != null)
                    SelectItem(node.Asset != null ? (object)node.Asset : node.Category, false);
            }
        }

        /// <summary>
        /// The selected asset or category. Set from outside, the asset's node is selected in the
        /// tree and scrolled into view.
        /// </summary>
        public object SelectedItem
        {
            get { return _selectedItem; }
            set { SelectItem(value, true); }
        }

        private void SelectItem(object item, bool showInTree)
        {
            if (Equals(_selectedItem, item))
                return;
            _selectedItem = item;
            OnPropertyChanged("SelectedItem");
            var asset = item as Asset;
            if (showInTree && asset != null)
            {
                var node = CategoryTreeNode.FindAsset(Nodes, asset.AssetID);
                if (node != null)
                {
                    _selectedNodes = new object[] { node };
                    OnPropertyChanged("SelectedNodes");
                    ScrollToSelectedNode?.Invoke(node);
                }
            }
        }

        public ICommand DoubleClickCommand
        {
            get { return new RelayCommand(param => DoubleClicked?.Invoke(SelectedItem), param => SelectedItem != null); }
        }

        private bool Accept(Asset asset)
        {
            if (asset.IsArchived)
                return false;
            if (_filterLocation != null && !asset.IsOnLocation(_filterLocation.LocationID))
                return false;
            if (_filterTrackerType != null && !asset.AssignedTrackers.Any(t => t.TrackerTypeID == _filterTrackerType.TrackerTypeID))
                return false;
            if (string.IsNullOrWhiteSpace(_searchText))
                return true;
            string text = string.Join(" ", asset.ErpID, asset.Name, asset.Identifier, asset.AssetType?.combinedName, asset.Location?.Name);
            return Common.SearchCompare(_searchText, text);
        }

        /// <summary>
        /// Rebuilds the tree and the result list from Model.CategoryTree with the current filters.
        /// </summary>
        public void Refresh()
        {
            Nodes = CategoryTreeNode.Build(AppModel.CategoryTree, Accept, null);
            SearchResults.Clear();
            if (AppModel.CategoryTree != null)
                SearchResults.AddRangeFast(AppModel.AssetList.Where(Accept).OrderBy(a => a.Name));
            // A filtered tree is opened so that the hits are visible.
            if (!string.IsNullOrWhiteSpace(_searchText) || _filterLocation != null || _filterTrackerType != null)
                Expand(Nodes);
        }

        private static void Expand(ObservableCollection<CategoryTreeNode> nodes)
        {
            foreach (var node in nodes)
            {
                if (node.Children.Count > 0)
                {
                    node.IsExpanded = true;
                    Expand(node.Children);
                }
            }
        }
    }
}
