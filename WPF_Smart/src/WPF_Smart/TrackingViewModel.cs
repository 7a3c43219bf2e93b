/*
 * A WPF view model for a tracker-history screen. It keeps two asset selections, one per tab, plus
 * an optional category, and exposes whichever asset belongs to the active tab as ActiveAsset. When
 * the active asset changes, the previous asset's timestamps are cleared and new ones come from a
 * per-asset cache or from the server. The server query uses a time range taken from a preset or
 * from user-defined dates, and those settings are mirrored in UserConfig. Separately, the model
 * queries the ids of assets without a location, maps them to known assets, and shows them through
 * a search-filtered collection.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using WPF_Smart.Controls;
using System.Threading.Tasks;
using WWS.Common;
using WWS.Maps;
using System.ComponentModel;
using ElneRel.SmartDispo.DBLogic.Synchronisation;
using Infragistics.Windows;
using System.Windows;

namespace WPF_Smart
{
    public class TrackingViewModel : ViewModelBase
    {
        #region private

        /// <summary>
        /// Tracked handle for the tab-0 asset, obtained from the asset list in the constructor; the
        /// property getters dereference it, so it must be assigned before any binding reads
        /// SelectedAsset1.
        /// </summary>
        private ObservedEntity<Asset> _selectedAsset1;
        private ObservableCollectionEx<TrackerTimestamp> _trackerTimestamps = new ObservableCollectionEx<TrackerTimestamp>();
        private Category _selectedCategory;
        /// <summary>
        /// Last value passed to the SelectedItem setter, so that re-setting the same object skips
        /// reassigning both underlying selections.
        /// </summary>
        private object lastSelectedItem;
        private ObservedEntity<Asset> _selectedAsset2;

        private int _activeTabIndex;

        private TimeFrameSize _currentTimeFrame;
        private DateTime? _TimeFrameStart;
        private DateTime? _TimeFrameEnd;

        private List<TimeFrameSize> _TimeFrameList;

        private TrackerTimestamp _selectedTimestamp;

        private ObservableCollectionEx<Asset> _AssetWithoutLocation = new ObservableCollectionEx<Asset>();
        private TrackerType _FilterTrackerType;
        private AsyncFilterCollection2<Asset> _FilteredAssetWithoutLocation;

        private string _searchText = "";

        /// <summary>
        /// Timestamp lists per AssetID with the UTC time they were stored; see GetCached and
        /// AddCached for expiry and size limits.
        /// </summary>
        private Dictionary<long, TimestampCacheItem> _TimestampCache = new Dictionary<long, TimestampCacheItem>();

        private bool _NoDataLoaded = true;

        public delegate void PropertyChangedHandler<T>(object sender, PropertyChangedEventArgs<T> e);
        private PropertyChangedHandler<Asset> _activeAssetChanged;
        /// <summary>
        /// Previous ActiveAsset, used to detect real changes and to build old/new event arguments;
        /// oldCategory and oldTimestamp play the same role for their events.
        /// </summary>
        private Asset oldActiveAsset;

        private PropertyChangedHandler<Category> _selectedCategoryChanged;
        private Category oldCategory;

        private PropertyChangedHandler<TrackerTimestamp> _SelectedTimestampChanged;
        private TrackerTimestamp oldTimestamp;

        #endregion

        #region Property´s

        /// <summary>
        ///  aktuell selektiertes Asset
        /// </summary>
        public Asset SelectedAsset1
        {
            get
            {
                return _selectedAsset1.Entity;
            }
            set
            {
                // Setting the same asset again does nothing, so no change events fire and no
                // reload happens.
                if (_selectedAsset1.Entity != value)
                {
                    _selectedAsset1.Entity = value;

                    OnPropertyChanged("SelectedAsset1");
                    RaiseActiveAssetChanged();
                }
            }
        }

        /// <summary>
        /// aktuell selektierte Fahrzeugkategorie
        /// </summary>
        public Category SelectedCategory
        {
            get
            {
                return _selectedCategory;
            }
            set
            {
                if (_selectedCategory != value)
                {
                    _selectedCategory = value;

                    OnPropertyChanged("SelectedCategory");
                    // A category change goes through the active-asset logic too, because
                    // SelectedItem switches between a category and SelectedAsset1 together.
                    RaiseActiveAssetChanged();

                    RaiseSelectedCategoryChanged();
                }
            }
        }

        /// <summary>
        /// combines SelectedAsset and SelectedCategory
        /// </summary>
        public object SelectedItem
        {
            get
            {
                // The category wins when both are set, though the SelectedItem setter leaves at
                // most one of them non-null.
                if (SelectedCategory != null)
                    return SelectedCategory;
                else
                    return SelectedAsset1;
            }
            set
            {
                if (lastSelectedItem == value) 
                    return;
                lastSelectedItem = value;

                // The "as" casts clear whichever selection does not match the type: selecting an
                // asset nulls SelectedCategory, and selecting a category nulls SelectedAsset1.
                SelectedCategory = value as Category;
                SelectedAsset1 = value as Asset;

            }
        }

        /// <summary>
        /// aktuell selektiertes Fahrzeug
        /// </summary>
        public Asset SelectedAsset2
        {
            get
            {
                return _selectedAsset2.Entity;
            }
            set
            {
                if (_selectedAsset2.Entity != value)
                {
                    _selectedAsset2.Entity = value;

                    OnPropertyChanged("SelectedAsset2");
                    RaiseActiveAssetChanged();
                }
            }
        }

        /// <summary>
        ///  active Assets, depending on selected tab 
        /// </summary>
        public Asset ActiveAsset
        {
            get
            {
                // Only tabs 0 and 1 have an asset; any other index yields null, and the setter
                // then ignores the value.
                switch (_activeTabIndex)
                {
                    case 0:
                        return SelectedAsset1;
                    case 1:
                        return SelectedAsset2;
                }
                return null;
            }
            set
            {
                switch (_activeTabIndex)
                {
                    case 0:
                        SelectedAsset1 = value;
                        break;
                    case 1:
                        SelectedAsset2 = value;
                        break;
                }
            }
        }

        /// <summary>
        /// selektierter Tab
        /// </summary>
        public int ActiveTabIndex
        {
            get
            {
                return _activeTabIndex;
            }
            set
            {
                 // No equality check here, so every assignment re-raises the change and reruns
                 // RaiseActiveAssetChanged, which only does work if the resolved asset differs.
                 _activeTabIndex = value;
                OnPropertyChanged("ActiveTabIndex");
                RaiseActiveAssetChanged();
            }
        }

        public TimeFrameSize CurrentTimeFrame
        {
            get
            {
                return _currentTimeFrame;
            }
            set
            {
                _currentTimeFrame = value;
                OnPropertyChanged("CurrentTimeFrame");
                // DurationVisible depends on the time frame, so its binding is refreshed together
                // with it.
                OnPropertyChanged("DurationVisible");

                if (_currentTimeFrame != null)
                    UserConfig.TrackerTimeFrameSize = _currentTimeFrame.Tag;

                // Cached lists were fetched for the previous range, so every time-range change
                // empties the whole cache; the same applies to TimeFrameStart and TimeFrameEnd.
                ClearCache();
            }
        }

        public DateTime? TimeFrameStart
        {
            get
            {
                return _TimeFrameStart;
            }
            set
            {
                _TimeFrameStart = value;
                OnPropertyChanged("TimeFrameStart");

                UserConfig.TrackerTimeFrameStart = value;

                ClearCache();
            }
        }

        public DateTime? TimeFrameEnd
        {
            get
            {
                return _TimeFrameEnd;
            }
            set
            {
                _TimeFrameEnd = value;
                OnPropertyChanged("TimeFrameEnd");

                UserConfig.TrackerTimeFrameEnd = value;

                ClearCache();
            }
        }

        public bool DurationVisible
        {
            get
            {
                // Only the zero-day entry of TimeFrameList (the user-defined one) has Days == 0,
                // so this is true just when explicit start and end dates are in use.
                return (CurrentTimeFrame != null && CurrentTimeFrame.Days == 0);
            }
        }

        public List<TimeFrameSize> TimeFrameList
        {
            get { return _TimeFrameList; }
        }

        /// <summary>
        /// selected Event in List
        /// </summary>
        public TrackerTimestamp SelectedTimestamp
        {
            get
            {
                return _selectedTimestamp;
            }
            set
            {
                _selectedTimestamp = value;
                OnPropertyChanged("SelectedTimestamp");
                RaiseSelectedTimestampChanged();
            }
        }

        public ObservableCollectionEx<TrackerTimestamp> TrackerTimestamps
        {
            get { return _trackerTimestamps; }
        }

        public TrackerType FilterTrackerType
        {
            get
            {
                return _FilterTrackerType;
            }
            set
            {
                _FilterTrackerType = value;
                OnPropertyChanged("FilterTrackerType");
            }
        }

        public AsyncFilterCollection2<Asset> AssetWithoutLocation
        {
            get { return _FilteredAssetWithoutLocation; }
        }

        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                _searchText = value;
                OnPropertyChanged("SearchText");
                // Re-runs AssetWithoutLocationFilter over the list; the filtered collection is
                // created in the constructor, so that must happen before SearchText is set.
                AssetWithoutLocation.Refresh();
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// gets fired when ActiveAsset changed
        /// </summary>
        public event PropertyChangedHandler<Asset> ActiveAssetChanged
        {
            add { _activeAssetChanged += value; }
            remove { _activeAssetChanged -= value; }
        }

        private void RaiseActiveAssetChanged()
        {
            OnPropertyChanged("ActiveAsset");
            // Compares by reference to the remembered previous asset; reselecting the same asset
            // only refreshes ActiveAsset and command states.
            if (oldActiveAsset != ActiveAsset)
            {
                if (oldActiveAsset != null)
                {
                    // The previous asset's timestamp collection and the shared list are emptied
                    // before new data arrives, so the view never shows one asset's events under
                    // another.
                    oldActiveAsset.Timestamps?.Clear();
                    SelectedTimestamp = null;
                    TrackerTimestamps.Clear();

                    if (ListModel != null)
                        ListModel.UpdateTimestamps();
                }


                if (_activeAssetChanged != null)
                    _activeAssetChanged(this, new PropertyChangedEventArgs<Asset>(oldActiveAsset, ActiveAsset));

                // Runs without being awaited; it either fills the list from the cache or, when
                // AutoLoadData is on, starts a server request.
                LoadCachedTimestamps();

                // Updated only after the handlers ran, so they still see the old value in the
                // event arguments.
                oldActiveAsset = ActiveAsset;
            }
            // Asks WPF to re-evaluate CanExecute, since RetrieveDataCommand depends on
            // ActiveAsset.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// gets fired when Category changed
        /// </summary>
        public event PropertyChangedHandler<Category> SelectedCategoryChanged
        {
            add { _selectedCategoryChanged += value; }
            remove { _selectedCategoryChanged -= value; }
        }

       
        private void RaiseSelectedCategoryChanged()
        {
            if (oldCategory != SelectedCategory)
            {
                if (_selectedCategoryChanged != null)
                    Helper.callDispatcherDelegate(_selectedCategoryChanged, this, new PropertyChangedEventArgs<Category>(oldCategory, SelectedCategory));

                oldCategory = SelectedCategory;
            }
        }


        
        /// <summary>
        /// gets fired when SelectedTimestamp changed
        /// </summary>
        public event PropertyChangedHandler<TrackerTimestamp> SelectedTimestampChanged
        {
            add { _SelectedTimestampChanged += value; }
            remove { _SelectedTimestampChanged -= value; }
        }

        private void RaiseSelectedTimestampChanged()
        {
            if (oldTimestamp != SelectedTimestamp)
            {
                if (_SelectedTimestampChanged != null)
                    Helper.callDispatcherDelegate(_SelectedTimestampChanged, this, new PropertyChangedEventArgs<TrackerTimestamp>(oldTimestamp, SelectedTimestamp));

                oldTimestamp = SelectedTimestamp;
            }
        }
        #endregion

        #region Commands

        public ICommand RetrieveDataCommand
        {
            get
            {
                // A new RelayCommand is built on each read; its CanExecute reads CanRetrieveData,
                // which is re-queried after DataLoading or ActiveAsset changes.
                return new RelayCommand(
                    (param) => { RetrieveData(); },
                    (param) => { return CanRetrieveData; });
            }
        }
        
        public ICommand RetrieveAssetsWithNullLocationCommand
        {
            get
            {
                return new RelayCommand(
                    (param) => { RetrieveAssetsWithNullLocation(); });
            }
        }
        #endregion

        #region Command Test Methods


        private bool CanRetrieveData
        {
            get
            {
                // Blocks a second RetrieveData while one is still running, and any request when no
                // asset is active.
                return ActiveAsset != null && !DataLoading;
            }
        }

        
        private bool CanRetrieveAssetsWithNullLocation
        {
            get
            {
                return  !DataLoading2;
            }
        }
        #endregion

        public bool DataLoading
        {
            get { return _DataLoading; }
            private set
            {
                _DataLoading = value;
                OnPropertyChanged("DataLoading");
                // The command availability depends on this flag, so WPF is told to re-query right
                // away instead of waiting for the next input event.
                CommandManager.InvalidateRequerySuggested();
            }
        }
        private bool _DataLoading;

        public bool DataLoading2
        {
            get { return _DataLoading2; }
            private set
            {
                _DataLoading2 = value;
                OnPropertyChanged("DataLoading2");
                CommandManager.InvalidateRequerySuggested();
            }
        }
        private bool _DataLoading2;

        public bool NoDataLoaded
        {
            get { return _NoDataLoaded; }
            private set {
                _NoDataLoaded = value;
                OnPropertyChanged("NoDataLoaded");
            }
        }
        

        public bool AutoLoadData
        {
            get { return _AutoLoadData; }
            set
            {
                _AutoLoadData = value;

                // Switching auto-load on loads data immediately only if the current asset has
                // nothing loaded yet.
                if (value && NoDataLoaded)
                    RetrieveData();

                OnPropertyChanged("AutoLoadData");
            }
        }
        private bool _AutoLoadData = false;

        private async void LoadCachedTimestamps()
        {
            if (ActiveAsset != null)
            {
                // Set before the cache lookup so RetrieveDataCommand is disabled while a cached
                // list is being applied.
                DataLoading = true;

                Asset asset = ActiveAsset;
                List<TrackerTimestamp> timestamps = GetCached(asset.AssetID);
                if (timestamps != null)
                {
                    // The short delay lets the clearing done by RaiseActiveAssetChanged reach the
                    // UI before the list is refilled; the asset is then checked again because the
                    // selection may have changed meanwhile.
                    await Task.Delay(100);

                    if (ActiveAsset != null && ActiveAsset == asset)
                    {
                        // On a cache hit, ActiveAsset.Timestamps, TrackerTimestamps and ListModel
                        // are filled from the same cached list.
                        ActiveAsset.Timestamps = timestamps.ToObservableCollection();

                        TrackerTimestamps.Clear();
                        TrackerTimestamps.AddRangeFast(timestamps);

                        if (ListModel != null)
                            ListModel.UpdateTimestamps();

                        NoDataLoaded = false;
                    }
                    else
                        NoDataLoaded = true;
                }
                else
                {
                    if (AutoLoadData)
                    {
                        // Must be reset first, because RetrieveData returns at once while
                        // DataLoading is true; the early return leaves the final flag reset and
                        // the changed event to RetrieveData.
                        DataLoading = false;

                        RetrieveData();

                        return;
                    }
                    else
                    {
                        NoDataLoaded = true;
                    }
                }

                DataLoading = false;
                Model.Instance.RaiseTimestampsChangedEvent();
            }
        }

        public async void RetrieveData()
        {
            if (!CanRetrieveData)
                return;

            DateTime? start = null;
            DateTime? end = null;
            // Range rule, shared with RetrieveAssetsWithNullLocation: no time frame means no
            // bounds; a preset (Days > 0) gives a start computed from now and no end; the
            // user-defined entry (Days 0) uses the stored start and end, with the end passed
            // through EndOfDay.
            if (_currentTimeFrame != null)
            {
                if (_currentTimeFrame.Days > 0)
                {
                    start = _currentTimeFrame.GetStart(DateTime.Now);
                }
                else
                {
                    start = _TimeFrameStart;
                    end = _TimeFrameEnd;

                    if (end != null)
                        end = end.Value.EndOfDay();
                }
            }

            DataLoading = true;
            // Marked as empty until a result is applied, so a failed or discarded request leaves
            // the "no data" state visible.
            NoDataLoaded = true;

            Asset asset = ActiveAsset;
            List<TrackerTimestamp> timestamps =
                await Client.GetTrackerTimestampsAsync2(null, asset.AssetID, start, end, OrderByItem.GetDefault("Timestamp"), null);

            // The selection can change while the request is awaited, so the result is applied
            // only if the same asset is still active.
            if (ActiveAsset != null && ActiveAsset == asset && timestamps != null)
            {
                // Only results that are actually applied are cached, under the asset they were
                // requested for; a null result is neither cached nor shown.
                AddCached(ActiveAsset.AssetID, timestamps);
                ActiveAsset.Timestamps = timestamps.ToObservableCollection();

                TrackerTimestamps.Clear();
                TrackerTimestamps.AddRangeFast(timestamps);

                if (ListModel != null)
                    ListModel.UpdateTimestamps();

                NoDataLoaded = false;
            }
            DataLoading = false;
            // Raised even when the result was discarded, matching the end of LoadCachedTimestamps.
            Model.Instance.RaiseTimestampsChangedEvent();
        }

        public async void RetrieveAssetsWithNullLocation()
        {
            // Guarded by its own flag, DataLoading2, so this search can run alongside a timestamp
            // request.
            if (!CanRetrieveAssetsWithNullLocation)
                return;

            DateTime? start = null;
            DateTime? end = null;
            if (_currentTimeFrame != null)
            {
                if (_currentTimeFrame.Days > 0)
                {
                    start = _currentTimeFrame.GetStart(DateTime.Now);
                }
                else
                {
                    start = _TimeFrameStart;
                    end = _TimeFrameEnd;

                    if (end != null)
                        end = end.Value.EndOfDay();
                }
            }

            DataLoading2 = true;

            // Passes the filter tracker type's id, or null when no filter type is set.
            List<long> assetIds = await Client.SearchAssetsWithNullLocations(FilterTrackerType?.TrackerTypeID, start, end);
            if (assetIds != null)
            {
                // LargeUpdate is set to true around the clear-and-refill; ids that
                // DataModel.AssetList cannot resolve are skipped, so the list can be shorter than
                // the returned id list.
                _AssetWithoutLocation.LargeUpdate = true;
                _AssetWithoutLocation.Clear();

                foreach(long assetId in assetIds)
                {
                    Asset a = DataModel.AssetList.Get(assetId);
                    if (a != null)
                        _AssetWithoutLocation.Add(a);
                }

                _AssetWithoutLocation.LargeUpdate = false;
            }

            // A null result leaves the previous list unchanged.
            DataLoading2 = false;
        }

        private void DataModel_OnDataLoaded()
        {
            // Each completed data-model load switches auto-load off, and any later change of asset
            // then waits for an explicit retrieve.
            AutoLoadData = false;
        }

        private bool AssetWithoutLocationFilter(Asset asset)
        {
            // With empty search text, or before a grid has been attached, every asset passes.
            if (!string.IsNullOrEmpty(SearchText) && AssetWithoutLocationsDataList != null)
            {
                // Searches the texts the grid shows for the row, joined with spaces, so the match
                // follows the visible columns and not the raw asset fields.
                string fieldValue = string.Join(" ", AssetWithoutLocationsDataList.GetRowValues(asset));
                if (!Common.SearchCompare(SearchText, fieldValue))
                {
                    return false;
                }
            }

            return true;
        }

        #region constructors

        public TrackingViewModel()
        {
            // The property names given here match the property names used in OnPropertyChanged.
            _selectedAsset1 = DataModel.Instance.AssetList.GetObservedEntity(this, "SelectedAsset1");
            _selectedAsset2 = DataModel.Instance.AssetList.GetObservedEntity(this, "SelectedAsset2");

            // Keeps the time-range properties in step with UserConfig when it changes elsewhere;
            // the setters also write back to UserConfig.
            UserConfig.PropertyChanged += UserConfig_PropertyChanged;

            // Tag is the value saved in UserConfig.TrackerTimeFrameSize and is used to find the
            // entry again; the entry with Days = 0 selects the explicit start and end dates.
            _TimeFrameList = new List<TimeFrameSize>()
            {
                new TimeFrameSize(){ Name = GetSR("TimeFrameSize_All"), Days = 36500, Tag = "CBI_A" },
                new TimeFrameSize(){ Name = GetSR("TimeFrameSize_Year"), Days = 365, Tag = "CBI_Y" },
                new TimeFrameSize(){ Name = GetSR("TimeFrameSize_HalfYear"), Days = 182, Tag = "CBI_H" },
                new TimeFrameSize(){ Name = GetSR("TimeFrameSize_QuarterYear"), Days = 84, Tag = "CBI_Q" },
                new TimeFrameSize(){ Name = GetSR("TimeFrameSize_Month"), Days = 31, Tag = "CBI_M" },
                new TimeFrameSize(){ Name = GetSR("TimeFrameSize_2Weeks"), Days = 14, Tag = "CBI_T" },
                new TimeFrameSize(){ Name = GetSR("TimeFrameSize_Week"), Days = 7, Tag = "CBI_W" },
                new TimeFrameSize(){ Name = GetSR("TimeFrameSize_Day"), Days = 1, Tag = "CBI_D" },
                new TimeFrameSize(){ Name = GetSR("TimeFrameSize_UserDefined"), Days = 0, Tag = "CBI_X" }
            };

            _FilteredAssetWithoutLocation = new AsyncFilterCollection2<Asset>(_AssetWithoutLocation, AssetWithoutLocationFilter);

            // Subscribes DataModel_OnDataLoaded to the static DataModel.OnDataLoaded event.
            DataModel.OnDataLoaded += DataModel_OnDataLoaded;
        }

        private void UserConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TrackerTimeFrameSize")
                CurrentTimeFrame = TimeFrameList.Where(a => a.Tag == UserConfig.TrackerTimeFrameSize).FirstOrDefault();
            else if( e.PropertyName == "TrackerTimeFrameStart")
                TimeFrameStart = UserConfig.TrackerTimeFrameStart;
            else if( e.PropertyName == "TrackerTimeFrameEnd")
                TimeFrameEnd = UserConfig.TrackerTimeFrameEnd;
        }


        #endregion


        #region caching

        /// <summary>
        /// One cache entry: the asset's timestamp list and the UTC time it was stored, which drives
        /// expiry and eviction.
        /// </summary>
        class TimestampCacheItem
        {
            public long AssetID { get; set; }
            public DateTime Added { get; set; }
            public List<TrackerTimestamp> Timestamps { get; set; }
        }

        private void ClearCache()
        {
            _TimestampCache.Clear();
        }

        private List<TrackerTimestamp> GetCached(long assetID)
        {
            if (_TimestampCache.ContainsKey(assetID))
            {
                TimestampCacheItem item = _TimestampCache[assetID];
                // Entries expire 60 minutes after being stored; for example, one added at 10:00
                // UTC is served until just before 11:00 and is removed on the first lookup after
                // that.
                if ((DateTime.UtcNow - item.Added).TotalMinutes < 60) 
                    return item.Timestamps;
                else
                    _TimestampCache.Remove(assetID);
            }
            return null;
        }

        private void AddCached(long assetID, List<TrackerTimestamp> list)
        {
            TimestampCacheItem item = new TimestampCacheItem();
            item.AssetID = assetID;
            item.Added = DateTime.UtcNow;
            item.Timestamps = list;

            _TimestampCache[assetID] = item;

            if (_TimestampCache.Count > 100)
            {
                // More than 100 entries after the insert: a linear scan finds the entry with the
                // earliest Added time and removes it, so 101 entries drop back to 100; the new
                // entry has the latest time and stays.
                TimestampCacheItem oldest = _TimestampCache.First().Value;
                foreach(TimestampCacheItem cacheItem in _TimestampCache.Values)
                {
                    if (cacheItem == oldest)
                        continue;

                    if (cacheItem.Added < oldest.Added)
                        oldest = cacheItem;
                }

                _TimestampCache.Remove(oldest.AssetID);
            }
        }

        public void AddTimestampToCache(TrackerTimestamp timestamp)
        {
            // Changes a cached list in place only if the asset already has an entry, and leaves
            // its Added time as it was, so expiry still counts from the original fetch; timestamps
            // without an AssetID are ignored.
            if (timestamp != null)
                if (timestamp.AssetID != null)
                    if (_TimestampCache.ContainsKey(timestamp.AssetID.Value))
                        _TimestampCache[timestamp.AssetID.Value].Timestamps.Add(timestamp);

        }

        public void RemoveTimestampFromCache(TrackerTimestamp timestamp)
        {
            if (timestamp != null)
                if (timestamp.AssetID != null)
                    if (_TimestampCache.ContainsKey(timestamp.AssetID.Value))
                        _TimestampCache[timestamp.AssetID.Value].Timestamps.Remove(timestamp);

        }

        #endregion

        #region WPF_Smart.Controls


        /// <summary>
        /// Attached from outside; every use checks for null, so the view model runs without a list
        /// control.
        /// </summary>
        public TimestampListModel ListModel
        {
            get;
            set;
        }

        /// <summary>
        /// Grid whose row values the search filter matches against; while it is null, filtering
        /// lets every asset through.
        /// </summary>
        public ISmartDataGrid AssetWithoutLocationsDataList
        {
            get;
            set;
        }



        #endregion
    }


    #region PropertyChangedEventArgs

    /// <summary>
    /// Event data for the PropertyChangedHandler events, carrying the previous and the new value;
    /// the values can only be set through the constructor.
    /// </summary>
    public class PropertyChangedEventArgs<T> : EventArgs
    {
        public T OldValue { get; private set; }

        public T NewValue { get; private set; }

        public PropertyChangedEventArgs(T oldValue, T newValue)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }
    }
    #endregion
}
