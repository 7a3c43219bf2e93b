/*
 * Code-behind for a category tree page whose view model is taken from DataContext. Once loaded, it
 * passes two grids to the view model and subscribes to its request to scroll a category node into
 * view. The tree's drag handlers cancel a drag that lacks update rights and flag drops onto asset
 * nodes.
 */
using System.Windows;
using System.Windows.Controls;
using WPF_Smart.Controls;
using Infragistics.Controls.Menus;
using ElneRel.SmartDispo.Client;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    public partial class AssetPage : UserControl
    {
        public AssetPage()
        {
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(AssetPage_Loaded);
        }

        private void AssetPage_Loaded(object sender, RoutedEventArgs e)
        {
            // ViewModel casts DataContext with as, so it is null whenever DataContext is not an
            // AssetViewModel.
            ViewModel.ArchiveListDataGrid = this.ArchiveDataGrid;
            ViewModel.EvalListDataGrid = tableEvalPage.ViewModel.Table;
            ViewModel.ScrollToSelectedNode += ViewModel_ScrollToSelectedNode;
        }

        /// <summary>
        /// Überwacht den Baum der Kategoriesicht sodass der aktive Knoten immer im sichtbaren Bereich liegt.
        /// </summary>
        private void ViewModel_ScrollToSelectedNode(CategoryTreeNode node)
        {
            var nodes = dtCategory.GetNodesFromItems(new object[] { node }, true);

            // Only the first matching tree node is scrolled to. A null or empty result does
            // nothing.
            if (nodes != null && nodes.Length > 0)
            {
                dtCategory.ScrollNodeIntoView(nodes[0]);
            }
        }

        public AssetViewModel ViewModel
        {
            get { return this.DataContext as AssetViewModel; }
        }

        private void dtCategory_NodeDraggingStart(object sender, Infragistics.DragDrop.DragDropStartEventArgs e)
        {
            // Both rights are required, so if either check fails the drag is cancelled before it
            // starts.
            if (!ViewModel.CanUpdateAssets() || !ViewModel.CanUpdateCategory())
            {
                e.Cancel = true;
            }
        }

        private void dtCategory_NodeDragDrop(object sender, TreeDropEventArgs e)
        {
            if (e.DragDropEventArgs.DropTarget is XamDataTreeNodeControl)
            {
                var node = (e.DragDropEventArgs.DropTarget as XamDataTreeNodeControl).Node.Data as CategoryTreeNode;
                if (node != null)
                {
                    // Handled becomes true only when the target node carries an Asset. Targets
                    // that are not node controls, or nodes whose data is not a CategoryTreeNode,
                    // leave Handled unchanged.
                    e.Handled = node.Asset != null;
                }
            }
        }

        private void dtCategory_NodeDragEnd(object sender, Infragistics.DragDrop.DragDropEventArgs e)
        {
        }

    }
}
