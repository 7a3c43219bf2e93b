/*
 * View model for the dialog that creates or edits where an employee is assigned over time, either
 * at a location or in a crew, optionally with a work time shift. The constructor builds
 * name-sorted lists of non-archived crews and work time shifts from DataModel.Instance for
 * selection. Start and end are rounded to the SnapTo step both when checking whether saving is
 * allowed and, in place, just before the timespan is created or updated on the server. Success
 * closes the dialog through RaiseCloseDialog; a failure leaves it open with a message.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using WWS.Common;
using System.Windows;

namespace OBMENO.SMART.Dispo
{
    public class EmployeeLocationModel : WPF_Smart.ViewModelBase
    {
        #region Employee
        Employee _employee = null;
        public Employee Employee
        {
            get
            {
                return _employee;
            }
            set
            {
                _employee = value;

                OnPropertyChanged("Employee");
            }
        }
        #endregion Employee

        /// <summary>
        /// The step is TimeSpan.Zero until the window sets it, and the value is passed unchanged to
        /// SnapTo.Rounded.
        /// </summary>
        TimeSpan _snapTo = TimeSpan.Zero;
        public TimeSpan SnapTo
        {
            get
            {
                return _snapTo;
            }
            set
            {
                _snapTo = value;
                OnPropertyChanged("SnapTo");
            }
        }




        #region LocationTimespan
        EmployeeLocationTimespan _locationTimespan;
        public EmployeeLocationTimespan LocationTimespan
        {
            get
            {
                return _locationTimespan;
            }
            set
            {
                // Moves the handler from the old timespan to the new one, so only the current
                // timespan drives command re-evaluation.
                if (_locationTimespan != null)
                {
                    _locationTimespan.PropertyChanged -= _locationTimespan_PropertyChanged;
                }
                _locationTimespan = value;
                if (_locationTimespan != null)
                {
                    _locationTimespan.PropertyChanged += _locationTimespan_PropertyChanged;
                }

                OnPropertyChanged("LocationTimespan");
            }
        }

        void _locationTimespan_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Lets WPF re-query CanExecute, so the save command tracks edits.
            CommandManager.InvalidateRequerySuggested();
        }


        #endregion LocationTimespan

        #region crews
        AsyncFilterCollection<Crew> _crews;

        public EmployeeLocationModel()
        {
            // Both lists sort by Name using string.CompareTo, which is culture-sensitive, and
            // Refresh fills each list after it is built.
            _crews = new AsyncFilterCollection<Crew>(DataModel.Instance.CrewList, (crew) => CrewFilter(crew),
                new Comparison<ElneRel.SmartDispo.BusinessObjects.Crew>((a,b) => a.Name.CompareTo(b.Name)));
            _crews.Refresh();

            _workTimeShifts = new AsyncFilterCollection<WorkTimeShift>(DataModel.Instance.WorkTimeShiftList,
                (workTimeShift) => WorkTimeShiftFilter(workTimeShift),
                new Comparison<WorkTimeShift>((a, b) => a.Name.CompareTo(b.Name)));
            _workTimeShifts.Refresh();

        }

        public AsyncFilterCollection<Crew> Crews
        {
            get
            {
                return _crews;
            }
        }

        /// <summary>
        /// Archived crews are hidden and all others are offered; work time shifts are filtered the
        /// same way.
        /// </summary>
        bool CrewFilter(Crew crew)
        {
            if (crew.IsArchived)
                return false;
            return true;
        }

        #endregion crews

        #region WorkTimeShifts

         AsyncFilterCollection<WorkTimeShift> _workTimeShifts;

        public AsyncFilterCollection<WorkTimeShift> WorkTimeShifts
        {
            get
            {
                return _workTimeShifts;
            }
        }

        private bool WorkTimeShiftFilter(WorkTimeShift workTimeShift)
        {
            if (workTimeShift.IsArchived)
                return false;

            return true;
        }
        #endregion WorkTimeShifts

        #region Commands

        #region SaveTimespanCommand
        public ICommand SaveTimespanCommand
        {
            get { return new RelayCommand((param) => SaveTimespan(), (param) => CanSaveTimespan); }
        }
        #endregion SaveTimespanCommand

        #region AbortCommand
        public ICommand AbortCommand
        {
            get { return new RelayCommand((param) => Abort()); }
        }
        #endregion AbortCommand


        #endregion Commands

        bool CanSaveTimespan
        {
            get
            {
                if (_locationTimespan == null)
                    return false;

                // The checks use rounded copies, so a span that rounding collapses cannot be saved
                // even if the raw values differ. The timespan itself is not changed here.
                DateTime start = WPF_Smart.SnapTo.Rounded(_locationTimespan.StartLocal, _snapTo);
                DateTime? end = null;
                if (_locationTimespan.EndLocal != null)
                    end = WPF_Smart.SnapTo.Rounded(_locationTimespan.EndLocal.Value, _snapTo);

                // Two cases are accepted: a location needs a closed end after the start, and a
                // crew also allows an open end. Example: a location with a null end gives false,
                // while a crew with a null end gives true; with neither set the result is false.
                return _locationTimespan != null && 
                    ((_locationTimespan.Location != null && end != null && end.Value > start) || 
                    (_locationTimespan.Crew != null && (end == null || end.Value > start)));
            }
        }

        public async void SaveTimespan()
        {
            if (!CanSaveTimespan)
                return;

            // The same rounding as in CanSaveTimespan is written back, so the server receives
            // exactly the checked values. The values stay rounded if the save fails.
            _locationTimespan.StartLocal = WPF_Smart.SnapTo.Rounded(_locationTimespan.StartLocal, _snapTo);

            if (_locationTimespan.EndLocal != null)
                _locationTimespan.EndLocal = WPF_Smart.SnapTo.Rounded(_locationTimespan.EndLocal.Value, _snapTo);

            // An ID above zero means an existing record to update; otherwise a new record is
            // created.
            if (_locationTimespan.EmployeeLocationTimespanID > 0)
            {
                // On success the field takes the returned object without announcing
                // LocationTimespan or moving the change handler. The window then reads that object
                // through LocationTimespan.
                var t = await Client.UpdateEmployeeLocationTimespanAsync(_locationTimespan);
                if (t == null)
                {
                    // An overlap with another timespan gets its own message; any other failure
                    // shows the client's last error text.
                    if (Client.LastError_Status == TDXLibrary.ErrorValue.OverlappingTimespans)
                    {
                        MessageBox.Show("Die gewählte Zeitspanne ist bereits belegt", "Planung");
                    }
                    else
                    {
                        MessageBox.Show("Serverfehler: " + Client.LastError_Message);
                    }
                    return;
                }
                else
                    _locationTimespan = t;
            }
            else
            {
                var t = await Client.CreateEmployeeLocationTimespanAsync(_locationTimespan);
                if (t == null)
                {
                    if (Client.LastError_Status == TDXLibrary.ErrorValue.OverlappingTimespans)
                    {
                        MessageBox.Show("Die gewählte Zeitspanne ist bereits belegt", "Planung");
                    }
                    else
                    {
                        MessageBox.Show("Serverfehler: " + Client.LastError_Message);
                    }
                    return;
                }
                else
                    _locationTimespan = t;
            }

            RaiseCloseDialog(true);
        }

        public void Abort()
        {
            RaiseCloseDialog(false);
        }
    }
}
