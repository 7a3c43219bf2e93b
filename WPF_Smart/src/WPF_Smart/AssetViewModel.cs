/*
 * View model behind the asset page, holding the category tree, the filtered archive list and the
 * asset form. The constructor builds the form model and the archive collection over the model's
 * asset list, then rebuilds the tree whenever the model reports a CategoryTree change. Picking a
 * node or an archived asset puts that asset into FormModel.CurrentAsset, except while editing.
 * Edit works on a copy. Save stores it through AppController.DoSaveAsset and reloads the listed
 * instance, and Cancel restores the remembered original. Each command's CanExecute combines the
 * edit mode with the current user's rights, and SetEdit also locks or unlocks the main window
 * while editing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using WPF_Smart.Controls;
using WWS.Common;

namespace WPF_Smart
{
    /// <summary>
    /// View model of the asset page: the category tree with the assets, the archived assets, and
    /// the form of the selected asset with its editing (new, edit, save, cancel, archive, restore,
    /// delete), the categories (new, rename) and the jumps to the asset's other pages.
    /// </summary>
    public class AssetViewModel : ViewModelBase
    {
        /// <summary>
        /// Replaced as a whole on each rebuild, so node objects never survive a CategoryTree
        /// change; anything kept across rebuilds is keyed by ID.
        /// </summary>
        private ObservableCollection<CategoryTreeNode> _nodes;
        /// <summary>
        /// Written by the tree's multi-selection binding; only its first entry is used, through
        /// SelectedNode.
        /// </summary>
        private object[] _selectedNodes;
        private Asset _selectedArchivedAsset;
        private string _archiveSearchText;
        /// <summary>
        /// The asset that was in the form when Edit began; Cancel puts it back in place of the
        /// edited copy.
        /// </summary>
        private Asset _editOriginal;

        /// <summary>
        /// Raised when a node selected from outside (GoToAsset) has to be scrolled into view.
        /// </summary>
        public event Action<CategoryTreeNode> ScrollToSelectedNode;

        /// <summary>
        /// FormModel and ArchivedAssets are created before RebuildTree because it reads
        /// FormModel.CurrentAsset and calls ArchivedAssets.Refresh.
        /// </summary>
        public AssetViewModel()
        {
            FormModel = new AssetFormModel();
            ArchivedAssets = new AsyncFilterCollection<Asset>(AppModel.AssetList, ArchiveFilter);
            // After construction, any CategoryTree change in the model leads to a full rebuild of
            // the tree.
            AppModel.PropertyChanged += AppModel_PropertyChanged;
            RebuildTree();
        }

        private void AppModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only this property name matters; every other model change is ignored here.
            if (e.PropertyName == "CategoryTree")
                RebuildTree();
        }

        #region lists
        public AssetFormModel FormModel { get; private set; }

        public ISmartDataGrid ArchiveListDataGrid { get; set; }

        public ISmartDataGrid EvalListDataGrid { get; set; }

        public ObservableCollection<CategoryTreeNode> Nodes
        {
            get { return _nodes; }
            private set { _nodes = value; OnPropertyChanged("Nodes"); }
        }

        /// <summary>
        /// The tree's selection (bound to XamDataTree.SelectedDataItems). Selecting an asset shows
        /// it in the form; while an asset is edited the selection does not change the form.
        /// </summary>
        public object[] SelectedNodes
        {
            get { return _selectedNodes; }
            set
            {
                _selectedNodes = value;
                OnPropertyChanged("SelectedNodes");
                // SelectedNode reads the field stored just above, so it reflects the new
                // selection.
                var node = SelectedNode;
                // Selecting a category node, or selecting anything while editing, leaves the form
                // as it is.
                if (node != null && node.Asset != null && !FormModel.EditMode)
                    FormModel.CurrentAsset = node.Asset;
            }
        }

        public CategoryTreeNode SelectedNode
        {
            // Null when nothing is selected, the array is empty, or its first item is not a
            // CategoryTreeNode.
            get { return _selectedNodes?.FirstOrDefault() as CategoryTreeNode; }
        }

        public AsyncFilterCollection<Asset> ArchivedAssets { get; private set; }

        public string ArchiveSearchText
        {
            get { return _archiveSearchText; }
            set
            {
                _archiveSearchText = value;
                OnPropertyChanged("ArchiveSearchText");
                // The filter reads _archiveSearchText, so the list is refreshed only after the new
                // text is stored.
                ArchivedAssets.Refresh();
            }
        }

        public Asset SelectedArchivedAsset
        {
            get { return _selectedArchivedAsset; }
            set
            {
                _selectedArchivedAsset = value;
                OnPropertyChanged("SelectedArchivedAsset");
                // Deselecting (null) leaves the form unchanged rather than clearing it.
                if (value != null && !FormModel.EditMode)
                    FormModel.CurrentAsset = value;
            }
        }

        private bool ArchiveFilter(Asset asset)
        {
            // Assets that are not archived never show in this list, whatever the search text.
            if (!asset.IsArchived)
                return false;
            // A blank or whitespace-only search shows every archived asset.
            if (string.IsNullOrWhiteSpace(_archiveSearchText))
                return true;
            // The searched text joins number, name, identifier and type name with spaces;
            // string.Join turns null parts, such as a missing type, into empty strings.
            return Common.SearchCompare(_archiveSearchText, string.Join(" ", asset.ErpID, asset.Name, asset.Identifier, asset.AssetType?.combinedName));
        }

        private void RebuildTree()
        {
            // Taken before the rebuild, since the form's asset may be a stale instance afterwards.
            long? shown = FormModel.CurrentAsset?.AssetID;
            // The rebuilt tree keeps the categories open that were open.
            var expanded = new HashSet<long>(CategoryTreeNode.All(Nodes).Where(n => n.Category != null && n.IsExpanded).Select(n => n.Category.CategoryID));
            // NodeMoved is handed to every node so a drag between categories is stored through it.
            Nodes = CategoryTreeNode.Build(AppModel.CategoryTree, null, NodeMoved);
            foreach (var node in CategoryTreeNode.All(Nodes).Where(n => n.Category != null && expanded.Contains(n.Category.CategoryID)))
                node.IsExpanded = true;
            // Refreshed here as well, since the change that triggered the rebuild may have
            // archived or restored assets.
            ArchivedAssets.Refresh();
            // The form keeps showing the asset as it now stands in the lists.
            if (shown.HasValue && !FormModel.EditMode)
                FormModel.CurrentAsset = AppModel.GetAsset(shown.Value);
        }

        /// <summary>
        /// Selects the asset in the tree and scrolls to it; an archived asset is selected in the
        /// archive list.
        /// </summary>
        public void ShowAsset(Asset asset)
        {
            if (asset == null)
                return;
            // An asset not found in the tree is taken to be archived and selected in the archive
            // list instead.
            var node = CategoryTreeNode.FindAsset(Nodes, asset.AssetID);
            if (node == null)
            {
                // Going through the SelectedArchivedAsset setter also shows the asset in the form,
                // unless editing.
                SelectedArchivedAsset = AppModel.GetAsset(asset.AssetID);
                return;
            }
            // Every ancestor category is opened so the node is visible before it is selected and
            // scrolled to.
            for (var parent = node.Parent; parent != null; parent = parent.Parent)
                parent.IsExpanded = true;
            // The SelectedNodes setter then shows the asset in the form, unless editing.
            SelectedNodes = new object[] { node };
            // The page's handler scrolls the tree; the event has no effect until the page has
            // subscribed on load.
            ScrollToSelectedNode?.Invoke(node);
        }
        #endregion

        #region rights
        public bool CanUpdateAssets()
        {
            // Without loaded rights the user is treated as having none.
            return AppModel.CurrentUserRights != null && AppModel.CurrentUserRights.CanWriteAsset;
        }

        public bool CanUpdateCategory()
        {
            return AppModel.CurrentUserRights != null && AppModel.CurrentUserRights.CanWriteCategory;
        }
        #endregion

        #region tree
        /// <summary>
        /// Stores an asset or category that was dragged into another category.
        /// </summary>
        private void NodeMoved(CategoryTreeNode node)
        {
            // A moved asset is saved through AppController. A moved category goes to the server,
            // where a null result counts as failure and shows the server's last error.
            if (node.Asset != null)
                AppController.DoSaveAsset(node.Asset, false);
            else if (node.Category != null && Client.UpdateCategory(node.Category) == null)
                MessageBox.Show(Client.LastError_Message, GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// The category that new assets and categories go into: the selected category, or the
        /// category of the selected asset; null for the top level.
        /// </summary>
        private long? TargetCategoryID
        {
            get
            {
                var node = SelectedNode;
                if (node == null)
                    return null;
                // The asset's own CategoryID, so new items land beside the selected asset; a null
                // ID means the top level.
                if (node.Asset != null)
                    return node.Asset.CategoryID;
                return node.Category.CategoryID;
            }
        }

        public ICommand NewCategoryCommand
        {
            // A new RelayCommand is built on every read of the property; CanExecute needs the
            // create right for categories.
            get { return new RelayCommand(param => NewCategory(), param => AppModel.CurrentUserRights != null && AppModel.CurrentUserRights.CanCreateCategory); }
        }

        private void NewCategory()
        {
            var window = new NewCatWindow { Owner = AppModel.MainWindow };
            if (window.ShowDialog() != true)
                return;
            // The parent is taken from the selection as it stands when the dialog closes with OK.
            var category = new Category { Name = window.catName, ParentID = TargetCategoryID };
            // Nothing is added to the tree here; it only shows the new category once a
            // CategoryTree change rebuilds it.
            if (Client.CreateCategory(category) == null)
                MessageBox.Show(Client.LastError_Message, GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public ICommand RenameCategoryCommand
        {
            // Enabled only for category nodes, never for asset nodes.
            get { return new RelayCommand(param => RenameCategory(), param => SelectedNode != null && SelectedNode.Asset == null && CanUpdateCategory()); }
        }

        private void RenameCategory()
        {
            Category category = SelectedNode.Category;
            var window = new RenameCatDialog { Owner = AppModel.MainWindow };
            window.setInitialName(category.Name);
            // A cancelled dialog or a blank name changes nothing.
            if (window.ShowDialog() != true || string.IsNullOrWhiteSpace(window.getNewName()))
                return;
            var changed = category.SimpleClone();
            // The new name is trimmed, so surrounding spaces are never stored.
            changed.Name = window.getNewName().Trim();
            if (Client.UpdateCategory(changed) == null)
                MessageBox.Show(Client.LastError_Message, GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
        #endregion

        #region asset editing
        public ICommand NewAssetCommand
        {
            get { return new RelayCommand(param => NewAsset(), param => !FormModel.EditMode && AppModel.CurrentUserRights != null && AppModel.CurrentUserRights.CanCreateAsset); }
        }

        /// <summary>
        /// Asks for the new asset's data in NewAssetWindow and stores it in the selected category,
        /// with a QR tracker and the service plan of its type when the window asks for them.
        /// </summary>
        private void NewAsset()
        {
            // CatID starts as the target category, but the asset takes whatever CatID the window
            // ends with.
            var window = new NewAssetWindow { Owner = AppModel.MainWindow, CatID = TargetCategoryID };
            if (window.ShowDialog() != true)
                return;
            var asset = new Asset
            {
                Name = window.assetName,
                ErpID = window.assetERP,
                Identifier = window.AssetSerial,
                Amount = window.assetAmount,
                AssetTypeID = window.assetType?.AssetTypeID,
                CategoryID = window.CatID,
                Location = window.LocationBox.SelectedLocation,
                DefaultLocation = window.LocationBox2.SelectedLocation,
                RentalEquipment = window.IsRental
            };
            // Rental dates are set only for rental equipment; otherwise they stay unset.
            if (window.IsRental)
            {
                asset.RentalPeriodStartLocal = window.FromPicker.SelectedDate;
                asset.RentalPeriodEndLocal = window.ToPicker.SelectedDate;
            }
            // A null result means the save failed, and the QR and service plan steps are skipped.
            Asset stored = AppController.DoSaveAsset(asset, false);
            if (stored == null)
                return;
            if (window.CheckQR.IsChecked == true)
            {
                // The QR type is found by the key "qr". Its tracker uses the stored asset's ErpID
                // as its identifier, and a missing type or a failed creation skips connecting.
                TrackerType qr = DataModel.GetTrackerType("qr");
                Tracker tracker = qr == null ? null : Client.CreateTracker(new Tracker { TrackerIdentifier = stored.ErpID, Name = stored.Name, TrackerTypeID = qr.TrackerTypeID });
                if (tracker != null)
                    AppController.ConnectTracker(tracker, stored, null);
            }
            // The second argument of FillServicePlan is false, as in the other calls here.
            if (window.CheckService.IsChecked == true)
                AppController.FillServicePlan(stored, false);
            // The new asset is in the lists and the tree once the posted changes are in.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(() => AppController.GoToAsset(AppModel.GetAsset(stored.AssetID) ?? stored)));
        }

        /// <summary>
        /// Enabled only when an asset is shown, nothing is being edited, and the user may write
        /// assets.
        /// </summary>
        public ICommand EditCommand
        {
            get { return new RelayCommand(param => Edit(), param => FormModel.CurrentAsset != null && !FormModel.EditMode && CanUpdateAssets()); }
        }

        /// <summary>
        /// Edits a copy of the shown asset, so Cancel leaves the listed asset as it was.
        /// </summary>
        public void Edit()
        {
            // The original is remembered before the form switches to the copy.
            _editOriginal = FormModel.CurrentAsset;
            FormModel.CurrentAsset = new Asset(_editOriginal);
            // Edit mode from here on keeps selections from replacing the copy in the form.
            SetEdit(true);
        }

        public ICommand SaveCommand
        {
            // Saving also needs a valid name and a serial that is empty or unique, as the form
            // model reports.
            get { return new RelayCommand(param => Save(), param => FormModel.EditMode && FormModel.AssetNameValid && FormModel.UniqueOrEmptySerial); }
        }

        private void Save()
        {
            // On failure the form stays in edit mode with the copy, so the user can correct it.
            Asset stored = AppController.DoSaveAsset(FormModel.CurrentAsset, false);
            if (stored == null)
                return;
            SetEdit(false);
            // After a save the form shows the model's instance for the ID, falling back to the
            // stored object.
            FormModel.CurrentAsset = AppModel.GetAsset(stored.AssetID) ?? stored;
        }

        public ICommand CancelCommand
        {
            get { return new RelayCommand(param => Cancel(), param => FormModel.EditMode); }
        }

        private void Cancel()
        {
            SetEdit(false);
            // The edited copy is dropped; the remembered original returns to the form unchanged.
            FormModel.CurrentAsset = _editOriginal;
        }

        private void SetEdit(bool edit)
        {
            FormModel.EditMode = edit;
            // The main window may not be set; edit true disables its main UI and false enables it
            // again.
            AppModel.MainWindow?.DisableMainUI(edit);
        }

        public ICommand ArchiveCommand
        {
            // Archiving acts on the form's asset and is offered only when it is not archived yet.
            get { return new RelayCommand(param => SetStatus(FormModel.CurrentAsset, StatusValues.svArchive), param => FormModel.CurrentAsset != null && !FormModel.CurrentAsset.IsArchived && !FormModel.EditMode && CanUpdateAssets()); }
        }

        public ICommand RevitaliseCommand
        {
            // Restoring acts on the archive list's selection, not on the form's asset.
            get { return new RelayCommand(param => SetStatus(SelectedArchivedAsset, StatusValues.svNormal), param => SelectedArchivedAsset != null && !FormModel.EditMode && CanUpdateAssets()); }
        }

        /// <summary>
        /// Archives an asset (it leaves the tree for the archive list) or brings it back.
        /// </summary>
        private void SetStatus(Asset asset, StatusValues status)
        {
            // The save gets a new Asset built from the given one, with only the status changed.
            var changed = new Asset(asset) { StatusEnum = status };
            Asset stored = AppController.DoSaveAsset(changed, false);
            if (stored != null)
                FormModel.CurrentAsset = AppModel.GetAsset(stored.AssetID) ?? stored;
        }

        public ICommand DeleteCommand
        {
            get { return new RelayCommand(param => Delete(), param => SelectedArchivedAsset != null && !FormModel.EditMode && AppModel.CurrentUserRights != null && AppModel.CurrentUserRights.CanDeleteAsset); }
        }

        /// <summary>
        /// Deletes an archived asset for good, after asking.
        /// </summary>
        private void Delete()
        {
            Asset asset = SelectedArchivedAsset;
            // The question shows the asset's ErpID and name; any answer but Yes stops the
            // deletion.
            if (MessageBox.Show(string.Format(GetSR("AssetLoeschenFrage"), asset.ErpID, asset.Name), GetSR("Rueckfrage"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            // False means the server refused; the error is shown and both selections stay.
            if (!Client.DeleteAsset(asset))
            {
                MessageBox.Show(Client.LastError_Message, GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Both the archive selection and the form are cleared, since the asset no longer
            // exists.
            SelectedArchivedAsset = null;
            FormModel.CurrentAsset = null;
        }

        public ICommand AssignTypeCommand
        {
            // Only an asset selected in the tree qualifies; the archive list's selection does not.
            get { return new RelayCommand(param => AssignType(), param => SelectedNode?.Asset != null && !FormModel.EditMode && CanUpdateAssets()); }
        }

        /// <summary>
        /// Gives the selected asset the type chosen in TypeSelectionWindow.
        /// </summary>
        private void AssignType()
        {
            var window = new TypeSelectionWindow { Owner = AppModel.MainWindow };
            // A cancelled window or one with no type chosen changes nothing.
            if (window.ShowDialog() != true || window.AssetType == null)
                return;
            // The type is applied to a new Asset built from the tree node's asset, and only the
            // type ID changes.
            var changed = new Asset(SelectedNode.Asset) { AssetTypeID = window.AssetType.AssetTypeID };
            Asset stored = AppController.DoSaveAsset(changed, false);
            if (stored != null)
                FormModel.CurrentAsset = AppModel.GetAsset(stored.AssetID) ?? stored;
        }
        #endregion

        #region import and column update
        public ICommand ImportCommand
        {
            get { return new RelayCommand(param => Import(), param => !FormModel.EditMode && AppModel.CurrentUserRights != null && AppModel.CurrentUserRights.CanCreateAsset); }
        }

        /// <summary>
        /// Imports assets from a CSV or Excel file chosen by the user (ImportDialog).
        /// </summary>
        private void Import()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Title = GetSR("fileDialogTitle"), Filter = GetSR("fileDialogFilter") };
            if (dialog.ShowDialog() != true)
                return;
            var importDialog = new ImportDialog { Owner = AppModel.MainWindow };
            // The file name goes to the shared import model before FileNameChanged, which the
            // import dialog evaluates; ShowDialog follows only when that call returns true.
            ImportControlModel.StaticInstance.ImportFileName = dialog.FileName;
            if (importDialog.FileNameChanged())
                importDialog.ShowDialog();
        }

        public ICommand ColumnUpdateCommand
        {
            get { return new RelayCommand(param => ColumnUpdate(), param => !FormModel.EditMode && CanUpdateAssets()); }
        }

        /// <summary>
        /// Sets one field of many assets from a file's column, the assets found by their
        /// inventory number in another column (ColumnUpdateWindow).
        /// </summary>
        private void ColumnUpdate()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Title = GetSR("fileDialogTitle"), Filter = GetSR("fileDialogFilter") };
            if (dialog.ShowDialog() != true)
                return;
            var window = new ColumnUpdateWindow { Owner = AppModel.MainWindow };
            // Same order as the import: the shared model gets the file name before the window
            // evaluates it.
            ImportControlModel.StaticInstance.ImportFileName = dialog.FileName;
            if (window.FileNameChanged())
                window.ShowDialog();
        }
        #endregion

        #region jumps
        /// <summary>
        /// Shows the asset's QR tracker on the tracker page.
        /// </summary>
        public ICommand GoToQRCommand
        {
            // HasAssignedQRTracker is checked here, so GoToQR only runs when the asset has an
            // assigned QR tracker to select.
            get { return new RelayCommand(param => GoToQR(), param => FormModel.CurrentAsset != null && FormModel.CurrentAsset.HasAssignedQRTracker && !FormModel.EditMode); }
        }

        private void GoToQR()
        {
            // The tracker is selected only when OpenTab reports the tab opened; the first assigned
            // QR tracker is used.
            if (AppModel.MainWindow.OpenTab("TrackerTabTab"))
                AppModel.MainWindow.trackerTab.ViewModel.SelectedTracker = FormModel.CurrentAsset.AssignedQRTrackers.First();
        }

        public ICommand ShowOnMapCommand
        {
            // Passes the form's asset to AppModel.GoToTracking, which opens the tracking tab and
            // sets it as that tab's active asset.
            get { return new RelayCommand(param => AppModel.GoToTracking(FormModel.CurrentAsset), param => FormModel.CurrentAsset != null && !FormModel.EditMode); }
        }

        public ICommand ShowServicesCommand
        {
            get { return new RelayCommand(param => AppController.GoToServices(FormModel.CurrentAsset), param => FormModel.CurrentAsset != null && !FormModel.EditMode); }
        }
        #endregion
    }
}
