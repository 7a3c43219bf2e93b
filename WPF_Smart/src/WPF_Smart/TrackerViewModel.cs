/*
 * Presents a searchable tracker list with a detail form, an edit mode that works on a copy of the
 * selected tracker, and a history of that tracker's timestamps for a chosen time frame.
 * FormTracker is the hub: it returns the edited copy in edit mode and the selection otherwise, and
 * setting either one calls LoadCachedTimestamps. That method serves a per-tracker cache whose
 * entries count for under an hour, or hands off to RetrieveData, which queries the server with
 * bounds from the current time frame and then fills the cache. Changing the time frame or its
 * start or end clears the whole cache and is written to UserConfig, whose change events feed back
 * into these properties.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using ElneRel.SmartDispo.DBLogic.Controller;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using WPF_Smart.Controls;
using WWS.Common;

namespace WPF_Smart
{
    public class TrackerViewModel : ViewModelBase
    {
        #region Properties

        private string _searchText = "";
        private string _searchTextTimestamps = "";
        /// <summary>
        /// Filtered view over DataModel.TrackerList; it is rebuilt through Refresh whenever
        /// SearchText changes.
        /// </summary>
        private AsyncFilterCollection<Tracker> _trackerList = null;
        /// <summary>
        /// Wraps the tracker picked in the list; SelectedTracker reads and writes its Entity, so
        /// the wrapper itself is never replaced after construction.
        /// </summary>
        private ObservedEntity<Tracker> _selectedTracker = null;
        /// <summary>
        /// Holds the working copy used in edit mode; it is separate from _selectedTracker so that
        /// cancelling simply drops the copy and leaves the listed tracker unchanged.
        /// </summary>
        private ObservedEntity<Tracker> _editTracker = null;
        private bool _IdentifierError = false;
        private bool _editMode = false;
        private TrackerAsset _SelectedTrackerAsset = null;
        private Asset _FirstMapAsset = null;
        /// <summary>
        /// Backing store for the timestamp grid; it is cleared and refilled on every tracker
        /// switch, and _timestampList filters over it.
        /// </summary>
        private ObservableCollectionEx<TrackerTimestamp> _timestamps = new ObservableCollectionEx<TrackerTimestamp>();
        private AsyncFilterCollection2<TrackerTimestamp> _timestampList = null;
        private TrackerTimestamp _SelectedTimestamp = null;
        private string _TimestampInfoText = "";
        /// <summary>
        /// Selected TimeFrameSize; a Days value of 0 means the range comes from _TimeFrameStart and
        /// _TimeFrameEnd instead.
        /// </summary>
        private TimeFrameSize _currentTimeFrame = null;
        private DateTime? _TimeFrameStart = null;
        private DateTime? _TimeFrameEnd = null;
        private List<TimeFrameSize> _TimeFrameList;
        private bool _DataLoading = false;
        private bool _NoDataLoaded = true;
        private bool _AutoLoadData = false;

        public AsyncFilterCollection<Tracker> TrackerList
        {
            get { return _trackerList; }
        }
        public Tracker SelectedTracker
        {
            get 
            { 
                return _selectedTracker == null ? null : _selectedTracker.Entity; 
            }
            set
            {
                // Changing the selection refreshes FormTracker bindings and reloads timestamps for
                // the new tracker, from the cache when possible.
                _selectedTracker.Entity = value;
                OnPropertyChanged("FormTracker");
                LoadCachedTimestamps();
            }
        }
       
        public Tracker EditTracker
        {
            get
            {
                return _editTracker == null ? null : _editTracker.Entity;
            }
            private set
            {
                // The change handler is moved from the old copy to the new one, so identifier
                // checks and command states follow only the tracker currently being edited.
                if (_editTracker.Entity != null)
                    _editTracker.Entity.PropertyChanged -= Entity_PropertyChanged;
                _editTracker.Entity = value;
                if (_editTracker.Entity != null)
                    _editTracker.Entity.PropertyChanged += Entity_PropertyChanged;
                
                OnPropertyChanged("FormTracker");
                LoadCachedTimestamps();
            }
        }

        void Entity_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only an identifier change can create or remove a duplicate, so only then is the
            // uniqueness check rerun; any property change may alter CanSaveTracker, hence the
            // requery.
            if (e.PropertyName == "TrackerIdentifier")
                UpdateIdentifierError();
            CommandManager.InvalidateRequerySuggested();
        }

        public bool IdentifierError
        {
            get
            {
                return _IdentifierError;
            }
            private set
            {
                _IdentifierError = value;
                OnPropertyChanged("IdentifierError");
                // CanSaveTracker depends on this flag, so bindings on it are told to re-evaluate
                // as well.
                OnPropertyChanged("CanSaveTracker");
            }
        }

        public bool EditMode
        {
            get
            {
                return _editMode;
            }
            set
            {
                // The field is set first because FormTracker, and therefore everything that runs
                // below, reads EditMode.
                _editMode = value;
                OnPropertyChanged("EditMode");
                OnPropertyChanged("FormIsReadOnly");
                OnPropertyChanged("FormTracker");
                // The rest of the main window is disabled while editing and enabled again on
                // leaving edit mode.
                Model.Instance.MainWindow.DisableMainUI(value);
                if (!EditMode)
                {
                    IdentifierError = false;
                    // Dropping the copy unsubscribes its change handler and, since EditMode is
                    // already false, reloads timestamps for SelectedTracker.
                    EditTracker = null;
                    SelectedTimestamp = null;
                    _timestamps.Clear();
                }
            }
        }

        public bool FormIsReadOnly 
        {
            get
            {
                return !EditMode;
            }
        }

        public Tracker FormTracker
        {
            get 
            {
                // In edit mode this is the copy, so the form shows unsaved changes; otherwise it
                // is the list selection.
                if (EditMode)
                    return EditTracker;
                else
                    return SelectedTracker;
            }
        }

        public string SearchText
        {
            get { return _searchText; }
            set 
            { 
                _searchText = value;
                OnPropertyChanged("SearchText");
                // Re-filters the tracker list against the new text; see TrackerFilter.
                TrackerList.Refresh();
            }
        }
        public string SearchTextTimestamps
        {
            get { return _searchTextTimestamps; }
            set
            {
                _searchTextTimestamps = value;
                OnPropertyChanged("SearchTextTimestamps");
                // Re-filters only the already loaded timestamps; nothing is fetched from the
                // server.
                TimestampList.Refresh();
            }
        }
        /// <summary>
        /// Tracker-DataGrid Spalteninformationen
        /// </summary>
        public ISmartDataGrid TrackerDataGrid { get; set; }
        /// <summary>
        /// Timestamp-DataGrid Spalteninformationen
        /// </summary>
        public ISmartDataGrid TrackerTimestampDataGrid { get; set; }

        public TrackerAsset SelectedTrackerAsset
        {
            get
            {
                return _SelectedTrackerAsset;
            }
            set
            {
                _SelectedTrackerAsset = value;
                OnPropertyChanged("SelectedTrackerAsset");
            }
        }

        public ObservableCollectionEx<TrackerTimestamp> Timestamps
        {
            get
            {
                return _timestamps;
            }
        }

        public Asset FirstMapAsset
        {
            get
            {
                return _FirstMapAsset;
            }
            private set
            {
                _FirstMapAsset = value;
                OnPropertyChanged("FirstMapAsset");
            }
        }

        public string TimestampInfoText
        {
            get
            {
                return _TimestampInfoText;
            }
            private set
            {
                _TimestampInfoText = value;
                OnPropertyChanged("TimestampInfoText");
            }
        }

        public AsyncFilterCollection2<TrackerTimestamp> TimestampList
        {
            get { return _timestampList; }
        }

        public TrackerTimestamp SelectedTimestamp
        {
            get { return _SelectedTimestamp; }
            set
            {
                _SelectedTimestamp = value;
                OnPropertyChanged("SelectedTimestamp");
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
                // The new size is persisted in UserConfig by its Tag and the cache is cleared,
                // because cached lists were fetched with the previous time range.
                _currentTimeFrame = value;
                OnPropertyChanged("CurrentTimeFrame");
                OnPropertyChanged("DurationVisible");
                if (_currentTimeFrame != null)
                {
                    // A null frame is stored locally but not written to UserConfig, which then
                    // keeps its previous tag.
                    UserConfig.TrackerTimeFrameSize = _currentTimeFrame.Tag;
                }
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
                // Start and end apply only to the user-defined frame, but any change still clears
                // the cache and is persisted.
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
                // In the built list only the user-defined entry has Days 0, so the start and end
                // inputs show only for that choice.
                return (CurrentTimeFrame != null && CurrentTimeFrame.Days == 0);
            }
        }

        public List<TimeFrameSize> TimeFrameList
        {
            get
            {
                return _TimeFrameList;
            }
        }

        #endregion

        public TrackerViewModel()
        {
            // The list filters with TrackerFilter and restores the selection after each refresh.
            _trackerList = new AsyncFilterCollection<Tracker>(DataModel.TrackerList, TrackerFilter);
            _trackerList.AfterRefresh += _trackerList_AfterRefresh;

            _selectedTracker = DataModel.TrackerList.GetObservedEntity(this, "FormTracker", true);
            _editTracker = DataModel.TrackerList.GetObservedEntity(false);

            _timestampList = new AsyncFilterCollection2<TrackerTimestamp>(_timestamps, TrackerTimestampFilter);

            UserConfig.PropertyChanged += UserConfig_PropertyChanged;

            // Built in the constructor so the names come from GetSR resources; UserConfig stores
            // an entry's Tag, and UserConfig_PropertyChanged maps a stored Tag back to the entry
            // with the same Tag.
            _TimeFrameList = new List<TimeFrameSize>() {
                new TimeFrameSize() { Name = GetSR("TimeFrameSize_All"), Days = 36500, Tag="CBI_A" },
                new TimeFrameSize() { Name = GetSR("TimeFrameSize_Year"), Days = 365, Tag="CBI_Y" },
                new TimeFrameSize() { Name = GetSR("TimeFrameSize_HalfYear"), Days = 182, Tag="CBI_H" },
                new TimeFrameSize() { Name = GetSR("TimeFrameSize_QuarterYear"), Days = 84, Tag="CBI_Q" },
                new TimeFrameSize() { Name = GetSR("TimeFrameSize_Month"), Days = 31, Tag="CBI_M" },
                new TimeFrameSize() { Name = GetSR("TimeFrameSize_2Weeks"), Days = 14, Tag="CBI_T" },
                new TimeFrameSize() { Name = GetSR("TimeFrameSize_Week"), Days = 7, Tag="CBI_W" },
                new TimeFrameSize() { Name = GetSR("TimeFrameSize_Day"), Days = 1, Tag="CBI_D" },
                new TimeFrameSize() { Name = GetSR("TimeFrameSize_UserDefined"), Days = 0, Tag="CBI_X" }
            };

            // Each completed data load switches automatic timestamp loading off again.
            DataModel.OnDataLoaded += DataModel_OnDataLoaded;
        }

        private void DataModel_OnDataLoaded()
        {
            AutoLoadData = false;
        }

        void UserConfig_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "TrackerTimeFrameSize":
                    // An unknown tag yields null, which makes RetrieveData run without start or
                    // end bounds.
                    CurrentTimeFrame = TimeFrameList.Where(a => a.Tag == UserConfig.TrackerTimeFrameSize).FirstOrDefault();
                    break;
                case "TrackerTimeFrameStart":
                    TimeFrameStart = UserConfig.TrackerTimeFrameStart;
                    break;
                case "TrackerTimeFrameEnd":
                    TimeFrameEnd = UserConfig.TrackerTimeFrameEnd;
                    break;
            }
        }
        
        void _trackerList_AfterRefresh(AsyncFilterCollection<Tracker> sender)
        {
            // A refresh may drop the grid's selection, so the tracker is kept, the grid is cleared
            // and the tracker is reassigned, which also reloads its timestamps.
            Tracker selectedItem = SelectedTracker;
            if (TrackerDataGrid != null)
                TrackerDataGrid.ClearSelection();
            SelectedTracker = selectedItem;
        }

        private bool TrackerFilter(Tracker tracker)
        {
            // Without search text or without grid column information every tracker passes.
            if (!string.IsNullOrWhiteSpace(_searchText) && TrackerDataGrid != null)
            {
                // The search runs over the grid's row values joined with spaces, so text can match
                // any shown column, including across column boundaries.
                string allValues = string.Join(" ", TrackerDataGrid.GetRowValues(tracker));
                return Common.SearchCompare(_searchText, allValues);

            }
            return true;
        }
        private bool TrackerTimestampFilter(TrackerTimestamp timestamp)
        {
            // Same matching as TrackerFilter, applied to the grid of loaded timestamps.
            if (!string.IsNullOrWhiteSpace(_searchTextTimestamps) && TrackerTimestampDataGrid != null)
            {
                string allValues = string.Join(" ", TrackerTimestampDataGrid.GetRowValues(timestamp));
                return Common.SearchCompare(_searchTextTimestamps, allValues);
            }
            return true;
        }

        #region Edit/Save/Create/Delete Tracker

        public ICommand EditTrackerCommand
        {
            // Each access builds a new RelayCommand; its CanExecute is requeried when
            // CommandManager invalidates.
            get { return new RelayCommand(param => DoEditTracker(), param => CanEditTracker); }
        }

        private bool CanEditTracker
        {
            get
            {
                return !EditMode && SelectedTracker != null && DataModel.CurrentUserRights != null &&
                    DataModel.CurrentUserRights.CanWriteTracker;
            }
        }

        public void DoEditTracker()
        {
            if (!CanEditTracker) return;
            // The copy is set before EditMode turns on, so FormTracker never returns null in edit
            // mode; the identifier check runs last because it needs EditTracker.
            EditTracker = new Tracker(SelectedTracker);
            EditMode = true;
            UpdateIdentifierError();
        }

        public ICommand CancelEditCommand
        {
            get { return new RelayCommand(param => CancelEdit(), param => CanCancelEdit); }
        }

        private bool CanCancelEdit
        {
            get
            {
                return EditMode;
            }
        }

        public void CancelEdit()
        {
            if (!CanCancelEdit) return;
            EditMode = false;
        }

        private void UpdateIdentifierError()
        {
            IdentifierError = false;
            if (EditTracker != null)
            {
                // The check is case-insensitive and skips the tracker with the same TrackerID; for
                // example an edited identifier "ABC" clashes with another tracker's "abc", but not
                // with its own saved value.
                foreach (Tracker t in Model.Instance.TrackerList)
                    if (t.TrackerID != EditTracker.TrackerID && 
                        t.TrackerIdentifier.ToLower().CompareTo(EditTracker.TrackerIdentifier.ToLower()) == 0)
                    {
                        IdentifierError = true;
                        return;
                    }
            }
        }

        public ICommand SaveTrackerCommand
        {
            get { return new RelayCommand(param => SaveTracker(), param => CanSaveTracker); }
        }

        private bool CanSaveTracker
        {
            get
            {
                // Name, identifier and type are required and the identifier must be unique among
                // the other trackers.
                return EditMode && EditTracker != null && !string.IsNullOrWhiteSpace(EditTracker.Name) 
                    && !IdentifierError && !string.IsNullOrWhiteSpace(EditTracker.TrackerIdentifier)
                    && EditTracker.TrackerType != null;
            }
        }

        public async void SaveTracker()
        {
            if (!CanSaveTracker) return;
            Tracker result = null;
            // A TrackerID of zero or below marks a tracker not yet stored, so it is created;
            // otherwise the existing one is updated.
            if (EditTracker.TrackerID <= 0) // Neu anlegen
                result = await Client.CreateTrackerAsync2(EditTracker);
            else // bestehende bearbeiten
                result = await Client.UpdateTrackerAsync2(EditTracker);
            // A null result counts as failure: edit mode stays on with the copy intact and the
            // client's last error text is shown.
            if (result != null)
                // Bearbeitung beenden
                EditMode = false;
            else
                MessageBox.Show(GetSR("Message_TrackerNotSaved") +"\r\n"+ Client.LastError_Message, GetSR("MessageCaption_Error"));
        }

        public ICommand CreateTrackerCommand
        {
            get { return new RelayCommand(param => CreateTracker(), param => CanCreateTracker); }
        }

        private bool CanCreateTracker
        {
            get
            {
                return !EditMode && DataModel.CurrentUserRights != null && DataModel.CurrentUserRights.CanCreateTracker;
            }
        }

        public void CreateTracker()
        {
            if (!CanCreateTracker) return;
            // A fresh Tracker is edited; SaveTracker decides from its TrackerID whether to create
            // it.
            EditTracker = new Tracker();
            EditMode = true;
        }


        public ICommand DeleteTrackerCommand
        {
            get { return new RelayCommand(param => DeleteTracker(), param => CanDeleteTracker); }
        }

        private bool CanDeleteTracker
        {
            get
            {
                return !EditMode && SelectedTracker != null && DataModel.CurrentUserRights != null && 
                    DataModel.CurrentUserRights.CanDeleteTracker;
            }
        }

        public async void DeleteTracker()
        {
            if (!CanDeleteTracker)
                return;

            if (MessageBox.Show(GetSR("Message_DeleteTracker"), GetSR("MessageCaption_Callback"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Runs only after the user confirms; the result of the call is not checked here.
                await Client.DeleteTrackerAsync2(SelectedTracker);
            }
        }

        #endregion

        #region Asset hinzufuegen/loeschen

        public ICommand AddAssetCommand
        {
            get { return new RelayCommand(param => AddAsset(), param => CanAddAsset); }
        }

        private bool CanAddAsset
        {
            get
            {
                // Linking acts on the listed tracker outside edit mode and only once it has a
                // positive TrackerID.
                return !EditMode &&
                    FormTracker != null && FormTracker.TrackerID > 0 &&
                    DataModel.CurrentUserRights != null && DataModel.CurrentUserRights.CanWriteAsset && DataModel.CurrentUserRights.CanWriteTracker;
            }
        }

        public void AddAsset()
        {
            if (!CanAddAsset) return;
            AssetSelectWindow wnd = new AssetSelectWindow() { Owner = Model.Instance.MainWindow };
            bool? res = wnd.ShowDialog();
            if (res == true)
            {
                Asset asset = wnd.SelectedItem as Asset;
                if (asset != null)
                {
                    // An asset that is already linked to this tracker is rejected with a warning
                    // before anything else is asked.
                    List<TrackerAsset> assetList = FormTracker.Assets;

                    foreach (TrackerAsset ta in assetList)
                        if (ta.AssetID == asset.AssetID)
                        {
                            MessageBox.Show(GetSR("Message_LinkTrackerNotUnique"), GetSR("MessageCaption_Warning"),
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    
                    // If the tracker already has linked assets, the controller's current
                    // connection is named and the user must confirm before the new link is made.
                    if (assetList.Count > 0)
                    {
                        Asset a = Model.Instance.Controller.TrackerConnection(FormTracker);
                        if (a != null)
                        {
                            if (MessageBox.Show(string.Format(GetSR("Message_TrackerAlreadyLinked"), a.Name, a.ErpID), GetSR("MessageCaption_Callback"), 
                                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                                return;
                        }
                    }
                    double? activityHours = null;
                    // Only non-passive trackers ask for initial activity hours; a passive tracker
                    // is linked with null hours.
                    if (!FormTracker.IsPassive)
                    {
                        InitialActivityHoursWindow ahw = new InitialActivityHoursWindow();
                        ahw.Owner = Model.Instance.MainWindow;
                        // The dialog is prefilled with the asset's own ACTIVITYHOURS attribute
                        // value when that attribute type exists and the asset has a value.
                        AttributeType activityHoursAT = Model.Instance.GetFixAttributeType("ACTIVITYHOURS", EntityTypes.etAsset);
                        if (activityHoursAT != null)
                        {
                            long attributeTypeID = activityHoursAT.AttributeTypeID;
                            var val = asset.GetAttributeDoubleValue(attributeTypeID);
                            if (val != null)
                                ahw.ActivityHours = val;
                        }
                        res = ahw.ShowDialog();
                        if (res == true)
                        {
                            // Cancelling the dialog or confirming it without a value aborts the
                            // whole link.
                            if (ahw.ActivityHours == null) return;
                            activityHours = ahw.ActivityHours;
                        }
                        else
                            return;
                    }
                    Model.Instance.Controller.ConnectTracker(FormTracker,asset,activityHours);

                }
                else
                    MessageBox.Show(GetSR("Message_LinkTrackerNoAsset"), GetSR("MessageCaption_Warning"), 
                        MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private bool CanDeleteAsset(TrackerAsset asset)
        {
            // Removal works only on the edited copy, so it is allowed only in edit mode.
            return EditMode && asset != null;
        }

        public void DeleteAsset(TrackerAsset asset)
        {
            if (!CanDeleteAsset(asset)) return;

            if (MessageBox.Show(GetSR("Message_TrackerDeleteAsset"), GetSR("MessageCaption_Callback"), 
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // The first entry with the same AssetID is removed from a copy of the list, and
                // the copy is assigned back, so the change stays on EditTracker until SaveTracker
                // sends it.
                List<TrackerAsset> assetList = new List<TrackerAsset>(EditTracker.Assets);
                foreach (TrackerAsset ta in assetList)
                    if (ta.AssetID == asset.AssetID)
                    {
                        assetList.Remove(ta);
                        EditTracker.Assets = assetList;
                        break;
                    }
            }
        }


        #endregion

        #region Copy Position, OpenGoogle

        public ICommand DeleteAssetCommand
        {
            get { return new RelayCommand(param => DeleteAsset(param as TrackerAsset), param => CanDeleteAsset(param as TrackerAsset)); }
        }

        public ICommand CopyPositionCommand
        {
            get { return new RelayCommand(param => CopyPosition(), param => CanCopyPosition); }
        }

        private bool CanCopyPosition
        {
            get
            {
                return SelectedTimestamp != null;
            }
        }

        public void CopyPosition()
        {
            if (!CanCopyPosition) return;
            // Copies the coordinate text of the selected timestamp to the clipboard.
            Clipboard.SetText(SelectedTimestamp.Position.DisplayCoord);
        }

        public ICommand OpenGoogleCommand
        {
            get { return new RelayCommand(param => OpenGoogle(), param => CanOpenGoogle); }
        }

        private bool CanOpenGoogle
        {
            get
            {
                return SelectedTimestamp != null;
            }
        }

        public void OpenGoogle()
        {
            if (!CanOpenGoogle) return;
            
            // Opens a Google Maps search with Y first and X second, both formatted with the
            // invariant culture so the decimal separator stays a dot whatever the user's locale.
            System.Diagnostics.Process.Start("https://maps.google.com/maps?&z=15&mrt=yp&t=k&q=" + 
                SelectedTimestamp.Position.Y.ToString(System.Globalization.CultureInfo.InvariantCulture).Trim() + "+" + SelectedTimestamp.Position.X.ToString(System.Globalization.CultureInfo.InvariantCulture).Trim());
        }

        #endregion

        #region Retrieve Timestamp-Data

        /// <summary>
        /// One cached timestamp list per tracker; TrackerID is kept so eviction can remove the
        /// entry by key, and Added drives both expiry and eviction.
        /// </summary>
        private class TimestampCacheItem
        {
            public long TrackerID { get; set; }
            public DateTime Added {get;set;}
            public List<TrackerTimestamp> Timestamps { get; set; }
        }

        private Dictionary<long, TimestampCacheItem> _TimestampCache = new Dictionary<long, TimestampCacheItem>();
        /// <summary>
        /// Increased on every LoadCachedTimestamps call so a slower, older call can tell that it is
        /// out of date.
        /// </summary>
        private int _cacheLoadVersion = 0;

        public ICommand RetrieveDataCommand
        {
            get { return new RelayCommand(param => RetrieveData(), param => CanRetrieveData); }
        }

        private bool CanRetrieveData
        {
            get
            {
                // A load in progress blocks another one; DataLoading invalidates commands, so the
                // button re-enables as soon as it ends.
                return FormTracker != null && !DataLoading;
            }
        }
        

        public bool DataLoading
        {
            get
            {
                return _DataLoading;
            }
            private set
            {
                _DataLoading = value;
                OnPropertyChanged("DataLoading");
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public bool NoDataLoaded
        {
            get
            {
                return _NoDataLoaded;
            }
            private set
            {
                _NoDataLoaded = value;
                OnPropertyChanged("NoDataLoaded");
            }
        }

        public bool AutoLoadData
        {
            get
            {
                return _AutoLoadData;
            }
            set
            {
                _AutoLoadData = value;
                // Switching it on loads data at once when nothing is loaded yet; it is switched
                // off again on DataModel.OnDataLoaded.
                if (value && NoDataLoaded)
                    RetrieveData();
                OnPropertyChanged("AutoLoadData");
            }
        }

        private void ClearCache()
        {
            _TimestampCache.Clear();
        }

        private List<TrackerTimestamp> GetCached(long trackerID)
        {
            // An entry counts for under 60 minutes from Added; one added 59 minutes ago is
            // returned, one added 60 minutes ago is removed and null is returned.
            if (_TimestampCache.ContainsKey(trackerID))
            {
                TimestampCacheItem i = _TimestampCache[trackerID];
                // Zeitstempel sind bis zu 1 Stunde gueltig
                if ((DateTime.UtcNow - i.Added).TotalMinutes < 60)
                    return i.Timestamps;
                else
                    _TimestampCache.Remove(trackerID);
            }
            return null;
        }

        private void AddCached(long trackerID, List<TrackerTimestamp> list)
        {
            TimestampCacheItem i = new TimestampCacheItem();
            i.TrackerID = trackerID;
            i.Added = DateTime.UtcNow;
            i.Timestamps = list;
            // An existing entry for the tracker is overwritten with the new list and time.
            _TimestampCache[trackerID] = i;

            // Above 100 entries the one with the oldest Added is removed, bringing the count back
            // to 100; the entry just added carries the current time and so is not the one picked.
            if (_TimestampCache.Count > 100)
            {
                TimestampCacheItem i2 = _TimestampCache.First().Value;
                foreach (var v in _TimestampCache.Values)
                {
                    if (v != i2 && v.Added < i2.Added)
                        i2 = v;
                }
                _TimestampCache.Remove(i2.TrackerID);
            }
        }

        private async void LoadCachedTimestamps()
        {
            // Any later call raises the counter, which lets this call detect after its await that
            // it has been superseded.
            int loadVersion = ++_cacheLoadVersion;
            TimestampInfoText = null;
            if (FormTracker != null)
            {
                DataLoading = true;

                // The old list is cleared right away so the previous tracker's timestamps do not
                // stay visible while the new ones come in.
                _timestamps.Clear();

                List<TrackerTimestamp> timestamps = GetCached(FormTracker.TrackerID);
                if (timestamps != null)
                {
                    // The short delay lets a fast series of selection changes settle; a call that
                    // was superseded meanwhile returns without filling the list.
                    await Task.Delay(100);
                    if (loadVersion != _cacheLoadVersion)
                        return;
                    UpdateTimestampList(timestamps);
                    NoDataLoaded = false;
                }
                else if (AutoLoadData)
                {
                    // DataLoading is reset first because CanRetrieveData rejects a call while it
                    // is true, so RetrieveData would otherwise do nothing.
                    DataLoading = false;
                    RetrieveData();
                    return;
                }
                else
                    NoDataLoaded = true;

                DataLoading = false;
            }
        }

        private void UpdateTimestampList(List<TrackerTimestamp> list)
        {
            Asset lastAsset = null;
            HashSet<long> assets = new HashSet<long>();
            // Collects distinct AssetIDs in list order and remembers the asset of the last new ID
            // found; timestamps without an AssetID are skipped.
            foreach (TrackerTimestamp timestamp in list)
                if (timestamp.AssetID != null && !assets.Contains(timestamp.AssetID.Value))
                {
                    assets.Add(timestamp.AssetID.Value);
                    lastAsset = timestamp.Asset;
                }

            int uniqueNumber = assets.Count;
            // One is taken off the distinct count; for asset IDs 5, 5, 7 the set holds two IDs, so
            // 1 is shown and FirstMapAsset is the asset of the first timestamp with ID 7.
            if (uniqueNumber > 0) uniqueNumber--;

            string s = GetSR("Message_TimestampInfo");
            TimestampInfoText = string.Format(s, list.Count, uniqueNumber);
            FirstMapAsset = lastAsset;

            // The list is appended in one batch after the info text and map asset are set.
            _timestamps.AddRangeFast(list);
        }

        public async void RetrieveData()
        {
            if (!CanRetrieveData) return;

            DateTime? start = null, end = null;
            // Fixed frames start at GetStart of the current local time and have no end; the
            // user-defined frame uses the stored start and end; with no frame both stay null.
            if (_currentTimeFrame != null)
            {
                if (_currentTimeFrame.Days > 0)
                    start = _currentTimeFrame.GetStart(DateTime.Now);
                else
                {
                    start = _TimeFrameStart; // User-defined
                    end = _TimeFrameEnd;
                    // EndOfDay is applied to the end date before the query.
                    if (end != null)
                        end = end.Value.EndOfDay();
                }
            }

            DataLoading = true;
            // NoDataLoaded stays true unless the result is actually shown below, for example when
            // the call returns null.
            NoDataLoaded = true;

            _timestamps.Clear();
            long trackerID = FormTracker.TrackerID;
            List<TrackerTimestamp> list = await Client.GetTrackerTimestampsAsync2(trackerID, default(long?), start, end,
                OrderByItem.GetDefault("Timestamp"));

            // FormTracker is read again after the await because the selection or edit mode may
            // have changed while loading; if it became null, the loaded list is dropped and not
            // cached. If the user switched to another tracker, the list is dropped as well.
            if (FormTracker != null && FormTracker.TrackerID == trackerID && list != null)
            {
                AddCached(FormTracker.TrackerID, list);
                UpdateTimestampList(list);
                NoDataLoaded = false;
            }

            // The loading flag is reset in every case, also when the result was dropped.
            DataLoading = false;
        }

        #endregion
    }
}
