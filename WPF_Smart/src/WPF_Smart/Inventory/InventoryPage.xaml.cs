using System.Windows;
using System.Windows.Controls;
using WPF_Smart.Controls;

namespace WPF_Smart.Inventory
{
    /// <summary>
    /// Interaction logic for InventoryPage.xaml
    /// </summary>
    public partial class InventoryPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Hands the grids to the model only when the DataContext is the InventoryModel declared
        /// in the page XAML; it is set by InitializeComponent, so this must run after it.
        /// </summary>
        public InventoryPage()
        {
            InitializeComponent();

            
            if(DataContext is InventoryModel model)
            {
                model.InventoryDataGrid = InventoryDataGrid;
                model.ClosedInventoryDataGrid = ClosedInventoryDataGrid;
                model.InventoryItemsDataGrid = inventoryForm.InventoryItemsDataGrid;
            }

        }


        /// <summary>
        /// The inventories are fetched when the page is first shown.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is InventoryModel model)
                model.LoadedCommand.Execute(null);
        }

        /// <summary>
        /// Copies every row of the upper grid only; the closed-items grid has no copy menu.
        /// </summary>
        private void CopyAllClick(object sender, RoutedEventArgs e)
        {
            InventoryDataGrid.CopyAllCommand.Execute(this);
        }

        private void CopySelectedClick(object sender, RoutedEventArgs e)
        {
            InventoryDataGrid.CopySelectedCommand.Execute(this);
        }

    }
}
