using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// Personnel: showing an employee on the personnel tab.
    /// </summary>
    public partial class Model
    {
        /// <summary>
        /// Shows the employee selected in the list of current or of archived employees on the
        /// personnel tab.
        /// </summary>
        public void GoToPersonnel(Employee employee)
        {
            if (employee == null || MainWindow == null)
                return;
            if (!MainWindow.OpenTab("PersonnelTabitem"))
                return;
            Personnel.PersonnelViewModel viewModel = MainWindow.PersonnelTab.ViewModel;
            viewModel.ActiveMainTab = employee.IsArchived ? 1 : 0;
            if (employee.IsArchived)
                viewModel.SelectedArchivedEmployee = employee;
            else
                viewModel.SelectedEmployee = employee;
        }
    }
}
