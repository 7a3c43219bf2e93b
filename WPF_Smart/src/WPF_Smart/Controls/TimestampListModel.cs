/*
 * Backs a list of one asset's tracker timestamps in a WPF view. The asset's timestamps are copied
 * into an observable collection, and a filtered view shows them by status choice, location and
 * search text. Each editing command pairs an action with a guard that checks edit mode, admin
 * rights and the selection. The actions open modal dialogs, send the result through the server
 * client and then patch the local collection. Every local add or removal is announced through
 * TimestampChanged, and selecting a single timestamp moves the application's global view period to
 * its time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using WWS.Common;

namespace WPF_Smart.Controls
{
    public class TimestampListModel : ViewModelBase
    {
        /// <summary>
        /// Filtered view over _timestamps with FilterTimestamps as its predicate; the setters for
        /// search text, location and status item call Refresh on it so every entry is evaluated
        /// again.
        /// </summary>
        AsyncFilterCollection2<TrackerTimestamp> _timestampList;
        /// <summary>
        /// Local source collection behind the list; SetTimestampList fills it from the current
        /// asset, and the command actions add, remove and replace entries in it directly.
        /// </summary>
        ObservableCollectionEx<TrackerTimestamp> _timestamps;
        /// <summary>
        /// Current asset, obtained in the constructor from the asset list as an observed entity
        /// bound to this model under the property name "CurrentAsset".
        /// </summary>
        ObservedEntity<Asset> _currentAsset;
        /// <summary>
        /// Reset to false whenever CurrentAsset is assigned.
        /// </summary>
        bool timestampsLoaded;
        Location _filterLocation;
        TrackerTimestamp _selectedTimestamp;
        /// <summary>
        /// Multi-selection from the grid as untyped objects; single-item guards require exactly one
        /// entry, while CorrectLocation and UpdateTimestamps cast every entry to TrackerTimestamp.
        /// </summary>
        object[] _selectedTimestamps;
        bool _LoadingTimestamps;
        bool _editMode;
        /// <summary>
        /// Grid bound to the list; FilterTimestamps reads a row's displayed values from it for the
        /// text search, and ChangeColumns opens its field chooser through it.
        /// </summary>
        ISmartDataGrid _DataList;

        public event TimestampChangedHandler TimestampChanged;
        /// <summary>
        /// Passes this model as the sender; the null check skips the call when no handler is
        /// attached.
        /// </summary>
        void RaiseTimestampChanged(TrackerTimestamp timestamp, TimestampChangedActions action)
        {
            if (TimestampChanged != null)
                TimestampChanged(this, timestamp, action);
        }

        #region Properties

        public AsyncFilterCollection2<TrackerTimestamp> TimestampList => _timestampList;
        public ObservableCollectionEx<TrackerTimestamp> Timestamps => _timestamps;
        private string _searchText = "";

        /// <summary>
        /// Reads and writes the observed entity's Entity. Assigning it does not reload the list;
        /// UpdateTimestamps must be called afterwards to copy the new asset's timestamps in.
        /// </summary>
        public Asset CurrentAsset
        {
            get
            {
                return _currentAsset.Entity;
            }
            set
            {
                if (_currentAsset.Entity != null)
                {
                    if (_currentAsset.Entity.Timestamps != null)
                    {
                        // The old asset's own Timestamps collection is cleared when the new value
                        // is null or has another AssetID. For example, going from asset 5 to asset
                        // 7 clears it, while assigning asset 5 again keeps the cached entries.
                        if ((value == null) || (_currentAsset.Entity.AssetID != value.AssetID))
                            _currentAsset.Entity.Timestamps.Clear();
                    }
                }
                _currentAsset.Entity = value;
                timestampsLoaded = false;
                OnPropertyChanged("CurrentAsset");
            }
        }




        /// <summary>
        /// Every change refreshes the filtered view; an empty or null text switches text matching
        /// off in FilterTimestamps.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                OnPropertyChanged("SearchText");
                _timestampList.Refresh();
            }
        }

        /// <summary>
        /// A null location switches the location filter off; otherwise only timestamps whose
        /// LocationID matches pass.
        /// </summary>
        public Location FilterLocation
        {
            get
            {
                return this._filterLocation;
            }
            set
            {
                this._filterLocation = value;
                OnPropertyChanged("FilterLocation");
                _timestampList.Refresh();
            }
        }



        ComboBoxDataItems _statusItems = new ComboBoxDataItems();
        public ComboBoxDataItems StatusItems => _statusItems;

        /// <summary>
        /// Stores the choice in StatusItems, whose selected key drives the status branch in
        /// FilterTimestamps, and then refreshes the view.
        /// </summary>
        public ComboBoxDataItem SelectedStatusItem
        {
            get
            {
                return _statusItems.SelectedItem;
            }
            set
            {
                _statusItems.SelectedItem = value;
                OnPropertyChanged("SelectedStatusItem");
                _timestampList.Refresh();
            }
        }

        public TrackerTimestamp SelectedTimestamp
        {
            get
            {
                return _selectedTimestamp;
            }
            // A non-null selection recentres the global view period on the timestamp's local time,
            // keeps the current PixelPerDay, and raises the view-period change. Setting null
            // leaves the period as it is. Assignments inside EditTimestamp trigger this as well.
            set
            {
                _selectedTimestamp = value;
                OnPropertyChanged("SelectedTimestamp");


                if (_selectedTimestamp != null)
                {
                    AppModel.GlobalViewPeriod = new ViewPeriod(_selectedTimestamp.TimestampLocal, AppModel.GlobalViewPeriod.PixelPerDay);
                    AppModel.RaiseViewPeriodChangedEvent();
                }
            }
        }

        public object[] SelectedTimestamps
        {
            get
            {
                return _selectedTimestamps;
            }
            set
            {
                _selectedTimestamps = value;
                OnPropertyChanged("SelectedTimestamps");
            }
        }

        public bool LoadingTimestamps
        {
            get
            {
                return _LoadingTimestamps;
            }
            set
            {
                _LoadingTimestamps = value;
                OnPropertyChanged("LoadingTimestamps");
            }
        }

        /// <summary>
        /// Every guard for a changing command returns false while this is off, so it switches all
        /// editing commands off at once; showing a timestamp and changing columns do not depend on
        /// it.
        /// </summary>
        public bool EditMode
        {
            get
            {
                return _editMode;
            }
            set
            {
                _editMode = value;
                OnPropertyChanged("EditMode");
            }
        }
        public ISmartDataGrid DataList
        {
            get
            {
                return _DataList;
            }
            set
            {
                _DataList = value;
                OnPropertyChanged("DataList");
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Each getter returns a new RelayCommand that pairs the action with its guard; each action
        /// checks its guard again itself, so a direct call from code keeps the same rules.
        /// </summary>
        public ICommand ShowTimestampCommand
        {
            get
            {
                return new RelayCommand(
                   param => ShowTimestamp(),
                   param => CanShowTimestamp());
            }
        }

        public ICommand EditTimestampCommand
        {
            get
            {
                return new RelayCommand(
                   param => EditTimestamp(),
                   param => CanEditTimestamp());
            }
        }

        public ICommand CreateTimestampCommand
        {
            get
            {
                return new RelayCommand(
                   param => CreateTimestamp(),
                   param => CanCreateTimestamp());
            }
        }

        public ICommand CopyTimestampCommand
        {
            get
            {
                return new RelayCommand(
                   param => CopyTimestamp(),
                   param => CanCopyTimestamp());
            }
        }


        public ICommand CreateTimestampBeforeCommand
        {
            get
            {
                return new RelayCommand(
                   param => CreateTimestampBefore(),
                   param => CanCreateTimestampBefore());
            }
        }

        public ICommand CreateTimestampAfterCommand
        {
            get
            {
                return new RelayCommand(
                   param => CreateTimestampAfter(),
                   param => CanCreateTimestampAfter());
            }
        }


        public ICommand DeleteTimestampCommand
        {
            get
            {
                return new RelayCommand(
                   param => DeleteTimestamp(),
                   param => CanDeleteTimestamp());
            }
        }

        public ICommand InsertOPHoursCommand
        {
            get
            {
                return new RelayCommand(
                   param => InsertOPHours(),
                   param => CanInsertOPHours());
            }
        }

        public ICommand InsertLocationCommand
        {
            get
            {
                return new RelayCommand(
                   param => InsertLocation(),
                   param => CanInsertLocation());
            }
        }

        public ICommand CorrectLocationCommand
        {
            get
            {
                return new RelayCommand(
                   param => CorrectLocation(),
                   param => CanCorrectLocation());
            }
        }

        /// <summary>
        /// Has no guard, so it is always executable; it relies on DataList having been set.
        /// </summary>
        public ICommand ChangeColumnsCommand
        {
            get
            {
                return new RelayCommand(param => ChangeColumns());
            }
        }

        #endregion

        #region Command Functions
        /// <summary>
        /// Only a single selected row can be shown; no selection or several rows disable the
        /// command.
        /// </summary>
        bool CanShowTimestamp()
        {
            return (SelectedTimestamps != null) && (SelectedTimestamps.Length == 1);
        }

        /// <summary>
        /// The guard checks the multi-selection, but the dialog receives the single
        /// SelectedTimestamp and is shown modally over the main window.
        /// </summary>
        public void ShowTimestamp()
        {
            if (!CanShowTimestamp())
                return;

            ViewTimestampWindow wnd = new ViewTimestampWindow();
            wnd.CurrentTimestamp = _selectedTimestamp;
            wnd.Owner = AppModel.MainWindow;
            wnd.ShowDialog();
        }

        /// <summary>
        /// Requires edit mode, admin rights, exactly one selected row and a current asset, and the
        /// selected timestamp must be in the asset's own Timestamps; a null collection disables
        /// editing.
        /// </summary>
        bool CanEditTimestamp()
        {
            if (EditMode == false)
                return false;

            if (AppModel.CurrentUserRights == null || AppModel.CurrentUserRights.IsAdmin == false)
                return false;

            if (SelectedTimestamps == null || SelectedTimestamps.Length != 1)
                return false;

            if (CurrentAsset == null)
                return false;

            if (CurrentAsset.Timestamps != null)
                return CurrentAsset.Timestamps.Contains(SelectedTimestamp);

            return false;
        }

        /// <summary>
        /// The dialog edits a copy built from the selected timestamp, so cancelling leaves the
        /// original untouched. On confirmation the copy is sent to the server. Only a non-null
        /// saved object is written into the asset's collection at the original position and swapped
        /// into the local list, with a Removed event followed by an Added event.
        /// </summary>
        public void EditTimestamp()
        {
            if (!CanEditTimestamp())
                return;

            // The position is taken before the dialog opens so the saved object can replace the
            // entry at the same index later.
            int index = CurrentAsset.Timestamps.IndexOf(SelectedTimestamp);
            if (index < 0)
                return;

            TrackerTimestamp tsnew = new TrackerTimestamp(SelectedTimestamp);
            EditTimestampWindow wnd = new EditTimestampWindow();
            wnd.CurrentTimestamp = tsnew;
            wnd.Owner = AppModel.MainWindow;

            if (wnd.ShowDialog() == true)
            {
                TrackerTimestamp tsold = CurrentAsset.Timestamps[index];
                // Goes through the setter, so the global view period also moves to the edited time
                // before the server call.
                SelectedTimestamp = tsnew;

                TrackerTimestamp tssaved = AppModel.Client.UpdateTrackerTimestamp(SelectedTimestamp);

                if (tssaved != null)
                {
                    CurrentAsset.Timestamps[index] = tssaved;

                    // The local list was filled from the asset's collection, so the old instance
                    // taken by index is the one removed here.
                    RaiseTimestampChanged(tsold, TimestampChangedActions.Removed);
                    Timestamps.Remove(tsold);
                    RaiseTimestampChanged(tssaved, TimestampChangedActions.Added);
                    Timestamps.Add(tssaved);
                    // Clearing the selection after the swap leaves no selection pointing at the
                    // replaced instance.
                    SelectedTimestamp = null;
                }
            }
        }

        /// <summary>
        /// Unlike the other create commands, no selection is needed; edit mode, admin rights and a
        /// current asset are enough.
        /// </summary>
        bool CanCreateTimestamp()
        {
            if (EditMode == false)
                return false;

            if (AppModel.CurrentUserRights == null || AppModel.CurrentUserRights.IsAdmin == false)
                return false;

            if (CurrentAsset == null)
                return false;

            return true;
        }

        public void CreateTimestamp()
        {
            if (!CanCreateTimestamp())
                return;

            // With empty set to true, NewTimestamp starts from a blank timestamp at the current
            // time with open bounds, even when a row is selected.
            NewTimestamp(DateTime.Now, null, null, true);
        }

        /// <summary>
        /// Does not check CurrentAsset; without an asset, Before returns null and the lower bound
        /// stays open.
        /// </summary>
        bool CanCreateTimestampBefore()
        {
            if (EditMode == false)
                return false;

            if (SelectedTimestamps == null || SelectedTimestamps.Length != 1)
                return false;

            if (AppModel.CurrentUserRights == null || AppModel.CurrentUserRights.IsAdmin == false)
                return false;

            return true;
        }

        /// <summary>
        /// The new time must lie between the previous entry and the selected one. Example: entries
        /// at 08:00, 10:00 and 12:00 with 10:00 selected give start 10:00, min 08:00 and max 10:00;
        /// with 08:00 selected, min stays null.
        /// </summary>
        public void CreateTimestampBefore()
        {
            if (!CanCreateTimestampBefore())
                return;

            TrackerTimestamp bef = Before(SelectedTimestamp);
            DateTime? min = null;

            if (bef != null)
                min = bef.Timestamp;

            NewTimestamp(SelectedTimestamp.Timestamp, min, SelectedTimestamp.Timestamp);
        }

        bool CanCreateTimestampAfter()
        {
            if (EditMode == false)
                return false;

            if (SelectedTimestamps == null || SelectedTimestamps.Length != 1)
                return false;

            if (AppModel.CurrentUserRights == null || AppModel.CurrentUserRights.IsAdmin == false)
                return false;

            return true;
        }

        /// <summary>
        /// The new time must lie between the selected entry and the next one. Example: with 08:00,
        /// 10:00 and 12:00 and 10:00 selected, min is 10:00 and max 12:00; with 12:00 selected, the
        /// upper bound stays open.
        /// </summary>
        public void CreateTimestampAfter()
        {
            if (!CanCreateTimestampAfter())
                return;

            TrackerTimestamp aft = After(SelectedTimestamp);
            DateTime? max = null;

            if (aft != null)
                max = aft.Timestamp;

            NewTimestamp(SelectedTimestamp.Timestamp, SelectedTimestamp.Timestamp, max);
        }

        bool CanCopyTimestamp()
        {
            if (EditMode == false)
                return false;

            if (SelectedTimestamps == null || SelectedTimestamps.Length != 1)
                return false;

            if (AppModel.CurrentUserRights == null || AppModel.CurrentUserRights.IsAdmin == false)
                return false;

            return true;
        }

        /// <summary>
        /// Uses the same bounds as CreateTimestampAfter. Because empty is false, NewTimestamp fills
        /// the new entry from the selected timestamp, so the result is a copy placed between the
        /// selected entry and its successor.
        /// </summary>
        public void CopyTimestamp()
        {
            if (!CanCreateTimestampAfter())
                return;

            TrackerTimestamp aft = After(SelectedTimestamp);
            DateTime? max = null;

            if (aft != null)
                max = aft.Timestamp;

            NewTimestamp(SelectedTimestamp.Timestamp, SelectedTimestamp.Timestamp, max);
        }

        bool CanDeleteTimestamp()
        {
            if (EditMode == false)
                return false;

            if (SelectedTimestamps == null || SelectedTimestamps.Length != 1)
                return false;

            if (AppModel.CurrentUserRights == null || AppModel.CurrentUserRights.IsAdmin == false)
                return false;

            return true;
        }

        /// <summary>
        /// No and Cancel both leave everything unchanged. The local collections are changed only
        /// after the server reports a successful delete, and the selection is cleared last because
        /// each earlier step still reads SelectedTimestamp.
        /// </summary>
        public void DeleteTimestamp()
        {
            if (SelectedTimestamp == null)
                return;

            if (!CanDeleteTimestamp())
                return;


            if (MessageBox.Show(GetSR("WirklichLoeschen"), GetSR("Rueckfrage"), MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // The asset is taken from the timestamp itself rather than from CurrentAsset, so
                // the removal hits the collection the timestamp belongs to.
                Asset asset = SelectedTimestamp.Asset;

                if (AppModel.Client.DeleteTrackerTimestamp(SelectedTimestamp))
                {
                    if (asset != null)
                    {
                        if ( asset.Timestamps != null ) 
                            asset.Timestamps.Remove(SelectedTimestamp);
                    }

                    if (Timestamps != null)
                    {
                        Timestamps.Remove(SelectedTimestamp);
                        RaiseTimestampChanged(SelectedTimestamp, TimestampChangedActions.Removed);
                    }
                    SelectedTimestamp = null;
                }
            }
        }

        /// <summary>
        /// Requires a current asset, admin rights, edit mode and exactly one selected row.
        /// </summary>
        bool CanInsertOPHours()
        {
            if (CurrentAsset == null)
                return false;

            if (AppModel.CurrentUserRights == null || AppModel.CurrentUserRights.IsAdmin == false)
                return false;

            if (EditMode == false)
                return false;

            if ((SelectedTimestamps == null) || (SelectedTimestamps.Length != 1))
                return false;

            return true;
        }

        public void InsertOPHours()
        {
            if (!CanInsertOPHours())
                return;


            InsertOPHDialog ophdlg = new InsertOPHDialog();
            ophdlg.Owner = AppModel.MainWindow;

            // The dialog starts at the selected timestamp's local time, or at the current time
            // when no single timestamp is selected.
            if (SelectedTimestamp != null)
                ophdlg.Init(SelectedTimestamp.TimestampLocal, 0, CurrentAsset);
            else
                ophdlg.Init(DateTime.Now, 0, CurrentAsset);


            // A null result stands for a cancelled dialog. A returned timestamp is added to the
            // local list and announced, but it is not added to CurrentAsset.Timestamps here.
            TrackerTimestamp tstamp = ophdlg.ShowDialogGetTimestmap();
            if (tstamp != null)
            {
                Timestamps.Add(tstamp);
                RaiseTimestampChanged(tstamp, TimestampChangedActions.Added);
            }
        }

        /// <summary>
        /// Needs no selection; the dialog starts at the current time for the current asset.
        /// </summary>
        bool CanInsertLocation()
        {
            if (CurrentAsset == null)
                return false;

            if (AppModel.CurrentUserRights == null || AppModel.CurrentUserRights.IsAdmin == false)
                return false;

            if (EditMode == false)
                return false;

            return true;
        }

        public void InsertLocation()
        {
            if (!CanInsertLocation())
                return;

            InsertLocationDialog dlg = new InsertLocationDialog();
            dlg.Owner = AppModel.MainWindow;
            dlg.Asset = CurrentAsset;
            dlg.Date = DateTime.Now;


            TrackerTimestamp tstamp = dlg.ShowDialogGetTimestamp();
            if (tstamp != null)
            {
                Timestamps.Add(tstamp);
                RaiseTimestampChanged(tstamp, TimestampChangedActions.Added);
            }
        }

        /// <summary>
        /// Any non-empty selection qualifies, so several timestamps can be corrected at once; the
        /// cast throws if the selection holds objects that are not TrackerTimestamp.
        /// </summary>
        bool CanCorrectLocation()
        {
            if (SelectedTimestamps == null)
                return false;

            if (SelectedTimestamps.Length == 0)
                return false;

            var ttsl = SelectedTimestamps.Cast<TrackerTimestamp>().ToList();
            if (ttsl == null)
                return false;

            if (ttsl.Count == 0)
                return false;

            if (AppModel.CurrentUserRights == null || AppModel.CurrentUserRights.IsAdmin == false)
                return false;

            if (EditMode == false)
                return false;

            if (CurrentAsset == null)
                return false;

            return true;
        }

        /// <summary>
        /// The dialog receives the selected timestamps and returns corrected ones, or null when
        /// cancelled.
        /// </summary>
        public void CorrectLocation()
        {
            if (!CanCorrectLocation())
                return;

            ChangeLocationWindow changeLocationWindow = new ChangeLocationWindow();

            changeLocationWindow.TimestampList = SelectedTimestamps.Cast<TrackerTimestamp>().ToList();
            changeLocationWindow.Owner = AppModel.MainWindow;

            List<TrackerTimestamp> locationTrackerTimestamps = changeLocationWindow.ShowDialogGetTimestamps();

            if (locationTrackerTimestamps != null)
            {
                foreach (TrackerTimestamp timestamp in locationTrackerTimestamps)
                {
                    // Matching is by TrackerTimestampID rather than by reference, so the returned
                    // object replaces the local entry with a Removed event followed by an Added
                    // event; a returned timestamp with no matching ID is only added.
                    TrackerTimestamp tte = Timestamps.Where(a => a.TrackerTimestampID == timestamp.TrackerTimestampID).FirstOrDefault();
                    if (tte != null)
                    {
                        Timestamps.Remove(tte);
                        RaiseTimestampChanged(tte, TimestampChangedActions.Removed);
                    }

                    Timestamps.Add(timestamp);
                    RaiseTimestampChanged(timestamp, TimestampChangedActions.Added);
                }
            }
        }

        public void ChangeColumns()
        {
            DataList.ShowFieldChooser();
        }

        #endregion

        /// <summary>
        /// Status keys are built from underscore-separated parts that FilterTimestamps reads as
        /// tracker status, extended type and report type. For example, "64_1_2" selects
        /// extended-data entries with extended type 1 and report type 2. The items are then sorted
        /// by their Value.
        /// </summary>
        public TimestampListModel()
        {
            _timestamps = new ObservableCollectionEx<TrackerTimestamp>();
            _timestampList = new AsyncFilterCollection2<TrackerTimestamp>(_timestamps, FilterTimestamps);

            _currentAsset = DataModel.AssetList.GetObservedEntity(this, "CurrentAsset", true);
            _statusItems.Add("1", GetSR("TTS_Position"));
            _statusItems.Add("2", GetSR("TTS_Lock"));
            _statusItems.Add("3", GetSR("TTS_Unlock"));
            _statusItems.Add("64_1_1", GetSR("TTS_Defekt"));
            _statusItems.Add("64_1_2", GetSR("TTS_Wartung"));
            _statusItems.Add("64_2", GetSR("TTS_Transfer"));
            _statusItems.Add("64_3", GetSR("TTS_Activity"));
            _statusItems.Add("64_4", GetSR("TTS_AEMP"));
            _statusItems.Sort(delegate (ComboBoxDataItem a, ComboBoxDataItem b)
            {
                return a.Value.CompareTo(b.Value);
            });
        }

        /// <summary>
        /// Refreshes the view when the status items report a new SelectedItem; other property names
        /// are ignored.
        /// </summary>
        void _statusItems_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem")
                _timestampList.Refresh();
        }

        #region Private-Funktionen
        /// <summary>
        /// Replaces the list contents with the items of the given collection. Clear runs before
        /// LargeUpdate is raised, the items are added while the flag is true, and the flag is reset
        /// afterwards.
        /// </summary>
        void SetTimestampList(ObservableCollection<TrackerTimestamp> list)
        {
            Timestamps.Clear();
            Timestamps.LargeUpdate = true;
            foreach (TrackerTimestamp ts in list)
                Timestamps.Add(ts);
            Timestamps.LargeUpdate = false;
        }
        #endregion

        public void ClearTimestamps()
        {
            Timestamps.Clear();
        }

        /// <summary>
        /// Reloads the list from the current asset and restores the selection flags. With no
        /// current asset the list is left as it was, and with a null Timestamps collection it is
        /// not refilled.
        /// </summary>
        public void UpdateTimestamps()
        {
            TrackerTimestamp cts = this.SelectedTimestamp;

            List<TrackerTimestamp> prevSel = new List<TrackerTimestamp>();
            // The previous selection comes from the multi-selection when present, otherwise from
            // the single selected timestamp.
            if (this.SelectedTimestamps != null)
            {
                prevSel = this.SelectedTimestamps.Cast<TrackerTimestamp>().ToList();
            }
            else if (this.SelectedTimestamp != null)
            {
                prevSel.Add(this.SelectedTimestamp);
            }

            if (CurrentAsset != null)
            {
                if (CurrentAsset.Timestamps != null)
                    SetTimestampList(CurrentAsset.Timestamps);

                // Flags are restored only when a single timestamp was selected beforehand.
                // Matching is by TrackerTimestampID, so reloaded objects with the same IDs get
                // TimestampSelected set.
                if (cts != null)
                {
                    // alten Selected-<Flag wieder setzen
                    if (CurrentAsset != null && CurrentAsset.Timestamps != null)
                    {
                        foreach (TrackerTimestamp tr in CurrentAsset.Timestamps)
                        {
                            foreach (TrackerTimestamp itm in prevSel)
                            {
                                if (itm.TrackerTimestampID == tr.TrackerTimestampID)
                                {
                                    tr.TimestampSelected = true;
                                    // Removing the match and breaking at once means each previous
                                    // entry marks at most one timestamp, and the inner loop never
                                    // continues over the changed list.
                                    prevSel.Remove(itm);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Filter predicate for the view: an entry must pass the status, location and text filters
        /// in turn, and the first failing filter returns false.
        /// </summary>
        bool FilterTimestamps(TrackerTimestamp timestamp)
        {
            if (StatusItems.SelectedItem != null)
            {
                // Example: the key "64_1_2" splits into "64", "1" and "2". Keys "1", "2" and "3"
                // compare only the tracker status, and "1" also accepts the default status.
                string[] states = StatusItems.SelectedKey.Split('_');
                if (states.Length > 0)
                {
                    if (states[0] == "1")
                    {
                        if (timestamp.TrackerStatus != (int)TrackerStatus.tsPosition && timestamp.TrackerStatus != (int)TrackerStatus.tsDefault)
                            return false;
                    }
                    else if (states[0] == "2")
                    {
                        if (timestamp.TrackerStatus != (int)TrackerStatus.tsLockAsset)
                            return false;
                    }
                    else if (states[0] == "3")
                    {
                        if (timestamp.TrackerStatus != (int)TrackerStatus.tsUnlockAsset)
                            return false;
                    }
                    else if (states[0] == "64")
                    {
                        if (timestamp.TrackerStatus != (int)TrackerStatus.tsExtendedData)
                            return false;

                        // The second part must equal the EXTENDEDTYPE value. The third part is
                        // checked only when the second is "1", and it is compared with REPORTTYPE.
                        // A missing attribute type or a missing value lets the entry pass that
                        // check, so "64_1_2" also accepts an extended-data entry with extended
                        // type 1 and no report type.
                        if (states.Length > 1)
                        {
                            AttributeType attExtendedType = DataModel.GetFixAttributeType("EXTENDEDTYPE", EntityTypes.etTrackerTimestamp);
                            if (attExtendedType != null)
                            {
                                int? iValue = timestamp.GetAttributeIntValue(attExtendedType);
                                if (iValue != null)
                                {
                                    if (iValue.ToString() != states[1])
                                        return false;

                                    if (states[1] == "1" && states.Length > 2)
                                    {
                                        AttributeType attReportType = Model.Instance.GetFixAttributeType("REPORTTYPE", EntityTypes.etTrackerTimestamp);
                                        if (attReportType != null)
                                        {
                                            int? iValue2 = timestamp.GetAttributeIntValue(attReportType);
                                            if (iValue2 != null)
                                            {
                                                if (iValue2.ToString() != states[2])
                                                    return false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Entries without a location fail whenever a location filter is set.
            if (FilterLocation != null)
            {
                if (timestamp.Location == null || timestamp.Location.LocationID != FilterLocation.LocationID)
                    return false;
            }

            // The search runs against the row's displayed values joined by spaces, so any visible
            // column can match; without a DataList the search text is ignored.
            if (!string.IsNullOrEmpty(SearchText))
            {
                if (DataList != null)
                {
                    var items = DataList.GetRowValues(timestamp);
                    string all = string.Join(" ", items);

                    if (!Common.SearchCompare(SearchText, all))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a new timestamp at the given time from the original's location, amount,
        /// coordinates, tracker, status and relation, but takes AssetID from the current asset; no
        /// ID is copied. The original's user is not copied either, since NewTimestamp sets UserID
        /// afterwards.
        /// </summary>
        TrackerTimestamp CopyTimeStamp(DateTime timestamp, TrackerTimestamp OriginalTimestamp)
        {
            TrackerTimestamp retVal = new TrackerTimestamp()
            {
                Timestamp = timestamp,
                LocationID = OriginalTimestamp.LocationID,
                Amount = OriginalTimestamp.Amount,
                AssetID = CurrentAsset.AssetID,
                Longitude = OriginalTimestamp.Longitude,
                Latitude = OriginalTimestamp.Latitude,
                Elevation = OriginalTimestamp.Elevation,
                TrackerID = OriginalTimestamp.TrackerID,
                TrackerStatus = OriginalTimestamp.TrackerStatus,
                Relation = OriginalTimestamp.Relation

            };
            // EXTENDEDTYPE auf TrackerTimestamp setzen
            AttributeType attExtendedType = AppModel.GetFixAttributeType("EXTENDEDTYPE", EntityTypes.etTrackerTimestamp);
            if (attExtendedType != null)
            {
                // EXTENDEDTYPE is copied when the original has a value, and REPORTTYPE is copied
                // only inside that branch, so a report type without an extended type is dropped.
                int? tsent = OriginalTimestamp.GetAttributeIntValue(attExtendedType.AttributeTypeID);
                if (tsent != null)
                {
                    retVal.SetAttributeValue(attExtendedType.AttributeTypeID, tsent.Value);

                    AttributeType attReportType = AppModel.GetFixAttributeType("REPORTTYPE", EntityTypes.etTrackerTimestamp);
                    if (attReportType != null)
                    {
                        int? ivalue = OriginalTimestamp.GetAttributeIntValue(attReportType.AttributeTypeID);
                        if (ivalue != null)
                            retVal.SetAttributeValue(attReportType.AttributeTypeID, ivalue.Value);

                    }
                }
            }

            return retVal;


        }
        /// <summary>
        /// With empty false and a selected row, the dialog starts from a copy of the selection;
        /// otherwise only Timestamp is set. The dialog opens only when a row is selected or empty
        /// is true, so otherwise nothing happens. After confirmation the server's returned object,
        /// not the edited one, is added locally and announced; it is not added to
        /// CurrentAsset.Timestamps.
        /// </summary>
        void NewTimestamp(DateTime start, DateTime? min, DateTime? max, bool empty = false)
        {
            TrackerTimestamp timestamp = new TrackerTimestamp()
            {
                Timestamp = start,

            };

            if ((SelectedTimestamp != null) && (!empty))
                timestamp = CopyTimeStamp(start, SelectedTimestamp);

            timestamp.UserID = DataModel.CurrentUser.UserID;

            if (SelectedTimestamp != null || empty == true)
            {
                // ToLocalTime leaves a Local value unchanged and treats Utc or Unspecified values
                // as UTC, so the window gets its bounds in local time while start is passed
                // unchanged.
                if (min != null)
                    min = min.Value.ToLocalTime();
                if (max != null)
                    max = max.Value.ToLocalTime();


                NewTimestampWindow wnd = new NewTimestampWindow();
                wnd.MinTime = min;
                wnd.MaxTime = max;
                wnd.Owner = AppModel.MainWindow;
                wnd.asset = CurrentAsset;
                wnd.CurrentTimestamp = timestamp;

                if (wnd.ShowDialog() == true)
                {
                    TrackerTimestamp transaction = AppModel.Client.AddTrackerTimestamp(timestamp);
                    // A null reply means the server rejected the entry; the message is shown and
                    // the list stays unchanged.
                    if (transaction == null)
                    {
                        MessageBox.Show("Der neue Vorgang wurde vom Server nicht akzeptiert.");
                        return;
                    }

                    SelectedTimestamp = null;
                    Timestamps.Add(transaction);
                    RaiseTimestampChanged(transaction, TimestampChangedActions.Added);

                }
            }
        }

        /// <summary>
        /// Finds the entry just before current in time order, using a sorted copy so the asset's
        /// collection keeps its order. No asset, fewer than two entries, current missing from the
        /// list, or current being the earliest entry all give null. Example: with 08:00, 10:00 and
        /// 12:00, current 10:00 gives 08:00.
        /// </summary>
        TrackerTimestamp Before(TrackerTimestamp current)
        {
            if (CurrentAsset == null)
                return null;
            if (CurrentAsset.Timestamps == null)
                return null;
            if (CurrentAsset.Timestamps.Count < 2)
                return null;

            List<TrackerTimestamp> ttlist = CurrentAsset.Timestamps.ToList();
            ttlist.Sort(delegate (TrackerTimestamp x, TrackerTimestamp y)
            {
                if (x.Timestamp < y.Timestamp)
                    return -1;

                return 1;
            });

            for (int i = 0; i < ttlist.Count; i++)
            {
                if (ttlist[i] == current)
                {
                    if (i == 0)
                        return null;
                    return ttlist[i - 1];
                }
            }

            return null;
        }

        /// <summary>
        /// Mirrors Before and returns the entry just after current. The latest entry, fewer than
        /// two entries or a missing current give null. Example: with 08:00, 10:00 and 12:00,
        /// current 10:00 gives 12:00.
        /// </summary>
        TrackerTimestamp After(TrackerTimestamp current)
        {
            if (CurrentAsset == null)
                return null;
            if (CurrentAsset.Timestamps == null)
                return null;
            if (CurrentAsset.Timestamps.Count < 2)
                return null;

            List<TrackerTimestamp> ttlist = CurrentAsset.Timestamps.ToList();
            ttlist.Sort(delegate (TrackerTimestamp x, TrackerTimestamp y)
            {
                if (x.Timestamp < y.Timestamp)
                    return -1;

                return 1;
            });

            for (int i = 0; i < ttlist.Count; i++)
            {
                if (ttlist[i] == current)
                {
                    if (i == (ttlist.Count - 1))
                        return null;
                    return ttlist[i + 1];
                }
            }

            return null;
        }
    }
}
