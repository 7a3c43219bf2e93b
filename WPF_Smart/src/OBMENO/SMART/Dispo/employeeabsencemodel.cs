/*
 * Edits one employee absence timespan for the absence dialog and saves it through the server
 * client. AbsenceTimespan hooks the timespan's change events so that moving the start drags the
 * end along and Duration and ErrorWithEnd are re-announced. UseOnlyDays switches between whole-day
 * mode, where EndLocal holds the inclusive last day, and time mode, where it holds an exclusive
 * end instant. SaveTimestamp turns a day-mode end back into an exclusive one before create or
 * update and undoes that on failure. On success it closes the dialog through RaiseCloseDialog.
 */
using System;
using ElneRel.SmartDispo.BusinessObjects;
using System.Windows.Input;
using WWS.Common;
using WPF_Smart;

using ElneRel.SmartDispo.DBLogic;
using System.Windows;

namespace OBMENO.SMART.Dispo
{
    public class EmployeeAbsenceModel : ViewModelBase
    {
        /// <summary>
        /// This field is static, so the chosen mode is shared by every instance and kept from one
        /// dialog to the next. It starts in day mode.
        /// </summary>
        static bool _useOnlyDays = true;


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


        #region AbsenceTimespan

        EmployeeAbsenceTimespan _absenceTimespan;
        public EmployeeAbsenceTimespan AbsenceTimespan
        {
            get
            {
                return _absenceTimespan;
            }
            set
            {
                if (_absenceTimespan != null)
                {
                    _absenceTimespan.PropertyChanged -= _absenceTimespan_PropertyChanged;
                    _absenceTimespan.PropertyChanging -= _absenceTimespan_PropertyChanging;
                }
                _absenceTimespan = value;
                if (_absenceTimespan != null)
                {
                    _absenceTimespan.PropertyChanged += _absenceTimespan_PropertyChanged;
                    _absenceTimespan.PropertyChanging += _absenceTimespan_PropertyChanging;

                    // Assigning the value back to itself applies day mode to the new timespan;
                    // time mode keeps the end as it is. Day mode expects an exclusive end:
                    // 2024-03-01 to 2024-03-02 becomes end day 2024-03-01.
                    if (this.UseOnlyDays)
                        this.UseOnlyDays = this.UseOnlyDays;
                }

                OnPropertyChanged("AbsenceTimespan");
            }
        }

        DateTime? oldStart = null;
        /// <summary>
        /// Records the start before it changes so the PropertyChanged handler can work out how far
        /// it moved. This relies on the timespan raising PropertyChanging for StartLocal.
        /// </summary>
        void _absenceTimespan_PropertyChanging(object sender, System.ComponentModel.PropertyChangingEventArgs e)
        {
            if (e.PropertyName == "StartLocal")
            {
                oldStart = AbsenceTimespan.StartLocal;
            }
        }

        void _absenceTimespan_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Makes WPF re-evaluate CanExecute, so the save button follows every edit of the
            // timespan.
            CommandManager.InvalidateRequerySuggested();

            if (e.PropertyName == "StartLocal")
            {
                // Example: a start moved from 08:00 to 10:00 with the end at 12:00 gives an end of
                // 14:00, so the length is kept. Setting EndLocal here re-enters this handler with
                // "EndLocal", which re-announces Duration and ErrorWithEnd.
                if (oldStart != null)
                {
                    // Move end by same difference the start was moved

                    AbsenceTimespan.EndLocal = AbsenceTimespan.StartLocal + (AbsenceTimespan.EndLocal - oldStart.Value);
                }
                // Cleared so that a later StartLocal change without a preceding PropertyChanging
                // does not reuse a stale start.
                oldStart = null;

                OnPropertyChanged("Duration");
                OnPropertyChanged("ErrorWithEnd");
            }
            else if (e.PropertyName == "EndLocal")
            {
                OnPropertyChanged("Duration");
                OnPropertyChanged("ErrorWithEnd");
            }
        }

        #endregion AbsenceTimespan

        #region UseOnlyDays

        public bool UseOnlyDays
        {
            get
            {
                return _useOnlyDays;
            }
            set
            {
                // The setter dereferences AbsenceTimespan, so a timespan must be assigned before
                // the mode is changed.
                _useOnlyDays = value;
                OnPropertyChanged("UseOnlyDays");

                if (_useOnlyDays)
                {
                    // Truncating the start also shifts the end by the removed time through the
                    // StartLocal handlers, before the end itself is cut back. Example: Monday
                    // 08:30 to Tuesday 08:30. The start becomes Monday 00:00 and the end moves to
                    // Tuesday 00:00. The end then drops to Monday 00:00, giving a one-day absence.
                    this.AbsenceTimespan.StartLocal = this.AbsenceTimespan.StartLocal.Date;
                    this.AbsenceTimespan.EndLocal = this.AbsenceTimespan.EndLocal.Date.Subtract(TimeSpan.FromDays(1));

                    // Clamps the end so the inclusive end day is never before the start, for
                    // example when the span ended on its own start day.
                    if (this.AbsenceTimespan.EndLocal < this.AbsenceTimespan.StartLocal)
                    {
                        this.AbsenceTimespan.EndLocal = this.AbsenceTimespan.StartLocal;
                    }
                }
                else
                {
                    // Returning to time mode turns the inclusive last day into the exclusive
                    // midnight after it. No truncation to dates happens on this path.
                    this.AbsenceTimespan.EndLocal = this.AbsenceTimespan.EndLocal.AddDays(1);
                }
            }
        }
        #endregion UseOnlyDays

        #region Duration
        /// <summary>
        /// True when the span is one minute or shorter, including negative spans. It is
        /// re-announced together with Duration.
        /// </summary>
        public bool ErrorWithEnd
        {
            get
            {
                return Duration.TotalSeconds <= 60;
            }
        }
        public TimeSpan Duration
        {
            get 
            {
                if (UseOnlyDays)
                {
                    // The inclusive last day counts in full: a start of Monday 00:00 and an end of
                    // Monday 00:00 give one day.
                    return AbsenceTimespan.EndLocal.AddDays(1) - AbsenceTimespan.StartLocal;
                }
                else
                {
                    return AbsenceTimespan.EndLocal - AbsenceTimespan.StartLocal;
                }
            }
        }
        #endregion Duration

        #region Commands

        #region SaveTimestampCommand
        public ICommand SaveTimestampCommand
        {
            // A new RelayCommand is built on each read. Its CanExecute reads CanSaveTimestamp,
            // which is re-queried after InvalidateRequerySuggested.
            get { return new RelayCommand((param) => SaveTimestamp(), (param) => CanSaveTimestamp); }
        }

        bool CanSaveTimestamp
        {
            get
            {
                if (_absenceTimespan != null)
                {
                    // Day mode allows Start to equal End because the end day is inclusive, while
                    // time mode needs a positive length. A reason is required in both modes.
                    if (
                           (UseOnlyDays ? _absenceTimespan.Start <= _absenceTimespan.End : _absenceTimespan.Start < _absenceTimespan.End) &&
                           _absenceTimespan.ReasonEnum != null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public async void SaveTimestamp()
        {
            if (!CanSaveTimestamp)
                return;

            // An ID above zero marks a record that is already stored and is updated; otherwise a
            // new record is created.
            if (_absenceTimespan.EmployeeAbsenceTimespanID > 0)
            {

                // The stored end is exclusive, so the inclusive day is converted back before
                // sending: a last day of Monday 00:00 goes out as Tuesday 00:00.
                if (UseOnlyDays)
                {
                    _absenceTimespan.EndLocal = _absenceTimespan.EndLocal.AddDays(1);
                }
                // On success the field, not the property, takes the returned object. This skips
                // the setter's event hooks and its day-mode conversion, so the end stays exactly
                // as the server returned it.
                var t = await Client.UpdateEmployeeAbsenceTimespanAsync(_absenceTimespan);
                if (t == null)
                {
                    // The dialog stays open after the message. In day mode the end is moved back
                    // to the inclusive end day here.
                    if (UseOnlyDays)
                        _absenceTimespan.EndLocal = _absenceTimespan.EndLocal.AddDays(-1);
                    MessageBox.Show("Serverfehler: " + Client.LastError_Message);
                    return;
                }
                else
                    _absenceTimespan = t;
            }
            else
            {
                if (UseOnlyDays)
                {
                    _absenceTimespan.EndLocal = _absenceTimespan.EndLocal.AddDays(1);
                }
                var t = await Client.CreateEmployeeAbsenceTimespanAsync(_absenceTimespan);
                if (t == null)
                {
                    if (UseOnlyDays)
                        _absenceTimespan.EndLocal = _absenceTimespan.EndLocal.AddDays(-1);
                    MessageBox.Show("Serverfehler: " + Client.LastError_Message);
                    return;
                }
                else
                    _absenceTimespan = t;
            }

            // This line is reached only after a successful save. The form turns it into
            // DialogResult true and reads AbsenceTimespan.
            RaiseCloseDialog(true);
        }
        #endregion SaveTimestampCommand


        #region AbortCommand
        public ICommand AbortCommand
        {
            get { return new RelayCommand((param) => Abort()); }
        }

        public void Abort()
        {
            RaiseCloseDialog(false);
        }
        #endregion AbortCommand

        #region AddDayCommand
        public ICommand AddDayCommand
        {
            get { return new RelayCommand((param) => AddDay()); }
        }

        public void AddDay()
        {
            // Through the StartLocal handlers the end moves by the same day, so the whole span
            // shifts.
            _absenceTimespan.StartLocal = _absenceTimespan.StartLocal.AddDays(1);
        }
        #endregion AddDayCommand

        #region SubDayCommand
        public ICommand SubDayCommand
        {
            get { return new RelayCommand((param) => SubDay()); }
        }

        public void SubDay()
        {
            _absenceTimespan.StartLocal = _absenceTimespan.StartLocal.AddDays(-1);
        }
        #endregion SubDayCommand

        #region AddDayEndCommand
        public ICommand AddDayEndCommand
        {
            get { return new RelayCommand((param) => AddDayEnd()); }
        }

        public void AddDayEnd()
        {
            // The end has no upper bound and moves alone, because only StartLocal changes drag the
            // other edge.
            _absenceTimespan.EndLocal = _absenceTimespan.EndLocal.AddDays(1);
        }
        #endregion AddDayEndCommand

        #region SubDayEndCommand
        public ICommand SubDayEndCommand
        {
            get { return new RelayCommand((param) => SubDayEnd()); }
        }

        public void SubDayEnd()
        {
            // Keeps the end on or after the start; at equality in day mode this leaves a one-day
            // absence.
            if (_absenceTimespan.EndLocal.AddDays(-1) >= _absenceTimespan.StartLocal)
            {
                _absenceTimespan.EndLocal = _absenceTimespan.EndLocal.AddDays(-1);
            }
        }
        #endregion SubDayEndCommand





        #endregion Commands
    }
}
