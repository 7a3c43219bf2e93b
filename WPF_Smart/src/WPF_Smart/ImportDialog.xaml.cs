/*
 * Lets the user pick a CSV or Excel file, map each asset field and each asset or asset-type
 * attribute to one of the file's columns, and import the rows on a background worker. The
 * constructor binds the window to the shared ImportControlModel.StaticInstance. FileNameChanged
 * reads the file through importcontrol and then builds the attribute combos and preselects every
 * combo by name, or defers that work to Window_Loaded if the window is not loaded yet. Selection
 * handlers re-run CheckBorders to show warning borders and enable the import button.
 * ImportButton_Click turns each combo choice into a column index, blocks Model.Instance.DataCache
 * and starts a worker that calls viewmodel.import; the completion handler reports the result and
 * unblocks the cache.
 */
namespace WPF_Smart {
    using ElneRel.SmartDispo.BusinessObjects;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using WPF_Smart.Controls;

    /// <summary>
    /// Interaction logic for ImportDialog.xaml
    /// </summary>
    public partial class ImportDialog : Window {
        /// <summary>
        /// Progress window opened by ImportButton_Click and kept here so Worker_RunWorkerCompleted
        /// can close it.
        /// </summary>
        private ProgressControl progresscontrol;
        /// <summary>
        /// Backing field for Erpok; only ComboERP_SelectionChanged sets it through the property.
        /// </summary>
        private bool erpok;
        /// <summary>
        /// Backing field for QRok; only ComboQR_SelectionChanged sets it through the property.
        /// </summary>
        private bool qrok;
        /// <summary>
        /// Looked up in the window resources on every access, so it only works once
        /// InitializeComponent has loaded the XAML resources; the constructor sets Parent after
        /// that call for this reason.
        /// </summary>
        protected ImportDialogViewModel viewmodel
        {
            get { return (ImportDialogViewModel)Resources["viewmodel"]; }
        }
        /// <summary>
        /// Set to true by Window_Loaded; until then FileNameChanged only records that the combos
        /// still have to be built.
        /// </summary>
        private bool finishedLoading = false;
        /// <summary>
        /// True when a file was read before the window finished loading, telling Window_Loaded to
        /// build and match the combos.
        /// </summary>
        private bool needsGUIUpdates = false;

        public ImportDialog() {
            // Set before InitializeComponent so the XAML bindings resolve against the shared model
            // as soon as the elements are created.
            DataContext = ImportControlModel.StaticInstance;

            this.InitializeComponent();
            viewmodel.Parent = this;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Leaves the column-name collection existing and empty; clearing instead of replacing
            // keeps the same ObservableCollection instance that combos use as ItemsSource.
            if (ImportControlModel.StaticInstance.ImportColumnNames == null)
                ImportControlModel.StaticInstance.ImportColumnNames = new System.Collections.ObjectModel.ObservableCollection<String>();
            else {
                ImportControlModel.StaticInstance.ImportColumnNames.Clear();
            }
        }

        /// <summary>
        /// Returns false when no file name is set, the file does not exist, or the CSV or Excel
        /// reader reports failure, and true otherwise. After a successful read it rebuilds the
        /// attribute combos and re-matches every fixed combo, so any manual mapping the user made
        /// is replaced by the name-based guess.
        /// </summary>
        public bool FileNameChanged() {
            if (ImportControlModel.StaticInstance.ImportFileName == null)
                return false;

            string extension = "";
            // "auto" is passed to the CSV reader unless the selected encoding item carries a
            // string Tag.
            string encoding = "auto";
            if (EncodingCombo.SelectedItem != null) {
                ComboBoxItem item = (ComboBoxItem)EncodingCombo.SelectedItem;
                if (item.Tag != null)
                    encoding = (string)item.Tag;
            }

            viewmodel.getTree();
            // The FileInfo constructor can throw for a malformed path; the exception is swallowed
            // and extension stays empty, so neither reader runs.
            try {
                FileInfo fi = new FileInfo(ImportControlModel.StaticInstance.ImportFileName);
                if (fi.Exists == false) return false;
                extension = fi.Extension.ToLower();
            }
            catch {
            }

            switch (extension) {
                case ".csv":
                    // Encoding only applies to CSV, so the encoding controls are enabled here and
                    // disabled for Excel files.
                    EncodingLabel.IsEnabled = true;
                    EncodingCombo.IsEnabled = true;

                    if (!importcontrol.importCSV(ImportControlModel.StaticInstance.ImportFileName, encoding))
                        return false;
                    
                    break;
                case ".xls": case ".xlsx":
                    EncodingLabel.IsEnabled = false;
                    EncodingCombo.IsEnabled = false;
                    
                    if (!importcontrol.ReadXLS(ImportControlModel.StaticInstance.ImportFileName))
                        return false;
                    
                    break;
            }

            // Building the combos needs the named grids and combos, so before Window_Loaded the
            // work is only flagged.
            if (!finishedLoading) {
                needsGUIUpdates = true;
            }
            else {
                createAttribCombos();
                matchTheRest();
            }
            return true;
        }
        /// <summary>
        /// Preselects each fixed field combo by comparing its label's text with the column names; a
        /// label with no matching column ends up at index 0, which the rest of the class treats as
        /// no column. It must run after ImportColumnNames has been filled by a file read.
        /// </summary>
        private void matchTheRest() {
            ComboAssetName.SelectedIndex = this.BestMatch((string)ComboAssetNameLabel.Content);
            ComboERP.SelectedIndex = this.BestMatch((string)ComboERPLabel.Content);
            ComboSerial.SelectedIndex = this.BestMatch((string)ComboSerialLabel.Content);
            ComboType.SelectedIndex = this.BestMatch((string)ComboTypeLabel.Content);
            ComboManu.SelectedIndex = this.BestMatch((string)ComboManuLabel.Content);
            ComboIcon.SelectedIndex = this.BestMatch((string)ComboIconLabel.Content);
            ComboAmount.SelectedIndex = this.BestMatch((string)ComboAmountLabel.Content);
            ComboGroup.SelectedIndex = this.BestMatch((string)ComboGroupLabel.Content);
            ComboDispo.SelectedIndex = this.BestMatch((string)ComboDispoLabel.Content);
            ComboLocation.SelectedIndex = this.BestMatch((string)ComboLocationLabel.Content);
            ComboDefaultStorage.SelectedIndex = this.BestMatch((string)ComboDefaultStorageLabel.Content);
            ComboRented.SelectedIndex = this.BestMatch((string)ComboRentedLabel.Content);
            ComboRentedFrom.SelectedIndex = this.BestMatch((string)ComboRentedFromLabel.Content);
            ComboRentedUntil.SelectedIndex = this.BestMatch((string)ComboRentedUntilLabel.Content);
            ComboCostType.SelectedIndex = this.BestMatch((string)ComboCostTypeLabel.Content);
            ComboCostPerHour.SelectedIndex = this.BestMatch((string)ComboCostPerHourLabel.Content);
            ComboCostStart.SelectedIndex = this.BestMatch((string)ComboCostStartLabel.Content);
            ComboQR.SelectedIndex = this.BestMatch((string)ComboQRLabel.Content);
            ComboCostCentre.SelectedIndex = this.BestMatch((string)ComboCostCentreLabel.Content);
            ComboCat0.SelectedIndex = this.BestMatch((string)ComboCat0Label.Content);
            ComboCat1.SelectedIndex = this.BestMatch((string)ComboCat1Label.Content);
            ComboCat2.SelectedIndex = this.BestMatch((string)ComboCat2Label.Content);
            ComboCat3.SelectedIndex = this.BestMatch((string)ComboCat3Label.Content);
            ComboCat4.SelectedIndex = this.BestMatch((string)ComboCat4Label.Content);
        }
        /// <summary>
        /// Normalizes the title and each column name with the same CleanString.Radical call and
        /// returns the index of the first column whose normalized name compares equal. When two
        /// columns match, the earlier one wins. With no match it returns 0, the same value the
        /// validation treats as no column chosen.
        /// </summary>
        private int BestMatch(string title) {
            title = CleanString.Radical(title,"",false);
            for (int i = 0; i < ImportControlModel.StaticInstance.ImportColumnNames.Count; i++) {
                if (CleanString.Radical(ImportControlModel.StaticInstance.ImportColumnNames[i], "", false).CompareTo(title)==0)
                    return i;
            }

            return 0;
        }
        /// <summary>
        /// Collects the asset attribute types that have no DeletedAt value, sorts them by name and
        /// adds one label and one combo per attribute row to AttributGrid. Each combo is appended
        /// to viewmodel.combolist in the same order as ImportAttribList, so combolist[i] belongs to
        /// ImportAttribList[i]. The type attribute combos are appended afterwards by
        /// createTypeAttribCombos.
        /// </summary>
        private void createAttribCombos() {
            List<AttributeType> attribList = Model.Instance.GetAttributeTypes(EntityTypes.etAsset);
            ImportControlModel.StaticInstance.ImportAttribList = new List<AttributeType>();
            // Clearing combolist here, before any combo is added, is what keeps its positions
            // aligned with ImportAttribList for both asset and type attributes.
            viewmodel.combolist.Clear();
            foreach(AttributeType at in attribList)
                if(!at.DeletedAt.HasValue)
                    ImportControlModel.StaticInstance.ImportAttribList.Add(at);
            ImportControlModel.StaticInstance.ImportAttribList.Sort((item1, item2) => { return item1.Name.CompareTo(item2.Name); });
            ImportControlModel.StaticInstance.ImportNumAttribs = ImportControlModel.StaticInstance.ImportAttribList.Count();
            AttributGrid.Children.Clear();

            // At most 500 asset attribute rows are shown; the list itself still holds every entry
            // until createTypeAttribCombos trims it.
            if (ImportControlModel.StaticInstance.ImportNumAttribs > 500)
                ImportControlModel.StaticInstance.ImportNumAttribs = 500;
            // With no asset attributes the attribute box is hidden.
            if (ImportControlModel.StaticInstance.ImportNumAttribs == 0) {
                AttributeBox.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            for (int i = 0; i < ImportControlModel.StaticInstance.ImportNumAttribs; i++) {
                Label label = new Label() { Content = ImportControlModel.StaticInstance.ImportAttribList[i].Name };
                AttributGrid.Children.Add(label);
                Grid.SetColumn(label, 0);
                Grid.SetRow(label, i);

                // Every combo shares ImportColumnNames as its ItemsSource, so rereading a file
                // changes the choices of all combos at once. Each combo starts on the column whose
                // name matches the attribute name.
                ComboBox combo = new ComboBox() { Margin = new System.Windows.Thickness(2, 1, 2, 1), ItemsSource = (System.Collections.IEnumerable)ImportControlModel.StaticInstance.ImportColumnNames, SelectedIndex = BestMatch(ImportControlModel.StaticInstance.ImportAttribList[i].Name) };
                AttributGrid.Children.Add(combo);
                Grid.SetColumn(combo, 1);
                Grid.SetRow(combo, i);

                viewmodel.combolist.Add(combo); 
            }

            createTypeAttribCombos(); //do here because combolist needs to be cleared before
        }

        /// <summary>
        /// Appends the non-deleted asset-type attributes, sorted by name, after the asset
        /// attributes in ImportAttribList. It adds their label and combo rows to TypeAttributGrid
        /// and their combos to combolist, so the type attributes take the positions right after the
        /// asset attributes in both lists.
        /// </summary>
        private void createTypeAttribCombos() {
            int typeAttributeCount = 0;
            // Trimming to the 500 asset attributes that got a combo keeps the list aligned with
            // combolist. For example, with 520 asset attributes, entries 500 to 519 are removed so
            // the first type attribute lands at index 500, next to its combo.
            while (ImportControlModel.StaticInstance.ImportAttribList.Count > 500)//number is taken from import
                ImportControlModel.StaticInstance.ImportAttribList.RemoveAt(500);
            int assetAttributeCount = ImportControlModel.StaticInstance.ImportAttribList.Count;
            List<AttributeType> attribTypeList = Model.Instance.GetAttributeTypes(EntityTypes.etAssetType);
            List<AttributeType> sortedTypeList = new List<AttributeType>();
            foreach (AttributeType at in attribTypeList)
                if (!at.DeletedAt.HasValue) {
                    sortedTypeList.Add(at);
                    typeAttributeCount++;
                }
            sortedTypeList.Sort((item1, item2) => { return item1.Name.CompareTo(item2.Name); });
            ImportControlModel.StaticInstance.ImportAttribList.AddRange(sortedTypeList);
            ImportControlModel.StaticInstance.ImportNumAttribs = ImportControlModel.StaticInstance.ImportAttribList.Count();
            TypeAttributGrid.Children.Clear();
            
            if (typeAttributeCount > 500)
                typeAttributeCount = 500;
            // This is the count ImportButton_Click uses to read combolist. For example, 3 asset
            // attributes and 2 type attributes give 5, which matches the 5 combos created.
            ImportControlModel.StaticInstance.ImportNumAttribs = assetAttributeCount + typeAttributeCount;
            // With no type attributes the box is hidden and the loop below adds nothing.
            if (typeAttributeCount == 0)
                TypeAttributeBox.Visibility = System.Windows.Visibility.Collapsed;

            for (int i = 0; i < typeAttributeCount; i++) {
                Label label = new Label() { Content = sortedTypeList[i].Name };
                TypeAttributGrid.Children.Add(label);
                Grid.SetColumn(label, 0);
                Grid.SetRow(label, i);

                ComboBox combo = new ComboBox() { Margin = new System.Windows.Thickness(2, 1, 2, 1), ItemsSource = (System.Collections.IEnumerable)ImportControlModel.StaticInstance.ImportColumnNames, SelectedIndex = BestMatch(sortedTypeList[i].Name) };
                TypeAttributGrid.Children.Add(combo);
                Grid.SetColumn(combo, 1);
                Grid.SetRow(combo, i);

                viewmodel.combolist.Add(combo);
            }
        }

        /// <summary>
        /// Runs the hard checks first and then the yes/no confirmations. It then records the column
        /// mapping in the shared model, opens the progress window and starts the background import.
        /// </summary>
        private void ImportButton_Click(object sender, RoutedEventArgs e) {
            //abort if import already in progress
            if (ImportControlModel.StaticInstance.AlreadyImporting) return;

            //check for all the mandatory stuff
            if (ImportControlModel.StaticInstance.ImportFileData.Rows.Count < 1) {
                MessageBox.Show((string)this.FindResource("ErrorMessageData"), (string)this.FindResource("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Index 0 means no column, so an import without an asset name column is refused.
            if (ComboAssetName.SelectedIndex == 0) {
                MessageBox.Show((string)this.FindResource("ErrorMessageAsset"), (string)this.FindResource("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Category columns must be filled from level 0 down without gaps. For example, Cat0
            // unset with Cat1 set fails, and so does Cat2 unset with Cat3 set.
            if ((ComboCat0.SelectedIndex == 0 && ComboCat1.SelectedIndex > 0) || (ComboCat1.SelectedIndex == 0 && ComboCat2.SelectedIndex > 0) || (ComboCat2.SelectedIndex == 0 && ComboCat3.SelectedIndex > 0) || (ComboCat3.SelectedIndex == 0 && ComboCat4.SelectedIndex > 0)) {
                MessageBox.Show((string)this.FindResource("ErrorMessageCategory"), (string)this.FindResource("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // A manufacturer column is only accepted together with a type column.
            if (ComboManu.SelectedIndex > 0 && ComboType.SelectedIndex == 0) {
                MessageBox.Show((string)this.FindResource("ErrorMessageTyp"), (string)this.FindResource("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Because of the short-circuit, the question only appears when no ERP column is
            // chosen, and any answer other than Yes cancels the import.
            if (ComboERP.SelectedIndex == 0 && MessageBox.Show((string)this.FindResource("CallbackInventory"), (string)this.FindResource("Callback"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) {
                return;
            }
            if (ComboType.SelectedIndex == 0  && MessageBox.Show((string)this.FindResource("CallbackTyp"), (string)this.FindResource("Callback"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) {
                return;
            }
            if (ComboCat0.SelectedIndex == 0 && MessageBox.Show((string)this.FindResource("CallbackCategory"), (string)this.FindResource("Callback"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) {
                return;
            }
            //final preps
            ImportControlModel.StaticInstance.AlreadyImporting = true;
            // Resets the progress state shared with the import, so a second import starts from the
            // first row.
            ImportControlModel.StaticInstance.ImportCurrentIndex = 0;
            ImportControlModel.StaticInstance.ImportCanceled = false;
            // The row count is used again in the summary, where the rows minus numnewassets give
            // the second figure.
            ImportControlModel.StaticInstance.ImportNumAssets = ImportControlModel.StaticInstance.ImportFileData.Rows.Count;
            ProgressControl pc = new ProgressControl();
            pc.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            pc.Owner = this;
            pc.Show();
            progresscontrol = pc;
            // The list is rebuilt on every import, and its entries are read by position, so the
            // order of the Add calls below must not change.
            if(ImportControlModel.StaticInstance.ImportIndices != null)
                ImportControlModel.StaticInstance.ImportIndices.Clear();
            else
                ImportControlModel.StaticInstance.ImportIndices = new List<int>();
            // Subtracting one turns a combo position into a column index. For example, combo index
            // 3 gives column 2, and an unmapped combo at 0 gives -1.
            ImportControlModel.StaticInstance.ImportIndices.Add(ComboAssetName.SelectedIndex - 1);
            ImportControlModel.StaticInstance.ImportIndices.Add(ComboERP.SelectedIndex - 1);
            ImportControlModel.StaticInstance.ImportIndices.Add(ComboCat0.SelectedIndex - 1);
            ImportControlModel.StaticInstance.ImportIndices.Add(ComboCat1.SelectedIndex - 1);
            ImportControlModel.StaticInstance.ImportIndices.Add(ComboCat2.SelectedIndex - 1);
            ImportControlModel.StaticInstance.ImportIndices.Add(ComboCat3.SelectedIndex - 1);
            ImportControlModel.StaticInstance.ImportIndices.Add(ComboCat4.SelectedIndex - 1);
            ImportControlModel.StaticInstance.ImportIndices.Add(ComboType.SelectedIndex - 1);
            ImportControlModel.StaticInstance.ImportIndices.Add(ComboManu.SelectedIndex - 1);
            ImportControlModel.StaticInstance.ImportIndices.Add(ComboIcon.SelectedIndex - 1);
            ImportControlModel.StaticInstance.ImportIndices.Add(ComboAmount.SelectedIndex - 1);
            ImportControlModel.StaticInstance.ImportIndices.Add(ComboGroup.SelectedIndex - 1);
            ImportControlModel.StaticInstance.ImportIndices.Add(ComboSerial.SelectedIndex - 1);
            ImportControlModel.StaticInstance.ImportIndices.Add(ComboDispo.SelectedIndex - 1);
            // Position 14 is always -1, the same value an unmapped field produces.
            ImportControlModel.StaticInstance.ImportIndices.Add(-1);
            ImportControlModel.StaticInstance.ImportIndices.Add(ComboLocation.SelectedIndex - 1);
            ImportControlModel.StaticInstance.ImportIndices.Add(ComboQR.SelectedIndex - 1);
            ImportControlModel.StaticInstance.ImportIndices.Add(ComboCostType.SelectedIndex - 1);
            ImportControlModel.StaticInstance.ImportIndices.Add(ComboCostPerHour.SelectedIndex - 1);
            ImportControlModel.StaticInstance.ImportIndices.Add(ComboCostStart.SelectedIndex - 1);
            ImportControlModel.StaticInstance.ImportIndices.Add(ComboCostCentre.SelectedIndex - 1);
            ImportControlModel.StaticInstance.ImportIndices.Add(ComboDefaultStorage.SelectedIndex - 1);
            ImportControlModel.StaticInstance.ImportIndices.Add(ComboRented.SelectedIndex - 1);
            ImportControlModel.StaticInstance.ImportIndices.Add(ComboRentedFrom.SelectedIndex - 1);
            ImportControlModel.StaticInstance.ImportIndices.Add(ComboRentedUntil.SelectedIndex - 1);
            if (ImportControlModel.StaticInstance.ImportAttribIndices == null)
                ImportControlModel.StaticInstance.ImportAttribIndices = new List<int>();
            ImportControlModel.StaticInstance.ImportAttribIndices.Clear();
            // One entry is added per attribute combo, in the order of ImportAttribList, for the
            // first ImportNumAttribs combos.
            for (int i = 0; i < ImportControlModel.StaticInstance.ImportNumAttribs; i++)
                ImportControlModel.StaticInstance.ImportAttribIndices.Add(viewmodel.combolist[i].SelectedIndex - 1);

            // IsChecked is a nullable bool, so an indeterminate check box counts as unchecked.
            ImportDialogViewModel.createalso = CheckCreateQRAlso.IsChecked == true;
            // DataTable.Copy duplicates both the structure and the rows, so ImportFileData2 is a
            // separate table from ImportFileData.
            ImportControlModel.StaticInstance.ImportFileData2 = ImportControlModel.StaticInstance.ImportFileData.Copy();

            //turn the model off for the worker thread
            Model.Instance.DataCache.Block();

            //background worker
            var worker = new BackgroundWorker();
            // DoWork runs on a thread-pool thread. RunWorkerCompleted is raised back on the UI
            // thread because the worker was started from it.
            worker.DoWork += Worker_DoWork;
            worker.RunWorkerCompleted += Worker_RunWorkerCompleted;

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// AlreadyImporting is cleared and the data cache is unblocked in every case. On an error
        /// the progress window closes and the message is shown while this dialog stays open. On
        /// success the progress window and the dialog close and a summary is shown over the main
        /// window. After a cancel, neither window is closed here.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            ImportControlModel.StaticInstance.AlreadyImporting = false;
            if (e.Error != null) {
                if (progresscontrol != null)
                    progresscontrol.Close();
                // e.Error holds the exception thrown inside Worker_DoWork, including any exception
                // from viewmodel.import.
                MessageBox.Show(e.Error.Message, (string)this.FindResource("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (!ImportControlModel.StaticInstance.ImportCanceled) {
                if (progresscontrol != null)
                    progresscontrol.Close();
                // The dialog is closed first and the summary is owned by the main window. Its
                // placeholders are filled in this order: new assets, the remaining rows, new
                // categories, new types, new trackers, new services, and deleted services.
                this.Close();
                //display summary
                MessageBox.Show((Window)Model.Instance.MainWindow, String.Format((string)this.FindResource("LineAsset") + Environment.NewLine + (string)this.FindResource("LineCat") + Environment.NewLine + (string)this.FindResource("LineType") + Environment.NewLine + (string)this.FindResource("LineTracker") + Environment.NewLine + (string)this.FindResource("LineService"), ImportDialogViewModel.numnewassets, (ImportControlModel.StaticInstance.ImportNumAssets - ImportDialogViewModel.numnewassets), ImportDialogViewModel.numnewcats, ImportDialogViewModel.numnewtypes, ImportDialogViewModel.numnewtracker, ImportDialogViewModel.numnewservices, ImportDialogViewModel.numservicesdeleted), "Import abgeschlossen", MessageBoxButton.OK, MessageBoxImage.None);
            }
            //make sure everything gets refreshed
            Model.Instance.DataCache.Unblock();
        }

        /// <summary>
        /// Any exception thrown here is not caught; it is delivered to Worker_RunWorkerCompleted as
        /// e.Error.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e) {
            viewmodel.import();
        }

        private void EncodingCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // The file is only reread after loading, because SelectionChanged can fire while
            // InitializeComponent is still creating the controls.
            if (finishedLoading) FileNameChanged();
        }

        /// <summary>
        /// Recomputes every warning border and whether the import button is enabled. The null
        /// checks exist because selection handlers can run during InitializeComponent before later
        /// elements exist; an early return leaves the remaining borders and the button unchanged.
        /// canImport starts from Erpok, so the button stays disabled until an ERP column has passed
        /// ComboERP_SelectionChanged.
        /// </summary>
        private void CheckBorders() {
            var canImport = Erpok;

            if (this.ComboERP == null) return;
            if (this.ERPBorder == null) return;
            // The ERP border only signals a missing ERP column; whether import is allowed comes
            // from Erpok.
            this.ERPBorder.Visibility = this.ComboERP.SelectedIndex > 0 ? Visibility.Collapsed : Visibility.Visible;

            if (this.ComboAssetName == null) return;
            var assetNameValid = this.ComboAssetName.SelectedIndex > 0;
            canImport &= assetNameValid;
            if (this.AssetNameBorder == null) return;
            this.AssetNameBorder.Visibility = assetNameValid ? Visibility.Collapsed : Visibility.Visible;

            if (this.ComboCostPerHour == null) return;
            if (this.ComboCostStart == null) return;
            if (this.ComboCostType == null) return;
            // Choosing any of the three cost columns makes both cost type and cost per hour
            // required, while cost start stays optional. For example, with only cost start chosen,
            // both borders appear and import is disabled.
            var costCategory = this.ComboCostPerHour.SelectedIndex > 0 || this.ComboCostStart.SelectedIndex > 0 || this.ComboCostType.SelectedIndex > 0;

            var costTypeRequired = costCategory && this.ComboCostType.SelectedIndex < 1;
            if (this.CostTypeBorder == null) return;
            this.CostTypeBorder.Visibility = costTypeRequired ? Visibility.Visible : Visibility.Collapsed;
            var costPerHourRequired = costCategory && this.ComboCostPerHour.SelectedIndex < 1;
            this.CostPerHourBorder.Visibility = costPerHourRequired ? Visibility.Visible : Visibility.Collapsed;

            canImport &= !costTypeRequired;
            canImport &= !costPerHourRequired;

            if (this.ComboManu == null) return;
            if (this.ComboType == null) return;
            if (this.ComboIcon == null) return;
            if (this.ComboGroup == null) return;
            // True when any of manufacturer, type, icon or group is mapped but type is not, so
            // type becomes required as soon as any of these is used.
            var typeCategory = (this.ComboManu.SelectedIndex > 0 || this.ComboType.SelectedIndex > 0 || this.ComboIcon.SelectedIndex > 0 || this.ComboGroup.SelectedIndex > 0) && ComboType.SelectedIndex < 1;
            if (this.TypeBorder == null) return;
            this.TypeBorder.Visibility = typeCategory ? Visibility.Visible : Visibility.Collapsed;

            canImport &= !typeCategory;

            if (this.ComboCat4 == null) return;
            if (this.ComboCat3 == null) return;
            if (this.ComboCat2 == null) return;
            if (this.ComboCat1 == null) return;
            if (this.ComboCat0 == null) return;
            // Each cateNValid means that level N or a deeper level is mapped. For example, with
            // only Cat3 mapped, levels 3 down to 1 count as valid, giving errors for Cat0, Cat1
            // and Cat2 but not for Cat3.
            var cate4Valid = this.ComboCat4.SelectedIndex > 0;
            var cate3Valid = cate4Valid || this.ComboCat3.SelectedIndex > 0;
            var cate2Valid = cate3Valid || this.ComboCat2.SelectedIndex > 0;
            var cate1Valid = cate2Valid || this.ComboCat1.SelectedIndex > 0;
            var cate0Valid = this.ComboCat0.SelectedIndex > 0;

            var hasCat0Error = cate1Valid && !cate0Valid;
            var hasCat1Error = cate2Valid && this.ComboCat1.SelectedIndex < 1;
            var hasCat2Error = cate3Valid && this.ComboCat2.SelectedIndex < 1;
            var hasCat3Error = cate4Valid && this.ComboCat3.SelectedIndex < 1;

            if (this.Cat0Border == null) return;
            if (this.Cat1Border == null) return;
            if (this.Cat2Border == null) return;
            if (this.Cat3Border == null) return;
            this.Cat0Border.Visibility = hasCat0Error ? Visibility.Visible : Visibility.Collapsed;
            this.Cat1Border.Visibility = hasCat1Error ? Visibility.Visible : Visibility.Collapsed;
            this.Cat2Border.Visibility = hasCat2Error ? Visibility.Visible : Visibility.Collapsed;
            this.Cat3Border.Visibility = hasCat3Error ? Visibility.Visible : Visibility.Collapsed;

            canImport &= !hasCat0Error;
            canImport &= !hasCat1Error;
            canImport &= !hasCat2Error;
            canImport &= !hasCat3Error;

            if (this.ImportButton == null) return;
            this.ImportButton.IsEnabled = canImport;
        }

        /// <summary>
        /// Re-runs CheckBorders and remembers the last non-negative selection in the combo's Tag.
        /// When the selection drops to -1, it restores the saved index if it is still within the
        /// item count, or sets 0 if nothing was saved.
        /// </summary>
        private void CheckCombo(object sender) {
            this.CheckBorders();
            if (sender is ComboBox) {
                var combo = (sender as ComboBox);
                if (combo == null) return;
                int i = combo.SelectedIndex;
                if (i >= 0) {
                    combo.Tag = i;
                } else {
                    if (combo.Tag == null) {
                        combo.SelectedIndex = 0;
                    } else {
                        // The saved index is only restored while it is still within the combo's
                        // current item count.
                        if (combo.Items!=null && combo.Items.Count > (int)combo.Tag) {
                            combo.SelectedIndex = (int)combo.Tag;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shared selection handler for the mapping combos that need no column check of their own.
        /// </summary>
        private void ComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e) {
            this.CheckCombo(sender);
        }

        public bool Erpok {
            get => this.erpok;
            set => this.erpok = value;
        }

        /// <summary>
        /// Checks the chosen ERP column with ImportControl.CheckERPColumn and sets Erpok from the
        /// result. A failed check gives an error and Erpok false; num or num2 equal to 0 gives only
        /// a warning; num4 above 0 gives the duplicates error and Erpok false.
        /// </summary>
        private void ComboERP_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (ImportButton == null) return;
            if (ComboERP == null) return;
            if (ImportControlModel.StaticInstance.ImportFileData == null) return;

            this.Erpok = false;

            if (ComboERP.SelectedIndex > 0) {
                this.Erpok = true;
                if (!ImportControl.CheckERPColumn(ImportControlModel.StaticInstance.ImportFileData, ComboERP.SelectedIndex - 1, out int num, out int num1, out int num2, out int num3, out int num4)) {
                    MessageBox.Show((string)this.FindResource("ErrorNull"), (string)this.FindResource("Warning"), MessageBoxButton.OK, MessageBoxImage.Error);
                    this.Erpok = false;
                }
                else if (num == 0 || num2 == 0) {
                    MessageBox.Show((string)this.FindResource("ErrorEmpty"), (string)this.FindResource("Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                // The duplicate check only runs while Erpok is still true, so it is skipped after
                // a failed column check but still runs after the empty warning.
                if (this.Erpok && num4 > 0) {
                    MessageBox.Show((string)this.FindResource("ErrorDuplicates"), (string)this.FindResource("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                    this.Erpok = false;
                }
            }

            // CheckCombo runs last so CheckBorders sees the Erpok value set above.
            this.CheckCombo(sender);
        }

        public bool QRok {
            get => this.qrok;
            set => this.qrok = value;
        }

        /// <summary>
        /// Same checks as the ERP handler, done with CheckQRColumn and stored in QRok. Because this
        /// is an else-if chain, duplicates are not checked when the empty warning is shown.
        /// </summary>
        private void ComboQR_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (ImportButton == null) return;
            if (ComboQR == null) return;
            if (ImportControlModel.StaticInstance.ImportFileData == null) return;

            this.QRok = false;

            if (ComboQR.SelectedIndex > 0) {
                this.QRok = true;
                if (!ImportControl.CheckQRColumn(ImportControlModel.StaticInstance.ImportFileData, ComboQR.SelectedIndex - 1, out int num, out int num1, out int num2, out int num3, out int num4)) {
                    MessageBox.Show((string)this.FindResource("ErrorNull"), (string)this.FindResource("Warning"), MessageBoxButton.OK, MessageBoxImage.Error);
                    this.QRok = false;
                }
                else if (num == 0 || num2 == 0) {
                    MessageBox.Show((string)this.FindResource("ErrorEmpty"), (string)this.FindResource("Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else if (num4 > 0) {
                    MessageBox.Show((string)this.FindResource("ErrorDuplicates"), (string)this.FindResource("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                    this.QRok = false;
                }
            }

            this.CheckCombo(sender);
        }

        /// <summary>
        /// Builds and matches the combos for a file read before loading finished. finishedLoading
        /// is set afterwards so later file changes build them immediately.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            if (needsGUIUpdates) {
                createAttribCombos();
                matchTheRest();
            }
            finishedLoading = true;
        }

        private void ComboCostCentre_SelectionChanged(object sender, SelectionChangedEventArgs e) {

        }
    }
}
