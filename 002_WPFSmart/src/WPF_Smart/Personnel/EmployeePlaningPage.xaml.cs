using ElneRel.SmartDispo.DBLogic;
using OBMENO.SMART.Dispo;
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

        /// <summary>
        /// Saves columns, range and pinned employee IDs, for example {7, 9} becomes "7,9", to be
        /// restored on the next data load.
        /// </summary>
        private void Instance_OnBeforeShutdown()
        {
            ViewModel.UserConfig.DispoConfig.EmployeePlanningConfig.TableColumns = tlEmployee.SaveColumnsState();
            ViewModel.UserConfig.DispoConfig.EmployeePlanningConfig.Minimum = tlEmployee.Minimum;
            ViewModel.UserConfig.DispoConfig.EmployeePlanningConfig.Maximum = tlEmployee.Maximum;

            ViewModel.UserConfig.DispoConfig.EmployeePlanningConfig.Pinned = string.Join<long>(",", EmployeeRow.PinnedEmployees);
        }

        /// <summary>
        /// This is null when DataContext is not a DispoViewModel. The handlers use it unchecked.
        /// </summary>
        public DispoViewModel ViewModel
        {
            get
            {
                return DataContext as DispoViewModel;
            }
        }

        private void Instance_OnDataLoaded()
        {
            string columns = ViewModel.UserConfig.DispoConfig.EmployeePlanningConfig.TableColumns;
            // The columns are restored only if a saved state exists.
            if (columns != null)
                tlEmployee.LoadColumnsState(columns);

            // The stored range is converted with ToLocalTime before MoveGrid.
            tlEmployee.MoveGrid(ViewModel.UserConfig.DispoConfig.EmployeePlanningConfig.Minimum.ToLocalTime(), ViewModel.UserConfig.DispoConfig.EmployeePlanningConfig.Maximum.ToLocalTime());

            // Blank text clears the pinned employees. Otherwise every part must be a valid long,
            // or long.Parse throws.
            if (!string.IsNullOrWhiteSpace(ViewModel.UserConfig.DispoConfig.EmployeePlanningConfig.Pinned))
                EmployeeRow.PinnedEmployees = ViewModel.UserConfig.DispoConfig.EmployeePlanningConfig.Pinned.Split(',').Select(long.Parse).ToHashSet();
            else
                EmployeeRow.PinnedEmployees.Clear();
        }
    }
}
