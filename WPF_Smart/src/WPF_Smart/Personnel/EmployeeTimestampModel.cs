/*
 * Backs the dialog that creates or edits one employee time stamp. The form sets Employee and
 * EmployeeTimestamp, and the user edits the stamp. SaveTimestampCommand then sends it to the
 * server as an update when its ID is above zero and as an add otherwise. On success the server's
 * returned stamp replaces the edited one and the dialog closes with true, so the caller can read
 * the result back; AbortCommand closes it with false. Property changes on the current stamp
 * trigger a command requery, so button states follow the edits.
 */
using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.ComponentModel;
using System.Windows.Input;
using WWS.Common;
using System.Windows;

namespace WPF_Smart.Personnel
{
    public class EmployeeTimestampModel : ViewModelBase
    {
        private Employee _employee = null;

        public Employee Employee
        {
            get { return _employee; }
            set
            {
                _employee = value;
                OnPropertyChanged("Employee");
            }
        }

        private EmployeeTimestamp _employeeTimestamp = null;

        public EmployeeTimestamp EmployeeTimestamp
        {
            get { return _employeeTimestamp; }
            set
            {
                // Detach from the previous stamp before replacing it, so an old object still
                // edited elsewhere no longer triggers requeries on this model.
                if(_employeeTimestamp != null)
                {
                    _employeeTimestamp.PropertyChanged -= _employeeTimestamp_PropertyChanged;
                }

                _employeeTimestamp = value;

                if(_employeeTimestamp != null)
                {
                    _employeeTimestamp.PropertyChanged += _employeeTimestamp_PropertyChanged;
                }

                OnPropertyChanged("EmployeeTimestamp");
            }
        }

        /// <summary>
        /// Any change on the stamp asks WPF to re-evaluate CanExecute of all commands, which
        /// refreshes the enabled state of SaveTimestampCommand.
        /// </summary>
        private void _employeeTimestamp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        #region Commands
        /// <summary>
        /// Save Timestamp
        /// </summary>
        public ICommand SaveTimestampCommand
        {
            get
            {
                // A new RelayCommand is built on each get; its CanExecute reads CanSaveTimestamp.
                return new RelayCommand(
                param =>
                {
                    SaveTimestamp();
                },
                param => CanSaveTimestamp
                );
            }
        }

        /// <summary>
        /// Abort editing
        /// </summary>
        public ICommand AbortCommand
        {
            get
            {
                return new RelayCommand(
                param =>
                {
                    Abort();
                }
                );
            }
        }
        #endregion Commands

        #region Actions
        /// <summary>
        /// Saving only needs a stamp to be present; none of its fields are validated here.
        /// </summary>
        private bool CanSaveTimestamp
        {
            get
            {
                if (_employeeTimestamp == null)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Speichert den aktuell bearbeiteten Zeitstempel.
        /// </summary>
        public async void SaveTimestamp()
        {
            if (!CanSaveTimestamp)
                return;

            // An ID above zero marks a stamp already stored on the server; any other ID takes the
            // add path, which is how a stamp from CreateTimestamp is saved, since that method sets
            // no ID.
            if (_employeeTimestamp.EmployeeTimestampID > 0)
            {
                var result = await Client.UpdateEmployeeTimestampAsync(_employeeTimestamp);
                // A null result means the call failed: the message shows the client's last error
                // and the dialog stays open, so the user can retry or abort.
                if (result == null)
                {
                    MessageBox.Show("Serverfehler: " + Client.LastError_Message);
                    return;
                }

                // The field takes the server's copy, which the form returns to its caller once the
                // dialog has closed.
                _employeeTimestamp = result;
            }
            else
            {
                var result = await Client.AddEmployeeTimestampAsync(_employeeTimestamp);
                if (result == null)
                {
                    MessageBox.Show("Serverfehler: " + Client.LastError_Message);
                    return;
                }

                _employeeTimestamp = result;
            }

            // Closing with true makes ShowDialog in the form return true, so the show functions
            // hand back this stamp.
            RaiseCloseDialog(true);
        }

        /// <summary>
        /// Abbricht komplett die Eingabe.
        /// </summary>
        public void Abort()
        {
            // Closing with false makes the form's show functions return null.
            RaiseCloseDialog(false);
        }
        #endregion Actions
    }
}
