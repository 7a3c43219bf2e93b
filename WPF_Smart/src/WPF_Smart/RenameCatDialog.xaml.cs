/*
 * Modal rename box: the caller seeds the text with setInitialName, shows the window, and reads
 * getNewName when it returned true. Either button sets DialogResult, which closes a window opened
 * with ShowDialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace WPF_Smart
{
    /// <summary>
    /// Interaction logic for RenameCatDialog.xaml
    /// </summary>
    public partial class RenameCatDialog : Window
    {
        public RenameCatDialog()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            RenameTextBox.Focus();
        }

        public void setInitialName(string name)
        {
            RenameTextBox.Text = name;
            // Puts the caret after the last character so typing continues the old name.
            RenameTextBox.CaretIndex = name.Length;
        }

        public string getNewName()
        {
            return RenameTextBox.Text;
        }

        private void RenameCatCancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void RenameCatOKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
