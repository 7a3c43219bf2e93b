/*
 * Page view model for listing, searching, editing, creating, deleting, archiving and restoring
 * crews. Two filtered views over the shared DataModel.CrewList split archived crews from the rest.
 * FormCrew decides what the detail form shows: the edit copy while in edit mode, otherwise the
 * selection of the active main tab. Each command pairs a Can method with an action method, and
 * every action re-checks its Can method before running. Editing or creating sets EditCrew,
 * disables the main UI and turns EditMode on, and saving or cancelling reverses that. The view
 * assigns the grid references, which the search filters and the selection restore use.
 */
using System;
using System.Windows.Input;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using WPF_Smart.Controls;
using System.Threading.Tasks;
using WWS.Common;
using Client = ElneRel.SmartDispo.DBLogic.SmartDispoClientProxy;

namespace WPF_Smart.Personnel
{
    public class CrewPageModel : ViewModelBase
    {
        private bool _editMode;
        private AsyncFilterCollection<Crew> _CrewList;
        private AsyncFilterCollection<Crew> _archivedCrewList;

        private ObservedEntity<Crew> _selectedCrew;
        private ObservedEntity<Crew> _selectedArchivedCrew;
        private ObservedEntity<Crew> _editCrew;
        #region Commands

        /// <summary>
        /// The property builds a new RelayCommand on every read; the second lambda is the
        /// can-execute check that enables or disables the bound control.
        /// </summary>
        public ICommand EditCrewCommand => new RelayCommand(
            param => { StartEditCrew(); },
            param => CanStartEditCrew());

        public ICommand CancelEditCrewCommand => new RelayCommand(
            param => { CancelEditCrew(); },
            param => CanCancelEditCrew());

        public ICommand CreateNewCrewCommand => new RelayCommand(
            param => { CreateNewCrew(); },
            param => CanCreateNewCrew());

        public ICommand SaveCrewCommand => new RelayCommand(
            param => { SaveCrew(); },
            param => CanSaveCrew());

        public ICommand DeleteCrewCommand => new RelayCommand(
            param => { DeleteCrew(); },
            param => CanDeleteCrew());

        public ICommand ArchiveCrewCommand => new RelayCommand(
            param => { ArchiveCrew(); },
            param => CanArchiveCrew());

        public ICommand RevitaliseCrewCommand => new RelayCommand(
            param => { RevitaliseCrew(); },
            param => CanRevitaliseCrew());
        #endregion

        #region Permissions

        /// <summary>
        /// Needs loaded user rights with crew write permission, a crew in the form and no edit
        /// already running.
        /// </summary>
        private bool CanStartEditCrew()
        {
            if (DataModel.CurrentUserRights == null) return false;
            if (!DataModel.CurrentUserRights.CanWriteCrew) return false;
            return FormCrew != null && EditMode == false;
        }

        public void StartEditCrew()
        {
            if (!CanStartEditCrew()) return;

            // The form edits a copy fetched by the shown crew's ID, not the list instance;
            // EditCrew is set before EditMode so that, when EditMode notifies FormCrew, the form
            // switches straight to this copy.
            EditCrew = DataModel.Client.GetCrew(FormCrew.CrewID, true);
            AppModel.MainWindow.DisableMainUI(true);
            EditMode = true;
        }

        private bool CanCancelEditCrew()
        {
            return EditMode;
        }

        public void CancelEditCrew()
        {
            if (!CanCancelEditCrew()) return;
            // The edit copy is cleared before leaving edit mode, so when FormCrew is notified it
            // falls back to the tab selection.
            EditCrew = null;
            AppModel.MainWindow.DisableMainUI(false);
            EditMode = false;
        }

        private bool CanCreateNewCrew()
        {
            if (DataModel.CurrentUserRights == null) return false;
            if (!DataModel.CurrentUserRights.CanCreateCrew) return false;
            return EditMode == false;
        }

        public void CreateNewCrew()
        {
            if (!CanCreateNewCrew()) return;
            EditCrew = new Crew();
            AppModel.MainWindow.DisableMainUI(true);
            EditMode = true;
        }

        /// <summary>
        /// Requires an edit copy, because SaveCrew reads EditCrew.CrewID.
        /// </summary>
        private bool CanSaveCrew()
        {
            return EditMode && EditCrew != null;
        }

        /// <summary>
        /// Saves the edit copy. On a non-null result it leaves edit mode and then selects the
        /// returned crew in the list of the active tab.
        /// </summary>
        public async void SaveCrew()
        {
            if (!CanSaveCrew()) return;

            Crew crew;
            // A CrewID of zero or less is treated as not yet stored, so the crew is created; any
            // positive ID is updated.
            if (EditCrew.CrewID <= 0)
            {
                crew = await Client.CreateCrewAsync(EditCrew);
            }
            else
            {
                crew = await Client.UpdateCrewAsync(EditCrew);
            }

            // A null result leaves edit mode on, so the entered values stay in the form.
            if (crew != null)
            {
                CancelEditCrew();
                await Task.Delay(250); //give the UI some time to refresh
                // Tab 0 maps to SelectedCrew and tab 1 to SelectedArchivedCrew, as in FormCrew;
                // any other tab value selects nothing here.
                switch (ActiveMainTab)
                {
                    case 0:
                        SelectedCrew = crew;
                        break;

                    case 1:
                        SelectedArchivedCrew = crew;
                        break;
                }
            }
        }

        /// <summary>
        /// Deletion needs the CanDeleteCrew right, no edit in progress and a crew in the form.
        /// </summary>
        private bool CanDeleteCrew()
        {
            if (DataModel.CurrentUserRights == null) return false;
            if (!DataModel.CurrentUserRights.CanDeleteCrew) return false;
            if (EditMode) return false;
            if (FormCrew == null) return false;
            return true;
        }

        public async void DeleteCrew()
        {
            if (!CanDeleteCrew()) return;
            // Deletes whatever FormCrew returns, which can come from either the active or the
            // archived tab.
            await Client.DeleteCrewAsync(FormCrew);
        }

        /// <summary>
        /// Archiving reuses the CanDeleteCrew right and always acts on SelectedCrew, whichever main
        /// tab is active.
        /// </summary>
        private bool CanArchiveCrew()
        {
            if (DataModel.CurrentUserRights == null) return false;
            if (!DataModel.CurrentUserRights.CanDeleteCrew) return false;
            if (SelectedCrew == null) return false;
            return EditMode == false;
        }

        public async void ArchiveCrew()
        {
            if (!CanArchiveCrew()) return;
            // Fetches the crew by ID, marks the fetched copy as archived with the deletion time in
            // UTC and the current user's ID as deleter, then sends it as an update.
            Crew crew = await Client.GetCrewAsync(SelectedCrew.CrewID, true);
            if (crew != null)
            {
                crew.StatusEnum = StatusValues.svArchive;
                crew.DeletedAt = DateTime.UtcNow;
                crew.DeletedBy = DataModel.CurrentUser.UserID;
                await Client.UpdateCrewAsync(crew);
            }
        }

        /// <summary>
        /// Restoring also needs the CanDeleteCrew right and always acts on SelectedArchivedCrew.
        /// </summary>
        private bool CanRevitaliseCrew()
        {
            if (DataModel.CurrentUserRights == null) return false;
            if (!DataModel.CurrentUserRights.CanDeleteCrew) return false;
            if (SelectedArchivedCrew == null) return false;
            return EditMode == false;
        }

        public async void RevitaliseCrew()
        {
            if (!CanRevitaliseCrew()) return;
            // Reverses ArchiveCrew on a freshly fetched copy: normal status and both deletion
            // fields cleared.
            Crew crew = await Client.GetCrewAsync(SelectedArchivedCrew.CrewID, true);
            if (crew != null)
            {
                crew.StatusEnum = StatusValues.svNormal;
                crew.DeletedAt = null;
                crew.DeletedBy = null;
                await Client.UpdateCrewAsync(crew);
            }
        }
        #endregion

        /// <summary>
        /// FormCrew is notified as well, because it returns a different object depending on this
        /// flag.
        /// </summary>
        public bool EditMode
        {
            get => _editMode;
            set
            {
                _editMode = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FormCrew));
            }
        }

        public AsyncFilterCollection<Crew> CrewList
        {
            get => _CrewList;
        }

        public AsyncFilterCollection<Crew> ArchivedCrewList
        {
            get => _archivedCrewList;
        }

        /// <summary>
        /// Stored in an observed entity obtained from the shared crew list; the getter returns its
        /// current Entity.
        /// </summary>
        public Crew SelectedCrew
        {
            get => _selectedCrew.Entity;
            set
            {
                _selectedCrew.Entity = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FormCrew));
            }
        }

        public Crew SelectedArchivedCrew
        {
            get => _selectedArchivedCrew.Entity;
            set
            {
                _selectedArchivedCrew.Entity = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FormCrew));
            }
        }

        /// <summary>
        /// Setting this notifies FormCrew, because FormCrew returns it while EditMode is on, even
        /// when it is null.
        /// </summary>
        public Crew EditCrew
        {
            get => _editCrew.Entity;
            set
            {
                _editCrew.Entity = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FormCrew));
            }
        }

        private int _activeMainTab;
        /// <summary>
        /// Changing the tab notifies FormCrew, because FormCrew picks the selection by this index.
        /// </summary>
        public int ActiveMainTab
        {
            get => _activeMainTab;
            set
            {
                _activeMainTab = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FormCrew));
            }
        }
        /// <summary>
        /// Example: with EditMode false and ActiveMainTab 1 this returns SelectedArchivedCrew; with
        /// ActiveMainTab 2 it falls back to SelectedCrew.
        /// </summary>
        public Crew FormCrew
        {
            get
            {
                if (EditMode) return EditCrew;
                switch (ActiveMainTab)
                {
                    case 0:
                        return SelectedCrew;
                    case 1:
                        return SelectedArchivedCrew;
                    default:
                        return SelectedCrew;
                }
            }
        }

        /// <summary>
        /// Starts empty, so the filter passes every non-archived crew until text is entered.
        /// </summary>
        private string _searchText = "";
        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                OnPropertyChanged("SearchText");
                // Refreshing reruns filter over the shared list; AfterRefresh then restores the
                // selection.
                CrewList.Refresh();
            }
        }

        private string _archivedSearchText = "";
        public string ArchivedSearchText
        {
            get => _archivedSearchText;
            set
            {
                _archivedSearchText = value;
                OnPropertyChanged();
                ArchivedCrewList.Refresh();
            }
        }

#pragma warning disable CA2227
        /// <summary>
        /// Both grids are set from outside; while a grid is null its filter skips text matching and
        /// its selection restore skips clearing.
        /// </summary>
        public ISmartDataGrid CrewDataGrid { get; set; }
        public ISmartDataGrid ArchivedCrewDataGrid { get; set; }
#pragma warning restore CA2227

        /// <summary>
        /// Both views wrap the same DataModel.CrewList, and each AfterRefresh handler is attached
        /// right after its view is created. The three observed entities are tied to this model
        /// under their property names, and the shutdown handler clears them.
        /// </summary>
        public CrewPageModel()
        {
            _archivedCrewList =
                new AsyncFilterCollection<Crew>(DataModel.CrewList, archiveFilter);
            _archivedCrewList.AfterRefresh += _archivedCrewList_AfterRefresh;

            _CrewList =
                new AsyncFilterCollection<Crew>(DataModel.CrewList, filter);
            _CrewList.AfterRefresh += _CrewList_AfterRefresh;

            _selectedCrew = DataModel.CrewList.GetObservedEntity(this, nameof(SelectedCrew));
            _selectedArchivedCrew = DataModel.CrewList.GetObservedEntity(this, nameof(SelectedArchivedCrew));
            _editCrew = DataModel.CrewList.GetObservedEntity(this, nameof(EditCrew), false);

            DataModel.OnShutdown += DataModel_OnShutdown;
        }

        /// <summary>
        /// The selection is read before ClearSelection and written back after it, which also raises
        /// the change notifications for SelectedArchivedCrew and FormCrew again.
        /// </summary>
        private void _archivedCrewList_AfterRefresh(AsyncFilterCollection<Crew> sender)
        {
            //sets the selection new in case selected crew is removed from list by filter
            var selectProject = SelectedArchivedCrew;
                ArchivedCrewDataGrid?.ClearSelection();
            SelectedArchivedCrew = selectProject;
        }

        /// <summary>
        /// Same pattern as the archived list, applied to the active crew grid and SelectedCrew.
        /// </summary>
        private void _CrewList_AfterRefresh(AsyncFilterCollection<Crew> sender)
        {
            //sets the selection new in case selected crew is removed from list by filter
            var selectProject = SelectedCrew;
                CrewDataGrid?.ClearSelection();
            SelectedCrew = selectProject;
        }

        /// <summary>
        /// Clears through the setters, so the bindings and FormCrew are notified of the nulls.
        /// </summary>
        private void DataModel_OnShutdown()
        {
            SelectedCrew = null;
            SelectedArchivedCrew = null;
            EditCrew = null;
        }

        /// <summary>
        /// Keeps archived crews only. With a grid and non-blank search text, the row's grid values
        /// are joined with spaces and compared with the text, for example values "A" and "North"
        /// give "A North".
        /// </summary>
        private bool archiveFilter(Crew e)
        {
            if (!e.IsArchived) return false;
            if (ArchivedCrewDataGrid != null && !string.IsNullOrWhiteSpace(_archivedSearchText))
            {
                var text = String.Join(" ", ArchivedCrewDataGrid.GetRowValues(e));
                return ElneRel.SmartDispo.DBLogic.Common.SearchCompare(_archivedSearchText, text);
            }

            return true;
        }

        /// <summary>
        /// Mirror of archiveFilter: drops archived crews and matches the search text against the
        /// active grid's row values.
        /// </summary>
        private bool filter(Crew e)
        {
            if (e.IsArchived) return false;
            if (CrewDataGrid != null && !string.IsNullOrWhiteSpace(_searchText))
            {
                var text = String.Join(" ", CrewDataGrid.GetRowValues(e));
                return ElneRel.SmartDispo.DBLogic.Common.SearchCompare(_searchText, text);
            }

            return true;
        }
    }
}
