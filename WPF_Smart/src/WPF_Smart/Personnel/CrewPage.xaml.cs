using System.Windows.Controls;

namespace WPF_Smart.Personnel
{
    /// <summary>
    /// The crews: the current and archived ones with the crew form.
    /// </summary>
    public partial class CrewPage : UserControl
    {
        public CrewPage()
        {
            InitializeComponent();
            // The view model searches the rows as the grids show them.
            ViewModel.CrewDataGrid = CrewDataGrid;
            ViewModel.ArchivedCrewDataGrid = ArchivedCrewDataGrid;
        }

        public CrewPageModel ViewModel
        {
            get { return DataContext as CrewPageModel; }
        }
    }
}
