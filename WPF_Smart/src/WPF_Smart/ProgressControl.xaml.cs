using System.Windows;
using WPF_Smart.Controls;

namespace WPF_Smart
{
    /// <summary>
    /// Shows how far an import or column update has come (ImportControlModel.StaticInstance) and
    /// lets the user cancel it.
    /// </summary>
    public partial class ProgressControl : Window
    {
        public ProgressControl()
        {
            DataContext = ImportControlModel.StaticInstance;
            InitializeComponent();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ImportControlModel.StaticInstance.ImportCanceled = true;
            CancelButton.IsEnabled = false;
        }
    }
}
