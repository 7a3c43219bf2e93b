using System.Windows.Controls;

namespace WPF_Smart.Personnel
{
    /// <summary>
    /// The personnel screen: the current and archived employees with the employee form, the crews,
    /// the work time shifts and the value lists.
    /// </summary>
    public partial class PersonnelPage : UserControl
    {
        public PersonnelPage()
        {
            InitializeComponent();
            // The view model searches the rows as the grids show them.
            ViewModel.EmployeeDataGrid = EmployeeDataGrid;
            ViewModel.ArchivedEmployeeDataGrid = ArchivedEmployeeDataGrid;
        }

        public PersonnelViewModel ViewModel
        {
            get { return DataContext as PersonnelViewModel; }
        }
    }
}
