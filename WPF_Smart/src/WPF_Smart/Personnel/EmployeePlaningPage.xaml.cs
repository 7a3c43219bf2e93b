/*
 * Hosts the employee planning timeline tlEmployee, whose rows stand for either an employee or a
 * crew. After data is loaded it restores the saved columns, visible time range and pinned employee
 * IDs from the user configuration, and before shutdown it saves them back. A double click on a bar
 * edits that employee or crew plan. On free row space it starts a new plan for the row's employee
 * or crew at the snapped click time.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using OBMENO.Controls.TimelineControls;
using OBMENO.SMART.Dispo;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Controls;

namespace WPF_Smart.Personnel
{
    /// <summary>
    /// Interaktionslogik für EmployeePlaningPage.xaml
    /// </summary>
    public partial class EmployeePlaningPage : UserControl
    {
        public EmployeePlaningPage()
        {
            InitializeComponent();
            DataModel.Instance.OnDataLoaded += Instance_OnDataLoaded;
            DataModel.Instance.OnBeforeShutdown += Instance_OnBeforeShutdown;
        }

        private void Instance_OnBeforeShutdown()
        {
            ViewModel.UserConfig.DispoConfig.EmployeePlanningConfig.TableColumns = tlEmployee.SaveColumnsState();
            ViewModel.UserConfig.DispoConfig.EmployeePlanningConfig.Minimum = tlEmployee.Minimum;
            ViewModel.UserConfig.DispoConfig.EmployeePlanningConfig.Maximum = tlEmployee.Maximum;

            // Pinned IDs are joined with commas; for example, {3, 7} becomes "3,7", which the load
            // handler splits again.
            ViewModel.UserConfig.DispoConfig.EmployeePlanningConfig.Pinned = string.Join<long>(",", EmployeeRow.PinnedEmployees);
        }

        public DispoViewModel ViewModel
        {
            get
            {
                return DataContext as DispoViewModel;
            }
        }

        private void Instance_OnDataLoaded()
        {
            // A null column string keeps the grid's current columns.
            string columns = ViewModel.UserConfig.DispoConfig.EmployeePlanningConfig.TableColumns;
            if (columns != null)
                tlEmployee.LoadColumnsState(columns);

            // The saved bounds are converted with ToLocalTime before the grid moves to them.
            tlEmployee.MoveGrid(ViewModel.UserConfig.DispoConfig.EmployeePlanningConfig.Minimum.ToLocalTime(), ViewModel.UserConfig.DispoConfig.EmployeePlanningConfig.Maximum.ToLocalTime());

            // A blank value empties the pinned set. Otherwise each comma-separated entry is parsed
            // with long.Parse, which throws on a non-numeric entry.
            if (!string.IsNullOrWhiteSpace(ViewModel.UserConfig.DispoConfig.EmployeePlanningConfig.Pinned))
                EmployeeRow.PinnedEmployees = ViewModel.UserConfig.DispoConfig.EmployeePlanningConfig.Pinned.Split(',').Select(long.Parse).ToHashSet();
            else
                EmployeeRow.PinnedEmployees.Clear();
        }

        /// <summary>
        /// A double click on a bar edits its planning; on the free part of a row it plans the
        /// employee or crew from the time clicked on (snapped as the settings say).
        /// </summary>
        private void tlEmployee_TimelineDoubleClick(object sender, TimelineClickEventArgs e)
        {
            EmployeeRow row = e.Row as EmployeeRow;
            // Clicks on rows that are not an EmployeeRow do nothing.
            if (row == null)
                return;

            if (e.Item != null)
            {
                // The bar's data is checked against both plan types; only a matching type opens a
                // window.
                EmployeeLocationTimespan timespan = e.Item.Data as EmployeeLocationTimespan;
                if (timespan != null)
                    EmployeeLocationTimespanWindow.EditTimespan(timespan, TimeSpan.Zero);
                // A copy, since the window edits the crew's plan in place.
                CrewLocationTimespan crewTimespan = e.Item.Data as CrewLocationTimespan;
                if (crewTimespan != null)
                    CrewLocationTimespanWindow.EditTimespan(new CrewLocationTimespan(crewTimespan), TimeSpan.Zero);
                // A click on a bar never also creates a new plan.
                return;
            }

            // The start is the click time passed through SnapTo.
            DateTime start = SnapTo.Instance.Snapped(e.Time, 0);
            // IsEmployee picks the window. Employee rows plan row.Employee and other rows plan
            // row.Crew, each with the remaining arguments null or TimeSpan.Zero.
            if (row.IsEmployee)
                EmployeeLocationTimespanWindow.CreateTimespan(row.Employee, start, null, TimeSpan.Zero, null, null, null);
            else
                CrewLocationTimespanWindow.CreateTimespan(row.Crew, start, null, TimeSpan.Zero, null);
        }
    }
}
