/*
 * Builds a per-location cost evaluation of assets for a chosen period, shows it in a grid, and can
 * print it or export it to a file. ButtonCalc reloads timestamps, rebuilds one timeline per asset
 * with RefillList, and for each location adds a block of rows to `table`: an optional bold header,
 * one row per asset with hours at that location, and an optional sum row. GetCosts splits the
 * period at each cost-rate change and prices each part by the method valid in it. The averaging
 * unit picked in DataView_SelectionChanged (perxname, perxdays, perxtype) must be set before
 * ButtonCalc runs, and SkipColumn keeps the grid, the printout and the export hiding the same
 * columns.
 */
using Infragistics.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
namespace WPF_Smart
{
    public partial class EvalCostsPage : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Rows bound to the grid; the setter raises a change notification, but the calculation
        /// clears and refills the same collection in place.
        /// </summary>
        public ObservableCollection<CostPerAsset> table
        {
            get { return _table; }
            set { _table = value; NotifyPropertyChanged("table"); }
        }
        /// <summary>
        /// The constructor hands this very instance to grid.ItemsSource, so rows added or removed
        /// here show up in the grid directly.
        /// </summary>
        private ObservableCollection<CostPerAsset> _table = new ObservableCollection<CostPerAsset>();
        /// <summary>
        /// Localized label such as "per week" inserted into the CostsPerX column header by
        /// UpdateText.
        /// </summary>
        private string perxname = "";
        /// <summary>
        /// Averaging unit. Only PXT_Day changes the calculation: the period length then counts
        /// working days instead of calendar days.
        /// </summary>
        private PerXType perxtype = PerXType.PXT_Week;
        /// <summary>
        /// Days per averaging unit, used as CostsAvg = costs / periodLength * perxdays; 7 matches
        /// the default week unit.
        /// </summary>
        private int perxdays = 7;
        private enum PerXType
        {
            PXT_Day,
            PXT_Week,
            PXT_Month,
            PXT_Quartal,
            PXT_Year
        }
        /// <summary>
        /// Timelines keyed by AssetID, kept sorted by ID; refilled by RefillList on each
        /// calculation and read by ButtonCalc.
        /// </summary>
        private SortedDictionary<long, TrackerTimeline> list = new SortedDictionary<long, TrackerTimeline>();
        public EvalCostsPage()
        {
            // The grid is bound in code to the collection field, not to the `table` property
            // through a binding.
            InitializeComponent();
            grid.ItemsSource = table;
        }
        /// <summary>
        /// Defaults to false; when it changes, the callback shows or collapses the three
        /// activity-hour columns, and SkipColumn reads the same flag for print and export.
        /// </summary>
        public static readonly DependencyProperty HideActivityProperty = DependencyProperty.Register("HideActivity", typeof(bool), typeof(EvalCostsPage), new PropertyMetadata(false, new PropertyChangedCallback(HideActivityChangedStatic)));
        public bool HideActivity { get { return (bool)GetValue(HideActivityProperty); } set { SetValue(HideActivityProperty, value); } }
        /// <summary>
        /// Static WPF callback that forwards to the instance method of the page whose property
        /// changed.
        /// </summary>
        private static void HideActivityChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EvalCostsPage).HideActivityChanged();
        }
        /// <summary>
        /// The three columns toggle together, so the activity total and its start and end counter
        /// readings are always shown or hidden as a group.
        /// </summary>
        private void HideActivityChanged()
        {
            ActivityColumn.Visibility = HideActivity ? Visibility.Collapsed : Visibility.Visible;
            BeginASColumn.Visibility = HideActivity ? Visibility.Collapsed : Visibility.Visible;
            EndASColumn.Visibility = HideActivity ? Visibility.Collapsed : Visibility.Visible;
        }
        /// <summary>
        /// Same pattern as HideActivity, for the operating-hour total and its start and end counter
        /// columns.
        /// </summary>
        public static readonly DependencyProperty HideOperationProperty = DependencyProperty.Register("HideOperation", typeof(bool), typeof(EvalCostsPage), new PropertyMetadata(false, new PropertyChangedCallback(HideOperationChangedStatic)));
        public bool HideOperation { get { return (bool)GetValue(HideOperationProperty); } set { SetValue(HideOperationProperty, value); } }
        private static void HideOperationChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EvalCostsPage).HideOperationChanged();
        }
        private void HideOperationChanged()
        {
            BeginBSColumn.Visibility = HideOperation ? Visibility.Collapsed : Visibility.Visible;
            OperationHourColumn.Visibility = HideOperation ? Visibility.Collapsed : Visibility.Visible;
            EndBSColumn.Visibility = HideOperation ? Visibility.Collapsed : Visibility.Visible;
        }
        /// <summary>
        /// Same pattern, for the single availability column.
        /// </summary>
        public static readonly DependencyProperty HideAvailabilityProperty = DependencyProperty.Register("HideAvailability", typeof(bool), typeof(EvalCostsPage), new PropertyMetadata(false, new PropertyChangedCallback(HideAvailabilityChangedStatic)));
        public bool HideAvailability { get { return (bool)GetValue(HideAvailabilityProperty); } set { SetValue(HideAvailabilityProperty, value); } }
        private static void HideAvailabilityChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EvalCostsPage).HideAvailabilityChanged();
        }
        private void HideAvailabilityChanged()
        {
            AvailabilityColumn.Visibility = HideAvailability ? Visibility.Collapsed : Visibility.Visible;
        }
        /// <summary>
        /// Puts back the week label and type before the null checks, so an empty selection leaves a
        /// week header; perxdays is reset only inside the matching branches below.
        /// </summary>
        private void DataView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // FindResource resolves the localized strings from the page resources; here the
            // default week label.
            perxname = FindResource("PerWeek") as String;
            perxtype = PerXType.PXT_Week;

            if (DataView == null) return;
            if (DataView.SelectedItem == null) return;
            ComboBoxItem selitem = DataView.SelectedItem as ComboBoxItem;
            // Matches on the item's Name, so each ComboBoxItem in the XAML must keep exactly one
            // of these names. A month counts as 30 days, a quarter as 91 and a year as 365, so
            // averages are approximate.
            if (selitem.Name == "DV_AvgDay")
            {
                perxname = FindResource("PerWorkday") as String;
                perxtype = PerXType.PXT_Day;
                perxdays = 1;
            }
            else if (selitem.Name == "DV_AvgWeek")
            {
                perxname = FindResource("PerWeek") as String;
                perxtype = PerXType.PXT_Week;
                perxdays = 7;
            }
            else if (selitem.Name == "DV_AvgMonth")
            {
                perxname = FindResource("PerMonth") as String;
                perxtype = PerXType.PXT_Month;
                perxdays = 30;
            }
            else if (selitem.Name == "DV_AvgQartal")
            {
                perxname = FindResource("PerQuarter") as String;
                perxtype = PerXType.PXT_Quartal;
                perxdays = 91;
            }
            else if (selitem.Name == "DV_AvgYear")
            {
                perxname = FindResource("PerYear") as String;
                perxtype = PerXType.PXT_Year;
                perxdays = 365;
            }

        }
        /// <summary>
        /// Called at the start of each calculation, so a new averaging unit shows in the column
        /// header only after Calc is pressed again.
        /// </summary>
        private void UpdateText()
        {
            CostsPerX.Header = string.Format((String)FindResource("CostsPerX"), perxname);
        }
        /// <summary>
        /// Builds one timeline per asset ID. Assets without timestamps and assets in the archived
        /// state are left out, so they never show up in the evaluation.
        /// </summary>
        private void RefillList()
        {
            list.Clear();
            TrackerTimeline.UpdateTrackerCache();
            foreach (Asset a in Model.Instance.AssetList)
            {
                if (a.Timestamps != null)
                {
                    if (a.Status != (int)StatusValues.svArchive)
                    {
                        long id = a.AssetID;
                        TrackerTimeline t;
                        if (!list.TryGetValue(id, out t))
                        {
                            t = new TrackerTimeline(a);
                            list.Add(id, t);
                        }
                        foreach (TrackerTimestamp ts in a.Timestamps)
                        {
                            t.AddStamp(ts);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prices one asset at one location for [from, until] and returns a readable breakdown. The
        /// out values give priced hours, operating and activity hours, counter readings at both
        /// ends, and available hours. NoCosts stays true when the asset has no cost entry or the
        /// first entry starts after `from`; in those cases hoursop and hoursac keep the counter
        /// differences computed at the top, and costs stays 0.
        /// </summary>
        private string GetCosts(TrackerTimeline timeline, Location location, DateTime from, DateTime until, out double costs, out double hours, out double hoursop, out double hoursac, out bool NoCosts, out double? StartBS, out double? EndBS, out double? StartAC, out double? EndAC, out double AvailHours)
        {
            costs = 0;
            hours = 0;

            // Availability for this asset at this location; its total for the whole period is
            // returned, and the same list is queried again per segment in working-hours mode.
            AssetAvailabilityList avail = new AssetAvailabilityList(timeline.asset.AssetID, location.LocationID);
            AvailHours = avail.AvailableHoursBetween(from, until);


            NoCosts = true;

            // Counter readings at both ends; false reads the operating-hour counter and true the
            // activity counter. A difference is computed only when both readings exist, otherwise
            // 0.
            StartBS = timeline.GetOperatingHoursAt(from, false);
            EndBS = timeline.GetOperatingHoursAt(until, false);
            StartAC = timeline.GetOperatingHoursAt(from, true);
            EndAC = timeline.GetOperatingHoursAt(until, true);
            hoursop = (StartBS.HasValue && EndBS.HasValue) ? EndBS.Value - StartBS.Value : 0;
            hoursac = (StartAC.HasValue && EndAC.HasValue) ? EndAC.Value - StartAC.Value : 0;

            // An asset with no cost entries returns the "NoCosts" text with NoCosts still true.
            if (timeline.asset.AssetCosts.Count < 1)
            {
                return (String)FindResource("NoCosts");
            }

            // Sorts the cost entries by date. SortedList.Add throws on a duplicate key, and the
            // empty catch swallows it, so for two entries on the same date only the first one in
            // AssetCosts is kept.
            SortedList<DateTime, AssetCosts> byDate = new SortedList<DateTime, AssetCosts>();
            foreach (AssetCosts c in timeline.asset.AssetCosts)
            {
                // Any other exception thrown by Add is swallowed here as well, and the entry is
                // skipped.
                try
                {
                    byDate.Add(c.Date, c);
                }
                catch
                {
                }
            }
            // Because byDate is sorted, Values[0] is the earliest rate. If it starts after `until`
            // nothing can be priced; if it starts after `from` part of the period has no rate, so
            // the "PartCosts" text is returned and no costs are computed.
            if (byDate.Values[0].Date > until)
            {
                return (String)FindResource("NoCosts");
            }
            else if (byDate.Values[0].Date > from)
            {
                return (String)FindResource("PartCosts");
            }

            // From here on a rate exists at `from`. Below, hours, hoursop and hoursac are rebuilt
            // only from priced segments, replacing the counter differences computed above.
            NoCosts = false;
            int x = 0;
            string output = "";
            double cph = 0;
            CalculationMethods method = CalculationMethods.cmWorkingHours;
            // Finds the rate in force at `from`: the last entry whose date is not after `from`. x
            // stops at the first entry dated after `from`, and that entry marks the first rate
            // change. Example: entries on Dec 1 (10/h) and Jan 15 (12/h) with from = Jan 1 give
            // cph 10 and x = 1.
            for (; x < byDate.Count; x++)
            {
                if (byDate.Keys[x] > from)
                {
                    break;
                }
                AssetCosts c = byDate.Values[x];
                cph = c.CostPerHour;
                method = c.CalculationMethod;
            }

            // From here on, curFrom is where the current segment starts and cph/method describe
            // the rate that applies to it.
            DateTime curFrom = from;
            hours = 0;
            hoursop = 0;
            hoursac = 0;

            // Each pass prices one segment. Example: for Jan 1 to Jan 31 with the entries above,
            // pass 1 covers Jan 1 to Jan 15 at 10/h, then loads the Jan 15 rate; pass 2 covers Jan
            // 15 to Jan 31 at 12/h and ends the loop.
            for (; ; )
            {
                // A segment ends at the next rate change or, once no entries are left, at `until`.
                DateTime curUntil = until;
                if (x < byDate.Count)
                {
                    curUntil = byDate.Keys[x];
                }
                // Clamps a rate change dated after the period to `until`; this also makes the loop
                // end after this pass.
                if (curUntil >= until)
                {
                    curUntil = until;
                }

                // Segments where the asset was not at this location add neither costs nor text,
                // but the rate still advances below.
                double thishours = timeline.HoursAtLocationDuring(location, curFrom, curUntil);
                if (thishours > 0)
                {
                    if (method == CalculationMethods.cmWorkingHours)
                    {
                        // Working-hours mode bills time at the location minus its available hours,
                        // clamped at 0. Example: 40 h present, 8 h available gives 32 h; at 10/h
                        // that adds 320 to costs.
                        double availHours = avail.AvailableHoursBetween(curFrom, curUntil);
                        thishours -= availHours;
                        if (thishours < 0) thishours = 0;

                        costs += (thishours * cph);
                        hours += thishours;
                        if (output.Length > 0) output += " , ";
                        output += String.Format((String)FindResource("CostFormat1"), thishours, cph);
                    }
                    else if (method == CalculationMethods.cmOperatingHours || method == CalculationMethods.cmActivityHours)
                    {
                        if (timeline != null)
                        {
                            // The counter-based modes bill the counter increase during the
                            // segment; true selects the activity counter. Operating hours go into
                            // hoursop and activity hours into hoursac.
                            double? thisoperating = timeline.OperatingHoursAtLocationDuring(location, curFrom, curUntil, method == CalculationMethods.cmActivityHours);
                            if (thisoperating != null)
                            {
                                double thisoperatingval = thisoperating.Value;
                                costs += (thisoperatingval * cph);
                                if (method == CalculationMethods.cmOperatingHours)
                                {
                                    hoursop += thisoperatingval;
                                }
                                else
                                {
                                    hoursac += thisoperatingval;
                                }

                                if (output.Length > 0) output += " , ";
                                if (method == CalculationMethods.cmOperatingHours)
                                {
                                    output += string.Format((String)FindResource("CostFormat2"), thisoperatingval, cph);
                                }
                                else
                                {
                                    output += string.Format((String)FindResource("CostFormat3"), thisoperatingval, cph);
                                }
                            }
                            else
                            {
                                // With no counter value, the segment adds no cost and only an
                                // error text showing the hours present at the location.
                                if (output.Length > 0) output += " , ";

                                if (method == CalculationMethods.cmOperatingHours)
                                {
                                    output += String.Format((String)FindResource("CostFormat2Error"), thishours);
                                }
                                else
                                {
                                    output += String.Format((String)FindResource("CostFormat3Error"), thishours);
                                }
                            }
                        }
                        else
                        {
                            if (output.Length > 0) output += " , ";

                            if (method == CalculationMethods.cmOperatingHours)
                            {
                                output += String.Format((String)FindResource("CostFormat2Error"), thishours);
                            }
                            else
                            {
                                output += String.Format((String)FindResource("CostFormat3Error"), thishours);
                            }
                        }
                    }
                }

                // Loads the rate starting at curUntil for the next segment; when x is past the
                // end, the current rate stays until `until`.
                if (x < byDate.Count)
                {
                    AssetCosts c = byDate.Values[x];
                    cph = c.CostPerHour;
                    method = c.CalculationMethod;
                }
                // Ends once the segment reached `until`; otherwise the next segment starts where
                // this one ended, and x moves to the following rate change.
                if (curUntil >= until)
                {
                    break;
                }
                curFrom = curUntil;
                x++;
            }

            // Segment descriptions joined with " , "; empty if the asset was at the location in no
            // priced segment.
            return output;
        }
        /// <summary>
        /// Runs on the UI thread. It rebuilds every row of `table` for the selected period and
        /// location(s), and shows a waiting message until the finally block calls Finished.
        /// </summary>
        private async Task ButtonCalc()
        {
            // Paired with Model.Instance.Finished in the finally block, so the waiting state ends
            // even on an early return or an exception.
            Model.Instance.setWaiting(FindResource("LoadAndCalc") as string);
            try
            {
                // Timestamps must be reloaded before RefillList, because the timelines are built
                // from each asset's Timestamps.
                await Model.Instance.ReloadAllTimestampsAsync();
                UpdateText();
                RefillList();
                // The old rows are cleared before the period checks, so a missing start or end
                // date leaves an empty grid.
                table.Clear();
                NotifyPropertyChanged("table");

                if (!SelectedPeriod.StartDate.HasValue) return;
                if (!SelectedPeriod.EndDate.HasValue) return;

                // The picked dates are converted to local time, widened to the local start and end
                // of day, and converted back to UTC for the timeline queries.
                DateTime from = Workdays.global.StartOfDay(SelectedPeriod.StartDate.Value.ToLocalTime()).ToUniversalTime();
                DateTime until = Workdays.global.EndOfDay(SelectedPeriod.EndDate.Value.ToLocalTime()).ToUniversalTime();
                int blockcount = 0;

                double totalhoursglob = 0;
                double totalhoursopglob = 0;
                double totalhoursacglob = 0;
                double totalworkhoursglob = 0;
                double totalcostsumglob = 0;
                double lengthglob = 0;
                double totalavailglob = 0;

                // When checked, each location block gets a header row and a sum row, and a
                // grand-total row is added when more than one block was produced.
                bool showsums = CheckSums.IsChecked.Value;

                // No selected location means every location in the model is evaluated, one block
                // each, in list order.
                List<Location> loclist = new List<Location>();
                if (LocationCombo.SelectedLocation == null)
                {
                    loclist = Model.Instance.LocationList.ToList();
                }
                else
                {
                    loclist.Add(LocationCombo.SelectedLocation);
                }

                foreach (Location loc in loclist)
                {
                    // The short delay gives the UI thread a chance to process pending messages
                    // between locations.
                    await Task.Delay(10);
                    bool showlocation = true;
                    double totalhours = 0;
                    double totalhoursop = 0;
                    double totalhoursac = 0;
                    double totalcostsum = 0;
                    double totalhoursavail = 0;
                    int yfrom = -1;
                    int yto = -1;

                    //calculate days in range
                    int length = (int)Math.Floor((until - from).TotalDays + 0.5);
                    // Calendar days are rounded to whole days: a period from 00:00 on Jan 1 to the
                    // end of Jan 31 spans about 30.99 days, and floor(30.99 + 0.5) gives 31. In
                    // workday mode the working days of the period are used instead.
                    if (perxtype == PerXType.PXT_Day)
                    {
                        length = Workdays.global.WorkingDaysDuring(from, until);
                    }

                    double totalworkhours = 0;
                    // Timelines are visited in AssetID order. Hours at the location are added to
                    // the block's work hours before the zero check; assets with no hours there get
                    // no row.
                    foreach (TrackerTimeline tl in list.Values)
                    {
                        double workhours = tl.HoursAtLocationDuring(loc, from, until);
                        totalworkhours += workhours;
                        if (workhours <= 0)
                        {
                            continue;
                        }

                        double hours = tl.HoursAtLocationDuring(loc, from, until);
                        double costs;
                        double hoursop;
                        double hoursac;
                        bool NoCosts;
                        double? StartBS;
                        double? EndBS;
                        double? StartAC;
                        double? EndAC;
                        double availhours;

                        // The header goes in only when the first asset with hours at this location
                        // appears, so locations without any such asset produce no block at all. A
                        // blank spacer row separates the header from the previous block.
                        if (showlocation)
                        {
                            if (showsums)
                            {
                                if (blockcount > 0)
                                {
                                    CostPerAsset newline = new CostPerAsset();
                                    table.Add(newline);
                                }
                                CostPerAsset newline2 = new CostPerAsset();
                                newline2.Payer = (String)FindResource("Auswertung");
                                newline2.Location = loc.Name;
                                newline2.FontWeight = "Black";
                                table.Add(newline2);
                            }
                            // yfrom is the index of this block's first asset row, just after the
                            // header, and marks where sorting starts.
                            yfrom = table.Count;
                            showlocation = false;
                            blockcount++;
                        }
                        // Payer is filled with the location's cost center, not with a value from
                        // the asset.
                        var newrow = new CostPerAsset
                        {
                            Payer = loc.CostCenter,
                            Location = loc.Name,
                            ERP = tl.asset.ErpID,
                            Name = tl.asset.Name
                        };
                        // The `hours` value set above is replaced here by the priced hours
                        // returned from GetCosts.
                        newrow.CostString = GetCosts(tl, loc, from, until, out costs, out hours, out hoursop, out hoursac, out NoCosts, out StartBS, out EndBS, out StartAC, out EndAC, out availhours);
                        // With CheckEmpty ticked, unpriced assets get no row and add nothing to
                        // the block totals, but their work hours were already added to
                        // totalworkhours.
                        if (NoCosts && CheckEmpty.IsChecked == true)
                            continue;
                        newrow.Costs = costs;
                        newrow.Hours = hours;
                        newrow.HoursAvail = availhours;
                        newrow.WorkHours = workhours;
                        newrow.HoursOP = hoursop;
                        newrow.HoursOPStart = StartBS;
                        newrow.HoursOPEnd = EndBS;
                        newrow.HoursAC = hoursac;
                        newrow.HoursACStart = StartAC;
                        newrow.HoursACEnd = EndAC;
                        newrow.SumHours = hours + hoursop + hoursac;
                        // Average cost per unit: costs / period days * days per unit. Example: 620
                        // over 31 days, per week, gives 620 / 31 * 7 = 140.
                        newrow.CostsAvg = (newrow.Costs / (double)length * perxdays);
                        table.Add(newrow);
                        totalhours += hours;
                        totalhoursop += hoursop;
                        totalhoursac += hoursac;
                        totalcostsum += costs;
                        totalhoursavail += availhours;
                        newrow.FontWeight = "Normal";
                    }
                    // yto is the block's last asset row. Asset rows are sorted by Name within the
                    // block, and rows whose Name is null are not swapped toward the front.
                    yto = table.Count - 1;
                    // Sorting runs only when the block holds at least three asset rows (yto -
                    // yfrom > 1).
                    if ((yto - yfrom) > 1 && yfrom >= 0 && yto > 0)
                    {
                        for (int y1 = yfrom; y1 <= (yto - 1); y1++)
                        {
                            for (int y2 = yto; y2 > y1; y2--)
                            {
                                if (table[y2].Name != null && table[y2].Name.CompareTo(table[y1].Name) < 0)
                                {
                                    CostPerAsset v = table[y1];
                                    table[y1] = table[y2];
                                    table[y2] = v;
                                }
                            }
                        }
                    }

                    // showlocation is false only if a block was started for this location. The sum
                    // row also feeds the grand totals, so with showsums off the grand totals stay
                    // at 0.
                    if (!showlocation)
                    {
                        if (showsums)
                        {
                            CostPerAsset lastrow = new CostPerAsset();
                            lastrow.Payer = (String)FindResource("Summe");
                            lastrow.Hours = totalhours;
                            lastrow.HoursAvail = totalhoursavail; totalavailglob += totalhoursavail;
                            lastrow.WorkHours = totalworkhours; totalworkhoursglob += totalworkhours;
                            totalhoursglob += totalhours;
                            lastrow.HoursOP = totalhoursop;
                            lastrow.HoursAC = totalhoursac;
                            totalhoursopglob += totalhoursop;
                            totalhoursacglob += totalhoursac;
                            lastrow.SumHours = totalhours + totalhoursop + totalhoursac;
                            lastrow.Costs = totalcostsum;
                            totalcostsumglob += totalcostsum;
                            // lengthglob adds each block's day count, so the grand-total average
                            // divides by the summed lengths; two blocks of 31 days each divide by
                            // 62.
                            lastrow.CostsAvg = (totalcostsum / (double)length * perxdays);
                            lengthglob += length;
                            lastrow.FontWeight = "Black";
                            table.Add(lastrow);
                        }
                    }
                }
                // The grand total appears only when at least two location blocks were produced,
                // after a blank spacer row.
                if (blockcount > 1)
                {
                    if (showsums)
                    {
                        CostPerAsset newline = new CostPerAsset(); table.Add(newline);
                        var newrow = new CostPerAsset();
                        newrow.Payer = (String)FindResource("SummeTotal");
                        newrow.WorkHours = totalworkhoursglob;
                        newrow.Hours = totalhoursglob;
                        newrow.HoursAvail = totalavailglob;
                        newrow.HoursOP = totalhoursopglob;
                        newrow.HoursAC = totalhoursacglob;
                        newrow.SumHours = totalhoursglob + totalhoursopglob + totalhoursacglob;
                        newrow.Costs = totalcostsumglob;
                        newrow.CostsAvg = (totalcostsumglob / lengthglob * perxdays);
                        newrow.FontWeight = "Black";
                        table.Add(newrow);
                    }
                }
                // Column sorting is turned off, so header, spacer and sum rows stay in the order
                // they were added.
                foreach (DataGridColumn column in grid.Columns)
                {
                    column.CanUserSort = false;
                }
                NotifyPropertyChanged("table");
            }
            finally
            {
                Model.Instance.Finished();
            }
        }
        /// <summary>
        /// Starts the calculation without awaiting it; the handler returns at the first await, and
        /// the rest runs on later UI-thread turns.
        /// </summary>
        private void CalcButton_Click(object sender, RoutedEventArgs e)
        {
            ButtonCalc();
        }
        /// <summary>
        /// Maps grid column indexes 0 to 15 to whether print and export leave them out; the
        /// availability, operating-hour and activity columns follow the Hide flags. Any index above
        /// 15 is always skipped.
        /// </summary>
        private bool SkipColumn(int ColumnIndex)
        {
            switch (ColumnIndex)
            {
                case 0: return false;
                case 1: return false;
                case 2: return false;
                case 3: return false;
                case 4: return false;
                case 5: return HideAvailability; // Verfügbarkeit
                case 6: return false;
                case 7: return HideOperation; // Betriebsstundenzähler
                case 8: return HideOperation; // Beginn der Betriebsstunden
                case 9: return HideOperation; // Ende
                case 10: return HideActivity; // Aktivität
                case 11: return HideActivity; // Aktivität
                case 12: return HideActivity; // Aktivität
                case 13: return false;
                case 14: return false;
                case 15: return false;
                default: return true;
            }
        }
        /// <summary>
        /// Builds the printable table from the current rows. It uses the first 16 grid columns,
        /// minus those SkipColumn leaves out, and yields to the UI every ten rows. It reads both
        /// period dates with .Value, so both must be set.
        /// </summary>
        private async Task<FlowDocument> CreateFlowDocument(double printableWidth, double printableHeight)
        {
            double margin = 30;
            double cellpadding = 4;
            double seperatorwidth = 2;
            FlowDocument doc = new FlowDocument();
            // Usable column width is the page width minus both margins, the cell padding and the
            // separators. For example 1122 - (60 + 32 + 6) = 1024.
            double w = printableWidth - (margin * 2 + cellpadding * 4 * 2 + 3 * seperatorwidth);
            doc.ColumnWidth = w;
            doc.PagePadding = new Thickness(margin);
            doc.PageWidth = printableWidth;
            doc.PageHeight = printableHeight;
            doc.FontFamily = new FontFamily("Arial");
            Section sec = new Section();
            Paragraph para1 = new Paragraph();
            Italic italic = new Italic();
            // The header uses local start and end of day without the UTC conversion that
            // ButtonCalc applies.
            DateTime from = Workdays.global.StartOfDay(SelectedPeriod.StartDate.Value);
            DateTime until = Workdays.global.EndOfDay(SelectedPeriod.EndDate.Value);
            italic.Inlines.Add(new Run(string.Format((String)FindResource("PrintDocHeader"), from, until, DateTime.Now)));
            para1.Inlines.Add(italic);
            int numcolumns = 16;
            double[] widths = new double[numcolumns];
            double totalwidth = 0;
            // Skipped columns get width 0, so totalwidth sums only the visible grid columns'
            // current on-screen widths.
            for (int x = 0; x < numcolumns; x++)
            {
                if (SkipColumn(x))
                {
                    widths[x] = 0;
                }
                else
                {
                    widths[x] = grid.Columns[x].ActualWidth;
                }
                totalwidth += widths[x];
            }
            Table tab = new Table();
            tab.BorderBrush = Brushes.Black;
            tab.BorderThickness = new Thickness(3);
            tab.CellSpacing = 0;
            for (int x = 0; x < numcolumns; x++)
            {
                if (!SkipColumn(x))
                {
                    TableColumn col1 = new TableColumn();
                    // Each printed column gets the same share of the page that it has on screen.
                    // Example: w = 1024, visible total 512, a 64-px grid column gets 128 px.
                    col1.Width = new GridLength(w / totalwidth * widths[x], GridUnitType.Pixel);
                    tab.Columns.Add(col1);
                }
            }

            // Row 0 is the header row, so the data row for table[y] ends up at index y + 1, which
            // rowid tracks.
            tab.RowGroups.Add(new TableRowGroup());
            tab.RowGroups[0].Rows.Add(new TableRow());
            TableRow currentRow = tab.RowGroups[0].Rows[0];
            currentRow.Background = Brushes.DimGray;
            currentRow.Foreground = Brushes.White;
            currentRow.FontSize = 10;
            currentRow.FontWeight = FontWeights.Bold;

            for (int x = 0; x < numcolumns; x++)
            {
                if (!SkipColumn(x))
                {
                    // The header text is cast directly to string, so each grid column header must
                    // be a plain string.
                    currentRow.Cells.Add(new TableCell(new Paragraph(new Run((string)grid.Columns[x].Header))));
                }
            }
            int rowid = 0;
            for (int y = 0; y < table.Count; y++)
            {
                // Yields to the UI thread every ten rows while building large tables.
                if (y % 10 == 0)
                {
                    await Task.Delay(10);
                }
                CostPerAsset row = table[y];
                tab.RowGroups[0].Rows.Add(new TableRow());
                rowid++;
                currentRow = tab.RowGroups[0].Rows[rowid];
                currentRow.FontSize = 8;
                for (int x = 0; x < numcolumns; x++)
                {
                    if (!SkipColumn(x))
                    {
                        string text = "";
                        switch (x)
                        {
                            case 0: text = row.Payer; break;
                            case 1: text = row.Location; break;
                            case 2: text = row.ERP; break;
                            case 3: text = row.Name; break;
                            case 4: text = string.Format("{0:F1}", row.WorkHours); break;
                            case 5: text = string.Format("{0:F1}", row.HoursAvail); break;
                            case 6: text = string.Format("{0:F1}", row.Hours); break;
                            case 7: text = string.Format("{0:F1}", row.HoursOP); break;
                            case 8: text = string.Format("{0:F1}", row.HoursOPStart); break;
                            case 9: text = string.Format("{0:F1}", row.HoursOPEnd); break;
                            case 10: text = string.Format("{0:F1}", row.HoursAC); break;
                            case 11: text = string.Format("{0:F1}", row.HoursACStart); break;
                            case 12: text = string.Format("{0:F1}", row.HoursACEnd); break;
                            case 13: text = string.Format("{0:F1}", row.SumHours); break;
                            case 14: text = row.CostString; break;
                            case 15: text = string.Format("{0:C}", row.Costs); break;
                                // Other columns removed, would not be shown anyway
                        }
                        // Rows whose FontWeight is "Black" (block headers, sums and the grand
                        // total) print in bold; all others print in regular type.
                        if (row.FontWeight != null && row.FontWeight.Equals("Black"))
                        {
                            currentRow.Cells.Add(new TableCell(new Paragraph(new Bold(new Run(text))))
                            {
                                BorderBrush = Brushes.DimGray,
                                BorderThickness = new Thickness(0.5),
                                Padding = new Thickness(cellpadding, 0, cellpadding, 0)
                            });
                        }
                        else
                        {
                            currentRow.Cells.Add(new TableCell(new Paragraph(new Run(text)))
                            {
                                BorderBrush = Brushes.DimGray,
                                BorderThickness = new Thickness(0.5),
                                Padding = new Thickness(cellpadding, 0, cellpadding, 0)
                            });
                        }
                    }
                }
            }

            sec.Blocks.Add(para1);
            sec.Blocks.Add(tab);
            doc.Blocks.Add(sec);
            return doc;
        }
        /// <summary>
        /// Asks for a printer, forces landscape and prints the FlowDocument built for that page
        /// size; any exception while building or printing is shown in a message box instead of
        /// being thrown.
        /// </summary>
        private async Task ButtonPrint()
        {
            PrintDialog printDlg = new PrintDialog();
            if (printDlg.ShowDialog() == true)
            {
                try
                {
                    PrintTicket ticket = printDlg.PrintTicket;
                    ticket.PageOrientation = PageOrientation.Landscape;
                    // Height and width are swapped into a new media size, so the width passed
                    // below is the longer side for landscape pages.
                    ticket.PageMediaSize = new PageMediaSize(ticket.PageMediaSize.PageMediaSizeName.Value, ticket.PageMediaSize.Height.Value, ticket.PageMediaSize.Width.Value);
                    FlowDocument doc = await CreateFlowDocument(ticket.PageMediaSize.Width.Value, ticket.PageMediaSize.Height.Value);
                    doc.Name = FindResource("PrintDocName") as string;
                    printDlg.PrintDocument(((IDocumentPaginatorSource)doc).DocumentPaginator, (string)FindResource("PrintDocTitle"));
                }
                catch (Exception e)
                {
                    // Error message box owned by the main window; the German text says that
                    // printing failed and adds the exception message.
                    MessageBox.Show(Model.Instance.MainWindow, "Fehler beim Drucken: " + e.Message, "Auswertung drucken", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Fire-and-forget call; cancelling the print dialog does nothing.
        /// </summary>
        private void buttonPrint_Click(object sender, RoutedEventArgs e)
        {
            ButtonPrint();
        }
        /// <summary>
        /// Asks for a target file and, unless the dialog is cancelled, writes the current rows to
        /// it. Both period dates must be set, because the default file name reads them with .Value.
        /// </summary>
        private async Task ButtonSave()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = (String)FindResource("fileDialogTitle");
            dlg.CheckFileExists = false;
            dlg.Filter = (String)FindResource("fileDialogFilter");
            dlg.CheckPathExists = true;
            dlg.DefaultExt = (String)FindResource("fileDialogExt");
            dlg.ValidateNames = true;
            dlg.OverwritePrompt = true;
            // The default file name inserts the start and end dates in d.M.yyyy form into the
            // localized "filename" pattern.
            dlg.FileName = string.Format((String)FindResource("filename"), SelectedPeriod.StartDate.Value.ToString("d.M.yyyy"), SelectedPeriod.EndDate.Value.ToString("d.M.yyyy"));
            string filename = "";
            if (dlg.ShowDialog() == true)
            {
                filename = dlg.FileName;
            }
            else
            {
                return;
            }
            await saveCSV(filename);
        }
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            ButtonSave();
        }
        /// <summary>
        /// Writes a header line and one line per row in `table`, using the same visible columns as
        /// the print. Numbers are passed with typeof(double) and text columns without a type.
        /// </summary>
        private async Task saveCSV(string filename)
        {
            List<string> Headings = grid.Columns.Select(e => e.Header.ToString()).ToList();
            int columnnum = 0;
            // The visible columns are counted first, because ExportTable is created with a fixed
            // column count and SetHeader/SetColumn use indexes 0 to count-1.
            for (int x = 0; x < Headings.Count; x++)
            {
                if (!SkipColumn(x))
                {
                    columnnum++;
                }
            }
            // Grid columns past index 15 are left out by SkipColumn, so header indexes stay in
            // step with the 16 value columns written below.
            ExportTable export = new ExportTable(columnnum, "Auswertung");
            int t = 0;
            for (int x = 0; x < Headings.Count; x++)
            {
                if (!SkipColumn(x))
                {
                    string head = Headings[x];
                    export.SetHeader(t++, head);
                }
            }
            // Yields to the UI thread every ten rows.
            for (int y = 0; y < table.Count; y++)
            {
                if (y % 10 == 0)
                {
                    await Task.Delay(5);
                }
                CostPerAsset row = table[y];
                t = 0;
                // t goes up only for columns that are shown, so each value lands in the same
                // position as its header; the checks must follow the same order as the header
                // loop.
                if (!SkipColumn(0))
                {
                    export.SetColumn(t++, row.Payer);
                }
                if (!SkipColumn(1))
                {
                    export.SetColumn(t++, row.Location);
                }
                if (!SkipColumn(2))
                {
                    export.SetColumn(t++, row.ERP);
                }
                if (!SkipColumn(3))
                {
                    export.SetColumn(t++, row.Name);
                }
                if (!SkipColumn(4))
                {
                    export.SetColumn(t++, row.WorkHours, typeof(double));
                }
                if (!SkipColumn(5))
                {
                    export.SetColumn(t++, row.HoursAvail, typeof(double));
                }
                if (!SkipColumn(6))
                {
                    export.SetColumn(t++, row.Hours, typeof(double));
                }
                if (!SkipColumn(7))
                {
                    export.SetColumn(t++, row.HoursOP, typeof(double));
                }
                if (!SkipColumn(8))
                {
                    export.SetColumn(t++, row.HoursOPStart, typeof(double));
                }
                if (!SkipColumn(9))
                {
                    export.SetColumn(t++, row.HoursOPEnd, typeof(double));
                }
                if (!SkipColumn(10))
                {
                    export.SetColumn(t++, row.HoursAC, typeof(double));
                }
                if (!SkipColumn(11))
                {
                    export.SetColumn(t++, row.HoursACStart, typeof(double));
                }
                if (!SkipColumn(12))
                {
                    export.SetColumn(t++, row.HoursACEnd, typeof(double));
                }
                if (!SkipColumn(13))
                {
                    export.SetColumn(t++, row.SumHours, typeof(double));
                }
                if (!SkipColumn(14))
                {
                    export.SetColumn(t++, row.CostString);
                }
                if (!SkipColumn(15))
                {
                    export.SetColumn(t++, row.Costs, typeof(double));
                }
                // Other columns removed, would not be shown anyway
                export.NextRow();
            }
            // The file is written only after all rows have been added.
            export.Write(filename, ExportTable.TableExportFormats.TEF_Auto);
        }
        #region -- Mouse Hover Workaround --
        /// <summary>
        /// Closes the display combo's drop-down whenever the mouse's direct-over state changes
        /// while it is open.
        /// </summary>
        private void DisplayCombo_IsMouseDirectlyOverChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DisplayCombo.IsDropDownOpen)
            {
                DisplayCombo.IsDropDownOpen = false;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Plain string dependency properties with no change callback, available for binding from
        /// the XAML.
        /// </summary>
        public static readonly DependencyProperty TT_CurrentWeekProperty = DependencyProperty.Register("TT_CurrentWeek", typeof(String), typeof(EvalCostsPage));
        public String TT_CurrentWeek { get { return (String)GetValue(TT_CurrentWeekProperty); } set { SetValue(TT_CurrentWeekProperty, value); } }

        public static readonly DependencyProperty TT_LastWeekProperty = DependencyProperty.Register("TT_LastWeek", typeof(String), typeof(EvalCostsPage));
        public String TT_LastWeek { get { return (String)GetValue(TT_LastWeekProperty); } set { SetValue(TT_LastWeekProperty, value); } }

        public static readonly DependencyProperty TT_CurrentMonthProperty = DependencyProperty.Register("TT_CurrentMonth", typeof(String), typeof(EvalCostsPage));
        public String TT_CurrentMonth { get { return (String)GetValue(TT_CurrentMonthProperty); } set { SetValue(TT_CurrentMonthProperty, value); } }

        public static readonly DependencyProperty TT_LastMonthProperty = DependencyProperty.Register("TT_LastMonth", typeof(String), typeof(EvalCostsPage));
        public String TT_LastMonth { get { return (String)GetValue(TT_LastMonthProperty); } set { SetValue(TT_LastMonthProperty, value); } }

        public static readonly DependencyProperty TT_CurrentQuarterProperty = DependencyProperty.Register("TT_CurrentQuarter", typeof(String), typeof(EvalCostsPage));
        public String TT_CurrentQuarter { get { return (String)GetValue(TT_CurrentQuarterProperty); } set { SetValue(TT_CurrentQuarterProperty, value); } }

        public static readonly DependencyProperty TT_LastQuarterProperty = DependencyProperty.Register("TT_LastQuarter", typeof(String), typeof(EvalCostsPage));
        public String TT_LastQuarter { get { return (String)GetValue(TT_LastQuarterProperty); } set { SetValue(TT_LastQuarterProperty, value); } }

        public static readonly DependencyProperty TT_CurrentYearProperty = DependencyProperty.Register("TT_CurrentYear", typeof(String), typeof(EvalCostsPage));
        public String TT_CurrentYear { get { return (String)GetValue(TT_CurrentYearProperty); } set { SetValue(TT_CurrentYearProperty, value); } }

        public static readonly DependencyProperty TT_LastYearProperty = DependencyProperty.Register("TT_LastYear", typeof(String), typeof(EvalCostsPage));
        public String TT_LastYear { get { return (String)GetValue(TT_LastYearProperty); } set { SetValue(TT_LastYearProperty, value); } }
        #endregion

        #region PropertyChange
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }
        #endregion

        /// <summary>
        /// Clearing the location selection makes the next calculation cover every location.
        /// </summary>
        private void ButtonClearSearch_Click(object sender, RoutedEventArgs e)
        {
            LocationCombo.SelectedLocation = null;
        }
    }
}
