using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using WWS.Common;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// The list of the current (not archived) employees with a search field, sorted by name.
    /// </summary>
    public partial class EmployeeListControl : UserControl
    {
        public EmployeeListControl()
        {
            viewmodel = new EmployeeListModel();
            DataContext = viewmodel;
            InitializeComponent();
        }

        public EmployeeListModel viewmodel { get; private set; }
    }

    /// <summary>
    /// The employees of the list: those not archived whose name or cost center holds every word
    /// of the search text.
    /// </summary>
    public class EmployeeListModel : PropertyNotifyBase
    {
        private string _searchText;
        private Employee _selectedEmployee;

        public EmployeeListModel()
        {
            Employees = new AsyncFilterCollection<Employee>(DataModel.Instance.EmployeeList, Filter,
                (a, b) => string.Compare(a.FullNameReverse, b.FullNameReverse, System.StringComparison.CurrentCultureIgnoreCase));
        }

        public AsyncFilterCollection<Employee> Employees { get; private set; }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
                Employees.Refresh();
            }
        }

        public Employee SelectedEmployee
        {
            get { return _selectedEmployee; }
            set
            {
                _selectedEmployee = value;
                OnPropertyChanged(nameof(SelectedEmployee));
            }
        }

        private bool Filter(Employee employee)
        {
            return employee != null && !employee.IsArchived
                && Common.SearchCompare(_searchText, employee.FullName + " " + employee.CostCenter);
        }
    }
}
