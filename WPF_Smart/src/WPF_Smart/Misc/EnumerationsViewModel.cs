/*
 * View model for the enumeration maintenance page. It holds a filtered list over the shared
 * enumerations collection, a browse selection, and a separate entity for editing. FormEnumeration
 * exposes the edited entity in edit mode and the selection otherwise. The create, edit, save,
 * cancel and archive methods recheck their own CanExecute conditions because they are public and
 * can be called directly. Entering edit mode disables the main window's UI and leaving it
 * re-enables it. The setters of EditMode, SelectedEnumeration and EditEnumeration raise change
 * notifications for every derived property, so bindings to FormEnumeration and the key pickers
 * stay current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using WWS.Common;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using WPF_Smart.Controls;

namespace WPF_Smart.Misc
{
    public class EnumerationsViewModel : ViewModelBase
    {
        public ICommand CreateEnumCommand
        {
            // Each get builds a new RelayCommand. CanExecute is re-evaluated after
            // CommandManager.InvalidateRequerySuggested, which the EditMode setter calls.
            get
            {
                return new RelayCommand(
                        param => this.CreateEnum(),
                        param => this.CanCreateEnum()
                    );
            }
        }

        public ICommand ArchiveEnumCommand
        {
            get
            {
                return new RelayCommand(
                        param => this.ArchiveEnum(),
                        param => this.CanArchiveEnum()
                    );
            }
        }

        public ICommand EditEnumCommand
        {
            get
            {
                return new RelayCommand(
                        param => this.EditEnum(),
                        param => this.CanEditEnum()
                    );
            }
        }

        public ICommand SaveEnumCommand
        {
            get
            {
                return new RelayCommand(
                        param => this.SaveEnum(),
                        param => this.CanSaveEnum()
                    );
            }
        }

        public ICommand CancelEditEnumCommand
        {
            get
            {
                return new RelayCommand(
                        param => this.CancelEditEnum(),
                        param => this.CanCancelEditEnum()
                    );
            }
        }


        private bool CanCreateEnum()
        {
            return DataModel.CurrentUserRights != null &&
                   DataModel.CurrentUserRights.CanWriteEnumerations &&
                   !EditMode;
        }

        public void CreateEnum()
        {
            if (!CanCreateEnum())
            {
                return;
            }

            // An EnumerationID of -1 marks the entry as unsaved: SaveEnum then creates it instead
            // of updating it, and CanChangeEnumTypeKey and CanChangeKeyValue allow the key fields
            // to be edited. The category is copied from the current selection when there is one.
            var enumeration = new Enumerations();
            enumeration.EnumerationID = -1L;
            if (SelectedEnumeration != null)
                enumeration.EnumTypeKey = SelectedEnumeration.EnumTypeKey;

            // EditEnumeration erst setzen, wenn PropertyChnaged mit EditMode = true zugewiesen wird
            // Reihenfolge in dieser Methode ist äußerst wichtig und beeinflusst das Editverhalten des Formulars
            EditEnumeration = enumeration;
            AppModel.MainWindow.DisableMainUI(true);
            EditMode = true;
        }

        private bool CanArchiveEnum()
        {
            return DataModel.CurrentUserRights != null &&
                    DataModel.CurrentUserRights.CanDeleteEnumerations &&
                   !EditMode &&
                   FormEnumeration != null;
        }

        public async void ArchiveEnum()
        {
            if (!CanArchiveEnum())
            {
                return;
            }

            // The entry is loaded again by its ID, and that returned object is what gets archived.
            // If the load returns null, or the user answers No, nothing changes; edit mode is
            // never touched here.
            var item = await Client.GetEnumerationAsync(FormEnumeration.EnumerationID, true);
            if (item != null)
            {
                if (MessageBox.Show("Wollen Sie den Eintrag wirklich archivieren?", "Archivieren", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    item.StatusEnum = StatusValues.svArchive;
                    // The deletion time is stored in UTC, together with the current user's ID.
                    item.DeletedAt = DateTime.UtcNow;
                    item.DeletedBy = DataModel.CurrentUser.UserID;
                    await Client.UpdateEnumerationAsync(item);
                }
            }
        }

        private bool CanEditEnum()
        {
            return  DataModel.CurrentUserRights != null &&
                   DataModel.CurrentUserRights.CanWriteEnumerations &&
                   !EditMode &&
                   FormEnumeration != null;
        }

        public async void EditEnum()
        {
            if (!CanEditEnum())
            {
                return;
            }

            // The entry is loaded by ID and becomes EditEnumeration. If the load returns null, the
            // page stays in browse mode with the main UI enabled.
            var enumeration = await Client.GetEnumerationAsync(FormEnumeration.EnumerationID, true);
            if (enumeration != null)
            {
                EditEnumeration = enumeration;
                AppModel.MainWindow.DisableMainUI(true);
                EditMode = true;
            }
        }

        private bool CanSaveEnum()
        {
            return EditMode;
        }


        public async void SaveEnum()
        {
            if (!CanSaveEnum())
            {
                return;
            }

            Enumerations enumeration = null;

            // While editing, FormEnumeration is EditEnumeration, so a negative ID from CreateEnum
            // selects the create call.
            if (FormEnumeration.EnumerationID < 0)
            {
                enumeration = await Client.CreateEnumerationAsync(FormEnumeration);
            }
            else
            {
                enumeration = await Client.UpdateEnumerationAsync(FormEnumeration);
            }

            // A null result leaves edit mode on and the main UI disabled, so the user can save
            // again or cancel. On success the returned entity becomes the selection before edit
            // mode ends, so the form switches straight to the saved data.
            if (enumeration != null)
            {
                SelectedEnumeration = enumeration;
                EditEnumeration = null;
                AppModel.MainWindow.DisableMainUI(false);
                EditMode = false;
            }
        }

        private bool CanCancelEditEnum()
        {
            return EditMode;
        }

        public void CancelEditEnum()
        {
            if (!CanCancelEditEnum())
            {
                return;
            }
            // Only the edited entity is dropped; SelectedEnumeration is untouched, so the form
            // shows the previous selection again.
            EditEnumeration = null;
            AppModel.MainWindow.DisableMainUI(false);
            EditMode = false;
        }



        private bool _editMode = false;
        public bool EditMode
        {
            get { return _editMode; }
            set
            {
                // The field is set before the notifications so that FormEnumeration and the other
                // derived getters already read the new mode when bindings re-query them.
                _editMode = value;
                OnPropertyChanged("EditMode");
                OnPropertyChanged("FormEnumeration");
                OnPropertyChanged("FormIsReadOnly");
                OnPropertyChanged("SelectedEnumerationKey");
                OnPropertyChanged("CanChangeEnumTypeKey");
                OnPropertyChanged("CanChangeKeyValue");
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public ComboBoxDataItem SelectedEnumerationKey
        {
            get
            {
                // An EnumTypeKey that is not in EnumerationKeys gives null.
                if (FormEnumeration != null)
                    return EnumerationKeys.Where(a => a.Key == FormEnumeration.EnumTypeKey).FirstOrDefault();
                return null;
            }
            set
            {
                // Writes are ignored outside edit mode, with no form entity, or with a null item.
                if (value != null && FormEnumeration != null && EditMode)
                {
                    FormEnumeration.EnumTypeKey = value.Key;
                    OnPropertyChanged("SelectedEnumerationKey");
                }
            }
        }

        /// <summary>
        /// This static list is also read by EnumerationKeyToStringConverter. Each item pairs a
        /// stored category key with the caption shown for it.
        /// </summary>
        public static List<ComboBoxDataItem> EnumerationKeys = new List<ComboBoxDataItem>()
        {
            new ComboBoxDataItem( "ORGUNIT_TYPE", "Typ der Organisationseinheit" ),
            new ComboBoxDataItem( "EMPLOYEE_GROUPKEY", "Personengruppe" ),
            new ComboBoxDataItem( "EMPLOYEE_FUNCTIONKEY", "Funktion des Mitarbeiters" ),
            new ComboBoxDataItem( "EMPLOYEEABSENCETIMESPAN_REASON", "Grund der Abwesenheit" ),
            new ComboBoxDataItem( "EMPLOYEELOCATIONTIMESPAN_REASON", "Status der Planung" ),
            new ComboBoxDataItem( "EMPLOYEETIMESTAMP_STATE", "Zustandsänderung" ),
        };

        public bool FormIsReadOnly
        {
            get { return !EditMode; }
        }

        public bool CanChangeEnumTypeKey
        {
            // Category and key value can only be changed on a new entry (negative ID) while
            // editing; entries that already exist keep both.
            get { return FormEnumeration != null && FormEnumeration.EnumerationID < 0 && EditMode; }
        }
        public bool CanChangeKeyValue
        {
            get { return FormEnumeration != null && FormEnumeration.EnumerationID < 0 && EditMode; }
        }


        private AsyncFilterCollection<Enumerations> _enumerationList;
        public AsyncFilterCollection<Enumerations> EnumerationList
        {
            get { return _enumerationList; }
        }

        private ObservedEntity<Enumerations> _selectedEnumeration;
        public Enumerations SelectedEnumeration
        {
            get { return _selectedEnumeration.Entity; }
            set
            {
                _selectedEnumeration.Entity = value;
                OnPropertyChanged("SelectedEnumeration");
                OnPropertyChanged("FormEnumeration");
                OnPropertyChanged("SelectedEnumerationKey");
                OnPropertyChanged("CanChangeEnumTypeKey");
                OnPropertyChanged("CanChangeKeyValue");
            }
        }


        private ObservedEntity<Enumerations> _editEnumeration;
        public Enumerations EditEnumeration
        {
            get { return _editEnumeration.Entity; }
            set
            {
                _editEnumeration.Entity = value;
                OnPropertyChanged("EditEnumeration");
                OnPropertyChanged("FormEnumeration");
                OnPropertyChanged("SelectedEnumerationKey");
                OnPropertyChanged("CanChangeEnumTypeKey");
                OnPropertyChanged("CanChangeKeyValue");
            }
        }

        public Enumerations FormEnumeration
        {
            get
            {
                if (_editMode)
                    return EditEnumeration;
                return SelectedEnumeration;
            }
        }

        public ISmartDataGrid EnumerationsDataGrid { get; set; }

        private string _searchText = "";
        /// <summary>
        /// Every assignment re-runs the list filter, even when the text has not changed.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                OnPropertyChanged("SearchText");
                _enumerationList.Refresh();
            }
        }

        public EnumerationsViewModel()
        {
            _enumerationList = new AsyncFilterCollection<Enumerations>(DataModel.EnumerationsList, listFilter, null);
            _enumerationList.AfterRefresh += _enumerationList_AfterRefresh;
            // Both entities come from the shared enumerations list; the selection and the edited
            // entity are kept separately and registered under their property names.
            _selectedEnumeration = DataModel.EnumerationsList.GetObservedEntity(this, "SelectedEnumeration", true);
            _editEnumeration = DataModel.EnumerationsList.GetObservedEntity(this, "EditEnumeration", false);
        }

        private void _enumerationList_AfterRefresh(AsyncFilterCollection<Enumerations> sender)
        {
            // Clearing the grid's selection during a refresh would otherwise lose the current
            // entry, so it is saved first and assigned back afterwards, which also raises the
            // dependent notifications again.
            var saveSelection = SelectedEnumeration;
            if (EnumerationsDataGrid != null)
                EnumerationsDataGrid.ClearSelection();
            SelectedEnumeration = saveSelection;
        }

        private bool listFilter(Enumerations value)
        {
            // ignore archived entries
            if (value.IsArchived)
                return false;

            // Search is applied only when the text is not blank and the grid is set; otherwise
            // every non-archived entry passes. With a search of "abc", a row's grid values are
            // joined with single spaces and SearchCompare decides the match.
            if (!String.IsNullOrWhiteSpace(_searchText))
            {
                if (EnumerationsDataGrid != null)
                {
                    string v = String.Join(" ", EnumerationsDataGrid.GetRowValues(value));
                    return ElneRel.SmartDispo.DBLogic.Common.SearchCompare(_searchText, v);
                }
            }
            return true;
        }
    }
}
