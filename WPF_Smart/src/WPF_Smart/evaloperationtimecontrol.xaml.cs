/*
 * Builds an operating-hours and activity-hours report for every non-archived asset over a month
 * picked from the year and month combos, and shows it in a filterable grid that can be saved as
 * CSV or printed. Calc, run from the calc buttons, optionally reloads timestamps and rebuilds one
 * timeline per asset in RefillList. It then fills the shared Rows collection through ShowDaily,
 * ShowMonthly or ShowTimestamps, depending on the sheet type. Accept applies the filter text, and
 * the grid view, the CSV export and the printed table all use it. Changing any combo clears Rows
 * and IsValid, so a new calculation is needed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using ElneRel.SmartDispo.BusinessObjects;
using Microsoft.Win32;
using System.Printing;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace WPF_Smart
{
    /// <summary>
    /// Interaction logic for EvalOperationTimeControl.xaml
    /// </summary>
    public partial class EvalOperationTimeControl : UserControl
    {
        /// <summary>
        /// Static backing store for Rows, so every instance of this control shares one result
        /// collection.
        /// </summary>
        public static ObservableCollection<EvalOPRow> _Rows = new ObservableCollection<EvalOPRow>();
        public EvalOperationTimeControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Guards the Loaded handler, because WPF can raise Loaded again when the control is
        /// re-attached to the visual tree, and the year list must not be filled twice.
        /// </summary>
        Boolean firstload = true;
        /// <summary>
        /// Month label in "MMM, yyyy" form, set by Calc and used in the default save file name and
        /// the print header. It stays empty until a calculation has run.
        /// </summary>
        private string when = "";


        /// <summary>
        /// Fills the year combo with the current year and the nine years before it, then preselects
        /// the current year and month. For example, in 2024 the items read 2024 down to 2015, with
        /// Tags 0 to -9.
        /// </summary>
        private void Evaloperationtimecontrol_Loaded(object sender, RoutedEventArgs e)
        {
            if (!firstload) return;
            firstload = false;
            int actualyear = DateTime.Now.Year;

            // add years
            for (int i = 0; i > -10; i--)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Tag = i;
                item.Content = (actualyear + i).ToString();
                YearCombo.Items.Add(item);
            }
            YearCombo.SelectedIndex = 0;
            int actualmonth = DateTime.Now.Month;
            // SelectedIndex is zero-based, so month 3 selects index 2.
            MonthCombo.SelectedIndex = actualmonth - 1;
        }
        /// <summary>
        /// Timelines keyed by AssetID, rebuilt from scratch by RefillList on every calculation.
        /// </summary>
        private SortedDictionary<long, TrackerTimeline> list = new SortedDictionary<long, TrackerTimeline>();

        public static ObservableCollection<EvalOPRow> Rows
        { get { return _Rows; } set { _Rows = value; } }

        /// <summary>
        /// Any change of period or sheet type discards the shown results and marks them invalid, so
        /// a grid never shows numbers for a different selection.
        /// </summary>
        private void MonthCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Rows.Clear();
            IsValid = false;
        }

        private void YearCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Rows.Clear();
            IsValid = false;
        }

        private void TypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Rows.Clear();
            IsValid = false;
        }

        /// <summary>
        /// Rebuilds the asset-to-timeline map from the timestamps currently held by the model.
        /// Assets without a timestamp list are skipped, and each asset's stamps are added to its
        /// own timeline.
        /// </summary>
        private void RefillList()
        {
            list.Clear();
            // Called before any timeline is built in this pass.
            TrackerTimeline.UpdateTrackerCache();
            foreach (Asset asset in Model.Instance.AssetList)
            {
                if (asset.Timestamps == null) continue;
                // Archived assets are excluded from the evaluation.
                if (asset.Status == (int)StatusValues.svArchive) continue;
                long assetid = asset.AssetID;
                TrackerTimeline timeline;
                if (!list.TryGetValue(assetid, out timeline))
                {
                    timeline = new TrackerTimeline(asset);
                    list.Add(assetid, timeline);
                }
                foreach (TrackerTimestamp ts in asset.Timestamps)
                {
                    timeline.AddStamp(ts);
                }
            }
        }

        private void ButtonClearSearch_Click(object sender, RoutedEventArgs e)
        {
            if (TBFilter != null)
                TBFilter.Text = "";
        }
        /// <summary>
        /// Default true, so the first calculation reloads all timestamps. Calc sets it false
        /// afterwards, and the load-and-calc button sets it true again.
        /// </summary>
        public bool notloaded
        {
            get { return (bool)GetValue(notloadedProperty); }
            set { SetValue(notloadedProperty, value); }
        }
        public static readonly DependencyProperty notloadedProperty =
            DependencyProperty.Register("notloaded", typeof(bool), typeof(EvalOperationTimeControl), new PropertyMetadata(true));
        /// <summary>
        /// True only after Calc has completed without an exception; cleared whenever the selection
        /// changes or a new run starts.
        /// </summary>
        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }
        public static readonly DependencyProperty IsValidProperty =
            DependencyProperty.Register("IsValid", typeof(bool), typeof(EvalOperationTimeControl), new PropertyMetadata(false));
        /// <summary>
        /// Runs one evaluation: shows a waiting message, reloads timestamps if needed, rebuilds the
        /// timelines and fills Rows for the selected month. If anything throws, Rows is cleared,
        /// the waiting state is ended and a message box shows the error. Finished is therefore
        /// called on both paths.
        /// </summary>
        private async Task Calc()
        {
            if (notloaded)
                Model.Instance.setWaiting((String)this.FindResource("LoadAndCalc"));
            else
                Model.Instance.setWaiting((string)this.FindResource("Calc"));
            try
            {
                if (notloaded)
                {
                    await Model.Instance.ReloadAllTimestampsAsync();
                }
                notloaded = false;
                RefillList();
                Rows.Clear();
                IsValid = false;

                // Orders the assets by ErpID for output. Only the first asset found with a given
                // ErpID is kept, so later assets sharing that ErpID produce no rows.
                SortedList<string, long> sorted = new SortedList<string, long>();
                foreach (TrackerTimeline timeline in list.Values)
                {
                    if(!sorted.ContainsKey(timeline.asset.ErpID))
                    {
                        sorted.Add(timeline.asset.ErpID, timeline.asset.AssetID);
                    }
                }

                int sheettype = TypeCombo.SelectedIndex;

                int m = MonthCombo.SelectedIndex + 1;
                // SelectionBoxItem is the Content string of the selected year item, such as
                // "2024", so it parses to the year.
                int y = int.Parse((string)YearCombo.SelectionBoxItem);
                DateTime start = new DateTime(y, m, 1); // first day in month
                start = DateTime.SpecifyKind(start, DateTimeKind.Local);
                // The period is half-open from the first of the month to the first of the next.
                // For example, February 2024 runs from 2024-02-01 to 2024-03-01.
                DateTime end = start.AddMonths(1); // first day in next month
                when = start.ToString("MMM, yyyy");

                foreach(long assetid in sorted.Values)
                {
                    // Yields to the dispatcher between assets so the UI stays responsive during
                    // long runs.
                    await Task.Delay(1);
                    TrackerTimeline timeline = null;
                    if (list.TryGetValue(assetid, out timeline))
                    {
                        if (timeline == null) continue;
                        if (timeline.asset == null) continue;
                        // Index 0 gives a daily sheet, 1 gives start and end of the month, and 2
                        // gives every raw timestamp. Any other index adds no rows.
                        switch (sheettype)
                        {
                            case 0:
                            ShowDaily(timeline, start, end);
                            break;
                            case 1:
                            ShowMonthly(timeline, start, end);
                            break;
                            case 2:
                            ShowTimestamps(timeline, start, end);
                            break;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Rows.Clear();
                IsValid = false;
                Model.Instance.Finished();
                MessageBox.Show(Model.Instance.MainWindow, "Fehler bei der Auswertung: " + ex.Message, "Auswertung", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }
            Model.Instance.Finished();
            IsValid = true;
        }

        /// <summary>
        /// Adds one row per day from start through end inclusive, so a 31-day month gives 32 rows,
        /// the last dated on the first of the next month. Hours are the counter values at midnight
        /// of each day. The diff columns are cumulative from the month start, and the daily columns
        /// are the increase up to the next midnight.
        /// </summary>
        private void ShowDaily(TrackerTimeline timeline, DateTime start, DateTime end)
        {
            if (timeline == null) return;
            if (timeline.asset == null) return;
            // Assets with no stamps inside the month are left out entirely.
            if (timeline.NumStampsBetween(start, end) == 0) return;

            double? OPStart = timeline.GetOperatingHoursAt(start, false);
            double? ACStart = timeline.GetOperatingHoursAt(start, true);
            double? OPEnd = timeline.GetOperatingHoursAt(end, false);
            double? ACEnd = timeline.GetOperatingHoursAt(end, true);
            double? nextOPEnd = null;
            double? nextACEnd = null;

            bool first = true;

            // The end values read here serve only this all-empty check, since the loop overwrites
            // them.
            if (!OPStart.HasValue && !OPEnd.HasValue && !ACStart.HasValue && !ACEnd.HasValue) return;
            for (DateTime i = start; i <= end; i = i.AddDays(1.0))
            {
                DateTime nextday = i.AddDays(1.0);
                // Each day's end value is the previous iteration's next-day value, so every
                // counter is read once per day, apart from the first day.
                if (first)
                {
                    OPEnd = timeline.GetOperatingHoursAt(i, false);
                    ACEnd = timeline.GetOperatingHoursAt(i, true);
                    first = false;
                }
                else
                {
                    OPEnd = nextOPEnd;
                    ACEnd = nextACEnd;
                }

                nextOPEnd = timeline.GetOperatingHoursAt(nextday, false);
                nextACEnd = timeline.GetOperatingHoursAt(nextday, true);

                EvalOPRow row = new EvalOPRow();
                    row.SetAsset(timeline.asset);
                    row.Timestamp = i;
                    row.OPHours = OPEnd;
                    // If the counter has no value at the month start, the first known value
                    // becomes the baseline. Otherwise the diffs would stay null for the whole
                    // month.
                    if (!OPStart.HasValue && OPEnd.HasValue) OPStart = OPEnd;
                    row.OPHourDiff = (OPStart.HasValue && OPEnd.HasValue) ? (OPEnd - OPStart) : null;
                    row.ACHours = ACEnd;
                    if (!ACStart.HasValue && ACEnd.HasValue) ACStart = ACEnd;
                    row.ACHourDiff = (ACEnd.HasValue && ACStart.HasValue) ? (ACEnd - ACStart) : null;

                    // The last row lies at the period end, and its next day is outside the month,
                    // so its daily values stay null. For example, OP at 100 on day 1 and 108 on
                    // day 2 gives day 1 a diff of 0 and a daily value of 8.
                    if (i < end)
                    {
                        row.OPHoursDaily = (OPEnd.HasValue && nextOPEnd.HasValue) ? (nextOPEnd - OPEnd) : null;
                        row.ACHoursDaily = (ACEnd.HasValue && nextACEnd.HasValue) ? (nextACEnd - ACEnd) : null;
                    }
                    Rows.Add(row);
            }
        }

        /// <summary>
        /// Adds two rows per asset: the counters at the month start, and the counters at the month
        /// end with their differences. For example, OP 500 at the start and 620 at the end gives an
        /// OPHourDiff of 120 on the second row.
        /// </summary>
        private void ShowMonthly(TrackerTimeline timeline, DateTime start, DateTime end)
        {
            if (timeline == null) return;
            if (timeline.asset == null) return;
            if (timeline.NumStampsBetween(start, end) == 0) return;

            double? OPStart = timeline.GetOperatingHoursAt(start, false);
            double? ACStart = timeline.GetOperatingHoursAt(start, true);
            double? OPEnd = timeline.GetOperatingHoursAt(end, false);
            double? ACEnd = timeline.GetOperatingHoursAt(end, true);
            if (!OPStart.HasValue && !OPEnd.HasValue && !ACStart.HasValue && !ACEnd.HasValue) return;

            EvalOPRow startrow = new EvalOPRow();
            startrow.SetAsset(timeline.asset);
            startrow.Timestamp = start;
            startrow.OPHours = OPStart;
            startrow.ACHours = ACStart;
            Rows.Add(startrow);

            EvalOPRow row = new EvalOPRow();
            row.SetAsset(timeline.asset);
            row.Timestamp = end;
            row.OPHours = OPEnd;
            if (OPStart.HasValue && OPEnd.HasValue)
                row.OPHourDiff = OPEnd.Value - OPStart.Value;
            row.ACHours = ACEnd;
            if (ACStart.HasValue && ACEnd.HasValue)
                row.ACHourDiff = ACEnd.Value - ACStart.Value;
            Rows.Add(row);

        }

        /// <summary>
        /// Lists every stored stamp inside the period with its counters. The diff columns are
        /// relative to the first stamp in the period that has that counter, and the daily activity
        /// figure comes from the timeline for each stamp.
        /// </summary>
        private void ShowTimestamps(TrackerTimeline timeline, DateTime from, DateTime until)
        {
            if (timeline == null) return;
            if (timeline.asset == null) return;
            // Local period bounds are converted to UTC before the stamps are queried.
            List<TrackerTimestamp> stamps = timeline.StampsBetween(from.ToUniversalTime(), until.ToUniversalTime());
            if (stamps.Count == 0) return;

            bool first = true;
            bool firstac = true;
            double firstoperatinghours = 0.0;
            double firstactivityhours = 0.0;

            foreach (TrackerTimestamp ts in stamps)
            {
                double? OP = null;
                double? AC = null;
                // Stamps for which the timeline yields no counter values are skipped.
                if (!timeline.GetOPandAC(ts, out OP, out AC)) continue;
                    EvalOPRow row = new EvalOPRow();
                    row.SetAsset(timeline.asset);
                    row.Timestamp = ts.Timestamp;
                    row.OPHours = OP;
                    row.ACHours = AC;
                    if (OP != null)
                    {
                        // The OP and AC baselines are tracked separately because a counter may
                        // first appear on a later stamp. For example, a first OP of 250.0 and a
                        // later 262.5 give a diff of 12.5.
                        if (first)
                        {
                            firstoperatinghours = OP.Value;
                            first = false;
                        }
                        row.OPHourDiff = OP - firstoperatinghours;
                    }
                    if (AC != null)
                    {
                        if (firstac)
                        {
                            firstactivityhours = AC.Value;
                            firstac = false;
                        }
                        row.ACHourDiff = AC - firstactivityhours;
                    }
                    row.ACHoursDaily = timeline.GetActivityHoursPerDay(ts);
                    Rows.Add(row);
            }
        }

        private void ButtonCalc_Click(object sender, RoutedEventArgs e)
        {
            Calc();
        }

        /// <summary>
        /// Forces a full timestamp reload before calculating.
        /// </summary>
        private void ButtonLoadAndCalc_Click(object sender, RoutedEventArgs e)
        {
            notloaded = true;
            Calc();
        }

        /// <summary>
        /// Filter rule shared by the grid, the CSV export and the printout. An empty filter accepts
        /// every row. Otherwise the match is a case-insensitive substring search over the text
        /// columns, the local timestamp and the numbers formatted with two decimals.
        /// </summary>
        private bool Accept(EvalOPRow row)
        {
            String match = TBFilter.Text;
            if (String.IsNullOrEmpty(match))
                return true;
            match = match.ToUpper();
            if (row.Name?.ToUpper()?.Contains(match) == true) return true;
            if (row.ErpID?.ToUpper()?.Contains(match) == true) return true;
            if (row.Serial?.ToUpper()?.Contains(match) == true) return true;
            if (row.Typename?.ToUpper()?.Contains(match) == true) return true;
            if (row.Timestamp.ToLocalTime().ToString("dd.MM.yy HH:mm:ss").Contains(match)) return true;
            // "F2" uses the current culture, so the typed decimal separator must match it, for
            // example "12,50" in a culture that uses a comma.
            if (row.OPHours?.ToString("F2").Contains(match) == true) return true;
            if (row.OPHourDiff?.ToString("F2").Contains(match) == true) return true;
            if (row.OPHoursDaily?.ToString("F2").Contains(match) == true) return true;
            if (row.ACHours?.ToString("F2").Contains(match) == true) return true;
            if (row.ACHourDiff?.ToString("F2").Contains(match) == true) return true;
            if (row.ACHoursDaily?.ToString("F2").Contains(match) == true) return true;
            return false;
        }

        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            EvalOPRow row = (EvalOPRow)e.Item;
            e.Accepted = Accept(row);
        }

        /// <summary>
        /// Re-runs the filter on the grid's view; this requires the grid's ItemsSource to be a
        /// ListCollectionView.
        /// </summary>
        private void TBFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            ListCollectionView FilteredView = (ListCollectionView)Grid.ItemsSource;
            FilteredView.Refresh();
        }

        /// <summary>
        /// Writes the grid's column headers and then every row that passes the current filter as
        /// semicolon-separated, double-quoted fields. Double quotes inside headers become
        /// apostrophes so the quoting stays intact.
        /// </summary>
        async Task saveCSV(string filename)
        {
            string s = "";
            List<String> headers =
                Grid.Columns.Select(e => e.Header.ToString()).ToList();
            using (StreamWriter outputFile = new StreamWriter(filename, false, System.Text.Encoding.UTF8))
            {
                for (int i = 0; i < headers.Count; i++)
                {
                    string header = headers[i];
                    header = header.Replace('"', '\'');
                    if (i > 0)
                        s += ";";
                    s += "\"" + header + "\"";
                }
                outputFile.WriteLine(s);
                for (int j=0; j < Rows.Count; j++)
                {
                    // Yields every tenth row so large exports do not freeze the UI.
                    if(j%10 == 0) await Task.Delay(5);
                    EvalOPRow row = Rows[j];
                    if(Accept(row))
                    {
                        // The field order must match the grid's column order used for the headers.
                        // Null numbers format as empty quoted fields, and the timestamp uses the
                        // default DateTime format, unlike the grid filter and the printout.
                        s = String.Format("\"{0}\";\"{1}\";\"{2}\";\"{3}\";\"{4}\";\"{5:F2}\";\"{6:F2}\";\"{7:F2}\";\"{8:F2}\";\"{9:F2}\";\"{10:F2}\"",
                                row.ErpID,
                                row.Name,
                                row.Typename,
                                row.Serial,
                                row.Timestamp,
                                row.OPHours,
                                row.OPHourDiff,
                                row.OPHoursDaily,
                                row.ACHours,
                                row.ACHourDiff,
                                row.ACHoursDaily);
                        outputFile.WriteLine(s);
                    }
                }
            }
        }

        /// <summary>
        /// Asks for a target file, with a default name built from the month label, and returns
        /// without writing if the dialog is cancelled.
        /// </summary>
        async Task ButtonSave()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = (String)FindResource("fileDialogTitle");
            dlg.CheckFileExists = false;
            dlg.Filter = (String)FindResource("fileDialogFilter");
            dlg.CheckPathExists = true;
            dlg.DefaultExt = (String)FindResource("fileDialogExt");
            dlg.ValidateNames = true;
            dlg.OverwritePrompt = true;
            dlg.FileName = String.Format((String)FindResource("filename"), when);
            if (dlg.ShowDialog() != true)
                return;
            string filename = dlg.FileName;
            await saveCSV(filename);
        }
        /// <summary>
        /// Async void event handler: exceptions from the dialog or from writing the file are caught
        /// here and shown, not passed to the dispatcher.
        /// </summary>
        private async void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await ButtonSave();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Model.Instance.MainWindow, "Fehler beim Speichern: " + ex.Message, "Auswertung speichern", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Builds a printable FlowDocument from the grid's first eleven columns, with an italic
        /// header line and one table row per filtered result row. Table column widths follow the
        /// on-screen column widths.
        /// </summary>
        async Task<FlowDocument> CreateFlowDocument(double printableWidth, double printableHeight)
        {
            double borderwidth = 30;
            double cellpadding = 4;
            double borderthickness = 2;
            FlowDocument doc = new FlowDocument();
            // The usable width subtracts the page padding, cell padding and borders: 2*30 + 4*4*2
            // + 3*2 = 98. For example, a width of 1122.5 leaves 1024.5, and setting it as
            // ColumnWidth keeps the table in one flow column.
            Double columnwidth = printableWidth - (2.0 * borderwidth + cellpadding * 4.0 * 2.0 + 3.0 * borderthickness);
            doc.ColumnWidth = columnwidth;
            doc.PagePadding = new Thickness(borderwidth);
            doc.PageWidth = printableWidth;
            doc.PageHeight = printableHeight;
            doc.FontFamily = new FontFamily("Arial");

            Section sec = new Section();

            Paragraph paragraph1 = new Paragraph();

            Italic wholeDocItalic = new Italic();
            wholeDocItalic.Inlines.Add(new Run(
                String.Format((String)FindResource("PrintDocHeader"),when)
            ));
            paragraph1.Inlines.Add(wholeDocItalic);

            int numcolumns = 11;
            double[] cwidth = new double[numcolumns];
            double totalwidth = 0.0;
            for(int i = 0; i < numcolumns; i++)
            {
                // Requires at least eleven grid columns, in the same order as the cell switch
                // below.
                cwidth[i] = Grid.Columns[i].ActualWidth;
                totalwidth = totalwidth + cwidth[i];
            }
            Table tab = new Table();
            tab.BorderBrush = Brushes.Black;
            tab.BorderThickness = new Thickness(3);
            tab.CellSpacing = 0;
            for (int i = 0; i < numcolumns; i++)
            {
                // Each column gets its share of the usable width in proportion to its screen
                // width. For example, a 100-pixel column out of 1000 gets a tenth.
                tab.Columns.Add(new TableColumn() {Width=new GridLength(columnwidth/totalwidth*cwidth[i], GridUnitType.Pixel) });
            }
            tab.RowGroups.Add(new TableRowGroup());

            tab.RowGroups[0].Rows.Add(new TableRow());
            TableRow ThisRow = tab.RowGroups[0].Rows[0];
            ThisRow.Background = Brushes.DimGray;
            ThisRow.Foreground = Brushes.White;
            ThisRow.FontSize =10;
            ThisRow.FontWeight = FontWeights.Bold;
            for (int i = 0; i < numcolumns; i++)
            {
                ThisRow.Cells.Add(new TableCell(new Paragraph(new Run((String)Grid.Columns[i].Header))));
            }

            // rownr counts the table rows already added, starting with the header at 0, so ++rownr
            // points at the row just appended.
            for (int j = 0, rownr=0; j < Rows.Count; j++)
            {
                if(j%10 == 0) await Task.Delay(5);
                EvalOPRow row = Rows[j];
                if(Accept(row))
                {
                    tab.RowGroups[0].Rows.Add(new TableRow());
                    ThisRow = tab.RowGroups[0].Rows[++rownr];
                    ThisRow.FontSize = 8;
                    for (int i = 0; i < numcolumns; i++)
                    {
                        String cell = "";
                        switch (i)
                        {
                            case 0: cell = row.ErpID; break;
                            case 1: cell = row.Name; break;
                            case 2: cell = row.Typename; break;
                            case 3: cell = row.Serial; break;
                            case 4: cell = row.Timestamp.ToString("dd.MM.yy HH:mm:ss"); break;
                            case 5: cell = row.OPHours?.ToString("F2"); break;
                            case 6: cell = row.OPHourDiff?.ToString("F2"); break;
                            case 7: cell = row.OPHoursDaily?.ToString("F2"); break;
                            case 8: cell = row.ACHours?.ToString("F2"); break;
                            case 9: cell = row.ACHourDiff?.ToString("F2"); break;
                            case 10: cell = row.ACHoursDaily?.ToString("F2"); break;
                        }
#pragma warning disable CA1062 // Validate arguments of public methods
                        ThisRow.Cells.Add(new TableCell(new Paragraph(new Run(cell)))
                        {
                            BorderBrush = Brushes.DimGray,
                            BorderThickness = new Thickness(0.5),
                            Padding = new Thickness(cellpadding,0,cellpadding,0)
                        });
#pragma warning restore CA1062 // Validate arguments of public methods
                    }
                }
            }
            sec.Blocks.Add(paragraph1);
            sec.Blocks.Add(tab);
            doc.Blocks.Add(sec);
            return doc;
        }

        /// <summary>
        /// Shows the print dialog, switches the ticket to landscape, builds the document for that
        /// page size and prints it. Errors during building or printing appear in a message box.
        /// </summary>
        async Task ButtonPrint()
        {
            PrintDialog printDlg = new PrintDialog();

            if (printDlg.ShowDialog() == true)
            {
                try
                {
                    PrintTicket pc = printDlg.PrintTicket;
                    pc.PageOrientation = PageOrientation.Landscape;
                    // Height and width are swapped together with the orientation, so the width
                    // passed to CreateFlowDocument is the landscape width.
                    pc.PageMediaSize = new PageMediaSize(pc.PageMediaSize.PageMediaSizeName.Value,
                        pc.PageMediaSize.Height.Value, pc.PageMediaSize.Width.Value);
                    FlowDocument fd = await(CreateFlowDocument(pc.PageMediaSize.Width.Value,pc.PageMediaSize.Height.Value));
                    fd.Name = (String) FindResource("PrintDocName");
                    IDocumentPaginatorSource idpSource = fd;
                    printDlg.PrintDocument(idpSource.DocumentPaginator, (String)FindResource("PrintDocTitle"));
                }
                catch(Exception ex)
                {
                    MessageBox.Show(Model.Instance.MainWindow, "Fehler beim Drucken: "+ex.Message, "Auswertung drucken", MessageBoxButton.OK, MessageBoxImage.Stop);
                }
            }
        }
        /// <summary>
        /// Starts the print flow; ButtonPrint catches and reports its own errors after the dialog.
        /// </summary>
        private void buttonPrint_Click(object sender, RoutedEventArgs e)
        {
            ButtonPrint();
        }
    }
}
