/*
 * Shows the assets of the shared model in a grid that can be filtered and sorted, with columns
 * defined by the view model's Columns collection. The constructor binds a CollectionViewSource to
 * Model.Instance.AssetList and installs Filter, which hides archived assets, then applies every
 * filter of the current filter set and finally the free-text search box. Changes to the model's
 * lists or to Columns go through UpdateTable, which restarts a 200 ms one-shot timer and then
 * rebuilds the grid columns on the UI thread in CalcUpdate. Column changes are also serialized
 * into the settings, under TableColumns or InvColumns depending on IsInvSupport, and Loaded reads
 * them back. Context menus, command bindings and buttons add or remove columns and filters, save
 * named filter sets, and print or export the rows the grid currently shows.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Printing;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;

using Microsoft.Win32;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaction logic for TableControl.xaml
    /// </summary>
    public partial class TableControl : UserControl, IDisposable
    {
        /// <summary>
        /// View source whose Source the constructor binds to Model.Instance.AssetList; the grid
        /// shows its View.
        /// </summary>
        private System.Windows.Data.CollectionViewSource cvs = new System.Windows.Data.CollectionViewSource();
        /// <summary>
        /// Cached View of cvs. Filter and SortDescriptions are set on it, and each Refresh runs
        /// Filter again for every item.
        /// </summary>
        private System.Windows.Data.CollectionView view;
        /// <summary>
        /// Also the DataContext. It holds Columns, AllColumns, FilterSet and FilterSetList, which
        /// the handlers below read and change.
        /// </summary>
        public TableControlViewModel viewmodel = new TableControlViewModel();
        /// <summary>
        /// Created on the first keystroke in the search box and then reused, so every later
        /// keystroke defers the same refresh action.
        /// </summary>
        private DeferredAction deferredAction;
        /// <summary>
        /// Set by SetLocationFilter, even to null. CreateFlowDocument uses its Name for the printed
        /// title in inventory mode.
        /// </summary>
        private Location CurrentSelectedLocation;

        /// <summary>
        /// Column header under the last right click, either the sender itself or found by walking
        /// up the visual tree.
        /// </summary>
        private System.Windows.Controls.GridViewColumnHeader lasthitcolumn;

        /// <summary>
        /// One-shot debounce timer of UpdateTable. It is null when no rebuild is pending.
        /// </summary>
        private System.Timers.Timer timer;

        /// <summary>
        /// ColumnsContextMenu_Click compares e.Source with these by reference, so they must be the
        /// very instances shown in the menu.
        /// </summary>
        private MenuItem MI_Del;
        private MenuItem MI_Edit;
        private MenuItem MI_Jump;

        /// <summary>
        /// Recreated each time the filter menu opens and compared by reference in
        /// FilterContextMenu_Click. An entry not built on the last opening keeps an earlier
        /// instance that is no longer in the menu, so it matches nothing.
        /// </summary>
        private MenuItem FMI_Del;
        private MenuItem FMI_Edit;
        private MenuItem FMI_Location;
        private MenuItem FMI_Text;
        private MenuItem FMI_Number;
        private MenuItem FMI_Date;
        private MenuItem FMI_DelAll;

        /// <summary>
        /// Filter set name captured when the name popup opens; the Cancel button writes it back.
        /// </summary>
        private string oldname = "";

        #region IsInvSupport Dependency Property

        /// <summary>
        /// Defaults to false. When true, the filter area is hidden, columns are stored under
        /// InvColumns, and the printed header and the exported table name change.
        /// </summary>
        public static readonly DependencyProperty IsInvSupportProperty =
            DependencyProperty.Register("IsInvSupport", typeof(bool), typeof(TableControl),
            new PropertyMetadata(false, new PropertyChangedCallback(IsInvSupportChanged)));

        public bool IsInvSupport
        {
            get { return (bool)GetValue(IsInvSupportProperty); }
            set { SetValue(IsInvSupportProperty, value); }
        }

        /// <summary>
        /// Keeps FilterVisibility the inverse of IsInvSupport. The two callbacks set each other,
        /// but WPF only calls back on a real change, so the second assignment finds the value
        /// already in place and the chain stops.
        /// </summary>
        private static void IsInvSupportChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((TableControl)d).FilterVisibility = (((TableControl)d).IsInvSupport ? Visibility.Collapsed : Visibility.Visible);
        }

        #endregion

        #region FilterVisibilitiy Dependency Property

        /// <summary>
        /// Defaults to Visible. Changing it also flips IsInvSupport, so either property can be set
        /// from XAML.
        /// </summary>
        public static readonly DependencyProperty FilterVisibilityProperty =
            DependencyProperty.Register("FilterVisibility", typeof(Visibility), typeof(TableControl),
            new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(FilterVisibilityChanged)));

        public Visibility FilterVisibility
        {
            get { return (Visibility)GetValue(FilterVisibilityProperty); }
            set { SetValue(FilterVisibilityProperty, value); }
        }

        private static void FilterVisibilityChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // Visible gives the top grid row a star height so it shares the space. Otherwise the
            // row gets an Auto height and shrinks to its content.
            if (((TableControl)d).FilterVisibility == Visibility.Visible)
            {
                ((TableControl)d).TopRow.Height = new System.Windows.GridLength(1d, GridUnitType.Star);
                ((TableControl)d).IsInvSupport = false;
            }
            else
            {
                ((TableControl)d).TopRow.Height = new System.Windows.GridLength(0, GridUnitType.Auto);
                ((TableControl)d).IsInvSupport = true;
            }
        }

        #endregion

        /// <summary>
        /// Sets up the data flow: the model's list feeds cvs, cvs.View feeds the grid, and Filter
        /// decides which items the view shows.
        /// </summary>
        public TableControl()
        {
            // Set before InitializeComponent so that bindings in the XAML resolve against the view
            // model as soon as they are created.
            this.DataContext = this.viewmodel;
            InitializeComponent();

            // Each of these three model handlers only calls UpdateTable, so bursts of changes
            // collapse into one rebuild.
            Model.Instance.AssetList.CollectionChanged += this.AssetList_CollectionChanged;
            Model.Instance.AssetTypes.CollectionChanged += this.AssetTypes_CollectionChanged;
            Model.Instance.AttributeTypes.CollectionChanged += this.AttributeTypes_CollectionChanged;

            // Column edits are persisted to the settings in Columns_CollectionChanged before the
            // table is rebuilt.
            this.viewmodel.Columns.CollectionChanged += this.Columns_CollectionChanged;

            // Binding Source rather than assigning the list directly, so the view source follows
            // the AssetList property of Model.Instance.
            BindingOperations.SetBinding(this.cvs, CollectionViewSource.SourceProperty, new Binding("AssetList")
            {
                Source = Model.Instance
            });

            // The view exists once the Source is set. It is kept in a field so Filter, Refresh and
            // sorting all work on the same instance.
            this.view = (System.Windows.Data.CollectionView)cvs.View;

            this.AssetListView.ItemsSource = this.view;

            // Assigning Filter makes the view evaluate the predicate for every item right away.
            this.view.Filter = this.Filter;
        }

        /// <summary>
        /// Calls Dispose(false), which only sets the disposed flag. The timer is released only by
        /// an explicit Dispose.
        /// </summary>
        ~TableControl()
        {
            Dispose(false);
        }

        /// <summary>
        /// Checks run in order: non-assets and archived assets are hidden; each filter in FilterSet
        /// must accept the asset (all must pass); then the search text is tested. Any exception
        /// makes the method return false, which hides the item.
        /// </summary>
        private bool Filter(Object item)
        {
            if (item == null)
            {
                return false;
            }

            try
            {
                if (!(item is Asset))
                    return false;

                Asset a = item as Asset;

                if (a.Status == (int)StatusValues.svArchive)
                    return false;

                foreach (TableControlFilter tableControlFilter in this.viewmodel.FilterSet.Filter)
                {
                    if (!tableControlFilter.Accept(a))
                        return false;
                }

                // Read at the moment the filter runs. Typing only triggers the refresh, through
                // the deferred action.
                string srctext = this.FilterBox.Text;

                if (string.IsNullOrWhiteSpace(srctext))
                    return true;

                // Builds one lowercase string of all column values, each followed by a space, with
                // nulls skipped. For example, values "Pump" and "Hall 2" give "pump hall 2 ",
                // which SearchCompare tests against the typed text.
                String s = "";

                foreach (TableControlElement c in this.viewmodel.Columns)
                {
                    String s2 = c?.getValue(a)?.ToString()?.ToLower();

                    if (s2 != null)
                        s += s2 + " ";
                }

                // The search text is passed as typed, not lowercased, so any case handling is up
                // to SearchCompare.
                return ElneRel.SmartDispo.DBLogic.Common.SearchCompare(srctext, s);
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Clearing the text raises TextChanged, which schedules the refresh that brings back all
        /// unfiltered items.
        /// </summary>
        private void ButtonClearSearch_Click(object sender, RoutedEventArgs e)
        {
            if (this.FilterBox != null)
            {
                this.FilterBox.Text = "";
            }
        }

        /// <summary>
        /// Every keystroke calls Defer with 250 ms on the single action instance, whose only job is
        /// to refresh the view.
        /// </summary>
        private void FilterBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.deferredAction == null)
            {
                this.deferredAction = DeferredAction.Create(() =>
                {
                    this.view.Refresh();
                });
            }

            this.deferredAction.Defer(TimeSpan.FromMilliseconds(250));
        }

        /// <summary>
        /// Serializes the whole Columns list to an XML string and stores it as TableColumns, or as
        /// InvColumns in inventory mode. It runs on every Add, Remove or Clear, so clearing and
        /// refilling writes the settings once per change, and each write schedules a rebuild.
        /// </summary>
        private void Columns_CollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            var serializer = new XmlSerializer(this.viewmodel.Columns.GetType());

            using (var sw1 = new StringWriter())
            {
                serializer.Serialize(sw1, this.viewmodel.Columns);

                if (!IsInvSupport)
                    Model.Instance.Settings.TableColumns = sw1.ToString();
                else
                    Model.Instance.Settings.InvColumns = sw1.ToString();
            }

            this.UpdateTable();
        }

        /// <summary>
        /// Asset types, assets and attribute types all affect column values or value types, so each
        /// of their changes schedules a full rebuild.
        /// </summary>
        private void AssetTypes_CollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.UpdateTable();
        }

        private void AssetList_CollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.UpdateTable();
        }

        private void AttributeTypes_CollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.UpdateTable();
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not shift the indices still to be visited. A
        /// filter is dropped when its date, text or number column is set but the view model no
        /// longer knows that column. Filters with none of the three set are kept.
        /// </summary>
        private void CheckFilter()
        {
            for (Int32 i = this.viewmodel.FilterSet.Filter.Count - 1; i >= 0; --i)
            {
                TableControlFilter filter = this.viewmodel.FilterSet.Filter[i];
                Boolean remove = false;

                if (filter.DateColumn != null)
                {
                    if (!this.viewmodel.IsKnownColumn(filter.DateColumn))
                        remove = true;
                }

                if (filter.TextColumn != null)
                {
                    if (!this.viewmodel.IsKnownColumn(filter.TextColumn))
                        remove = true;
                }

                if (filter.NumberColumn != null)
                {
                    if (!this.viewmodel.IsKnownColumn(filter.NumberColumn))
                        remove = true;
                }

                if (remove)
                {
                    this.viewmodel.FilterSet.Filter.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Always clears all filters first, even for null. A null location leaves no filter but
        /// does not refresh the view. Otherwise one location filter is added, and the view and the
        /// filter list are refreshed.
        /// </summary>
        public void SetLocationFilter(Location loc)
        {
            this.viewmodel.FilterSet.Clear();

            this.CurrentSelectedLocation = loc;

            if (loc == null)
            {
                return;
            }

            TableControlFilter filter1 = new TableControlFilter(TableControlFilter.FilterTypes.FT_Location, this.viewmodel);

            filter1.AddLocation(loc);
            this.viewmodel.FilterSet.Add(filter1);
            this.view.Refresh();
            this.FilterListbox.Items.Refresh();
        }

        /// <summary>
        /// Rebuilds the grid columns from viewmodel.Columns. It returns early when there are no
        /// columns, no grid, or no assets; the last check comes after the cleanup but before the
        /// old columns are cleared, so with an empty asset list the previous columns stay on
        /// screen.
        /// </summary>
        private void CalcUpdate()
        {
            if (this.viewmodel.Columns.Count < 1)
                return;

            if (this.AssetListView == null)
                return;

            // The view model prepares its columns and drops unknown ones before CheckFilter, so
            // that filters pointing at removed columns go too.
            this.viewmodel.CreateColumns();

            this.viewmodel.CheckForNotExistingColumns();
            this.CheckFilter();

            GridView gridView1 = new GridView();

            gridView1.AllowsColumnReorder = true;

            // Walks backwards so that removals keep the remaining indices valid. Each removal
            // raises CollectionChanged, which saves the settings and schedules another
            // UpdateTable.
            for (int i = this.viewmodel.Columns.Count - 1; i >= 0; --i)
            {
                if (this.viewmodel.Columns[i] == null)
                    this.viewmodel.Columns.RemoveAt(i);
                else if (this.viewmodel.Columns[i].Title == null)
                    this.viewmodel.Columns.RemoveAt(i);
                else if (this.viewmodel.Columns[i].Title.Length < 1)
                    this.viewmodel.Columns.RemoveAt(i);
            }

            // The first asset serves as a sample for getValueType, which sets alignment and width
            // for the whole column.
            Asset asset = null;

            if (Model.Instance.AssetList.Count > 0)
                asset = Model.Instance.AssetList[0];
            else
                return;

            this.AssetListView.Columns.Clear();

            for (int i = 0; i < this.viewmodel.Columns.Count; i++)
            {
                TableControlElement col = this.viewmodel.Columns[i];
                TableControlElement.TCE_ValueType vt = col.getValueType(asset);
                string title = col.Title;

                if (title != null && title.Length >= 1)
                {
                    // SortMemberPath is the column's property name, so the grid's own header
                    // sorting orders by that property.
                    DataGridTemplateColumn gridviewcolumn = new DataGridTemplateColumn()
                    {
                        Header = title,
                        SortMemberPath = col.PropertyName,
                    };

                    DataTemplate cellTemplate = new DataTemplate();
                    FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));

                    // Cost-type columns go through AssetCostTypeStringConverter. All other columns
                    // bind the property text directly.
                    if (col.Type == TableControlElement.TableControlElementType.TCET_CurrentCostType)
                    {
                        var b = new Binding(col.PropertyName)
                        {
                            Converter = new AssetCostTypeStringConverter()
                        };

                        text.SetBinding(TextBlock.TextProperty, b);
                    }
                    else
                        text.SetBinding(TextBlock.TextProperty, new Binding(col.PropertyName));

                    // Double and integer columns are right-aligned so that their digits line up.
                    if (vt == TableControlElement.TCE_ValueType.VT_Double || vt == TableControlElement.TCE_ValueType.VT_Integer)
                    {
                        text.SetValue(TextBlock.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Right);
                    }

                    cellTemplate.VisualTree = text;
                    gridviewcolumn.CellTemplate = cellTemplate;

                    // Text and date columns start 140 pixels wide; all other types, including
                    // VT_None, start 60 pixels wide.
                    if (vt == TableControlElement.TCE_ValueType.VT_Text)
                        gridviewcolumn.Width = new DataGridLength(140, DataGridLengthUnitType.Pixel);
                    else if (vt == TableControlElement.TCE_ValueType.VT_Datetime)
                        gridviewcolumn.Width = new DataGridLength(140, DataGridLengthUnitType.Pixel);
                    else
                        gridviewcolumn.Width = new DataGridLength(60, DataGridLengthUnitType.Pixel);

                    this.AssetListView.Columns.Add(gridviewcolumn);
                }
            }

            // The view model is notified before the items are refreshed, so the rows are drawn
            // again against the new columns.
            this.viewmodel.NotifyAssetListChanged();

            this.AssetListView.Items.Refresh();
        }

        /// <summary>
        /// Stores the sender only when it is a column header; otherwise the field becomes null.
        /// </summary>
        private void TableControl_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.lasthitcolumn = sender as GridViewColumnHeader;
        }

        private void TableControlViewModel_Click(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader column = sender as GridViewColumnHeader;

            this.SortingHeader(column);
        }

        /// <summary>
        /// Debounces rebuilds: a pending timer is stopped and dropped, and a new 200 ms one-shot
        /// timer starts. Five calls within 200 ms therefore lead to a single CalcUpdate.
        /// </summary>
        public void UpdateTable()
        {
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }

            timer = new Timer(200);
            timer.AutoReset = false;
            timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
            timer.Start();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so CalcUpdate is queued to
        /// the UI thread with BeginInvoke. Clearing the field marks that no rebuild is pending any
        /// more.
        /// </summary>
        private void Timer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() => { this.CalcUpdate(); }));
            timer = null;
        }

        /// <summary>
        /// Builds a printable table from the rows the grid shows. The table width is printableWidth
        /// minus (2·30 + 4·4·2 + 3·2) = printableWidth − 98; for example, 794 gives 696 units.
        /// </summary>
        private FlowDocument CreateFlowDocument(double printableWidth, double printableHeight)
        {
            const double margin = 30d;
            const double padding = 4d;
            const double spacing = 2;
            FlowDocument document = new FlowDocument();

            double documentcolumnwidth = printableWidth - (2 * margin + padding * 4 * 2 + 3 * spacing);

            document.ColumnWidth = documentcolumnwidth;
            document.PagePadding = new Thickness(margin);
            document.PageWidth = printableWidth;
            document.PageHeight = printableHeight;

            Section section = new Section();

            // Only inventory mode gets a heading: a bold location line when a location is set,
            // then an italic line built from the "Datum" resource.
            if (IsInvSupport)
            {

                // Filterinfo
                if (CurrentSelectedLocation != null)
                {
                    Bold r = new Bold();

                    r.Inlines.Add(new Run(string.Format((string)FindResource("TableLocation"),
                        CurrentSelectedLocation.Name)));

                    Paragraph title = new Paragraph();

                    title.Inlines.Add(r);

                    section.Blocks.Add(title);
                }

                // Create subtitle with assetcount, day and current date/time
                int assetcount = this.view.Cast<object>().Count();

                Paragraph p = new Paragraph();
                Italic i = new Italic();

                string s1 = string.Format((string)FindResource("Datum"),
                    assetcount,
                    DateTime.Now.ToString("dddd"),
                    DateTime.Now.ToString("d. MMMM yyyy (H:mm)"));

                i.Inlines.Add(new Run(s1));

                p.Inlines.Add(i);

                section.Blocks.Add(p);
            }

            Paragraph paragraph1 = new Paragraph();

            // Create and fill table
            int numcolumns = viewmodel.Columns.Count;
            // paragraph1 is only used as an empty spacer paragraph before the table. The rows
            // themselves come from the grid's items, so they follow the current sort and filter.

            // Calculate column widths
            double[] columnwidths = new double[numcolumns];
            double columnwidthsum = 0;

            // Takes the on-screen widths of the grid columns by the same index as
            // viewmodel.Columns, which relies on CalcUpdate having built exactly one grid column
            // per view model column.
            for (int i = 0; i < numcolumns; i++)
            {
                columnwidths[i] = (this.AssetListView.Columns[i] as System.Windows.Controls.DataGridColumn).ActualWidth;
                columnwidthsum += columnwidths[i];
            }

            Table t = new Table();

            t.BorderBrush = Brushes.Black;
            t.BorderThickness = new Thickness(3);
            t.CellSpacing = 0;

            for (int i = 0; i < numcolumns; i++)
            {
                // Each printed column gets its share of the screen width. For example, screen
                // widths 140 and 60 (sum 200) on a 696-unit table give 487.2 and 208.8.
                t.Columns.Add(new TableColumn() { Width = new GridLength((double)((double)columnwidths[i]) / columnwidthsum * documentcolumnwidth, GridUnitType.Pixel) });
            }

            // Header
            t.RowGroups.Add(new TableRowGroup());
            // The header row is the first row of the single row group. Its cells show the grid
            // column headers in a bold white-on-gray style.
            t.RowGroups[0].Rows.Add(new TableRow());

            TableRow r1 = t.RowGroups[0].Rows[0];

            r1.Background = Brushes.DimGray;
            r1.Foreground = Brushes.White;
            r1.FontSize = 12;
            r1.FontWeight = FontWeights.Bold;

            for (int i = 0; i < numcolumns; i++)
            {
                r1.Cells.Add(new TableCell(new Paragraph(new Run((string)(this.AssetListView.Columns[i] as DataGridColumn).Header))));
            }

            // content

            int assetindex = 0;

            // Rows come from the grid's Items, so the printout follows the current filter and sort
            // order. assetindex starts at 0 and is incremented first, because row 0 is the header.
            for (int i = 0; i < this.AssetListView.Items.Count; i++)
            {
                var ii = this.AssetListView.Items[i];

                if (ii != null)
                {
                    if (ii is Asset)
                    {
                        Asset asset = ii as Asset;

                        t.RowGroups[0].Rows.Add(new TableRow());
                        assetindex++;

                        r1 = t.RowGroups[0].Rows[assetindex];
                        r1.FontSize = 10;

                        for (int j = 0; j < numcolumns; j++)
                        {
                            // Values come from getValue and ToString rather than from the cell
                            // bindings, so the cost-type converter does not apply here. A null
                            // value prints as an empty cell.
                            object o = (this.viewmodel.Columns[j]).getValue(asset);

                            string s = "";

                            if (o != null)
                                s = o.ToString();

                            System.Windows.Documents.TableCell tableC;

                            tableC = new TableCell(new Paragraph(new Run(s)))
                            {
                                BorderBrush = Brushes.DimGray,
                                BorderThickness = new Thickness(0.5),
                                Padding = new Thickness(padding, 0, padding, 0)
                            };

                            r1.Cells.Add(tableC);
                        }
                    }
                }
            }

            section.Blocks.Add(paragraph1);
            section.Blocks.Add(t);

            document.Blocks.Add(section);

            // finish

            return document;
        }

        /// <summary>
        /// Nothing is printed if the dialog is cancelled. Any failure while building or printing is
        /// reported in a message box instead of being thrown.
        /// </summary>
        private void buttonPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog printDlg = new PrintDialog();

            if (printDlg.ShowDialog() == true)
            {
                try
                {
                    PrintTicket pt = printDlg.PrintTicket;

                    if (pt.PageOrientation == System.Printing.PageOrientation.Landscape)
                    {
                        // A landscape ticket gets a new media size with width and height swapped,
                        // so the document below is laid out on the wide side of the page. The
                        // size name is kept, so the printer still receives the selected paper
                        // size; the swap is what matters here.
                        pt.PageMediaSize = new PageMediaSize(pt.PageMediaSize.PageMediaSizeName.Value, pt.PageMediaSize.Height.Value, pt.PageMediaSize.Width.Value);
                    }

                    // PrintTicket media sizes are in 1/96-inch units, the same units the
                    // FlowDocument page size uses, so the values are passed straight through.
                    FlowDocument fd = this.CreateFlowDocument(pt.PageMediaSize.Width.Value, pt.PageMediaSize.Height.Value);

                    // The same resource string names both the document and the print job.
                    fd.Name = (string)this.FindResource("DocName");

                    IDocumentPaginatorSource idocument = fd;

                    printDlg.PrintDocument(idocument.DocumentPaginator, (string)this.FindResource("DocName"));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Model.Instance.MainWindow, "Fehler beim Drucken: " + ex.Message,
                            "Auswertung drucken", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Dialog title, filter and default extension come from resources. The dialog itself asks
        /// before overwriting, and cancelling returns without writing.
        /// </summary>
        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();

            dlg.Title = (string)FindResource("fileDialogTitle");
            dlg.CheckFileExists = false;
            dlg.Filter = (string)FindResource("fileDialogFilter");
            dlg.CheckPathExists = true;
            dlg.DefaultExt = (string)FindResource("fileDialogExt");
            dlg.ValidateNames = true;
            dlg.OverwritePrompt = true;

            if (dlg.ShowDialog() != true)
                return;

            string filename = dlg.FileName;

            this.save(filename);
        }

        /// <summary>
        /// Writes the grid rows as a table through an OLE DB connection, deleting any existing file
        /// first. The table is named InventurListe in inventory mode and Tabellenauswertung
        /// otherwise.
        /// </summary>
        private void saveXLS(string filename)
        {
            FileInfo fileInfo = new FileInfo(filename);

            if (fileInfo.Exists)
                fileInfo.Delete();

            using (OleDbConnection conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;" +
                      "Data Source=" + filename + ";" +
                      "Extended Properties=Excel 8.0"))
            {
                // The first item is the type sample for the column definitions. A null first item
                // makes c zero, which means no typed columns and no rows are written.
                int c = this.AssetListView.Items.Count;

                Asset asset = null;

                if (c > 0)
                {
                    asset = (Asset)this.AssetListView.Items[0];

                    if (asset == null)
                        c = 0;
                }

                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                // Filltable
                String tablecmd = IsInvSupport ? "CREATE TABLE InventurListe (" : "CREATE TABLE Tabellenauswertung (";
                String tableinsert = "";

                for (int i = 0; i < this.viewmodel.Columns.Count; i++)
                {
                    TableControlElement col = this.viewmodel.Columns[i];

                    if (col.Title != null)
                    {
                        // Field names are made safe for the CREATE statement: umlauts and ß are
                        // spelled out, and every other character outside letters, digits, space
                        // and underscore becomes an underscore. For example, "Größe (m²)" becomes
                        // "Groesse _m__".
                        String fldname = col.Title.Trim();

                        fldname = fldname.Replace("Ä", "Ae");
                        fldname = fldname.Replace("ä", "ae");
                        fldname = fldname.Replace("Ö", "Oe");
                        fldname = fldname.Replace("ö", "oe");
                        fldname = fldname.Replace("Ü", "Ue");
                        fldname = fldname.Replace("ü", "ue");
                        fldname = fldname.Replace("ß", "ss");

                        string allowed = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz _0123456789";

                        String fldname2 = "";

                        for (int x = 0; x < fldname.Length; x++)
                        {
                            if (allowed.IndexOf(fldname[x]) < 0)
                                fldname2 += "_";
                            else
                                fldname2 += fldname[x];
                        }

                        // A comma goes before every column after the first, in both the column
                        // definition list and the insert column list.
                        if (i > 0)
                        {
                            tablecmd += ", ";
                            tableinsert += ", ";
                        }

                        tablecmd += "[" + fldname2 + "]";
                        tableinsert += "[" + fldname2 + "]";

                        // The SQL type follows the sample asset's value type: none gives
                        // VARCHAR(10), text VARCHAR(200), integer INTEGER, double DOUBLE, date
                        // DATETIME. Without assets, every column becomes VARCHAR(10).
                        if (c > 0)
                        {
                            if (this.viewmodel.Columns[i] != null)
                            {
                                switch ((this.viewmodel.Columns[i]).getValueType(asset))
                                {
                                    case TableControlElement.TCE_ValueType.VT_None:
                                        tablecmd += "VARCHAR(10)";
                                        break;
                                    case TableControlElement.TCE_ValueType.VT_Text:
                                        tablecmd += "VARCHAR(200)";
                                        break;
                                    case TableControlElement.TCE_ValueType.VT_Integer:
                                        tablecmd += "INTEGER";
                                        break;
                                    case TableControlElement.TCE_ValueType.VT_Double:
                                        tablecmd += "DOUBLE";
                                        break;
                                    case TableControlElement.TCE_ValueType.VT_Datetime:
                                        tablecmd += "DATETIME";
                                        break;
                                }
                            }
                            else
                                tablecmd += "VARCHAR(10)";
                        }
                        else   // Arbitrary, there are no assets
                            tablecmd += "VARCHAR(10)";
                    }
                }

                tablecmd += ")";

                using (OleDbCommand cmd = new OleDbCommand(tablecmd, conn))
                {
                    cmd.ExecuteNonQuery();
                }

                // Fill table
                if (c > 0)
                {
                    // One @PropertyN placeholder per column. OLE DB binds parameters by position,
                    // so they must be added in the same column order.
                    String insertcmd = IsInvSupport ? "Insert Into InventurListe (" + tableinsert + ") Values (" :
                        "Insert Into Tabellenauswertung (" + tableinsert + ") Values (";

                    for (int i = 0; i < this.viewmodel.Columns.Count; i++)
                    {
                        if (i > 0)
                            insertcmd += ", ";

                        insertcmd += string.Format("@Property{0}", i);
                    }

                    insertcmd += ")";

                    using (OleDbCommand cmd = new OleDbCommand(insertcmd, conn))
                    {
                        for (int i = 0; i < this.AssetListView.Items.Count; i++)
                        {
                            var ii = this.AssetListView.Items[i];

                            if (ii != null)
                            {
                                if (ii is Asset)
                                {
                                    // Parameters are cleared and refilled for each asset so that
                                    // one command serves every row. A null value is sent as
                                    // DBNull.
                                    cmd.Parameters.Clear();

                                    asset = ii as Asset;

                                    for (int j = 0; j < this.viewmodel.Columns.Count; j++)
                                    {
                                        object o = this.viewmodel.Columns[j].getValue(asset);

                                        cmd.Parameters.AddWithValue(string.Format("@Property{0}", j), o ?? DBNull.Value);
                                    }

                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hands the file name on to saveToFile, which does all the writing.
        /// </summary>
        private void save(string filename)
        {
            FileInfo fileInfo = new FileInfo(filename);

            this.saveToFile(filename);
        }

        /// <summary>
        /// Exports through ExportTable: one header per titled column (trimmed), then one row per
        /// non-null item, with null values stored as DBNull. Write failures are shown in a message
        /// box rather than thrown.
        /// </summary>
        private void saveToFile(string filename)
        {
            int n = this.AssetListView.Items.Count;

            Asset asset = null;

            if (n > 0)
            {
                asset = (Asset)this.AssetListView.Items[0];
            }

            ExportTable exp =
                new ExportTable(this.viewmodel.Columns.Count, "Tabellenauswertung");

            for (int i = 0; i < this.viewmodel.Columns.Count; i++)
            {
                TableControlElement col = this.viewmodel.Columns[i];

                if (col.Title != null)
                {
                    String fldname = col.Title.Trim();

                    exp.SetHeader(i, fldname);
                }
            }

            for (int i = 0; i < this.AssetListView.Items.Count; i++)
            {
                var ii = this.AssetListView.Items[i];

                if (ii != null)
                {
                    if (ii is Asset)
                    {
                        asset = ii as Asset;

                        for (int j = 0; j < this.viewmodel.Columns.Count; j++)
                        {
                            object o = this.viewmodel.Columns[j].getValue(asset) ?? DBNull.Value;

                            exp.SetColumn(j, o);
                        }
                    }
                    // NextRow runs for every non-null item, after its cells have been set.
                    exp.NextRow();
                }
            }

            try
            {
                exp.Write(filename, ExportTable.TableExportFormats.TEF_Auto);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes a UTF-8 file separated by semicolons and overwrites any existing file. With no
        /// columns, nothing is written at all.
        /// </summary>
        private void saveCSV(string filename)
        {
            if (this.viewmodel.Columns.Count < 1)
            {
                return;
            }

            String s = "";

            using (StreamWriter outputFile = new StreamWriter(filename, false, System.Text.Encoding.UTF8))
            {
                // Headerzeile schreiben.
                for (int i = 0; i < this.viewmodel.Columns.Count; i++)
                {
                    TableControlElement col = this.viewmodel.Columns[i];

                    if (col.Title != null)
                    {
                        String fldname = col.Title.Trim();

                        // Every field is wrapped in double quotes, and double quotes inside a
                        // value become apostrophes, so no escaping is needed. For example, Pump
                        // "A" is written as "Pump 'A'".
                        fldname = fldname.Replace('"', '\'');

                        if (i > 0)
                            s += ";";

                        s += "\"" + fldname + "\"";
                    }
                }

                outputFile.WriteLine(s);

                for (int i = 0; i < this.AssetListView.Items.Count; i++)
                {
                    s = "";

                    var item = this.AssetListView.Items[i];

                    if (item != null)
                    {
                        if (item is Asset)
                        {
                            Asset asset = item as Asset;

                            for (int j = 0; j < this.viewmodel.Columns.Count; j++)
                            {
                                object o = this.viewmodel.Columns[j].getValue(asset);
                                String s2 = o == null ? "" : o.ToString();
                                s2 = s2.Trim();
                                s2 = s2.Replace('"', '\'');

                                if (j > 0)
                                    s += ";";

                                s += "\"" + s2 + "\"";
                            }
                        }

                        // A line is written for every non-null item; an item that is not an Asset
                        // gives an empty line.
                        outputFile.WriteLine(s);
                    }
                }
            }
        }

        private void ColumnsContextMenu_Opened(Object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// There are three cases: the delete entry removes the column whose title is in its Tag,
        /// the edit entry opens the column dialog, and any other entry adds the column from
        /// AllColumns whose title equals its header.
        /// </summary>
        private void ColumnsContextMenu_Click(Object sender, RoutedEventArgs e)
        {
            if (!(e.Source is MenuItem))
                return;

            MenuItem mi = e.Source as MenuItem;
            String s = mi.Header.ToString();

            if (mi == MI_Del)
            {
                String s2 = mi.Tag.ToString();

                foreach (TableControlElement col in this.viewmodel.Columns)
                {
                    if (s2 == col.Title)
                    {
                        // Returning right after Remove is required, because continuing a foreach
                        // over a changed collection would throw.
                        this.viewmodel.Columns.Remove(col);
                        this.UpdateTable();
                        return;
                    }
                }
            }
            else if (mi == MI_Edit)
            {
                // When the dialog is confirmed, Columns is cleared and refilled with the dialog's
                // enabled columns in the dialog's order. Each change saves the settings, and the
                // timer merges the rebuilds.
                TableControlColumns sd = new TableControlColumns(this.viewmodel);

                if (sd.ShowDialog().Value)
                {
                    this.viewmodel.Columns.Clear();
                    this.UpdateTable();

                    foreach (Object o in sd.Columns)
                    {
                        if (o is TableControlElement c)
                        {
                            if (c.Enabled)
                            {
                                this.viewmodel.Columns.Add(c);
                            }
                        }
                    }

                    this.UpdateTable();
                }

                return;
            }
            else
            {
                // Only the first column with a matching title is added, and the loop stops there.
                foreach (TableControlElement col in this.viewmodel.AllColumns)
                {
                    if (col.Title == s)
                    {
                        this.viewmodel.Columns.Add(col);
                        this.UpdateTable();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the menu on every opening. Edit and delete appear only while a filter is
        /// selected, delete-all only while any filter exists, and the four entries that add a
        /// filter always appear.
        /// </summary>
        private void FilterContextMenu_Opened(Object sender, RoutedEventArgs e)
        {
            this.FilterContextMenu.Items.Clear();

            if (this.viewmodel.SelectedFilter != null)
            {

                {
                    this.FMI_Edit = new MenuItem()
                    {
                        Header = (string)FindResource("HeaderFilterEdit")
                    };

                    this.FilterContextMenu.Items.Add(this.FMI_Edit);
                }

                {
                    this.FMI_Del = new MenuItem()
                    {
                        Header = (string)FindResource("HeaderFilterDel")
                    };

                    this.FilterContextMenu.Items.Add(this.FMI_Del);
                }

                this.FilterContextMenu.Items.Add(new Separator());
            }

            if (this.viewmodel.FilterSet.AnyFilter)
            {
                {
                    this.FMI_DelAll = new MenuItem()
                    {
                        Header = (string)FindResource("HeaderFilterDelAll")
                    };

                    this.FilterContextMenu.Items.Add(this.FMI_DelAll);
                }

                this.FilterContextMenu.Items.Add(new Separator());
            }

            {
                this.FMI_Location = new MenuItem()
                {
                    Header = (string)FindResource("HeaderFilterLimit")
                };

                this.FilterContextMenu.Items.Add(this.FMI_Location);
            }

            {
                this.FMI_Text = new MenuItem()
                {
                    Header = (string)FindResource("HeaderFilterCompareText")
                };

                this.FilterContextMenu.Items.Add(this.FMI_Text);
            }

            {
                this.FMI_Number = new MenuItem()
                {
                    Header = (string)FindResource("HeaderFilterCompareNum")
                };

                this.FilterContextMenu.Items.Add(this.FMI_Number);
            }

            {
                this.FMI_Date = new MenuItem()
                {
                    Header = (string)FindResource("HeaderFilterCompareDate")
                };

                this.FilterContextMenu.Items.Add(this.FMI_Date);
            }
        }

        /// <summary>
        /// Matches the clicked entry by reference. A new filter is kept only when EditFilter
        /// returns true. The view and the filter list are refreshed after every branch, so each
        /// change shows at once.
        /// </summary>
        private void FilterContextMenu_Click(Object sender, RoutedEventArgs e)
        {
            if (!(e.Source is MenuItem))
                return;

            MenuItem mi = e.Source as MenuItem;

            if (mi == this.FMI_Edit)
            {
                if (this.viewmodel.SelectedFilter != null)
                    this.viewmodel.SelectedFilter.EditFilter();
            }
            else if (mi == this.FMI_Del)
            {
                if (this.viewmodel.SelectedFilter != null)
                    this.viewmodel.FilterSet.Remove(this.viewmodel.SelectedFilter);
            }
            else if (mi == this.FMI_DelAll)
            {
                this.viewmodel.FilterSet.Clear();
            }
            else if (mi == this.FMI_Location)
            {

                TableControlFilter filter = new TableControlFilter(TableControlFilter.FilterTypes.FT_Location, this.viewmodel);

                if (filter.EditFilter())
                    this.viewmodel.FilterSet.Add(filter);
            }
            else if (mi == this.FMI_Text)
            {
                TableControlFilter filter = new TableControlFilter(TableControlFilter.FilterTypes.FT_Text, this.viewmodel);

                if (filter.EditFilter())
                    this.viewmodel.FilterSet.Add(filter);
            }
            else if (mi == this.FMI_Number)
            {
                TableControlFilter filter = new TableControlFilter(TableControlFilter.FilterTypes.FT_Number, this.viewmodel);

                if (filter.EditFilter())
                    this.viewmodel.FilterSet.Add(filter);

                // After adding a number or date filter, the view model's CurrentFilter is cleared.
                this.viewmodel.CurrentFilter = null;
            }
            else if (mi == this.FMI_Date)
            {
                TableControlFilter filter = new TableControlFilter(TableControlFilter.FilterTypes.FT_Date, this.viewmodel);

                if (filter.EditFilter())
                    this.viewmodel.FilterSet.Add(filter);

                this.viewmodel.CurrentFilter = null;
            }

            this.view.Refresh();
            this.FilterListbox.Items.Refresh();
        }

        /// <summary>
        /// Hit-tests the click position, and if the visual hit is not a ListBoxItem, clears the
        /// filter list selection.
        /// </summary>
        private void FilterListbox_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (System.Windows.Media.VisualTreeHelper.HitTest(this, e.GetPosition(this)).VisualHit.GetType() != typeof(System.Windows.Controls.ListBoxItem))
                FilterListbox.UnselectAll();
        }

        /// <summary>
        /// Sends the selected asset to the controller. Setting Handled stops the double-click from
        /// bubbling further.
        /// </summary>
        private void AssetListView_MouseDoubleClick(Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Asset asset = (Asset)this.AssetListView.SelectedItem;

            if (asset != null)
                Model.Instance.Controller.GoToAsset(asset);

            e.Handled = true;
        }

        /// <summary>
        /// Stores the current name for Cancel, opens the name popup, and moves both logical and
        /// keyboard focus to its text box.
        /// </summary>
        private void SaveFilterSetButton_Click(Object sender, RoutedEventArgs e)
        {
            this.oldname = this.viewmodel.FilterSet.Name;
            this.NamePopup.IsOpen = true;
            this.NameTextBox.Focus();
            Keyboard.Focus(this.NameTextBox);
        }

        private void NewFilterSetCancelButton_Click(Object sender, RoutedEventArgs e)
        {
            this.viewmodel.FilterSet.Name = this.oldname;

            this.NamePopup.IsOpen = false;
        }

        /// <summary>
        /// Adds the current filter set to the view model's saved sets and closes the popup.
        /// </summary>
        private void NewFilterSetSaveButton_Click(Object sender, RoutedEventArgs e)
        {
            this.viewmodel.AddFilterSet(viewmodel.FilterSet);
            this.NamePopup.IsOpen = false;
        }

        /// <summary>
        /// Save is enabled only when the text is not empty. Whitespace still counts, so a single
        /// space enables it.
        /// </summary>
        private void NameTextBox_TextChanged(Object sender, TextChangedEventArgs e)
        {
            this.NewFilterSetSaveButton.IsEnabled = false;

            if (this.NameTextBox.Text == null)
                return;

            if (this.NameTextBox.Text.Length < 1)
                return;

            this.NewFilterSetSaveButton.IsEnabled = true;
        }

        private void FilterSetCombo_SelectionChanged(Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            LoadFilterSet();
        }

        /// <summary>
        /// Filter is removed before the set is swapped and put back afterwards. Assigning it again
        /// makes the view reapply the predicate against the new set.
        /// </summary>
        private void LoadFilterSet()
        {
            if (this.FilterSetCombo.SelectedItem == null)
                return;

            this.view.Filter = null;

            this.viewmodel.SetFilterSet((TableControlFilterSet)this.FilterSetCombo.SelectedItem);
            this.CalcUpdate();
            this.FilterListbox.Items.Refresh();

            this.view.Filter = this.Filter;

            // Resetting the selection lets the same set be picked again. The SelectionChanged this
            // raises ends at the null check above.
            this.FilterSetCombo.SelectedItem = null;
        }

        /// <summary>
        /// Enter takes the typed name, adds the set and closes the popup without using the Save
        /// button.
        /// </summary>
        private void NameTextBox_KeyDown(Object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == System.Windows.Input.Key.Return)
            {
                this.viewmodel.FilterSet.Name = this.NameTextBox.Text;
                this.viewmodel.AddFilterSet(this.viewmodel.FilterSet);
                this.NamePopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Header clicks bubble up from the grid, so the header is taken from OriginalSource rather
        /// than from the sender.
        /// </summary>
        private void AssetListView_Click(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader column = e.OriginalSource as GridViewColumnHeader;

            this.SortingHeader(column);
        }

        /// <summary>
        /// These button-menu handlers do the same as the matching filter context menu entries. The
        /// view is refreshed even when the dialog was cancelled.
        /// </summary>
        private void BMI_Location_Click(Object sender, RoutedEventArgs e)
        {
            TableControlFilter filter = new TableControlFilter(TableControlFilter.FilterTypes.FT_Location, this.viewmodel);

            if (filter.EditFilter())
                this.viewmodel.FilterSet.Add(filter);

            this.view.Refresh();
            this.FilterListbox.Items.Refresh();
        }

        private void BMI_Text_Click(Object sender, RoutedEventArgs e)
        {
            TableControlFilter filter = new TableControlFilter(TableControlFilter.FilterTypes.FT_Text, this.viewmodel);

            if (filter.EditFilter())
                this.viewmodel.FilterSet.Add(filter);

            this.view.Refresh();
            this.FilterListbox.Items.Refresh();
        }

        private void BMI_Number_Click(Object sender, RoutedEventArgs e)
        {
            TableControlFilter filter = new TableControlFilter(TableControlFilter.FilterTypes.FT_Number, this.viewmodel);

            if (filter.EditFilter())
                this.viewmodel.FilterSet.Add(filter);

            this.view.Refresh();
            this.FilterListbox.Items.Refresh();
        }

        private void BMI_Date_Click(Object sender, RoutedEventArgs e)
        {
            TableControlFilter filter = new TableControlFilter(TableControlFilter.FilterTypes.FT_Date, this.viewmodel);

            if (filter.EditFilter())
                this.viewmodel.FilterSet.Add(filter);

            this.view.Refresh();
            this.FilterListbox.Items.Refresh();
        }

        /// <summary>
        /// The clicked menu item's DataContext is the saved filter set it belongs to, and it is
        /// removed from FilterSetList.
        /// </summary>
        private void DelMenuItem_Click(Object sender, RoutedEventArgs e)
        {
            TableControlFilterSet tableControlFilterSet = (TableControlFilterSet)
                ((System.Windows.Controls.MenuItem)e.Source).DataContext;

            this.viewmodel.FilterSetList.Remove(tableControlFilterSet);
        }

        #region CommandBindings

        /// <summary>
        /// Does the same as a double click: the selected asset is passed to the controller.
        /// </summary>
        private void JumpCommandBinding_Executed(Object sender, ExecutedRoutedEventArgs e)
        {
            Asset asset = (Asset)this.AssetListView.SelectedItem;

            if (asset != null)
                Model.Instance.Controller.GoToAsset(asset);
        }

        /// <summary>
        /// Enabled only while an asset is selected.
        /// </summary>
        private void JumpCommandBinding_CanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            Asset asset = (Asset)this.AssetListView.SelectedItem;
            e.CanExecute = (asset != null);
        }

        private void DefineColumnsCommandBinding_CanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Same flow as the edit entry of the column menu: the list is cleared, then refilled with
        /// the enabled columns when the dialog is confirmed.
        /// </summary>
        private void DefineColumnsCommandBinding_Executed(Object sender, ExecutedRoutedEventArgs e)
        {
            TableControlColumns sd = new TableControlColumns(this.viewmodel);

            if (sd.ShowDialog().Value)
            {
                this.viewmodel.Columns.Clear();
                this.UpdateTable();

                foreach (Object o in sd.Columns)
                {
                    if (o is TableControlElement c)
                    {
                        if (c.Enabled)
                        {
                            this.viewmodel.Columns.Add(c);
                        }
                    }
                }

                this.UpdateTable();
            }
        }

        private void DelColumnCommandBinding_CanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void DelColumnCommandBinding_Executed(Object sender, ExecutedRoutedEventArgs e)
        {
            // The header text is matched against column titles. The loop breaks right after
            // Remove, because enumerating a changed collection would throw.
            String s = ((System.Windows.Controls.Primitives.DataGridColumnHeader)e.OriginalSource).Content.ToString();

            foreach (TableControlElement col in this.viewmodel.Columns)
            {
                if (s.Equals(col.Title))
                {
                    this.viewmodel.Columns.Remove(col);
                    this.UpdateTable();
                    break;
                }
            }
        }
        #endregion

        private void Tablecontrol_Loaded(Object sender, RoutedEventArgs e)
        {
            // Unsubscribed while InitColumns fills Columns from the stored XML, so loading does
            // not write the settings back once per column. The setting read depends on
            // IsInvSupport at load time.
            this.viewmodel.Columns.CollectionChanged -= this.Columns_CollectionChanged;


            if (!IsInvSupport)
                this.viewmodel.InitColumns(Model.Instance.Settings.TableColumns);
            else
                this.viewmodel.InitColumns(Model.Instance.Settings.InvColumns);

            this.viewmodel.Columns.CollectionChanged += this.Columns_CollectionChanged;

            // Set focus on list, otherwise show context menu does not work...
            AssetListView.Focus();
        }

        private void FilterListbox_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.viewmodel.SelectedFilter != null)
                this.viewmodel.SelectedFilter.EditFilter();
        }

        /// <summary>
        /// Walks up from the clicked element to the nearest GridViewColumnHeader; the result is
        /// null when the click was not inside a header. Handled stays false so the context menu
        /// still opens.
        /// </summary>
        private void AssetListView_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DependencyObject depObj = e.OriginalSource as DependencyObject;

            while (depObj != null && !(depObj is System.Windows.Controls.GridViewColumnHeader))
            {
                depObj = VisualTreeHelper.GetParent(depObj);
            }

            this.lasthitcolumn = depObj as System.Windows.Controls.GridViewColumnHeader;

            e.Handled = false;
        }

        /// <summary>
        /// Sort state: the header sorted last, its arrow adorner, and the last SortDescription
        /// applied.
        /// </summary>
        private System.Windows.Controls.GridViewColumnHeader listViewSortCol;
        private SortAdorner listViewSortAdorner;
        private SortDescription? lastdescription;

        /// <summary>
        /// Sorts the view by the clicked column's DisplayMemberBinding path. Clicking the same
        /// column toggles the order, so three clicks give ascending, descending, ascending; a new
        /// column always starts ascending. A column without a path (or bound to ".") just clears
        /// the sort and the arrow.
        /// </summary>
        private void SortingHeader(System.Windows.Controls.GridViewColumnHeader column)
        {
            if (this.view == null)
                return;

            if (column == null)
                return;

            if (column.Column == null)
                return;

            String columnBinding = string.Empty;

            if (column.Column.DisplayMemberBinding is Binding b)
            {
                if (b.Path.Path != ".")
                    columnBinding = b.Path.Path;
            }

            if (this.listViewSortCol != null)
            {
                // The old arrow is removed before any new sort, so only one header ever shows an
                // arrow.
                AdornerLayer.GetAdornerLayer(listViewSortCol)?.Remove(this.listViewSortAdorner);
            }

            this.view.SortDescriptions.Clear();

            if (!string.IsNullOrEmpty(columnBinding))
            {
                ListSortDirection newDir = ListSortDirection.Ascending;

                if (listViewSortCol == column && listViewSortAdorner.Direction == newDir)
                    newDir = ListSortDirection.Descending;

                this.listViewSortCol = column;

                this.listViewSortAdorner = new SortAdorner(listViewSortCol, newDir) { TopPlacement = true };

                AdornerLayer.GetAdornerLayer(listViewSortCol).Add(this.listViewSortAdorner);

                this.lastdescription = new SortDescription(columnBinding, newDir);

                this.view.SortDescriptions.Add((SortDescription)lastdescription);
            }
        }

        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader column = sender as GridViewColumnHeader;

            this.SortingHeader(column);
        }
        /// <summary>
        /// Makes a second Dispose call do nothing.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// On an explicit dispose, the pending debounce timer is stopped and released. From the
        /// finalizer, only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (this.timer != null)
                    {
                        this.timer.Stop();
                        this.timer.Dispose();
                        this.timer = null;
                    }
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// The finalizer still runs later, but by then the flag is set, so Dispose(false) does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
