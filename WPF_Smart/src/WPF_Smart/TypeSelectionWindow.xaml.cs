/*
 * Lets the user pick an asset type in a dialog: on load it refreshes the embedded typeselection
 * control, Select copies that control's SelectedType into AssetType and closes with a true result,
 * and Cancel closes with false.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// Interaction logic for TypeSelectionWindow.xaml
    /// </summary>
    public partial class TypeSelectionWindow
    {
        /// <summary>
        /// Starts as null, so AssetType stays null unless the user presses Select.
        /// </summary>
        public static readonly DependencyProperty AssetTypeProperty =
            DependencyProperty.Register("AssetType", typeof (AssetType), typeof (TypeSelectionWindow),
                new PropertyMetadata(null));

        public TypeSelectionWindow()
        {
            InitializeComponent();
        }
        
        public AssetType AssetType
        {
            get { return (AssetType) GetValue(AssetTypeProperty); }
            set { SetValue(AssetTypeProperty, value); }
        }
        
        private void SelectTypeButton_Click(object sender, RoutedEventArgs e)
        {
            // Set before DialogResult, because setting DialogResult closes a dialog shown with
            // ShowDialog.
            AssetType = typeselection.SelectedType;
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshList();
        }

        public void RefreshList()
        {
            typeselection.RefreshList();
        }
    }
}
