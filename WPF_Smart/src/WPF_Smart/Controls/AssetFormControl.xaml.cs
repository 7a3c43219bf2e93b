using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// The form of one asset on the asset page; its DataContext is the page's AssetFormModel. The
    /// tracking list and the history of the form hand their view models to it, and the documents
    /// tab shows the asset's documents in their folders (DocumentsTreeModel).
    /// </summary>
    public partial class AssetFormControl : UserControl
    {
        private readonly DocumentsTreeModel documents = new DocumentsTreeModel();

        public AssetFormControl()
        {
            InitializeComponent();
            DocumentsGrid.DataContext = documents;
            DataContextChanged += AssetFormControl_DataContextChanged;
        }

        private AssetFormModel ViewModel
        {
            get { return DataContext as AssetFormModel; }
        }

        private void AssetFormControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var old = e.OldValue as AssetFormModel;
            if (old != null)
                old.PropertyChanged -= ViewModel_PropertyChanged;
            if (ViewModel == null)
                return;
            ViewModel.TimestampListModel = TimestampList.ViewModel;
            ViewModel.AssetMapModel = AssetMap.ViewModel;
            documents.ProfilePhotoChanged = ViewModel.ProfilePhotoChangedCommand;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            ShowDocuments();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentAsset" || e.PropertyName == "EditMode")
                ShowDocuments();
        }

        private void ShowDocuments()
        {
            var asset = ViewModel.CurrentAsset;
            documents.IsWritable = ViewModel.EditMode;
            documents.Entity = asset;
            documents.Documents = asset?.Documents;
        }

        /// <summary>
        /// A category chosen (double click) while editing becomes the asset's category.
        /// </summary>
        private void CatSelect_CatSelected(object sender, CatSelectionMadeEventArgs e)
        {
            if (ViewModel == null || !ViewModel.EditMode || ViewModel.CurrentAsset == null || e.cat == null)
                return;
            ViewModel.CurrentAsset.CategoryID = e.cat.CategoryID;
            BindingOperations.GetBindingExpression(CategoryPathText, TextBlock.TextProperty)?.UpdateTarget();
        }

        private async void FolderTree_Drop(object sender, DragEventArgs e)
        {
            var target = FolderTree.SelectedItem as FolderTreeNode;
            if (target == null || !documents.IsWritable)
                return;
            e.Handled = true;
            await documents.DropFiles(e, target);
        }

        /// <summary>
        /// The name box of a folder in name-edit mode takes the focus; leaving it ends the mode.
        /// </summary>
        private void FolderName_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                ((TextBox)sender).Focus();
        }

        private void FolderName_LostFocus(object sender, RoutedEventArgs e)
        {
            documents.IsInNameEditMode = false;
        }
    }
}
