/*
 * Save sets DialogResult true and Cancel sets it false, closing the modal dialog; the caller then
 * reads accessLevel, the index chosen in NewAccessCombo.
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
			this.InitializeComponent();
		}

		public int accessLevel
		{
			get
			{
				// This is -1 when no item is selected.
				return this.NewAccessCombo.SelectedIndex;
			}
		}

		private void AddLocationSaveButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		private void AddLocationCancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			this.DialogResult = false;
		}
	}
}
