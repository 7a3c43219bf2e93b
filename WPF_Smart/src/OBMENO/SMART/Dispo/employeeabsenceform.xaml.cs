/*
 * Opens the absence editor as a modal dialog owned by the application's main window and returns
 * the edited absence timespan, or null when the dialog is cancelled. Both static entry points
 * build a window, fill the view model's Employee and AbsenceTimespan, then block in ShowDialog.
 * The view model ends the dialog by raising CloseDialogHandler, which the constructor routes into
 * DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BusinessObjects = ElneRel.SmartDispo.BusinessObjects;

namespace OBMENO.SMART.Dispo
{
    /// <summary>
    /// Interaktionslogik für EmployeeAbsenceForm.xaml
    /// </summary>
    public partial class EmployeeAbsenceForm : Window
    {
        public EmployeeAbsenceForm()
        {
            InitializeComponent();

            // ViewModel reads DataContext, so DataContext must already hold an
            // EmployeeAbsenceModel once InitializeComponent returns; otherwise this subscription
            // throws.
            ViewModel.CloseDialogHandler += ViewModel_CloseDialogHandler;
        }

        void ViewModel_CloseDialogHandler(WPF_Smart.ViewModelBase sender, bool dialogResult)
        {
            // Assigning DialogResult closes the window shown with ShowDialog and makes ShowDialog
            // return this value.
            this.DialogResult = dialogResult;
        }

        protected EmployeeAbsenceModel ViewModel
        {
            get { return this.DataContext as EmployeeAbsenceModel; }
        }

        public static BusinessObjects.EmployeeAbsenceTimespan CreateTimespan(BusinessObjects.Employee emp)
        {
            EmployeeAbsenceForm wnd = new EmployeeAbsenceForm();
            wnd.Owner = Application.Current.MainWindow;
            wnd.ViewModel.Employee = emp;

            // The default span runs from today 00:00 to tomorrow 00:00. With day mode on, the
            // model's setter turns this into a one-day absence whose end day is today.
            DateTime start = DateTime.Now.Date;
            DateTime end = DateTime.Now.Date.AddDays(1);

            wnd.ViewModel.AbsenceTimespan = new BusinessObjects.EmployeeAbsenceTimespan()
            {
                EmployeeID = emp.EmployeeID,
                StartLocal = start,
                EndLocal = end,
            };

            if (wnd.ShowDialog() == true)
            {
                return wnd.ViewModel.AbsenceTimespan;
            }
            else
            {
                return null;
            }
        }

        public static BusinessObjects.EmployeeAbsenceTimespan EditTimespan(BusinessObjects.Employee emp, BusinessObjects.EmployeeAbsenceTimespan ts)
        {
            EmployeeAbsenceForm wnd = new EmployeeAbsenceForm();
            wnd.Owner = Application.Current.MainWindow;
            wnd.ViewModel.Employee = emp;
            wnd.ViewModel.AbsenceTimespan = new BusinessObjects.EmployeeAbsenceTimespan(ts);

            if (wnd.ShowDialog() == true)
            {
                return wnd.ViewModel.AbsenceTimespan;
            }
            else
            {
                return null;
            }
        }

    }
}
