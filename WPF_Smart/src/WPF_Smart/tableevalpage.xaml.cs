/*
 * Shows assets in an Infragistics data grid whose columns are built at runtime, and filters,
 * exports, prints and saves named filter sets for that grid. The constructor hands the grid to the
 * view model and waits for the data-loaded event. Instance_OnDataLoaded then rebuilds every
 * column, wraps the asset list in a filtering collection driven by Filter, and starts listening to
 * the view model. Search text flows from the view model into _SearchText, and Filter matches it
 * against the values of the currently visible columns. Export pairs GetColumnNames with
 * GetColumns, which walk the same visible fields so header and cell positions line up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;
using Microsoft.Win32;
using System.IO;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Reporting;
using ElneRel.SmartDispo.DBLogic;
using ElneRel.SmartDispo.BusinessObjects;
using WPF_Smart.Controls;

namespace WPF_Smart.Evaluation
{
    /// <summary>
    /// Interaction logic for tableevalpage.xaml
    /// </summary>
    public partial class TableEvalPage : UserControl
    {
        /// <summary>
        /// Backing store for ViewCollection; it stays null until the first data-loaded event
        /// creates the filtering collection.
        /// </summary>
        public static readonly DependencyProperty ViewCollectionProperty =
           DependencyProperty.Register("ViewCollection", typeof(AsyncFilterCollection<Asset>), typeof(TableEvalPage), new PropertyMetadata(null));

        #region Constructor
        public TableEvalPage()
        {
            InitializeComponent();
            // Gives the view model the grid it reads and writes filter configuration strings
            // through.
            viewmodel.Table = table;
            // Columns and ViewCollection are only built when this event fires, so the grid is
            // empty until data has loaded.
            DataModel.Instance.OnDataLoaded += Instance_OnDataLoaded;
        }
        #endregion
        #region properties
        protected TableEvalPageModel viewmodel
        {
            get
            {
                // The view model is the object declared as the "viewmodel" resource in the XAML,
                // not one created here.
                return (TableEvalPageModel)Resources["viewmodel"];
            }
        }
        public TableEvalPageModel ViewModel
        {
            get { return viewmodel; }
        }
        /// <summary>
        /// Copy of the view model's search text read by Filter; null or whitespace means no text
        /// filtering.
        /// </summary>
        string _SearchText = null;
        #endregion

        #region helper
        /// <summary>
        /// Returns null instead of throwing when the key has no resource, so a missing key yields a
        /// field with a null label.
        /// </summary>
        string gr(string key)
        {
            return (string)TryFindResource(key);
        }
        /// <summary>
        /// Adds a text column bound to the given property path. A missing label or binding skips
        /// the column silently. Without an explicit name, the name becomes "Property:" plus the
        /// binding and the label is treated as a resource key. With a name given, the label is used
        /// as literal text. Filtering defaults to Contains.
        /// </summary>
        void Add(string Label, string Binding, bool isvisibleatstart = false, string Name = "")
        {
            if (string.IsNullOrEmpty(Label))
            {
                return;
            }
            if (string.IsNullOrEmpty(Binding))
            {
                return;
            }
            if (string.IsNullOrEmpty(Name))
            {
                Name = "Property:" + Binding;
                Label = gr(Label);
            }
            Field f = new Field
            {
                AlternateBinding = new System.Windows.Data.Binding(Binding),
                Label = Label,
                Visibility = isvisibleatstart ? Visibility.Visible : Visibility.Collapsed,
                Name = Name,
                Tag = Binding,
                Settings = new FieldSettings
                {
                    FilterOperatorDefaultValue = Infragistics.Windows.Controls.ComparisonOperator.Contains
                }
            };
            assetFieldLayout.Fields.Add(f);
        }
        /// <summary>
        /// Typed variant: the column always starts collapsed, gets the Contains filter default only
        /// for string, and sets Format only when a non-empty format is passed. Naming and label
        /// rules match the other overload.
        /// </summary>
        void Add(string Label, string Binding, Type type, string format = "", string Name = "")
        {
            if (string.IsNullOrEmpty(Label))
            {
                return;
            }
            if (string.IsNullOrEmpty(Binding))
            {
                return;
            }
            if (string.IsNullOrEmpty(Name))
            {
                Name = "Property:" + Binding;
                Label = gr(Label);
            }
            Field f = new Field
            {
                AlternateBinding = new System.Windows.Data.Binding(Binding),
                Label = Label,
                Visibility = System.Windows.Visibility.Collapsed,
                Name = Name,
                Tag = Binding
            };
            if (type == typeof(string))
            {
                f.Settings = new FieldSettings
                {
                    FilterOperatorDefaultValue = Infragistics.Windows.Controls.ComparisonOperator.Contains
                };
            }
            f.DataType = type;
            if (!string.IsNullOrEmpty(format))
            {
                f.Format = format;
            }
            assetFieldLayout.Fields.Add(f);
        }
        #endregion

        #region init
        /// <summary>
        /// Builds fixed property columns first, then one column per non-anonymous asset attribute
        /// type, then one per asset-type attribute type. Only the first four fixed columns start
        /// visible. The "Property:", "Attribute:" and "TypeAttribute:" name prefixes are what
        /// GetColumns parses back to read values.
        /// </summary>
        void InitColumns()
        {
            Add("Inventarnummer", "ErpID", isvisibleatstart: true);
            Add("Betriebsmittelname", "Name", isvisibleatstart: true);
            Add("Hersteller", "AssetType.Manufacturer", isvisibleatstart: true);
            Add("Typbezeichnung", "AssetType.Name", isvisibleatstart: true);
            Add("Seriennummer", "Identifier");
            Add("Kostenstelle", "CostCenter");
            // An empty format string leaves the field's Format unset.
            Add("Anzahl", "Amount", typeof(int), "");
            Add("Einsatzort", "Location.Name");
            Add("Kostenstelle des Einsatzortes", "Location.CostCenter");
            Add("Attributsgruppe", "AssetType.AttributeGroup.Name");
            Add("Symbol", "AssetType.Symbol");
            Add("Letzte Wartung", "LastMaintenanceLocal", typeof(DateTime), "dd.MM.yyyy HH:mm:ss");
            Add("Letzter Zeitstempel", "LastTimestampLocal", typeof(DateTime), "dd.MM.yyyy HH:mm:ss");
            Add("Letzter Erfasser", "LastTimestampByUser.LegalName");
            Add("Kategorie", "ParentCategory.Name");
            Add("Kategoriepfad", "ParentCategory.CategoryPath");
            Add("Nicht Disponiert", "NotPlanable", typeof(bool));
            Add("Anzahl verbundene Tracker", "Tracker.Count", typeof(int));
            Add("Anzahl verbundene passive Tracker", "AssignedQRTrackers.Count", typeof(int));
            Add("Anzahl verbundene aktive Tracker", "AssignedNonQRTrackers.Count", typeof(int));
            Add("Verbundene passive Tracker", "AssignedQRTrackerString");
            Add("Verbundene aktive Tracker", "AssignedNonQRTrackerString");
            Add("Tage seit der letzten Erfassung", "DaysSinceLastTimestamp", typeof(double));
            Add("Verbundene Trackertypen", "AssignedTrackerTypesString");
            Add("Aktuelle Kosten pro Stunde", "CurrentCostPerHour");
            Add("Aktueller Kostentyp", "CurrentCostType");
            Add("Aktuelle Kosten seit", "CurrentCostStartDateLocal", typeof(DateTime), "dd.MM.yyyy");
            Add("Erstelldatum", "CreatedAtLocal", typeof(DateTime), "dd.MM.yyyy HH:mm:ss");
            Add("Erstellt durch", "CreatedByUser.LegalName");
            Add("Letzte Aenderung", "ModifiedAtLocal", typeof(DateTime), "dd.MM.yyyy HH:mm:ss");
            Add("Zuletzt geaendert durch", "ModifiedByUser.LegalName");
            Add("Gesperrt", "IsLocked", typeof(bool));
            Add("Aktuell freigegeben", "CurrentAvailable");
            Add("Bemerkung zum Einsatzort", "Location.ContactPerson");
            Add("Letzte Position", "LastPositionLocal");
            Add("Zeitpunkt letzte Position", "LastPositionAtLocal", typeof(DateTime), "dd.MM.yyyy HH:mm:ss");
            Add("Hauptverantwortliche Einsatzort", "Location.MainResponsibles");
            Add("Stellvertreter Einsatzort", "Location.Deputies");
            Add("Letzte Position erfasst durch", "LastPositionByUser.Username");
            Add("Standard-Lagerort", "DefaultLocation.Name");
            Add("Mietgeraet", "RentalEquipment", typeof(bool));
            Add("Start Mietzeitraum", "RentalPeriodStartLocal", typeof(DateTime), "dd.MM.yyyy");
            Add("Ende Mietzeitraum", "RentalPeriodEndLocal", typeof(DateTime), "dd.MM.yyyy");

            // Each attribute binds to the asset's AttributeContainers indexed by its id. For
            // example, a date-only attribute with id 42 gets binding
            // "AttributeContainers[42].Value", name "Attribute:42" and format "dd.MM.yyyy". Other
            // date/time formats also show the time.
            foreach (AttributeType at in DataModel.Instance.GetAttributeTypes(EntityTypes.etAsset))
            {
                if (at.IsAnonym)
                {
                    continue;
                }
                if (at.IsDateTime)
                {
                    if (at.ValueFormat == AttributeValueFormats.avfDate)
                    {
                        Add(at.Name, "AttributeContainers[" + at.AttributeTypeID.ToString() + "].Value", typeof(DateTime), "dd.MM.yyyy", "Attribute:" + at.AttributeTypeID.ToString());
                    }
                    else
                    {
                        Add(at.Name, "AttributeContainers[" + at.AttributeTypeID.ToString() + "].Value", typeof(DateTime), "dd.MM.yyyy HH:mm:ss", "Attribute:" + at.AttributeTypeID.ToString());
                    }
                    continue;
                }
                if (at.IsDouble)
                {
                    Add(at.Name, "AttributeContainers[" + at.AttributeTypeID.ToString() + "].Value", typeof(Double), "", "Attribute:" + at.AttributeTypeID.ToString());
                    continue;
                }
                if (at.IsInteger)
                {
                    Add(at.Name, "AttributeContainers[" + at.AttributeTypeID.ToString() + "].Value", typeof(int), "", "Attribute:" + at.AttributeTypeID.ToString());
                    continue;
                }
                // Attributes that are not date, double or integer use the untyped overload, so
                // they get the Contains filter default and start collapsed.
                Add(at.Name, "AttributeContainers[" + at.AttributeTypeID.ToString() + "].Value", Name: "Attribute:" + at.AttributeTypeID.ToString());
            }
            // Same branching as the asset attributes, but read through the asset's type and
            // labelled with a suffix so the two kinds stay distinguishable.
            foreach (AttributeType at in DataModel.Instance.GetAttributeTypes(EntityTypes.etAssetType))
            {
                if (at.IsAnonym)
                {
                    continue;
                }
                if (at.IsDateTime)
                {
                    if (at.ValueFormat == AttributeValueFormats.avfDate)
                    {
                        Add(at.Name + " (Betriebsmitteltyp)", "AssetType.AttributeContainers[" + at.AttributeTypeID.ToString() + "].Value", typeof(DateTime), "dd.MM.yyyy", "TypeAttribute:" + at.AttributeTypeID.ToString());
                    }
                    else
                    {
                        Add(at.Name + " (Betriebsmitteltyp)", "AssetType.AttributeContainers[" + at.AttributeTypeID.ToString() + "].Value", typeof(DateTime), "dd.MM.yyyy HH:mm:ss", "TypeAttribute:" + at.AttributeTypeID.ToString());
                    }
                    continue;
                }
                if (at.IsDouble)
                {
                    Add(at.Name + " (Betriebsmitteltyp)", "AssetType.AttributeContainers[" + at.AttributeTypeID.ToString() + "].Value", typeof(Double), "", "TypeAttribute:" + at.AttributeTypeID.ToString());
                    continue;
                }
                if (at.IsInteger)
                {
                    Add(at.Name + " (Betriebsmitteltyp)", "AssetType.AttributeContainers[" + at.AttributeTypeID.ToString() + "].Value", typeof(int), "", "TypeAttribute:" + at.AttributeTypeID.ToString());
                    continue;
                }
                Add(at.Name + " (Betriebsmitteltyp)", "AssetType.AttributeContainers[" + at.AttributeTypeID.ToString() + "].Value", Name: "TypeAttribute:" + at.AttributeTypeID.ToString());
            }
        }
        /// <summary>
        /// Clearing first keeps repeated loads from stacking duplicate fields.
        /// </summary>
        private void Instance_OnDataLoaded()
        {
            assetFieldLayout.Fields.Clear();
            InitColumns();
            // A new collection replaces the previous one on every load; Filter is its predicate.
            ViewCollection = new AsyncFilterCollection<Asset>(Model.Instance.AssetList, Filter);
            viewmodel.LoadList();
            // Removing before adding keeps exactly one subscription across repeated data loads.
            // Because the handler is only attached here, SearchTextChanged never runs before
            // ViewCollection exists.
            viewmodel.PropertyChanged -= Viewmodel_PropertyChanged;
            viewmodel.PropertyChanged += Viewmodel_PropertyChanged;
            // Applies Filter to the freshly built collection.
            ViewCollection.Refresh();

        }

        /// <summary>
        /// SelectedSet and SearchText are mutually exclusive branches; FilterReset is checked
        /// independently of them.
        /// </summary>
        private void Viewmodel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("SelectedSet"))
                SelectedSetChanged();

            else if (e.PropertyName.Equals("SearchText"))
                SearchTextChanged();

            if (e.PropertyName.Equals("FilterReset"))
                ClearCurrentFilter();
        }

        /// <summary>
        /// Restores the grid layout and filters stored in the selected set; the message from
        /// SetConfigString is discarded. A null selection leaves the grid untouched.
        /// </summary>
        void SelectedSetChanged()
        {
            if (viewmodel.SelectedSet != null)
            {
                string message;
                table.SetConfigString(viewmodel.SelectedSet.Data, out message);
            }
        }
        void SearchTextChanged()
        {
            // The text must be copied before Refresh, since Filter reads _SearchText rather than
            // the view model.
            _SearchText = viewmodel.SearchText;
            ViewCollection.Refresh();
        }
        #endregion

        #region properties
        public AsyncFilterCollection<Asset> ViewCollection
        {
            get
            {
                return (AsyncFilterCollection<Asset>)GetValue(ViewCollectionProperty);
            }
            set
            {
                this.SetValue(ViewCollectionProperty, value);
            }
        }
        #endregion

        #region help
        /// <summary>
        /// Returns one value per visible, named field that contains a colon, in field order. The
        /// text before the first colon picks the lookup kind and the rest is the key or path. For
        /// example, "Property:AssetType.Name" is resolved by reflection on the path
        /// "AssetType.Name", while "Attribute:17" reads attribute container 17.
        /// </summary>
        List<object> GetColumns(Asset asset)
        {
            List<object> objects = new List<object>();
            foreach (Field f in table.FieldLayouts[0].Fields)
            {
                if (f.Visibility != System.Windows.Visibility.Visible)
                {
                    continue;
                }
                if (f.Name == null)
                {
                    continue;
                }
                int index = f.Name.IndexOf(':');
                if (index < 0)
                {
                    continue;
                }
                string binding = f.Name.Substring(index + 1);
                // The prefix comparison is case-insensitive because both sides are upper-cased.
                string typ = f.Name.Substring(0, index);
                object o = null;
                if (typ.ToUpper().Equals("ATTRIBUTE"))
                {
                    int key = 0;
                    // If the key does not parse, it stays 0.
                    int.TryParse(binding, out key);
                    // A missing container value yields null instead of an exception.
                    o = asset.AttributeContainers[key]?.Value;
                }
                else if (typ.ToUpper().Equals("TYPEATTRIBUTE"))
                {
                    int key = 0;
                    int.TryParse(binding, out key);
                    // An asset without a type yields null as well.
                    o = asset.AssetType?.AttributeContainers[key]?.Value;
                }
                else
                {
                    // A path that fails to resolve is swallowed and leaves null, so one bad column
                    // gives an empty cell rather than aborting the row.
                    try
                    {
                        o = ReflectionClass.GetPropValue(asset, binding);
                    }
                    catch { }
                }
                // Nulls are kept so each value stays at the same index as its header.
                objects.Add(o);
            }
            return objects;
        }
        /// <summary>
        /// Collects labels from the same visible, named fields that GetColumns walks, so index i in
        /// both lists refers to the same column.
        /// </summary>
        List<string> GetColumnNames()
        {
            List<string> objects = new List<string>();
            foreach (Field f in table.FieldLayouts[0].Fields)
            {
                if (f.Visibility != System.Windows.Visibility.Visible)
                {
                    continue;
                }
                if (f.Name == null)
                {
                    continue;
                }
                objects.Add(f.Label.ToString());
            }
            return objects;
        }
        #endregion

        #region  ViewCollection
        /// <summary>
        /// Predicate for the filtering collection. It rejects null, non-Asset and deleted items,
        /// and accepts every other asset while the search text is blank. Otherwise it joins the
        /// visible column values and lets Common.SearchCompare decide. Any exception excludes the
        /// item.
        /// </summary>
        bool Filter(object item)
        {
            if (item == null)
            {
                return false;
            }
            try
            {
                if (!(item is Asset))
                {
                    return false;
                }
                Asset asset = item as Asset;
                if (asset.StatusEnum == StatusValues.svDeleted)
                {
                    return false;
                }
                String searchtext = _SearchText;
                if (string.IsNullOrWhiteSpace(searchtext))
                {
                    return true;
                }
                // Visible values "A-100", "Pump" and null produce " A-100 Pump": nulls are skipped
                // and each value is prefixed by a space.
                string fields = "";
                List<object> os = GetColumns(asset);
                foreach (object o in os)
                {
                    if (o == null)
                    {
                        continue;
                    }
                    fields = fields + " " + o.ToString();
                }
                return Common.SearchCompare(searchtext, fields);
            }
            catch
            {
            }
            return false;
        }
        #endregion

        #region saveToFile
        /// <summary>
        /// Delegates the actual writing to saveToFile.
        /// </summary>
        void save(string filename)
        {
            FileInfo fileInfo = new FileInfo(filename);
            saveToFile(filename);
        }

        /// <summary>
        /// Writes the records currently filtered in by the grid, so both grid record filters and
        /// the search filter apply, using only the visible columns. Nothing is written when no
        /// column is visible. A write failure is reported in a message box instead of propagating.
        /// </summary>
        private void saveToFile(string filename)
        {
            List<string> columnNames = GetColumnNames();
            int columnsCount = columnNames.Count;

            if (columnsCount < 1)
            {
                return;
            }
            // The column count is fixed up front, so each row fills exactly that many cells.
            ExportTable export = new ExportTable(columnsCount, "Tabellenauswertung");

            for (int i = 0; i < columnsCount; i++)
            {
                string name = columnNames[i];
                // Header labels are trimmed before export.
                name = name.Trim();
                export.SetHeader(i, name);
            }
            // Taken as a list snapshot before the rows are walked.
            List<Infragistics.Windows.DataPresenter.DataRecord> dataRecords = table.RecordManager.GetFilteredInDataRecords().ToList();
            foreach (Infragistics.Windows.DataPresenter.DataRecord dr in dataRecords)
            {
                object o = dr.DataItem;
                if (o == null)
                {
                    continue;
                }
                if (o is Asset)
                {
                    Asset asset = o as Asset;
                    List<object> columns = GetColumns(asset);
                    for (int i = 0; i < columnsCount; i++)
                    {
                        object o2 = columns[i];
                        export.SetColumn(i, o2);
                    }
                }
                // Advances even for non-Asset items, which therefore leave an empty row. Null
                // items are skipped without a row.
                export.NextRow();
            }
            try
            {
                export.Write(filename, ExportTable.TableExportFormats.TEF_Auto);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region  events
        /// <summary>
        /// Dialog title, filter and default extension come from resources. Cancelling the dialog
        /// saves nothing, and an existing file needs confirmation.
        /// </summary>
        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog m_saveDialog = new SaveFileDialog();
            m_saveDialog.Title = (string)FindResource("fileDialogTitle");
            m_saveDialog.CheckFileExists = false;
            m_saveDialog.Filter = (string)FindResource("fileDialogFilter");
            m_saveDialog.CheckPathExists = true;
            m_saveDialog.DefaultExt = (string)FindResource("fileDialogExt");
            m_saveDialog.ValidateNames = true;
            m_saveDialog.OverwritePrompt = true;
            if (m_saveDialog.ShowDialog() != true)
            {
                return;
            }
            var filename = m_saveDialog.FileName;
            save(filename);
        }

        /// <summary>
        /// Prints the grid visual in landscape with a page-number header. Mosaic pagination splits
        /// tables wider than a page across several pages.
        /// </summary>
        private void buttonPrint_Click(object sender, RoutedEventArgs e)
        {
            Report report = new Report();
            report.PageHeaderTemplate = TryFindResource("pageNumberDataTemplate") as DataTemplate;
            report.ReportSettings.RepeatType = RepeatType.PageBreak;
            report.ReportSettings.PageOrientation = PageOrientation.Landscape;
            report.ReportSettings.UserPageRangeEnabled = true;
            report.ReportSettings.HorizontalPaginationMode = HorizontalPaginationMode.Mosaic;
            EmbeddedVisualReportSection embeddedContent = new EmbeddedVisualReportSection(this.table);
            report.Sections.Add(embeddedContent);
            report.Print();
        }
        private void ButtonClearFilter_Click(object sender, RoutedEventArgs e)
        {
            ClearCurrentFilter();
        }
        /// <summary>
        /// Clears only record filters in the grid, then drops the selected set. SelectedSetChanged
        /// ignores a null selection, so the cleared filters are not re-applied.
        /// </summary>
        private void ClearCurrentFilter()
        {
            table.ClearCustomizations(CustomizationType.RecordFilters);
            viewmodel.SelectedSet = null;
        }
        /// <summary>
        /// Pre-fills the name popup with the last set's name so it can be overwritten easily.
        /// </summary>
        private void BtAddFilter_Click(object sender, RoutedEventArgs e)
        {
            if (viewmodel.LastSet != null)
            {
                NameTextBox.Text = viewmodel.LastSet.Name;
            }
            NamePopup.IsOpen = true;
            NameTextBox.Focus();
        }
        /// <summary>
        /// Saves the grid's current configuration under the entered name. A case-insensitive name
        /// clash asks first: Yes replaces the old set, No closes the popup without saving, and
        /// Cancel keeps the popup open.
        /// </summary>
        private void NewFilterSetSaveButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (WPF_Smart.FilterSet fs in viewmodel.FilterList)
            {
                if (fs.Name.ToUpper().Equals(viewmodel.FilterSetName.ToUpper()))
                {
                    MessageBoxResult mbr = MessageBox.Show((string)FindResource("DoubleFilter"), (string)FindResource("Question"), MessageBoxButton.YesNoCancel, icon: MessageBoxImage.Question);
                    if (mbr == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                    else if (mbr == MessageBoxResult.No)
                    {
                        NamePopup.IsOpen = false;
                        return;
                    }
                    else
                    {
                        viewmodel.FilterList.Remove(fs);
                    }
                    // Leaving the loop right after Remove avoids continuing a foreach over a list
                    // that was just modified.
                    break;
                }
            }
            NamePopup.IsOpen = false;
            WPF_Smart.FilterSet filterSet = new WPF_Smart.FilterSet
            {
                Name = viewmodel.FilterSetName,
                Data = table.GetConfigString()
            };
            viewmodel.AddNewSet(filterSet);
        }
        private void NewFilterSetCancelButton_Click(object sender, RoutedEventArgs e)
        {
            NamePopup.IsOpen = false;
        }
        /// <summary>
        /// Column moves and record filter changes (below) both mark the current filter set as
        /// changed in the view model.
        /// </summary>
        private void FiltersetChanged(object sender, Infragistics.Windows.DataPresenter.Events.FieldPositionChangedEventArgs e)
        {
            viewmodel.FiltersetChanged();
        }

        private void FiltersetChanged(object sender, Infragistics.Windows.DataPresenter.Events.RecordFilterChangedEventArgs e)
        {
            viewmodel.FiltersetChanged();
        }
        #endregion

        private void Table_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            viewmodel.MouseDoubleClick();
            // Marked handled so the grid does no further processing of the double click.
            e.Handled = true;
        }

        /// <summary>
        /// The page shown last is the current table evaluation. On reload, re-fetches the selected asset by id so the view model holds the current
        /// instance instead of a stale object.
        /// </summary>
        private void Tableevalpage_Loaded(object sender, RoutedEventArgs e)
        {
            // The view model is registered as current before the early return, so it is set even
            // when no asset is selected.
            TableEvalPageModel.Current = viewmodel;
            if (viewmodel.SelectedAsset == null)
            {
                return;
            }
            long assetid = viewmodel.SelectedAsset.AssetID;
            // The grid selection is cleared before the view model receives the fresh instance
            // looked up by id.
            table.SelectedDataItem = null;
            viewmodel.SelectedAsset = Model.Instance.GetAsset(assetid);
        }
    }
}
