/*
 * Drives the personnel page with two filtered views over the shared employee list, one for current
 * and one for archived employees, each with its own search text and data grid. FormEmployee
 * exposes what the detail form shows: the edit copy while EditMode is on, otherwise the selection
 * of the active tab. Editing runs as a mode. Starting it loads or creates EditEmployee and
 * disables the main UI, and cancelling or a successful save clears it and re-enables the UI. The
 * CanExecute check of each command except cancel and save looks at EditMode and the current user's
 * rights. Archive and revitalise reload the employee from the server, change its status and
 * deletion fields, then update it.
 */
using System;
using System.Linq;
using System.Windows.Input;
using ElneRel.SmartDispo.DBLogic;
using WWS.Common;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using WPF_Smart.Controls;

using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Personnel
{
    public class PersonnelViewModel : ViewModelBase
    {
        /// <summary>
        /// True while EditEmployee is being worked on; it blocks the other commands and makes
        /// FormEmployee return EditEmployee.
        /// </summary>
        private bool _editMode;
        private AsyncFilterCollection<Employee> _employeeList;
        private AsyncFilterCollection<Employee> _archivedEmployeeList;
        /// <summary>
        /// The three entity fields are observed entities obtained from the shared employee list in
        /// the constructor; the matching properties read and write their Entity.
        /// </summary>
        private ObservedEntity<Employee> _selectedEmployee;
        private ObservedEntity<Employee> _selectedArchivedEmployee;
        private ObservedEntity<Employee> _editEmployee;
        /// <summary>
        /// Index of the visible tab: 0 is current employees and 1 is archived ones, as the switch
        /// cases below mark.
        /// </summary>
        private int _activeMainTab;

        #region Commands

        public ICommand EditEmployeeCommand
        {
            get
            {
                // Each command getter builds a new RelayCommand whose CanExecute calls the
                // matching Can method, so enablement follows the current state whenever WPF
                // requeries.
                return new RelayCommand(
                param =>
                {
                    StartEditEmployee();
                },
                param => CanStartEditEmployee()
                );
            }
        }
        /// <summary>
        /// Beenden des Änderungsmodus.
        /// </summary>
        public ICommand CancelEditEmployeeCommand
        {
            get
            {
                return new RelayCommand(
                param =>
                {
                    CancelEditEmployee();
                },
                param => CanCancelEditEmployee()
                );
            }
        }
        /// <summary>
        /// Erstellt einen neuen Mitarbeiter.
        /// </summary>
        public ICommand CreateNewEmployeeCommand
        {
            get
            {
                return new RelayCommand(
                param =>
                {
                    CreateNewEmployee();
                },
                param => CanCreateNewEmployee()
                );
            }
        }
        /// <summary>
        /// Speichern der Mitarbeiter-Änderungen.
        /// </summary>
        public ICommand SaveEmployeeCommand
        {
            get
            {
                return new RelayCommand(
                param =>
                {
                    SaveEmployee();
                },
                param => CanSaveEmployee()
                );
            }
        }

        public ICommand DeleteEmployeeCommand
        {
            get
            {
                return new RelayCommand(
                param =>
                {
                    DeleteEmployee();
                },
                param => CanDeleteEmployee()
                );
            }
        }


        /// <summary>
        /// Archiviert einen ausgewählten Mitarbeiter.
        /// </summary>
        public ICommand ArchiveEmployeeCommand
        {
            get
            {
                return new RelayCommand(
                param =>
                {
                    ArchiveEmployee();
                },
                param => CanArchiveEmployee()
                );
            }
        }


        /// <summary>
        /// Belebt einen archivierten Mitarbeiter.
        /// </summary>
        public ICommand RevitaliseEmployeeCommand
        {
            get
            {
                return new RelayCommand(
                param =>
                {
                    RevitaliseEmployee();
                },
                param => CanRevitaliseEmployee()
                );
            }
        }

        /// <summary>
        /// Importiert Mitarbeiter aus CSV.
        /// </summary>
        public ICommand ImportEmployeesCommand
        {
            get
            {
                return new RelayCommand(
                param =>
                {
                    ImportEmployees();
                },
                param => CanImportEmployees()
                );
            }
        }

        public ICommand ExportEmployeesCommand
        {
            get
            {
                // Export uses CanImportEmployees as its CanExecute, so it needs both the create
                // and the write right and no active edit.
                return new RelayCommand(
                param =>
                {
                    ExportEmployees();
                },
                param => CanImportEmployees()
                );
            }
        }
        #endregion Commands

        #region Actions
        private bool CanStartEditEmployee()
        {
            // Missing rights count as no rights, so a null rights object disables the command.
            if (DataModel.CurrentUserRights == null || !DataModel.CurrentUserRights.CanWriteEmployee)
                return false;

            if (FormEmployee == null)
                return false;

            if (EditMode)
                return false;

            return true;
        }

        /// <summary>
        /// Stellt den Änderungsmodus für den SelectedEmployee-Datensatz ein.
        /// </summary>
        public void StartEditEmployee()
        {
            if (!CanStartEditEmployee())
                return;

            // The edit copy is loaded through the client by the shown employee's ID instead of
            // being taken from the selection.
            EditEmployee = DataModel.Client.GetEmployee(FormEmployee.EmployeeID, true);
            // The main UI is disabled before EditMode is set; CancelEditEmployee undoes both steps
            // in the same order.
            AppModel.MainWindow.DisableMainUI(true);
            EditMode = true;
        }

        private bool CanCancelEditEmployee()
        {
            return EditMode;
        }

        /// <summary>
        /// Beendet den Änderungsmodus ohne Änderungen zu speichern.
        /// </summary>
        public void CancelEditEmployee()
        {
            if (!CanCancelEditEmployee())
                return;

            // Clearing EditEmployee first briefly makes FormEmployee null, because EditMode is
            // still on; turning EditMode off afterwards makes it return the active tab's selection
            // again.
            EditEmployee = null;
            AppModel.MainWindow.DisableMainUI(false);
            EditMode = false;
        }

        private bool CanCreateNewEmployee()
        {
            if (DataModel.CurrentUserRights == null || !DataModel.CurrentUserRights.CanCreateEmployee)
                return false;

            if (EditMode)
                return false;

            return true;
        }

        /// <summary>
        /// Erstellt einen neuen EditEmployee-Datensatz.
        /// </summary>
        public void CreateNewEmployee()
        {
            if (!CanCreateNewEmployee())
                return;

            // SaveEmployee treats an ID of zero or less as a new employee and calls create for it.
            EditEmployee = new Employee();
            AppModel.MainWindow.DisableMainUI(true);
            EditMode = true;
        }

        private bool CanSaveEmployee()
        {
            if (!EditMode)
                return false;

            if (EditEmployee == null)
                return false;

            return true;
        }

        /// <summary>
        /// Speichert den aktuell als Secondary Form angezeigten Mitarbeiter.
        /// </summary>
        public async void SaveEmployee()
        {
            if (!CanSaveEmployee())
                return;

            Employee result;
            // New employees are created directly and skip the parallel-locations check below,
            // which only guards changes to stored ones.
            if (EditEmployee.EmployeeID <= 0) // Neu
                result = await Client.CreateEmployeeAsync(EditEmployee);
            else
            {
                // The stored version is the selection of the active tab; it is used only to learn
                // whether MultipleLocations was already off before this edit.
                var original = ActiveMainTab == 1 ? SelectedArchivedEmployee : SelectedEmployee;
                // wasOff is true only when that selection is the same employee and already had
                // MultipleLocations off; if no selection matches, the option is treated as being
                // switched off now.
                bool wasOff = original != null && original.EmployeeID == EditEmployee.EmployeeID && !original.MultipleLocations;
                // The collision check runs only when the option ends up off and was not off
                // before, for example when it changes from true to false; saving with it on, or
                // with it already off, skips the check.
                if (!EditEmployee.MultipleLocations && !wasOff)
                {
                    if (OBMENO.SMART.Dispo.DispoCache.Instance.CacheIsLoaded)
                    {
                        // A true result from CheckCollisions blocks the save; EditMode stays on,
                        // so the user can turn the option back on.
                        if (OBMENO.SMART.Dispo.DispoCache.Instance.CheckCollisions(EditEmployee.EmployeeID))
                        {
                            MessageBox.Show("Die Option 'Parallele Einsatzorte' kann nicht abgeschaltet werden. Es gibt bereits Planungen die parallel sind.", "Fehler");
                            return;
                        }
                    }
                    else
                    {
                        // Without a loaded cache no collisions can be checked, so switching the
                        // option off is refused with the same message.
                        MessageBox.Show("Die Option 'Parallele Einsatzorte' kann nicht abgeschaltet werden. Es gibt bereits Planungen die parallel sind.", "Fehler");
                        return;
                    }
                }

                result = await Client.UpdateEmployeeAsync(EditEmployee);
            }

            // A null result leaves edit mode open with the user's changes still in EditEmployee.
            if (result != null)
            {
                // Leaving edit mode first lets FormEmployee fall back to the tab selection, which
                // is then set to the saved result.
                CancelEditEmployee();
                await Task.Delay(250); //Das muss so sein, da die Anzeige erst zeitversetzt aktualisiert wird.

                // The result is selected in the list of the active tab so the saved employee stays
                // shown; any other tab value selects nothing.
                switch (ActiveMainTab)
                {
                    case 0: // Aktuelle Mitarbeiter
                        SelectedEmployee = result;
                        break;
                    case 1: // Archivierte Mitarbeiter
                        SelectedArchivedEmployee = result;
                        break;
                    default:
                        break;
                }
            }

        }

        private bool CanDeleteEmployee()
        {
            if (DataModel.CurrentUserRights == null || !DataModel.CurrentUserRights.CanDeleteEmployee)
                return false;

            if (EditMode)
                return false;

            if (FormEmployee == null)
                return false;

            return true;
        }

        public async void DeleteEmployee()
        {
            if (!CanDeleteEmployee())
                return;

            // Deleting needs a Yes answer. The message and caption texts come from GetSR, and the
            // employee's full name is filled into the message.
            if (MessageBox.Show(string.Format(GetSR("Message_DeleteEmployee"), FormEmployee.FullName), GetSR("MessageCaption_Employee_delete"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            // Outside edit mode FormEmployee is the active tab's selection, so this deletes from
            // either list.
            await Client.DeleteEmployeeAsync(FormEmployee);
        }

        private bool CanArchiveEmployee()
        {
            // Archiving is tied to the delete right, as revitalising is.
            if (DataModel.CurrentUserRights == null || !DataModel.CurrentUserRights.CanDeleteEmployee)
                return false;

            if (SelectedEmployee == null)
                return false;

            if (EditMode)
                return false;

            return true;
        }
        public async void ArchiveEmployee()
        {
            if (!CanArchiveEmployee())
                return;

            // aktuellsten Stand laden
            var c = await Client.GetEmployeeAsync(SelectedEmployee.EmployeeID, true);

            // The employee is reloaded from the server first, so only its status and deletion
            // fields change on the latest stored state; a null reload archives nothing.
            if (c != null)
            {
                c.StatusEnum = StatusValues.svArchive;
                // DeletedAt is stored in UTC and DeletedBy holds the current user's ID;
                // RevitaliseEmployee clears both again.
                c.DeletedAt = DateTime.UtcNow;
                c.DeletedBy = DataModel.CurrentUser.UserID;
                await Client.UpdateEmployeeAsync(c);
            }
        }

        private bool CanRevitaliseEmployee()
        {
            if (DataModel.CurrentUserRights == null || !DataModel.CurrentUserRights.CanDeleteEmployee)
                return false;

            if (SelectedArchivedEmployee == null)
                return false;

            if (EditMode)
                return false;

            return true;
        }

        /// <summary>
        /// Macht die Archivierung rückgängig und setzt den Lösch-Zeitstempel auf null.
        /// </summary>
        public async void RevitaliseEmployee()
        {
            if (!CanRevitaliseEmployee())
                return;

            // aktuellsten Stand laden
            var c = await Client.GetEmployeeAsync(SelectedArchivedEmployee.EmployeeID, true);

            // Setting the status back to normal and clearing DeletedAt and DeletedBy reverses
            // ArchiveEmployee; a null reload leaves the employee archived.
            if (c != null)
            {
                c.StatusEnum = StatusValues.svNormal;
                c.DeletedAt = null;
                c.DeletedBy = null;
                await Client.UpdateEmployeeAsync(c);
            }
        }

        private bool CanImportEmployees()
        {
            // Import needs both the create and the write right, and export reuses this same check.
            if (DataModel.CurrentUserRights == null || !DataModel.CurrentUserRights.CanCreateEmployee || !DataModel.CurrentUserRights.CanWriteEmployee)
                return false;

            if (EditMode)
                return false;

            return true;
        }

        /// <summary>
        /// Importiert Mitarbeiter aus CSV.
        /// </summary>
        private void ImportEmployees()
        {
            if (!CanImportEmployees())
                return;

            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Title = GetSR("EmployeePage_FiledialogTitle");
            dialog.Filter = GetSR("EmployeePage_FiledialogFilter");

            // ShowDialog returns a nullable bool, so only an explicit true continues; cancelling
            // the file dialog ends the import.
            if (dialog.ShowDialog() == true)
            {
                var importDialog = new ImportEmployeeDialog();
                importDialog.Owner = Model.Instance.MainWindow;
                // The chosen file is passed through the static ImportControlModel instance before
                // FileNameChanged is called; when that returns false, the import dialog is not
                // shown.
                Controls.ImportControlModel.StaticInstance.ImportFileName = dialog.FileName;

                if (!importDialog.FileNameChanged())
                    return;

                importDialog.ShowDialog();
            }
        }

        private void ExportEmployees()
        {
            if (!CanImportEmployees())
                return;

            // Export is delegated to the save command of the current-employees grid;
            // EmployeeDataGrid must be set by then, since it is not checked for null here.
            EmployeeDataGrid.SaveCommand.Execute(null);
        }


        #endregion Actions

        /// <summary>
        /// Gibt an, ob der Änderungsmodus aktiv ist.
        /// </summary>
        public bool EditMode
        {
            get
            {
                return _editMode;
            }
            set
            {
                // Changing the mode also raises FormEmployee, because the form then switches
                // between EditEmployee and the tab selection.
                _editMode = value;
                OnPropertyChanged("EditMode");
                OnPropertyChanged("FormEmployee");
            }
        }

        public AsyncFilterCollection<Employee> EmployeeList
        {
            get { return _employeeList; }
        }

        public AsyncFilterCollection<Employee> ArchivedEmployeeList
        {
            get { return _archivedEmployeeList; }
        }

        /// <summary>
        /// Der Ausgewählte Mitarbeiter.
        /// </summary>
        public Employee SelectedEmployee
        {
            get
            {
                return _selectedEmployee.Entity;
            }
            set
            {
                // Each selection setter also raises FormEmployee, because the form may be showing
                // this value.
                _selectedEmployee.Entity = value;
                OnPropertyChanged("SelectedEmployee");
                OnPropertyChanged("FormEmployee");
            }
        }

        public Employee SelectedArchivedEmployee
        {
            get
            {
                return _selectedArchivedEmployee.Entity;
            }
            set
            {
                _selectedArchivedEmployee.Entity = value;
                OnPropertyChanged("SelectedArchivedEmployee");
                OnPropertyChanged("FormEmployee");
            }
        }

        /// <summary>
        /// Der aktuell bearbeitete Mitarbeiter.
        /// </summary>
        public Employee EditEmployee
        {
            get
            {
                return _editEmployee.Entity;
            }
            set
            {
                _editEmployee.Entity = value;
                OnPropertyChanged("EditEmployee");
                OnPropertyChanged("FormEmployee");
            }
        }

        /// <summary>
        /// Der aktuelle TabIndex aus dem Mitarbeiter-Dialog. <br/>
        /// Nur zu verwenden, damit die Logik beim Editieren bzw Löschen weiß, welches Item aktuell ausgewählt werden soll.
        /// </summary>
        public int ActiveMainTab
        {
            get
            {
                return _activeMainTab;
            }
            set
            {
                // Switching tabs raises FormEmployee, so the form shows the other tab's selection.
                _activeMainTab = value;
                OnPropertyChanged("ActiveMainTab");
                OnPropertyChanged("FormEmployee");
            }
        }

        public Employee FormEmployee
        {
            get
            {
                // In edit mode the edit copy is shown whatever the tab; otherwise tab 1 shows the
                // archived selection and every other value shows the current one.
                if (EditMode)
                    return EditEmployee;

                switch (ActiveMainTab)
                {
                    case 0: // Aktuelle Mitarbeiter
                        return SelectedEmployee;
                    case 1: // Archivierte Mitarbeiter
                        return SelectedArchivedEmployee;
                    default:
                        return SelectedEmployee;
                }
            }
        }

        /// <summary>
        /// Both filtered views wrap the same DataModel.EmployeeList and differ only by their
        /// filter; each one restores its selection after a refresh.
        /// </summary>
        public PersonnelViewModel()
        {
            // ARCHIVEDLIST
            _archivedEmployeeList = new AsyncFilterCollection<Employee>(DataModel.EmployeeList, archiveFilter);
            _archivedEmployeeList.AfterRefresh += _archivedEmployeeList_AfterRefresh;
            // ARCHIVEDLIST

            // CURRENTLIST
            _employeeList = new AsyncFilterCollection<Employee>(DataModel.EmployeeList, filter);
            _employeeList.AfterRefresh += _employeeList_AfterRefresh;
            // CURRENTLIST

            _selectedEmployee = DataModel.EmployeeList.GetObservedEntity(this, "SelectedEmployee", true);
            _selectedArchivedEmployee = DataModel.EmployeeList.GetObservedEntity(this, "SelectedArchivedEmployee", true);
            _editEmployee = DataModel.EmployeeList.GetObservedEntity(this, "EditEmployee", false);

            // On shutdown all three entities are cleared, which also raises FormEmployee.
            DataModel.OnShutdown += DataModel_OnShutdown;
        }

        #region Event Handlers

        /// <summary>
        /// A refresh rebuilds the filtered rows, so the grid selection is cleared and the
        /// previously selected archived employee is set again to keep it selected.
        /// </summary>
        private void _archivedEmployeeList_AfterRefresh(AsyncFilterCollection<Employee> sender)
        {
            var currSelectedRow = SelectedArchivedEmployee;

            if (ArchivedEmployeeDataGrid != null)
            {
                ArchivedEmployeeDataGrid.ClearSelection();
            }

            SelectedArchivedEmployee = currSelectedRow;
        }

        /// <summary>
        /// Same selection restore as above, for the current-employees list and grid.
        /// </summary>
        private void _employeeList_AfterRefresh(AsyncFilterCollection<Employee> sender)
        {
            var currSelectedRow = SelectedEmployee;

            if (EmployeeDataGrid != null)
            {
                EmployeeDataGrid.ClearSelection();
            }

            SelectedEmployee = currSelectedRow;
        }


        private void DataModel_OnShutdown()
        {
            SelectedEmployee = null;
            SelectedArchivedEmployee = null;
            EditEmployee = null;
        }
        #endregion Event Handlers


        /// <summary>
        /// Only archived employees pass. When the grid is set and the search text is not blank, the
        /// grid's row values for the employee are joined with spaces and matched with
        /// SearchCompare; for values Anna and Berg the search string is "Anna Berg". Without a grid
        /// the search text is ignored.
        /// </summary>
        private bool archiveFilter(Employee e)
        {
            if (!e.IsArchived)
                return false;

            if (ArchivedEmployeeDataGrid != null)
            {
                if (!string.IsNullOrWhiteSpace(_archivedSearchText))
                {
                    string searchString = string.Join(" ", ArchivedEmployeeDataGrid.GetRowValues(e));
                    return ElneRel.SmartDispo.DBLogic.Common.SearchCompare(_archivedSearchText, searchString);
                }
            }

            return true;
        }

        /// <summary>
        /// Mirrors archiveFilter for non-archived employees, using SearchText and the
        /// current-employees grid.
        /// </summary>
        private bool filter(Employee e)
        {
            if (e.IsArchived)
                return false;

            if (EmployeeDataGrid != null)
            {
                if (!string.IsNullOrWhiteSpace(_searchText))
                {
                    string searchString = string.Join(" ", EmployeeDataGrid.GetRowValues(e));
                    return ElneRel.SmartDispo.DBLogic.Common.SearchCompare(_searchText, searchString);
                }
            }

            return true;
        }


        private string _searchText = "";

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // Each change refreshes the whole current list, which runs filter on every
                // employee again.
                _searchText = value;
                OnPropertyChanged("SearchText");
                EmployeeList.Refresh();
            }
        }
        private string _archivedSearchText = "";

        public string ArchivedSearchText
        {
            get { return _archivedSearchText; }
            set
            {
                // Same as SearchText, refreshing only the archived list.
                _archivedSearchText = value;
                OnPropertyChanged("ArchivedSearchText");
                ArchivedEmployeeList.Refresh();
            }
        }

        #region DataGrids
        /// <summary>
        /// The grids are set from outside and may be null; the filters and refresh handlers check
        /// for that.
        /// </summary>
        private ISmartDataGrid _EmployeeDataGrid;

        public ISmartDataGrid EmployeeDataGrid
        {
            get { return _EmployeeDataGrid; }
            set { _EmployeeDataGrid = value; OnPropertyChanged("EmployeeDataGrid"); }
        }


        private ISmartDataGrid _ArchivedEmployeeDataGrid;

        public ISmartDataGrid ArchivedEmployeeDataGrid
        {
            get { return _ArchivedEmployeeDataGrid; }
            set { _ArchivedEmployeeDataGrid = value; OnPropertyChanged("ArchivedEmployeeDataGrid"); }
        }
        #endregion DataGrids
    }
}
