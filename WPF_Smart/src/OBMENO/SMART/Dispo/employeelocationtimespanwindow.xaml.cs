/*
 * Opens the location assignment editor as a modal dialog owned by the main window and returns the
 * edited EmployeeLocationTimespan, or null on cancel. The static methods fill the view model's
 * employee, snap step and timespan before ShowDialog. The view model closes the dialog through
 * CloseDialogHandler, which is wired to DialogResult.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BusinessObjects = ElneRel.SmartDispo.BusinessObjects;

namespace OBMENO.SMART.Dispo
{
    /// <summary>
    /// Interaktionslogik für EmployeeLocationTimespanWindow.xaml
    /// </summary>
    public partial class EmployeeLocationTimespanWindow : Window
    {
        public EmployeeLocationTimespanWindow()
        {
            InitializeComponent();

            // ViewModel reads DataContext, so DataContext must hold an EmployeeLocationModel once
            // InitializeComponent returns.
            this.ViewModel.CloseDialogHandler += ViewModel_CloseDialogHandler;
        }

        void ViewModel_CloseDialogHandler(WPF_Smart.ViewModelBase sender, bool dialogResult)
        {
            this.DialogResult = dialogResult;
        }

        protected EmployeeLocationModel ViewModel
        {
            get { return this.DataContext as EmployeeLocationModel; }
        }


        public static BusinessObjects.EmployeeLocationTimespan CreateTimespan(BusinessObjects.Employee emp, 
            DateTime startLocal, DateTime? endLocal,
            TimeSpan snapTo, BusinessObjects.Location selectLocation, BusinessObjects.Crew selectCrew, BusinessObjects.WorkTimeShift workShift)
        {
            EmployeeLocationTimespanWindow wnd = new EmployeeLocationTimespanWindow();
            wnd.Owner = Application.Current.MainWindow;

            wnd.ViewModel.Employee = emp;
            wnd.ViewModel.SnapTo = snapTo;

            // DefaultLength is divided by 60 and used as hours, so it is read as minutes, and the
            // default end is at least one snap step after the start. Example: 90 with a 15-minute
            // step gives 1.5 hours, so a start of 08:00 ends at 09:30. Example: 30 with a 2-hour
            // step gives 2 hours.
            double length = wnd.ViewModel.UserConfig.DispoConfig.DefaultLength;

            wnd.ViewModel.LocationTimespan = new BusinessObjects.EmployeeLocationTimespan()
            {
                EmployeeID = emp.EmployeeID,
                StartLocal = startLocal,
                EndLocal = endLocal != null ? endLocal.Value : startLocal.AddHours(Math.Max(length / 60, snapTo.TotalHours)),
                Location = selectLocation,
                Crew = selectCrew,
                WorkTimeShift = workShift
            };

            if (wnd.ShowDialog() == true)
            {
                return wnd.ViewModel.LocationTimespan;
            }
            else
            {
                return null;
            }
        }

        public static BusinessObjects.EmployeeLocationTimespan EditTimespan(
            BusinessObjects.EmployeeLocationTimespan ts, 
            TimeSpan snapTo)
        {
            EmployeeLocationTimespanWindow wnd = new EmployeeLocationTimespanWindow();
            wnd.Owner = Application.Current.MainWindow;

            // When editing, the employee comes from the timespan itself rather than from a
            // separate argument.
            wnd.ViewModel.Employee = ts.Employee;
            wnd.ViewModel.SnapTo = snapTo;
            wnd.ViewModel.LocationTimespan = new BusinessObjects.EmployeeLocationTimespan(ts);

            if (wnd.ShowDialog() == true)
            {
                return wnd.ViewModel.LocationTimespan;
            }
            else
            {
                return null;
            }
        }

    }
}
