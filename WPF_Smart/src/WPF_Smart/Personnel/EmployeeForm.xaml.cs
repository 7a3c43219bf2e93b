/*
 * User control for an employee form that forwards its bindable values to an EmployeeFormModel
 * taken from its DataContext. The change callbacks of the EditMode and CurrentEmployee dependency
 * properties write each new value into the view model, and the constructor hands the absence and
 * timestamp grids to that model. The copy handlers act on the absence grid.
 */
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;


namespace WPF_Smart.Personnel
{
    /// <summary>
    /// Interaction logic for EmployeeForm.xaml
    /// </summary>
    public partial class EmployeeForm : UserControl
    {
        /// <summary>
        /// The callback runs when the property value changes and writes it to ViewModel, so it
        /// depends on DataContext already holding an EmployeeFormModel at that point.
        /// </summary>
        public static readonly DependencyProperty EditModeProperty = DependencyProperty.Register(
            "EditMode", typeof(bool), typeof(EmployeeForm), new PropertyMetadata(false, (o, e) =>
            {
                (o as EmployeeForm).ViewModel.EditMode = (bool)e.NewValue;
            }));

        public EmployeeForm()
        {
            InitializeComponent();
            // Runs after InitializeComponent has created the grids; ViewModel is read from
            // DataContext here, so the context must be an EmployeeFormModel by the time the
            // control is constructed.
            ViewModel.AbsenceDataGrid = dgAbsence;
            ViewModel.TimestampDataGrid = dgTimestamps;
        }

        /// <summary>
        /// Returns null whenever DataContext is not an EmployeeFormModel.
        /// </summary>
        public EmployeeFormModel ViewModel => DataContext as EmployeeFormModel;

        public bool EditMode
        {
            get => (bool)GetValue(EditModeProperty);
            set => SetValue(EditModeProperty, value);
        }

        /// <summary>
        /// Like EditModeProperty, its callback pushes the new value into the view model, and any
        /// value that is not an Employee arrives as null.
        /// </summary>
        public static readonly DependencyProperty CurrentEmployeeProperty =
            DependencyProperty.Register("CurrentEmployee", typeof(Employee), typeof(EmployeeForm),
                new PropertyMetadata(null, (o, e) =>
                {
                    (o as EmployeeForm).ViewModel.CurrentEmployee = e.NewValue as Employee;
                }));

        public Employee CurrentEmployee
        {
            get => (Employee)GetValue(CurrentEmployeeProperty);
            set => SetValue(CurrentEmployeeProperty, value);
        }

        /// <summary>
        /// Both copy handlers act only on the absence grid, not on the timestamp grid.
        /// </summary>
        void CopyAllClick(object sender, RoutedEventArgs e)
        {
            dgAbsence.CopyAllCommand.Execute(this);
        }

        private void CopySelectedClick(object sender, RoutedEventArgs e)
        {
            dgAbsence.CopySelectedCommand.Execute(this);
        }
    }
}
