using System.Windows;

namespace WPF_Smart
{
    /// <summary>
    /// Lets the user choose an asset (or a category) from the asset tree; SelectedItem is the
    /// choice when the dialog returns true.
    /// </summary>
    public partial class AssetSelectWindow : Window
    {
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(AssetSelectWindow), new PropertyMetadata(null));

        public AssetSelectWindow()
        {
            InitializeComponent();
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = SelectedItem != null;
        }
    }
}
