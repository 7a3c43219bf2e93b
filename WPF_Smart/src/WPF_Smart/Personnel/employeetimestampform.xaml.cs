/*
 * Code-behind of the time stamp dialog. Its view model is taken from the DataContext. The two
 * static show functions fill the view model, show the form modally over the main window, and
 * return the saved stamp or null. The view model's close request sets DialogResult, which ends
 * ShowDialog.
 */
using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Windows;

namespace WPF_Smart.Personnel
{
    public partial class EmployeeTimestampForm
    {
        public EmployeeTimestampForm()
        {
            InitializeComponent();
            // ViewModel is dereferenced here, so the DataContext must already be an
            // EmployeeTimestampModel once InitializeComponent has run.
            ViewModel.CloseDialogHandler += new CloseDialogHandler(ViewModel_CloseDialogHandler);
        }        

        void ViewModel_CloseDialogHandler(ViewModelBase sender, bool dialogResult)
        {
            // Setting DialogResult on a modal window closes it and becomes the return value of
            // ShowDialog.
            DialogResult = dialogResult;
        }

        protected EmployeeTimestampModel ViewModel => DataContext as EmployeeTimestampModel;

        #region SHOW FUNCTIONS
        public static EmployeeTimestamp CreateTimestamp(Employee emp)
        {
            var dialog = new EmployeeTimestampForm();
            dialog.Owner = Model.Instance.MainWindow;

            dialog.ViewModel.Employee = emp;
            // Only the employee link and the current local time are filled in; the ID is not set,
            // and SaveTimestamp checks it to choose between add and update.
            dialog.ViewModel.EmployeeTimestamp = new EmployeeTimestamp()
            {
                EmployeeID = emp.EmployeeID,
                TimestampLocal = DateTime.Now
            };

            if (dialog.ShowDialog() == true)
            {
                return dialog.ViewModel.EmployeeTimestamp;
            }
            else
            {
                return null;
            }
        }

        public static EmployeeTimestamp EditTimestamp(Employee emp, EmployeeTimestamp ts)
        {
            var dialog = new EmployeeTimestampForm();
            dialog.Owner = Model.Instance.MainWindow;

            dialog.ViewModel.Employee = emp;
            // Edits go to a new object built from ts; on success the caller gets the server's
            // version, and on abort it gets null.
            dialog.ViewModel.EmployeeTimestamp = new EmployeeTimestamp(ts);

            if (dialog.ShowDialog() == true)
            {
                return dialog.ViewModel.EmployeeTimestamp;
            }
            else
            {
                return null;
            }
        }
        #endregion SHOW FUNCTIONS
    }
}
