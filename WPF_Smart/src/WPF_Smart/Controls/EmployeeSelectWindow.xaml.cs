using System.ComponentModel;
using System.Windows;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Picks the employee a user stands for. SelectedEmployee holds the employee picked, and
    /// stays null when the window is cancelled; JumpToNew tells that a new employee was asked for
    /// instead.
    /// </summary>
    public partial class EmployeeSelectWindow : Window
    {
        public EmployeeSelectWindow()
        {
            InitializeComponent();
            Owner = Model.Instance.MainWindow;
        }

        /// <summary>
        /// The user the employee is picked for; the title names it.
        /// </summary>
        public User CurrentUser
        {
            get { return _currentUser; }
            set
            {
                _currentUser = value;
                if (value != null)
                    Title = Title + ": " + value.LegalNameWithUsername;
            }
        }
        private User _currentUser;

        public Employee SelectedEmployee
        {
            get { return EmployeeListC.viewmodel.SelectedEmployee; }
            set { EmployeeListC.viewmodel.SelectedEmployee = value; }
        }

        public bool JumpToNew { get; private set; }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            JumpToNew = true;
            DialogResult = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (DialogResult != true)
                SelectedEmployee = null;
        }
    }
}
