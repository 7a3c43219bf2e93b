/*
 * Code-behind for a modal dialog that picks an access level: Save or Cancel sets DialogResult,
 * which closes a window opened with ShowDialog, and the caller then reads accessLevel.
 */
namespace WPF_Smart
{
    /// <summary>
    /// Interaction logic for AddLocationRightWindow.xaml
    /// </summary>
    public partial class AddLocationRightWindow
    {
        public AddLocationRightWindow()
        {
            InitializeComponent();
        }

		public int accessLevel
		{
			get
			{
                // The zero-based position of the chosen item, or -1 when nothing is selected.
                return NewAccessCombo.SelectedIndex;
            }
        }

        private void AddLocationSaveButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void AddLocationCancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
