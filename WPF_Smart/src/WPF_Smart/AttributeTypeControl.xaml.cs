/*
 * Code-behind for a view whose DataContext is an AttributeTypeModel. It hands its data grid to
 * that model, forwards a left double-click to the model's Edit, and routes the two copy menu items
 * to the grid's copy commands.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using WPF_Smart.Controls;
using System.Windows.Threading;

namespace WPF_Smart
{
    /// <summary>
    /// Interaction logic for AttributeTypeControl.xaml
    /// </summary>
    public partial class AttributeTypeControl : UserControl
    {
        public AttributeTypeControl()
        {
            InitializeComponent();
            // ViewModel is read from DataContext, so an AttributeTypeModel must already be the
            // DataContext here; with any other DataContext, ViewModel is null and this line
            // throws.
            ViewModel.AttributeTypeDataGrid = AttributeTypeDataGrid;
        }

        internal AttributeTypeModel ViewModel
        {
            get
            {
                return DataContext as AttributeTypeModel;
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A ClickCount of 2 on the button-down event marks a double-click.
            if (e.ClickCount == 2)
            {
                ViewModel.Edit();
            }
        }

        private void CopyAllClick(object sender, RoutedEventArgs e)
        {
            AttributeTypeDataGrid.CopyAllCommand.Execute(this);
        }

        private void CopySelectedClick(object sender, RoutedEventArgs e)
        {
            AttributeTypeDataGrid.CopySelectedCommand.Execute(this);
        }
    }
}
