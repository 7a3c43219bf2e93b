/*
 * Backs the asset form: it exposes the selected asset with edit-mode validation, and commands for
 * the profile photo, cost entries, availabilities and tracker links. It also loads that asset's
 * tracker timestamps for a chosen time frame. Setting CurrentAsset drives most of the flow: it
 * rewires change notifications, clears the selections, reloads availabilities from the client and
 * fills the timestamps from a per-asset cache or from the server. The time frame fields mirror the
 * user configuration in both directions, and any change to them empties the timestamp cache. Each
 * command's Can method is both the command's enable check and the guard at the top of its action
 * method.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using WWS.Common;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Holds mutable UI state, and its async void loaders compare the asset they started with
    /// against CurrentAsset before applying results. A late reply for a previously selected asset
    /// is therefore dropped.
    /// </summary>
    public class AssetFormModel : ViewModelBase
    {
        /// <summary>
        /// Selected entry of TimeFrameList; null means RetrieveData queries with no start and no
        /// end.
        /// </summary>
        private TimeFrameSize _currentTimeFrame;
        /// <summary>
        /// Start and end are only used when the selected frame has Days == 0, the user-defined
        /// entry.
        /// </summary>
        private DateTime? _TimeFrameStart = null;
        private DateTime? _TimeFrameEnd = null;
        private List<TimeFrameSize> _TimeFrameList;
        /// <summary>
        /// True while timestamps are being loaded; it disables RetrieveDataCommand through
        /// CanRetrieveData.
        /// </summary>
        private bool _DataLoading;
        private bool _NoDataLoaded = true;
        /// <summary>
        /// When true, a cache miss in LoadCachedTimestamps triggers a server query instead of
        /// leaving the list empty.
        /// </summary>
        private bool _AutoLoadData = false;
        /// <summary>
        /// Index of the visible tab; ActiveTab lets the map load only when it is 4.
        /// </summary>
        private int _activeTab;
        /// <summary>
        /// Set from outside and may be null; RetrieveData and the cache-hit path check it, but the
        /// cache-miss path calls it directly.
        /// </summary>
        public TimestampListModel TimestampListModel;
        public AssetMapModel AssetMapModel;

        /// <summary>
        /// Each command getter builds a new RelayCommand on every read, so no command state
        /// survives between bindings; the lambdas just forward to the matching method pairs below.
        /// </summary>
        public ICommand SetProfileFotoCommand
        {
            get
            {
                return new RelayCommand(
                    (object param) =>
                    {
                        this.SetProfilePhoto();
                    },
                    (object param) =>
                    {
                        return this.CanSetProfilePhoto();
                    });
            }
        }
        public ICommand OpenProfilePhotoCommand
        {
            get
            {
                return new RelayCommand(
                    (object param) =>
                    {
                        this.OpenProfilePhoto();
                    },
                    (object param) =>
                    {
                        return this.CanOpenProfilePhoto();
                    });
            }
        }
        /// <summary>
        /// Shares the set-photo condition, so it is only enabled for an asset in edit mode.
        /// </summary>
        public ICommand ProfilePhotoChangedCommand
        {
            get
            {
                return new RelayCommand(
                    (object param) =>
                    {
                        this.ProfilePhotoChanged();
                    },
                    (object param) =>
                    {
                        return this.CanSetProfilePhoto();
                    });
            }
        }
        public ICommand AddCostsToAssetCommand
        {
            get
            {
                return new RelayCommand(
                    (object param) =>
                    {
                        this.AddCostsToAsset();
                    },
                    (object param) =>
                    {
                        return this.CanAddCostsToAsset();
                    });
            }
        }
        public ICommand EditAssetCostsCommand
        {
            get
            {
                return new RelayCommand(
                    (object param) =>
                    {
                        this.EditAssetCosts();
                    },
                    (object param) =>
                    {
                        return this.CanEditAssetCosts();
                    });
            }
        }
        public ICommand DeleteAssetCostsCommand
        {
            get
            {
                return new RelayCommand(
                    (object param) =>
                    {
                        this.DeleteAssetCosts();
                    },
                    (object param) =>
                    {
                        return this.CanDeleteAssetCosts();
                    });
            }
        }
        public ICommand CreateAssetAvailabilityCommand
        {
            get
            {
                return new RelayCommand(
                    (object param) =>
                    {
                        this.CreateAssetAvailability();
                    },
                    (object param) =>
                    {
                        return this.CanCreateAssetAvailability();
                    });
            }
        }
        public ICommand DeleteAssetAvailabilityCommand
        {
            get
            {
                return new RelayCommand(
                    (object param) =>
                    {
                        this.DeleteAssetAvailability();
                    },
                    (object param) =>
                    {
                        return this.CanDeleteAssetAvailability();
                    });
            }
        }
        public ICommand EditAssetAvailabilityCommand
        {
            get
            {
                return new RelayCommand(
                    (object param) =>
                    {
                        this.EditAssetAvailability();
                    },
                    (object param) =>
                    {
                        return this.CanEditAssetAvailability();
                    });
            }
        }
        public ICommand DeleteTrackerCommand
        {
            get
            {
                return new RelayCommand(
                    (object param) =>
                    {
                        this.DeleteTracker();
                    },
                    (object param) =>
                    {
                        return this.CanDeleteTracker();
                    });
            }
        }
        public ICommand AssignTrackerToAssetCommand
        {
            get
            {
                return new RelayCommand(
                    (object param) =>
                    {
                        this.AssignTrackerToAsset();
                    },
                    (object param) =>
                    {
                        return this.CanAssignTrackerToAsset();
                    });
            }
        }

        /// <summary>
        /// Opening is offered only outside edit mode and only when ProfileFileReference resolves,
        /// either from the asset or from its asset type.
        /// </summary>
        private bool CanOpenProfilePhoto()
        {
            return (this.CurrentAsset != null && !this.EditMode && this.ProfileFileReference != null);
        }
        /// <summary>
        /// Public and async void, so it repeats the guard and any exception from OpenFile is not
        /// returned to a caller.
        /// </summary>
        public async void OpenProfilePhoto()
        {
            if (!CanOpenProfilePhoto())
                return;

            await FileManager.Instance.OpenFile(this.ProfileFileReference);
        }
        /// <summary>
        /// Just re-raises the notification so bindings re-read the computed ProfileFileReference
        /// after its documents changed elsewhere.
        /// </summary>
        private void ProfilePhotoChanged()
        {
            this.OnPropertyChanged("ProfileFileReference");
        }
        private bool CanSetProfilePhoto()
        {
            return (this.CurrentAsset != null && EditMode);
        }
        /// <summary>
        /// Lets the user pick an image, uploads it, and adds it as the asset's default profile
        /// photo.
        /// </summary>
        public async void SetProfilePhoto()
        {
            if (!CanSetProfilePhoto())
                return;

            var dlg = new OpenFileDialog();
            // Filter pairs are separated by pipes: a display text, then its semicolon-separated
            // patterns. The first pair groups all supported image types.
            string filter = "Bild Datei (*.jpg;*.png;*.gif;*.bmp)|*.jpg;*.jpeg;*.png;*.gif;*.bmp|";
            filter += "JPEG File Interchange Format (*.jpg)|*.jpg;*.jpeg|";
            filter += "Portable Network Graphics (*.png)|*.png|";
            filter += "Graphics Interchange Format (*.gif)|*.gif|";
            filter += "Windows Bitmap (*.bmp)|*.bmp";
            dlg.Filter = filter;
            var result = dlg.ShowDialog();
            if (result == true)
            {
                string filename = dlg.FileName;
                // The upload runs before the document is attached, so the asset never holds a
                // document without a file reference. A failed upload leaves the photos as they
                // were.
                var file = await this.AppModel.Client.UploadFileAsync2(filename);
                if (file == null)
                    return;

                // Remove default
                foreach (var doc in this.CurrentAsset.Documents)
                {
                    if (doc.DocumentType.Equals("profile_foto,default"))
                        doc.DocumentType = "profile_foto";
                }

                var doc2 = new Document();
                doc2.DocumentType = "profile_foto,default";
                doc2.FileReferenceID = file.FileReferenceID;
                doc2.FileReference = file;
                this.CurrentAsset.Documents.Add(doc2);

                // The new document only changes a computed property, so the notification is raised
                // by hand.
                this.OnPropertyChanged("ProfileFileReference");

            }


        }
        private bool CanAddCostsToAsset()
        {
            return (this.CurrentAsset != null && EditMode);
        }
        /// <summary>
        /// Adds a cost entry after a dialog, preselecting the calculation method of the cost entry
        /// currently in force.
        /// </summary>
        public void AddCostsToAsset()
        {
            if (!CanAddCostsToAsset())
                return;

            // Working hours is the default when the asset has no cost entries yet.
            var method = CalculationMethods.cmWorkingHours;

            if (CurrentAsset.AssetCosts != null && CurrentAsset.AssetCosts.Count > 0)
            {
                // Standard Kalkulationsverfahren ermitteln
                method = CurrentAsset.AssetCosts[0].CalculationMethod;
                var date = CurrentAsset.AssetCosts[0].Date;

                // Picks the latest entry dated no later than now. With entries dated a month ago,
                // a week ago and next week, the first starts the search, the week-old one wins and
                // the future one is skipped, so its method is preselected.
                foreach (var ac in CurrentAsset.AssetCosts)
                {
                    if (ac.Date <= DateTime.Now)
                    {
                        // Wer ist aktiv?
                        if (ac.Date > date)
                        {
                            date = ac.Date;
                            method = ac.CalculationMethod;
                        }
                    }
                }
            }

            // Open Dialog to select date and costs and parameters of calculation
            var res = NewCostDialog.AddCosts(this.CurrentAsset, method);

            // A null result means the dialog was cancelled and nothing changes.
            if (res != null)
            {
                // Make a copy of AssetCosts before possible update
                var backup = new List<AssetCosts>();
                // The edit happens on a new list that is assigned back whole, rather than changing
                // AssetCosts in place.
                backup.AddRange(this.CurrentAsset.AssetCosts);

                foreach (var item in backup)
                {
                    // Only one entry per date is kept. If the user confirms, the existing entry
                    // takes the new cost and method, and the dialog's own object is dropped.
                    if (item.Date == res.Date)
                    {
                        var result = MessageBox.Show((string)App.Current.FindResource("appcPreisSchonDa"), (string)App.Current.FindResource("appcHinweis"),
                            MessageBoxButton.OKCancel, MessageBoxImage.Information);
                        // Cancel or closing the box leaves the cost list untouched.
                        if (result != MessageBoxResult.OK)
                            return;

                        item.CostPerHour = res.CostPerHour;
                        item.CalculationMethodInt = res.CalculationMethodInt;
                        this.CurrentAsset.AssetCosts = backup;
                        return;
                    }
                }
                // No entry has that date, so the new one is appended.
                backup.Add(res);
                this.CurrentAsset.AssetCosts = backup;
            }
        }
        private bool CanEditAssetCosts()
        {
            return (this._selectedAssetCosts != null && this.CurrentAsset != null && EditMode);
        }
        /// <summary>
        /// The dialog receives the selected entry itself. Afterwards only a fresh copy of the list
        /// is assigned back, so the change is carried by whatever the dialog did to that entry.
        /// </summary>
        public void EditAssetCosts()
        {
            if (!CanEditAssetCosts())
                return;

            // Open Dialog to select date and costs and parameters of calculation
            var res = NewCostDialog.EditCosts(this.CurrentAsset, this._selectedAssetCosts);

            if (res != null)
            {
                // Make a copy of AssetCosts before possible update
                var backup = new List<AssetCosts>();
                backup.AddRange(this.CurrentAsset.AssetCosts);
                this.CurrentAsset.AssetCosts = backup;
            }
        }
        private bool CanDeleteAssetCosts()
        {
            return (this._selectedAssetCosts != null && this.CurrentAsset != null && EditMode);
        }
        /// <summary>
        /// Removes the selected entry by building a copy without it and assigning the copy back. No
        /// confirmation is asked.
        /// </summary>
        public void DeleteAssetCosts()
        {
            if (!CanDeleteAssetCosts())
                return;

            // Make a copy of AssetCosts before possible update
            var backup = new List<AssetCosts>();
            backup.AddRange(this.CurrentAsset.AssetCosts);
            backup.Remove(this._selectedAssetCosts);
            this.CurrentAsset.AssetCosts = backup;
        }
        /// <summary>
        /// Availability commands also need the matching right from the current user rights, which
        /// may be null before they are loaded.
        /// </summary>
        private bool CanCreateAssetAvailability()
        {
            return (this.AppModel.CurrentUserRights != null && this.AppModel.CurrentUserRights.CanCreateAssetAvailability && this.EditMode && this.CurrentAsset != null);
        }
        /// <summary>
        /// Creates an availability for the current asset at its current location through a modal
        /// dialog.
        /// </summary>
        public void CreateAssetAvailability()
        {
            if (!CanCreateAssetAvailability())
                return;

            // An asset without a location cannot get an availability, so the user is warned and no
            // dialog opens.
            if (CurrentAsset.Location == null)
            {
                System.Windows.MessageBox.Show(GetSR("NoLocation"), GetSR("Warning"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            // Defaults to a one-week span: today at midnight up to the same time seven days later.
            var win = new NewAvailabilityWindow
            {
                Asset = this.CurrentAsset,
                Location = this.CurrentAsset.Location,
                StartDateLocal = DateTime.Now.Date,
                EndDateLocal = DateTime.Now.AddDays(7).Date,
                Owner = this.AppModel.MainWindow
            };

            var result = win.ShowDialog();
            if (result == true)
            {
                // The window may return no availability even after OK; only a non-null one is sent
                // to the server.
                var ab = win.Availability;
                if (ab != null)
                    ab = this.AppModel.Client.CreateAssetAvailability(ab);
            }
        }
        private bool CanDeleteAssetAvailability()
        {
            return (this.AppModel.CurrentUserRights != null && this.AppModel.CurrentUserRights.CanDeleteAssetAvailability && this.EditMode && this.CurrentAsset != null && this.SelectedAvailability != null);
        }
        /// <summary>
        /// Deletes the selected availability after lock, group and final confirmations. It removes
        /// the item from the local list only when the server reports success.
        /// </summary>
        public void DeleteAssetAvailability()
        {
            if (!CanDeleteAssetAvailability())
                return;

            var sel = this.SelectedAvailability;

            // Locked entries need an admin, who must answer Yes; anyone else is stopped with a
            // warning.
            if (sel.IsLocked)
            {
                if (this.AppModel.CurrentUserRights.IsAdmin)
                {
                    if (MessageBox.Show(GetSR("Locked2"), GetSR("Rueckfrage"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        return;
                }
                else
                {
                    MessageBox.Show(GetSR("Locked1"), GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            // For a grouped entry the user decides whether the whole group goes or only this
            // entry.
            if (sel.GroupID != null)
            {
                // A null group list is treated as an internal error and aborts the delete.
                var list = AvailabilityCache.Instance.GetGroupMembers(sel.GroupID.Value);
                if (list == null)
                {
                    MessageBox.Show("Interner Fehler bei Bestimmung der Freimeldungs-Gruppenmitglieder.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Counts the locked members of the group, which may include the selected one.
                int count = 0;
                foreach (var item in list)
                {
                    if (item.IsLocked)
                        count++;
                }

                // The count is shown when locked members other than the selected entry exist: more
                // than one locked, or exactly one that is not sel. With one locked member that is
                // sel itself, the plainer question is asked.
                if (count > 1 || (count == 1 && !sel.IsLocked))
                {
                    var result = MessageBox.Show(string.Format(GetSR("AllesWeg2"), count), GetSR("Rueckfrage"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Cancel)
                        return;
                    // No detaches only this entry by clearing GroupID and saving it. sel then
                    // becomes the server's returned object, and the delete below targets that. Yes
                    // keeps the group link in place.
                    if (result == MessageBoxResult.No)
                    {
                        sel.GroupID = null;
                        sel = AppModel.Client.UpdateAssetAvailability(sel);
                    }
                }
                else
                {
                    var result = MessageBox.Show(GetSR("AllesWeg"), GetSR("Rueckfrage"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Cancel)
                        return;
                    if (result == MessageBoxResult.No)
                    {
                        sel.GroupID = null;
                        sel = AppModel.Client.UpdateAssetAvailability(sel);
                    }
                }
            }

            // final confirmation
            var result2 = MessageBox.Show(GetSR("WirklichWeg"), GetSR("Rueckfrage"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            if (result2 != MessageBoxResult.Yes)
                return;

          

            // The local list is changed only on an explicit true from the client.
            if (AppModel.Client.DeleteAssetAvailability(sel) == true)
                this.assetAvailabilities.Remove(sel);
        }
        private bool CanEditAssetAvailability()
        {
            return (this.AppModel.CurrentUserRights != null && this.AppModel.CurrentUserRights.CanWriteAssetAvailability && this.EditMode && this.SelectedAvailability != null && this.CurrentAsset != null);
        }
        /// <summary>
        /// Edits the selected availability in the shared availability window. Locked entries follow
        /// the same admin rule as deletion.
        /// </summary>
        public void EditAssetAvailability()
        {
            if (!CanEditAssetAvailability())
                return;

            var sel = this.SelectedAvailability;

            if (sel.IsLocked)
            {
                if (this.AppModel.CurrentUserRights.IsAdmin)
                {
                    if (MessageBox.Show(GetSR("Locked4"), GetSR("Rueckfrage"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        return;
                }
                else
                {
                    MessageBox.Show(GetSR("Locked3"), GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            var win = new NewAvailabilityWindow
            {
                Availability = sel,
                EditAvailability = true,
                Owner = this.AppModel.MainWindow,
            };

            // Only an OK result is saved. The window was given sel itself, so any changes it made
            // on cancel stay on that object locally.
            var result = win.ShowDialog();
            if (result == true)
                this.AppModel.Client.UpdateAssetAvailability(win.Availability);
        }
        private bool CanDeleteTracker()
        {
            return (this.CurrentAsset != null && EditMode && this.SelectedTracker != null);
        }
        /// <summary>
        /// Unlinks the selected tracker from the asset after a Yes, by assigning back a copy of the
        /// link list without that tracker.
        /// </summary>
        public void DeleteTracker()
        {
            if (!CanDeleteTracker())
                return;

            if (MessageBox.Show(GetSR("VerknuepfungTrackerAufloesen"), GetSR("Rueckfrage"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                var list = new List<TrackerAsset>();
                list.AddRange(this.CurrentAsset.Tracker);

                foreach (var t in list)
                {
                    // Tracker links match by TrackerID, so a selection that is a different object
                    // for the same tracker still works.
                    if (t.TrackerID == this.SelectedTracker.TrackerID)
                    {
                        list.Remove(t);
                        CurrentAsset.Tracker = list;
                        // The break leaves the loop right after Remove. Continuing to enumerate a
                        // List that has just been modified would throw.
                        break;
                    }
                }

            }
        }
        private bool CanAssignTrackerToAsset()
        {
            return (this.CurrentAsset != null && EditMode);
        }
        /// <summary>
        /// Links a tracker chosen in a dialog to the asset and passes the start reading to
        /// ConnectTracker.
        /// </summary>
        public void AssignTrackerToAsset()
        {
            if (!CanAssignTrackerToAsset())
                return;

            // Stays null for passive trackers and when the hours dialog does not return true; it
            // is passed to ConnectTracker as is.
            double? pegelref = null;

            var win = new SelectTrackerWindow(AppModel.MainWindow, CurrentAsset);
            var result = win.ShowDialog();
            if (result == true)
            {
                var selected = win.SelectedTracker;
                if (selected != null)
                {
                    // Falls schon zugeordnet, dann nichts tun
                    var ex = from a in CurrentAsset.Tracker
                             where a.TrackerID == selected.TrackerID
                             select a;

                    // A tracker already linked to this asset ends the method silently.
                    if (ex.Any<TrackerAsset>())
                        return;

                    // Only the first asset already using the tracker is named in the warning.
                    // Declining keeps the existing link.
                    var assigned = selected.AssignedAssets != null ? selected.AssignedAssets.FirstOrDefault() : null;
                    if (assigned != null && MessageBox.Show(string.Format(GetSR("DoubleTrackerText"), assigned.Name, assigned.ErpID), GetSR("DoubleTrackerTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        return;

                    if (!selected.IsPassive)
                    {
                        var win2 = new InitialActivityHoursWindow();
                        win2.Owner = AppModel.MainWindow;
                        // Prefills the hours dialog from the asset's ACTIVITYHOURS attribute when
                        // that attribute type exists and the asset has a value for it.
                        var prop = AppModel.GetFixAttributeType("ACTIVITYHOURS", EntityTypes.etAsset);
                        if (prop != null)
                        {
                            long id = prop.AttributeTypeID;
                            var att = this.CurrentAsset.GetAttributeDoubleValue(id);
                            if (att != null)
                                win2.ActivityHours = att;
                        }
                        var result2 = win2.ShowDialog();
                        if (!win2.ActivityHours.HasValue) // important since MessageBox overrides result2
                            return;
                        if (result2 == true)
                            pegelref = win2.ActivityHours;
                    }
                    
                    this.AppController.ConnectTracker(selected, CurrentAsset, pegelref);
                }
            }
        }
        /// <summary>
        /// Besides notifying, the setter stores the frame's tag in the user config and empties the
        /// timestamp cache. Cached lists were fetched for the old range.
        /// </summary>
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
                OnPropertyChanged("DurationVisible");

                // A null frame is kept locally but not written to the user config.
                if (_currentTimeFrame != null)
                    this.UserConfig.TrackerTimeFrameSize = _currentTimeFrame.Tag;

                ClearCache();
            }
        }
        /// <summary>
        /// Writes through to the user config and invalidates the cache like CurrentTimeFrame. The
        /// same applies to TimeFrameEnd below.
        /// </summary>
        public DateTime? TimeFrameStart
        {
            get { return _TimeFrameStart; }
            set
            {
                _TimeFrameStart = value;
                this.OnPropertyChanged("TimeFrameStart");
                this.UserConfig.TrackerTimeFrameStart = value;

                ClearCache();
            }
        }
        public DateTime? TimeFrameEnd
        {
            get { return _TimeFrameEnd; }
            set
            {
                _TimeFrameEnd = value;
                this.OnPropertyChanged("TimeFrameEnd");
                this.UserConfig.TrackerTimeFrameEnd = value;

                ClearCache();
            }
        }
        /// <summary>
        /// Only the user-defined frame has Days == 0, so the start and end inputs show only for it.
        /// </summary>
        public bool DurationVisible
        {
            get
            {
                return (CurrentTimeFrame != null && CurrentTimeFrame.Days == 0);
            }
        }
        public List<TimeFrameSize> TimeFrameList
        {
            get { return _TimeFrameList; }
        }
        public ICommand RetrieveDataCommand
        {
            get
            {
                return new RelayCommand(
                    (object param) =>
                    {
                        this.RetrieveData();
                    },
                    (object param) =>
                    {
                        return this.CanRetrieveData;
                    });
            }
        }
        /// <summary>
        /// Requires an asset and no load in progress, which blocks overlapping queries.
        /// </summary>
        private bool CanRetrieveData
        {
            get
            {
                return (this.CurrentAsset != null && !this.DataLoading);
            }
        }
        public bool DataLoading
        {
            get { return _DataLoading; }
            // InvalidateRequerySuggested makes WPF re-run CanExecute, so RetrieveDataCommand
            // enables and disables as loading starts and ends.
            private set
            {
                _DataLoading = value;
                OnPropertyChanged("DataLoading");
                CommandManager.InvalidateRequerySuggested();
            }
        }
        public bool NoDataLoaded
        {
            get { return _NoDataLoaded; }
            private set
            {
                _NoDataLoaded = value;
                OnPropertyChanged("NoDataLoaded");
            }
        }
        public bool AutoLoadData
        {
            get { return _AutoLoadData; }
            // Turning it on with nothing loaded starts a query at once. The notification follows
            // after the query has been started, because RetrieveData is async and returns at its
            // first await.
            set
            {
                _AutoLoadData = value;
                if (value && NoDataLoaded)
                    this.RetrieveData();
                OnPropertyChanged("AutoLoadData");
            }
        }

        /// <summary>
        /// Fills the asset's timestamps from the cache. On a miss it either queries the server
        /// (AutoLoadData) or leaves the list empty with NoDataLoaded set.
        /// </summary>
        private async void LoadCachedTimestamps()
        {
            if (CurrentAsset != null)
            {
                DataLoading = true;
                Asset asset = CurrentAsset;
                var timestamps = GetCached(asset.AssetID);
                if (timestamps != null)
                {
                    // The short yield lets the loading indicator render before the list is
                    // replaced; a selection changed meanwhile loads its own.
                    await Task.Delay(100);
                    if (CurrentAsset != asset)
                        return;
                    // A cache hit counts as loaded data, so NoDataLoaded becomes false just as
                    // after a server query.
                    CurrentAsset.Timestamps = timestamps.ToObservableCollection();
                    if (TimestampListModel != null)
                        TimestampListModel.UpdateTimestamps();
                    NoDataLoaded = false;
                }
                else
                {
                    this.TimestampListModel.ClearTimestamps();
                    if (this.AutoLoadData)
                    {
                        // DataLoading has to be false before RetrieveData, because CanRetrieveData
                        // rejects the call while loading and nothing would be fetched.
                        DataLoading = false;
                        RetrieveData();
                        return;
                    }
                    NoDataLoaded = true;
                }
                DataLoading = false;
            }
            else
                this.TimestampListModel.ClearTimestamps();
        }

        /// <summary>
        /// Queries the server for the current asset's timestamps over the selected time frame,
        /// caches them and shows them if that asset is still selected.
        /// </summary>
        public async void RetrieveData()
        {
            if (!CanRetrieveData)
                return;

            DateTime? dStart = null;
            DateTime? dEnd = null;

            if (_currentTimeFrame != null)
            {
                // A fixed frame gives only a start from GetStart relative to now, with no end. For
                // example, the week entry (Days 7) queries from its computed start up to the
                // newest data.
                if (_currentTimeFrame.Days > 0)
                {
                    dStart = _currentTimeFrame.GetStart(DateTime.Now);
                }
                else
                {
                    dStart = _TimeFrameStart;
                    dEnd = _TimeFrameEnd;
                    // The user-defined end is moved to the end of its day, so the chosen end date
                    // is included in full.
                    if (dEnd != null) dEnd = dEnd.Value.EndOfDay();
                }
            }

            this.DataLoading = true;
            // NoDataLoaded stays true until a result is applied, so a failed or stale query leaves
            // it true.
            this.NoDataLoaded = true;

            var asset = this.CurrentAsset;
            var timestamps = await this.Client.GetTrackerTimestampsAsync2(null, asset.AssetID, dStart, dEnd, OrderByItem.GetDefault("Timestamp"), null);
            // Results are cached under the asset they were fetched for, even when the selection
            // changed during the await.
            if (timestamps != null)
                AddCached(asset.AssetID, timestamps);
            if (this.CurrentAsset != null && this.CurrentAsset == asset && timestamps != null)
            {
                this.CurrentAsset.Timestamps = timestamps.ToObservableCollection();
                if (TimestampListModel != null)
                    TimestampListModel.UpdateTimestamps();
                this.NoDataLoaded = false;
            }
            this.DataLoading = false;

        }

        private void ClearCache()
        {
            _TimestampCache.Clear();
        }
        /// <summary>
        /// Entries expire 60 minutes after they were added, measured in UTC. An expired entry is
        /// removed on the lookup that finds it.
        /// </summary>
        private List<TrackerTimestamp> GetCached(long assetID)
        {
            if (_TimestampCache.ContainsKey(assetID))
            {
                TimestampCacheItem item = _TimestampCache[assetID];
                if ((DateTime.UtcNow - item.Added).TotalMinutes < 60)
                    return item.Timestamps;

                _TimestampCache.Remove(assetID);
            }

            return null;
        }
        /// <summary>
        /// Adding or replacing an entry stamps it with the current time. The cache holds at most
        /// 100 assets: when a new asset makes it 101, the entry with the earliest Added time is
        /// removed.
        /// </summary>
        private void AddCached(long assetID, List<TrackerTimestamp> list)
        {
            TimestampCacheItem item = new TimestampCacheItem();
            item.AssetID = assetID;
            item.Added = DateTime.UtcNow;
            item.Timestamps = list;

            _TimestampCache[assetID] = item;

            if (_TimestampCache.Count > 100)
            {
                // take first item as initial
                TimestampCacheItem oldest = _TimestampCache.First().Value;

                // find item which is the oldes
                foreach (var i in _TimestampCache.Values)
                {
                    if (i != oldest && i.Added < oldest.Added)
                        oldest = i;
                }
                _TimestampCache.Remove(oldest.AssetID);
            }

        }
        private Dictionary<long, TimestampCacheItem> _TimestampCache = new Dictionary<long, TimestampCacheItem>();

        /// <summary>
        /// Appends to an already cached list so new timestamps appear on the next cache hit. Assets
        /// without an entry are ignored, and the entry's Added time is not renewed.
        /// </summary>
        public void AddTimestampToCache(TrackerTimestamp timestamp)
        {
            if (timestamp != null && timestamp.AssetID != null && _TimestampCache.ContainsKey((long)timestamp.AssetID))
            {
                _TimestampCache[(long)timestamp.AssetID].Timestamps.Add(timestamp);
            }
        }
        /// <summary>
        /// Removes from the cached list by the list's own equality; assets without an entry are
        /// ignored.
        /// </summary>
        public void RemoveTimestampFromCache(TrackerTimestamp timestamp)
        {
            if (timestamp != null && timestamp.AssetID != null && _TimestampCache.ContainsKey((long)timestamp.AssetID))
            {
                _TimestampCache[(long)timestamp.AssetID].Timestamps.Remove(timestamp);
            }
        }

        /// <summary>
        /// One cached server result; Added drives both the 60-minute expiry and the eviction
        /// choice.
        /// </summary>
        private class TimestampCacheItem
        {
            public long AssetID { get; set; }
            public DateTime Added { get; set; }
            public List<TrackerTimestamp> Timestamps { get; set; }
        }

        private ISmartDataGrid _AssetFormDataGrid;
        public ISmartDataGrid AssetFormDataGrid
        {
            get { return _AssetFormDataGrid; }
            set
            {
                _AssetFormDataGrid = value;
                OnPropertyChanged("AssetFormDataGrid");
            }
        }
        private Asset _currentAsset;
        /// <summary>
        /// The setter does its work only when a different reference is assigned; assigning the same
        /// asset again reloads nothing.
        /// </summary>
        public Asset CurrentAsset
        {
            get
            {
                return _currentAsset;
            }
            set
            {
                if (_currentAsset != value)
                {
                    // The old asset's handler is removed before the switch, so edits to an asset
                    // that is no longer shown do not refresh this form's validation.
                    if (_currentAsset != null)
                        _currentAsset.PropertyChanged -= _currentAsset_PropertyChanged;
                    _currentAsset = value;
                    if (_currentAsset != null)
                        _currentAsset.PropertyChanged += _currentAsset_PropertyChanged;
                    // The computed properties that depend on the asset are notified together so
                    // their bindings re-read them.
                    this.OnPropertyChanged("CurrentAsset", true);
                    this.OnPropertyChanged("ProfileFileReference");
                    this.OnPropertyChanged("AssetNameValid");
                    this.OnPropertyChanged("UniqueOrEmptySerial");
                    this.OnPropertyChanged("NotLocalisedVisible");
                    this.OnPropertyChanged("NotLocalisedRest");

                    this.LoadAssetAvailabilities();
                    // Selections from the previous asset are cleared, so commands cannot act on
                    // entries of another asset.
                    this.SelectedAssetCosts = null;
                    this.SelectedAvailability = null;
                    this.SelectedTracker = null;

                    // Timestamps come from the cache when possible; the server is queried only
                    // through AutoLoadData or RetrieveDataCommand.
                    this.LoadCachedTimestamps();
                }
            }
        }
        /// <summary>
        /// Outside edit mode it always reports valid. In edit mode a blank name fails, and so does
        /// a name used by another asset in AppModel.AssetList; the asset's own entry is excluded by
        /// AssetID.
        /// </summary>
        public bool AssetNameValid
        {
            get
            {
                if (CurrentAsset == null || !EditMode) return true;
                var name = CurrentAsset.Name;
                if (string.IsNullOrWhiteSpace(name)) return false;
                var same = from a in this.AppModel.AssetList
                           where a.AssetID != this._currentAsset.AssetID && a.Name == name
                           select a;
                if (same.Count() > 0) return false;

                return true;
            }
        }
        /// <summary>
        /// Unlike the name, a blank identifier is valid; only a non-blank one shared with another
        /// asset fails.
        /// </summary>
        public bool UniqueOrEmptySerial
        {
            get
            {
                if (CurrentAsset == null || !EditMode) return true;
                var identifier = CurrentAsset.Identifier;
                if (string.IsNullOrWhiteSpace(identifier)) return true;
                var same = from a in this.AppModel.AssetList
                           where a.Identifier == identifier && a.AssetID != this._currentAsset.AssetID
                           select a;
                if (same.Count() > 0) return false;

                return true;
            }
        }
        /// <summary>
        /// Shown only for assets with an Amount of at least 2 whose location amounts add up to
        /// less. For example, Amount 5 with locations of 2 and 1 leaves 2 not placed, so it returns
        /// true.
        /// </summary>
        public bool NotLocalisedVisible
        {
            get
            {
                if (CurrentAsset == null || CurrentAsset.Amount < 2) return false;
                int count = 0;
                foreach (var loc in CurrentAsset.Locations)
                {
                    count += loc.Amount;
                }
                if (count >= CurrentAsset.Amount)
                    return false;

                return true;
            }
        }
        /// <summary>
        /// Same sum as NotLocalisedVisible; with Amount 5 and locations of 2 and 1 it returns 2.
        /// Below an Amount of 2 it returns 0.
        /// </summary>
        public int NotLocalisedRest
        {
            get
            {
                if (CurrentAsset == null || CurrentAsset.Amount < 2) return 0;
                int count = 0;
                foreach (var loc in CurrentAsset.Locations)
                {
                    count += loc.Amount;
                }
                return CurrentAsset.Amount - count;
            }
        }
        private bool _editMode;
        public bool EditMode
        {
            get { return _editMode; }
            // Re-raises CurrentAsset and both validation properties, since their values depend on
            // edit mode.
            set
            {
                _editMode = value;
                this.OnPropertyChanged("EditMode");
                this.OnPropertyChanged("CurrentAsset");
                this.OnPropertyChanged("FormIsReadOnly");
                this.OnPropertyChanged("AssetNameValid");
                this.OnPropertyChanged("UniqueOrEmptySerial");
            }
        }
        public bool FormIsReadOnly
        {
            get { return !_editMode; }
        }
        /// <summary>
        /// Looks first for the asset's own default photo, then for its asset type's default, and
        /// returns null when neither exists.
        /// </summary>
        public FileReference ProfileFileReference
        {
            get
            {
                if (_currentAsset != null && _currentAsset.Documents != null)
                {
                    // suche Foto mit docType == "profile_foto,default"
                    var doc = _currentAsset.Documents.Where(a => a.DocumentType == "profile_foto,default").FirstOrDefault();
                    if (doc != null)
                        return doc.FileReference;


                    if (CurrentAsset.AssetType != null)
                    {
                        doc = CurrentAsset.AssetType.Documents.Where(a => a.DocumentType == "profile_foto,default").FirstOrDefault();
                        if (doc != null)
                            return doc.FileReference;
                    }
                }

                return null;
            }
        }

        private AssetCosts _selectedAssetCosts;
        public AssetCosts SelectedAssetCosts
        {
            get
            {
                return _selectedAssetCosts;
            }
            set
            {
                _selectedAssetCosts = value;
                OnPropertyChanged("SelectedAssetCosts");
            }
        }

        /// <summary>
        /// One collection instance is kept for the form's lifetime and only cleared and refilled,
        /// so bindings to AssetAvailabilities keep working.
        /// </summary>
        ObservableCollectionEx<AssetAvailability> assetAvailabilities = new ObservableCollectionEx<AssetAvailability>();

        public ObservableCollectionEx<AssetAvailability> AssetAvailabilities
        {
            get { return this.assetAvailabilities; }
        }

        public int ActiveTab
        {
            get { return _activeTab; }
            set
            {
                _activeTab = value;
                // The map model may be unset; when set, it may load only while tab 4 is active.
                if (this.AssetMapModel != null)
                    this.AssetMapModel.CanLoadAssetMap = _activeTab == 4;
                OnPropertyChanged("ActiveTab");
            }
        }

        private AssetAvailability _selectedAvailability;
        public AssetAvailability SelectedAvailability
        {
            get
            {
                return _selectedAvailability;
            }
            set
            {
                _selectedAvailability = value;
                OnPropertyChanged("SelectedAvailability");
            }
        }
        private TrackerAsset _selectedTracker;
        public TrackerAsset SelectedTracker
        {
            get
            {
                return _selectedTracker;
            }
            set
            {
                _selectedTracker = value;
                OnPropertyChanged("SelectedTracker");
            }
        }
        /// <summary>
        /// Subscribes to the shared data model and to the user config, and builds the time frame
        /// choices.
        /// </summary>
        public AssetFormModel()
            : base()
        {
            this.DataModel.AssetAvailabilities.CollectionChanged += this.AssetAvailabilities_CollectionChanged;

            // Days gives each frame's span back from now. The "All" entry is the widest span, and
            // Days 0 marks the user-defined entry that uses TimeFrameStart and TimeFrameEnd
            // instead.
            this._TimeFrameList = new List<TimeFrameSize>
            {
                new TimeFrameSize { Name = GetSR("TimeFrameSize_All"), Days = 36500, Tag = "CBI_A" },
                new TimeFrameSize { Name = GetSR("TimeFrameSize_Year"), Days = 365, Tag = "CBI_Y" },
                new TimeFrameSize { Name = GetSR("TimeFrameSize_HalfYear"), Days = 182, Tag = "CBI_H" },
                new TimeFrameSize { Name = GetSR("TimeFrameSize_QuarterYear"), Days = 84, Tag = "CBI_Q" },
                new TimeFrameSize { Name = GetSR("TimeFrameSize_Month"), Days = 31, Tag = "CBI_M" },
                new TimeFrameSize { Name = GetSR("TimeFrameSize_2Weeks"), Days = 14, Tag = "CBI_T" },
                new TimeFrameSize { Name = GetSR("TimeFrameSize_Week"), Days = 7, Tag = "CBI_W" },
                new TimeFrameSize { Name = GetSR("TimeFrameSize_Day"), Days = 1, Tag = "CBI_D" },
                new TimeFrameSize { Name = GetSR("TimeFrameSize_UserDefined"), Days = 0, Tag = "CBI_X" }
            };

            this.UserConfig.PropertyChanged += this.UserConfig_PropertyChanged;
            this.DataModel.OnDataLoaded += this.DataModel_OnDataLoaded;
        }
        /// <summary>
        /// Any full data load of the data model switches automatic timestamp loading back off.
        /// </summary>
        private void DataModel_OnDataLoaded()
        {
            AutoLoadData = false;
        }
        /// <summary>
        /// Applies outside changes of the user config to the form's time frame properties. The size
        /// is looked up by tag and becomes null when no entry matches.
        /// </summary>
        private void UserConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.UserConfig.TrackerTimeFrameSize))
            {
                CurrentTimeFrame = (from a in TimeFrameList
                                    where a.Tag == this.UserConfig.TrackerTimeFrameSize
                                    select a).FirstOrDefault();
            }
            else if (e.PropertyName == nameof(this.UserConfig.TrackerTimeFrameStart))
            {
                TimeFrameStart = this.UserConfig.TrackerTimeFrameStart;
            }
            else if (e.PropertyName == nameof(this.UserConfig.TrackerTimeFrameEnd))
            {
                TimeFrameEnd = this.UserConfig.TrackerTimeFrameEnd;
            }
        }

        /// <summary>
        /// Reloads the list when any added or replacing item belongs to the current asset. A pure
        /// removal carries no NewItems and is ignored here.
        /// </summary>
        private void AssetAvailabilities_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null && this.CurrentAsset != null)
            {
                foreach (var item in e.NewItems)
                {
                    if (((AssetAvailability)item).AssetID == this.CurrentAsset.AssetID)
                    {
                        this.LoadAssetAvailabilities();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only name and identifier changes affect validation, so other property changes are
        /// ignored.
        /// </summary>
        private void _currentAsset_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Name":
                    this.OnPropertyChanged("AssetNameValid");
                    break;
                case "Identifier":
                    this.OnPropertyChanged("UniqueOrEmptySerial");
                    break;
            }
        }

        /// <summary>
        /// Clears the list before the request, so the previous asset's entries never show beside
        /// the new one. A reply that arrives after the selection changed is dropped.
        /// </summary>
        private async void LoadAssetAvailabilities()
        {
            this.assetAvailabilities.Clear();

            if (this.CurrentAsset == null)
                return;

            var asset = this.CurrentAsset;
            var list = await this.AppModel.Client.GetAssetAvailabilitiesAsync2(asset.AssetID, null, null, null, null, null, null, false, new List<OrderByItem>(), null);
            if (list != null && this.CurrentAsset == asset)
                this.assetAvailabilities.AddRangeFast(list);
        }
    }
}
