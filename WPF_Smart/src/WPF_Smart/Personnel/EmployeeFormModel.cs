/*
 * Backs the employee form. It holds the employee being shown and two lists for that employee,
 * absence spans and time stamps. Each list is loaded from the Client only while its tab is open
 * (tab 3 for absences, tab 2 for time stamps), and both are dropped when the employee changes.
 * Each list sits behind a filter collection that is given a comparison by local time and a filter
 * that matches search text against the grid's row values; after each refresh the selected item is
 * put back. Create, edit and delete commands check the current user's rights, open the absence or
 * time stamp dialogs or ask the Client to delete, and then change the local list in place. A
 * change event from the data cache makes the absences load again.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using OBMENO.SMART.Dispo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace WPF_Smart.Personnel
{
    /// <summary>
    /// ModelView für das Mitarbeiter-Formular
    /// </summary>
    public class EmployeeFormModel : ViewModelBase
    {
        /// <summary>
        /// The employee shown in the form. While it is null nothing is loaded and every can-execute
        /// check below returns false.
        /// </summary>
        private Employee _currentEmployee = null;

        public Employee CurrentEmployee
        {
            get
            {
                return _currentEmployee;
            }
            set
            {
                // Setting the same instance again does nothing, so lists and flags are only reset
                // on a real change.
                if (_currentEmployee != value)
                {
                    //alte mitarbeiter abwesenheiten und erfassungen bereinigen
                    if (_currentEmployee != null)
                    {
                        // The old employee's lists, selections and loaded flags are cleared before
                        // the new one is set. Without this, rows of the previous employee would
                        // stay visible, and a leftover true flag would stop the new employee's
                        // load.
                        _AbsenceTimespans.Clear();
                        SelectedAbsenceTimespan = null;
                        _AbsenceTimespansLoaded = false;

                        _Timestamps.Clear();
                        SelectedTimestamp = null;
                        _TimestampsLoaded = false;
                    }

                    //neues mitarbeiter objekt setzen
                    _currentEmployee = value;

                    //neue mitarbeiter abwesenheiten und erfassungen laden
                    if (_currentEmployee != null)
                    {
                        // Each load returns at once unless its own tab is active, and the other
                        // list is loaded later by the ActiveTab setter. For example, with tab 2
                        // open only the time stamps are requested here.
                        LoadAbsenceTimespans();
                        LoadTimestamps();
                    }

                    OnPropertyChanged("CurrentEmployee");
                }
            }
        }
        /// <summary>
        /// Source list behind the absence filter collection. LoadAbsenceTimespans fills it, and the
        /// create, edit and delete methods change it in place.
        /// </summary>
        private ObservableCollectionEx<EmployeeAbsenceTimespan> _AbsenceTimespans = new ObservableCollectionEx<EmployeeAbsenceTimespan>();
        public AsyncFilterCollection2<EmployeeAbsenceTimespan> AbsenceTimespansFilterCollection { get { return _AbsenceTimespansFilterCollection; } }
        private AsyncFilterCollection2<EmployeeAbsenceTimespan> _AbsenceTimespansFilterCollection = null;
        /// <summary>
        /// True once a load for the current employee has started. It is reset on an employee change
        /// and by the data-cache event.
        /// </summary>
        private bool _AbsenceTimespansLoaded = false;

        /// <summary>
        /// async void, so callers do not wait and the list fills in later.
        /// </summary>
        private async void LoadAbsenceTimespans()
        {
            if (CurrentEmployee != null && ActiveTab == 3 && !_AbsenceTimespansLoaded)
            {
                // The flag is set before the await, so repeated calls while the request runs (for
                // example from switching tabs) do not start a second request.
                _AbsenceTimespansLoaded = true;
                // The employee is captured so the result can be checked against CurrentEmployee
                // after the await.
                Employee requestedEmployee = CurrentEmployee;
                List<EmployeeAbsenceTimespan> loadedTimepsans = await Client.GetEmployeeAbsenceTimespansAsync(requestedEmployee.EmployeeID, null, null, null);
                // Results are dropped if the employee changed during the request, since they
                // belong to another employee. A null result leaves the flag set, so no new request
                // is made until the employee changes or the data-cache event resets it.
                if (loadedTimepsans != null && requestedEmployee == CurrentEmployee)
                {
                    _AbsenceTimespans.Clear();
                    _AbsenceTimespans.AddRangeFast(loadedTimepsans);
                }
            }
        }

        private EmployeeAbsenceTimespan _SelectedAbsenceTimespan = null;
        public EmployeeAbsenceTimespan SelectedAbsenceTimespan
        {
            get
            {
                return _SelectedAbsenceTimespan;
            }
            set
            {
                _SelectedAbsenceTimespan = value;
                OnPropertyChanged("SelectedAbsenceTimespan");
            }
        }

        private ObservableCollectionEx<EmployeeTimestamp> _Timestamps = new ObservableCollectionEx<EmployeeTimestamp>();
        public AsyncFilterCollection2<EmployeeTimestamp> TimestampFilterCollection { get { return _TimestampFilterCollection; } }
        private AsyncFilterCollection2<EmployeeTimestamp> _TimestampFilterCollection = null;
        private bool _TimestampsLoaded = false;

        /// <summary>
        /// Same lazy loading as LoadAbsenceTimespans, for time stamps on tab 2.
        /// </summary>
        private async void LoadTimestamps()
        {
            if (CurrentEmployee != null && ActiveTab == 2 && !_TimestampsLoaded)
            {
                _TimestampsLoaded = true;
                Employee requestedEmployee = CurrentEmployee;
                List<EmployeeTimestamp> loadedItems = await Client.GetEmployeeTimestampsAsync(requestedEmployee.EmployeeID, null, null, null);
                if (loadedItems != null && requestedEmployee == CurrentEmployee)
                {
                    _Timestamps.Clear();
                    _Timestamps.AddRangeFast(loadedItems);
                }
            }
        }

        private EmployeeTimestamp _SelectedTimestamp = null;
        public EmployeeTimestamp SelectedTimestamp
        {
            get
            {
                return _SelectedTimestamp;
            }
            set
            {
                _SelectedTimestamp = value;
                OnPropertyChanged("SelectedTimestamp");
            }
        }

        /// <summary>
        /// Bearbeitungsmodus
        /// </summary>
        private bool _editMode = false;
        public bool EditMode
        {
            get
            {
                return _editMode;
            }
            set
            {
                // CurrentEmployee and FormIsReadOnly are raised as well, so bindings that depend
                // on the edit mode read them again. FormIsReadOnly has no setter and is announced
                // only here.
                _editMode = value;
                OnPropertyChanged("EditMode");
                OnPropertyChanged("CurrentEmployee");
                OnPropertyChanged("FormIsReadOnly");
            } 
        }

        /// <summary>
        /// Formular ist schreibgeschützt?
        /// </summary>
        public bool FormIsReadOnly
        {
            get
            {
                return !EditMode;
            }
        }

        /// <summary>
        /// Aktiver Tab
        /// </summary>
        private int _activeTab = 0;
        public int ActiveTab
        {
            get
            {
                return _activeTab;
            }
            set
            {
                // The value is stored before the loads run, because both loads check ActiveTab.
                // Tab 2 loads time stamps, tab 3 loads absences, and any other tab loads nothing.
                _activeTab = value;
                
                OnPropertyChanged("ActiveTab");

                if (_activeTab == 2)
                    LoadTimestamps();

                if (_activeTab == 3)
                    LoadAbsenceTimespans();
            }
        }

        #region Suchen

        private string _AbsenceSearchText = "";
        public string AbsenceSearchText
        {
            get
            {
                return _AbsenceSearchText;
            }
            set
            {
                _AbsenceSearchText = value;
                OnPropertyChanged("AbsenceSearchText");
                // Refresh applies AbsenceFilter again with the new text.
                _AbsenceTimespansFilterCollection.Refresh();
            }
        }
        /// <summary>
        /// Grid whose shown row values the absence search is matched against. While it is null
        /// every absence passes the filter, and AfterRefresh skips clearing its selection.
        /// </summary>
        public WPF_Smart.Controls.ISmartDataGrid AbsenceDataGrid { get; set; }

        private string _TimestampSearchText = "";
        public string TimestampSearchText
        {
            get
            {
                return _TimestampSearchText;
            }
            set
            {
                _TimestampSearchText = value;
                OnPropertyChanged("TimestampSearchText");
                _TimestampFilterCollection.Refresh();
            }
        }
        public WPF_Smart.Controls.ISmartDataGrid TimestampDataGrid { get; set; }

        #endregion

        public EmployeeFormModel()
        {
            // The absence view is built over _AbsenceTimespans with AbsenceFilter and a comparison
            // by StartLocal. The time stamp view below is built the same way, comparing by
            // TimestampLocal.
            _AbsenceTimespansFilterCollection = new AsyncFilterCollection2<EmployeeAbsenceTimespan>(_AbsenceTimespans, AbsenceFilter, (EmployeeAbsenceTimespan a, EmployeeAbsenceTimespan b) => { return a.StartLocal.CompareTo(b.StartLocal); });
            _AbsenceTimespansFilterCollection.AfterRefresh += _AbsenceTimespansFilterCollection_AfterRefresh;

            _TimestampFilterCollection = new AsyncFilterCollection2<EmployeeTimestamp>(_Timestamps, TimestampFilter, (EmployeeTimestamp a, EmployeeTimestamp b) => { return a.TimestampLocal.CompareTo(b.TimestampLocal); });
            _TimestampFilterCollection.AfterRefresh += _TimestampFilterCollection_AfterRefresh;
            
            // Absence changes reported by the data cache mark the absences for a new load.
            DataModel.Instance.DataCache.OnEmployeeAbsenceTimespansChanged += DataCache_OnEmployeeAbsenceTimespansChanged;
        }

        private void DataCache_OnEmployeeAbsenceTimespansChanged(long changedCount, long totalCount, long currentVersion)
        {
            //abwesenheiten wurden geändert, reload triggern
            _AbsenceTimespansLoaded = false;
            // Loads at once only when tab 3 is active and an employee is set. Otherwise the
            // cleared flag makes the next switch to tab 3 load again.
            LoadAbsenceTimespans();
        }

        private void _TimestampFilterCollection_AfterRefresh(AsyncFilterCollection2<EmployeeTimestamp> sender)
        {
            // The selection is read before ClearSelection and set again afterwards, so the view
            // model keeps its selected item across the refresh while the grid's own selection is
            // cleared.
            var selectedItem = this.SelectedTimestamp;
            if (TimestampDataGrid != null)
                TimestampDataGrid.ClearSelection();

            this.SelectedTimestamp = selectedItem;
        }

        private void _AbsenceTimespansFilterCollection_AfterRefresh(AsyncFilterCollection2<EmployeeAbsenceTimespan> sender)
        {
            var selectedItem = this.SelectedAbsenceTimespan;
            if (AbsenceDataGrid != null)
                AbsenceDataGrid.ClearSelection();

            this.SelectedAbsenceTimespan = selectedItem;
        }

        /// <summary>
        /// Filtert die Abwesenheiten nach Suchtext
        /// </summary>
        private bool AbsenceFilter(EmployeeAbsenceTimespan e)
        {
            // Filtering applies only when there is a grid and the search text is not blank. For
            // example, a text of " " or a missing grid lets every row pass.
            if (AbsenceDataGrid != null && !string.IsNullOrWhiteSpace(_AbsenceSearchText))
            {
                // The values the grid shows for this row, joined by spaces, make up the text the
                // search is compared with, so a search matches what the user sees in the columns.
                string searchItem = string.Join(" ", AbsenceDataGrid.GetRowValues(e));
                return ElneRel.SmartDispo.DBLogic.Common.SearchCompare(_AbsenceSearchText, searchItem);
            }
            return true;
        }

        private bool TimestampFilter(EmployeeTimestamp e)
        {
            if (TimestampDataGrid != null && !string.IsNullOrWhiteSpace(_TimestampSearchText))
            {
                string searchItem = string.Join(" ", TimestampDataGrid.GetRowValues(e));
                return ElneRel.SmartDispo.DBLogic.Common.SearchCompare(_TimestampSearchText, searchItem);
            }
            return true;
        }

        /// <summary>
        /// Each read builds a new RelayCommand tied to the action and can-execute methods below;
        /// all six command properties follow this pattern.
        /// </summary>
        public ICommand CreateAbsenceCommand
        {
            get
            {
                return new WWS.Common.RelayCommand(param => this.CreateAbsence(),
                                                           param => this.CanCreateAbsence());
            }
        }

        public ICommand DeleteAbsenceCommand
        {
            get
            {
                return new WWS.Common.RelayCommand(param => this.DeleteAbsence(),
                                                           param => this.CanDeleteAbsence());
            }
        }

        public ICommand EditAbsenceCommand
        {
            get
            {
                return new WWS.Common.RelayCommand(param => this.EditAbsence(),
                                                           param => this.CanEditAbsence());
            }
        }

        public ICommand CreateTimestampCommand
        {
            get
            {
                return new WWS.Common.RelayCommand(param => this.CreateTimestamp(),
                                                           param => this.CanCreateTimestamp());
            }
        }

        public ICommand DeleteTimestampCommand
        {
            get
            {
                return new WWS.Common.RelayCommand(param => this.DeleteTimestamp(),
                                                           param => this.CanDeleteTimestamp());
            }
        }

        public ICommand EditTimestampCommand
        {
            get
            {
                return new WWS.Common.RelayCommand(param => this.EditTimestamp(),
                                                           param => this.CanEditTimestamp());
            }
        }

        /// <summary>
        /// Needs an employee and the create right. A missing rights object counts as having no
        /// right.
        /// </summary>
        private bool CanCreateAbsence()
        {
            return CurrentEmployee != null &&
                   DataModel.CurrentUserRights != null &&
                   DataModel.CurrentUserRights.CanCreateEmployeeAbsenceTimespan;
        }

        public void CreateAbsence()
        {
            // The check is repeated because this public method can be called without going through
            // the command.
            if (!CanCreateAbsence())
                return;
            
            var timespan = EmployeeAbsenceForm.CreateTimespan(CurrentEmployee);
            // A null result from the dialog adds nothing to the list.
            if (timespan != null)
            {
                _AbsenceTimespans.Add(timespan);
            }
        }

        /// <summary>
        /// Unlike create, edit and delete also need a selected absence.
        /// </summary>
        private bool CanEditAbsence()
        {
            return CurrentEmployee != null &&
                   SelectedAbsenceTimespan != null &&
                   DataModel.CurrentUserRights != null &&
                   DataModel.CurrentUserRights.CanWriteEmployeeAbsenceTimespan;
        }        

        public void EditAbsence()
        {
            if (!CanEditAbsence())
                return;

            var timespan = EmployeeAbsenceForm.EditTimespan(CurrentEmployee, SelectedAbsenceTimespan);
            if (timespan != null)
            {
                // The returned object replaces the selected one: the old entry is removed and the
                // selection cleared, then the new entry is added and selected.
                _AbsenceTimespans.Remove(SelectedAbsenceTimespan);
                SelectedAbsenceTimespan = null;

                _AbsenceTimespans.Add(timespan);
                SelectedAbsenceTimespan = timespan;
            }
        }

        private bool CanDeleteAbsence()
        {
            return CurrentEmployee != null &&
                   SelectedAbsenceTimespan != null &&
                   DataModel.CurrentUserRights != null &&
                   DataModel.CurrentUserRights.CanDeleteEmployeeAbsenceTimespan;
        }

        public async void DeleteAbsence()
        {
            if (!CanDeleteAbsence())
                return;

            // The Client is asked to delete only after the user answers Yes.
            if (MessageBox.Show("Wollen Sie die Abwesenheit wirklich löschen?", "Abwesenheit löschen?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // The entry leaves the local list only after the Client reports success. On
                // failure the list and selection stay as they were and an error box is shown.
                if (await Client.DeleteEmployeeAbsenceTimespanAsync(SelectedAbsenceTimespan))
                {
                    _AbsenceTimespans.Remove(SelectedAbsenceTimespan);
                    SelectedAbsenceTimespan = null;
                }
                else
                {
                    MessageBox.Show("Es trat ein Fehler beim löschen der Abwesenheit auf!", "Abwesenheit löschen", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private bool CanCreateTimestamp()
        {
            return CurrentEmployee != null &&
                   DataModel.CurrentUserRights != null &&
                   DataModel.CurrentUserRights.CanCreateEmployeeTimestamp;
        }

        /// <summary>
        /// The time stamp methods below mirror the absence ones, using EmployeeTimestampForm and
        /// the time stamp rights.
        /// </summary>
        public void CreateTimestamp()
        {
            if (!CanCreateTimestamp())
                return;

            var timestamp = EmployeeTimestampForm.CreateTimestamp(CurrentEmployee);
            if (timestamp != null)
            {
                _Timestamps.Add(timestamp);
            }
        }

        private bool CanEditTimestamp()
        {
            return CurrentEmployee != null &&
                   SelectedTimestamp != null &&
                   DataModel.CurrentUserRights != null &&
                   DataModel.CurrentUserRights.CanWriteEmployeeTimestamp;
        }

        public void EditTimestamp()
        {
            if (!CanEditTimestamp())
                return;

            var timestamp = EmployeeTimestampForm.EditTimestamp(CurrentEmployee, SelectedTimestamp);
            if (timestamp != null)
            {
                _Timestamps.Remove(SelectedTimestamp);
                SelectedTimestamp = null;

                _Timestamps.Add(timestamp);
                SelectedTimestamp = timestamp;
            }
        }

        private bool CanDeleteTimestamp()
        {
            return CurrentEmployee != null &&
                   SelectedTimestamp != null &&
                   DataModel.CurrentUserRights != null &&
                   DataModel.CurrentUserRights.CanDeleteEmployeeTimestamp;
        }

        public async void DeleteTimestamp()
        {
            if (!CanDeleteTimestamp())
                return;

            if (MessageBox.Show("Wollen Sie die Erfassung wirklich löschen?", "Erfassung löschen?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (await Client.DeleteEmployeeTimestampAsync(SelectedTimestamp))
                {
                    _Timestamps.Remove(SelectedTimestamp);
                    SelectedTimestamp = null;
                }
                else
                {
                    MessageBox.Show("Es trat ein Fehler beim löschen der Erfassung auf!", "Erfassung löschen", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }
    }
}
