/*
 * Lets the user pick a date range, either by binding the nullable StartDate and EndDate dependency
 * properties or through submenus of recent weeks, months, quarters and years. Whenever one date
 * changes, its callback moves the other so that start never lies after end, then raises the
 * bubbling TimeChanged routed event. The submenus are rebuilt from the current clock when the menu
 * loads. Each item stores in its Tag how many periods back it lies. The click handlers turn that
 * offset into a first and last day, set both dates and close the menu.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaktionslogik für SelectTimePeriodControl.xaml
    /// </summary>
    public partial class SelectTimePeriodControl : UserControl
    {
        public SelectTimePeriodControl()
        {
            InitializeComponent();
        }

        public DateTime? StartDate
        {
            get { return (DateTime?)GetValue(StartDateProperty); }
            set { SetValue(StartDateProperty, value); }
        }
        /// <summary>
        /// Defaults to null, and the change callback runs for every new value, whether it comes
        /// from a binding, from code or from the menu handlers.
        /// </summary>
        public static readonly DependencyProperty StartDateProperty =
        DependencyProperty.Register("StartDate", typeof(DateTime?), typeof(SelectTimePeriodControl), new PropertyMetadata(null, StartDateChangedStatic));
        private static void StartDateChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SelectTimePeriodControl)d).StartDateChanged();
        }
        /// <summary>
        /// EndDate is moved up to StartDate only when both are set and end precedes start; with
        /// either date null nothing is clamped. That assignment runs EndDateChanged in turn, so one
        /// change can raise TimeChanged twice.
        /// </summary>
        private void StartDateChanged()
        {
            if(this.EndDate!=null)
                if(this.StartDate!=null)
                    if (this.EndDate.Value < this.StartDate.Value)
                        this.EndDate = this.StartDate;
            this.RaiseTimeChangedEvent();
        }

        public DateTime? EndDate
        {
            get { return (DateTime?)GetValue(EndDateProperty); }
            set { SetValue(EndDateProperty, value); }
        }
        public static readonly DependencyProperty EndDateProperty =
        DependencyProperty.Register("EndDate", typeof(DateTime?), typeof(SelectTimePeriodControl), new PropertyMetadata(null, EndDateChangedStatic));

        private static void EndDateChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SelectTimePeriodControl)d).EndDateChanged();
        }
        /// <summary>
        /// An end before the start pulls StartDate down to EndDate. The nested StartDateChanged
        /// then finds the two dates equal, so the clamping stops after one step.
        /// </summary>
        private void EndDateChanged()
        {
            if (this.StartDate != null)
                if (this.EndDate != null)
                    if (this.StartDate.Value > this.EndDate.Value)
                        this.StartDate = this.EndDate;
            this.RaiseTimeChangedEvent();
        }
        
        public event RoutedEventHandler TimeChanged
        {
            add { AddHandler(TimeChangedEvent, value); }
            remove { RemoveHandler(TimeChangedEvent, value); }
        }
        /// <summary>
        /// Bubble routing lets a parent element handle TimeChanged from any instance of this
        /// control inside it. The args carry no dates, so handlers read StartDate and EndDate from
        /// the event's Source.
        /// </summary>
        public static readonly RoutedEvent TimeChangedEvent = EventManager.RegisterRoutedEvent("TimeChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectTimePeriodControl));

        private void RaiseTimeChangedEvent()
        {

            RoutedEventArgs newEventArgs = new RoutedEventArgs(SelectTimePeriodControl.TimeChangedEvent);
            RaiseEvent(newEventArgs);
        }







        // #################### Section Submenu #################################
        private void TimeSpanMenu_Loaded(object sender, RoutedEventArgs e)
        {
            // All four submenus are cleared and refilled against DateTime.Now each time this runs,
            // so their labels and offsets are relative to the moment of loading.
            this.FillWeeks();
            this.FillMonths();
            this.FillQuarts();
            this.FillYears();
        }

        private void FillMonths()
        {
            this.MI_Months.Items.Clear();
            DateTime dt = System.DateTime.Now;
            for (int i = 0; i < 12; i++)
            {
                // Tag holds the offset i (0 = current month, 11 = eleven months back).
                // MonthSelected recomputes the month from it and not from the header text.
                MenuItem m = new MenuItem {Header = dt.AddMonths(-i).ToString("MMMM, yyyy"), Tag = i,};
                m.Click += new RoutedEventHandler(MonthSelected);
                MI_Months.Items.Add(m);
            }
        }
        private void MonthSelected(object sender, RoutedEventArgs e)
        {
            int i;
            // If the Tag text does not parse as an int, TryParse leaves i at 0 and the current
            // period is chosen.
            int.TryParse((sender as MenuItem).Tag.ToString(), out i);
            DateTime dt = DateTime.Now;
            dt = dt.AddMonths(-i);
            this.StartDate = new DateTime(dt.Year, dt.Month, 1);
            dt = this.StartDate.Value;
            // The last day is the first of the month plus one month minus one second, truncated to
            // midnight: for a 30-day month this gives the 30th at 23:59:59, then the 30th at
            // 00:00. EndDate is thus a plain date, like StartDate.
            dt = dt.AddMonths(1);
            dt = dt.AddSeconds(-1);
            dt = dt.Date;
            this.EndDate = dt;
            this.RootItem.IsSubmenuOpen = false;
            // Raised explicitly as well, because choosing the same period twice changes neither
            // property, and then no change callback would fire.
            this.RaiseTimeChangedEvent();
            // The same EndDate is applied again once the dispatcher reaches Background priority,
            // after the current click handling and the menu closing have run. The lambda captures
            // dt, which by now holds the end date.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(() => { this.EndDate = dt; }));
        }
        private void FillYears()
        {
            this.MI_Years.Items.Clear();
            DateTime dt = System.DateTime.Now;
            // Six items: the current year and the five before it.
            for (int i = 0; i < 6; i++)
            {
                MenuItem m = new MenuItem { Header = dt.AddYears(-i).ToString("yyyy"), Tag = i, };
                m.Click += new RoutedEventHandler(YearSelected);
                MI_Years.Items.Add(m);
            }
        }
        private void YearSelected(object sender, RoutedEventArgs e)
        {
            int i;
            int.TryParse((sender as MenuItem).Tag.ToString(), out i);
            DateTime dt = DateTime.Now;
            dt = dt.AddYears(-i);
            this.StartDate = new DateTime(dt.Year, 1, 1);
            dt = this.StartDate.Value;
            dt = dt.AddYears(1);
            dt = dt.AddSeconds(-1);
            dt = dt.Date;
            this.EndDate = dt;
            this.RootItem.IsSubmenuOpen = false;
            this.RaiseTimeChangedEvent();
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(() => { this.EndDate = dt; }));
        }
        private void FillQuarts()
        {
            this.MI_Quarts.Items.Clear();
            DateTime dt = System.DateTime.Now;
            // Eight items, three months apart: the current quarter and the seven before it.
            for (int i = 0; i < 8; i++)
            {
                MenuItem m = new MenuItem();
                DateTime dt2 = dt.AddMonths(-3 * i);
                // The quarter number is (month - 1) / 3 + 1 with integer division. Month 5 gives 4
                // / 3 + 1 = 2, so the header reads Q2/ followed by the two-digit year.
                m.Header = ("Q" + (((dt2.Month - 1) / 3) + 1).ToString() + "/" + dt2.ToString("yy"));
                m.Tag = i;
                m.Click += new RoutedEventHandler(QuartSelected);
                MI_Quarts.Items.Add(m);
            }
        }
        private void QuartSelected(object sender, RoutedEventArgs e)
        {
            int i;
            int.TryParse((sender as MenuItem).Tag.ToString(), out i);
            DateTime dt = DateTime.Now;
            dt = dt.AddMonths(-3 * i);
            // The start month is taken from Workdays.global.GetStartOfQuarter of the shifted date,
            // then reset to day 1 at midnight. EndDate is three months later minus one second,
            // truncated to its date.
            dt = Workdays.global.GetStartOfQuarter(dt);
            this.StartDate = new DateTime(dt.Year, dt.Month, 1);
            dt = this.StartDate.Value;
            dt = dt.AddMonths(3);
            dt = dt.AddSeconds(-1);
            dt = dt.Date;
            this.EndDate = dt;
            this.RootItem.IsSubmenuOpen = false;
            this.RaiseTimeChangedEvent();
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(() => { this.EndDate = dt; }));
        }
        private void FillWeeks()
        {
            this.MI_Weeks.Items.Clear();
            DateTime dt = System.DateTime.Now;
            for (int i = 0; i < 12; i++)
            {
                MenuItem m = new MenuItem();
                DateTime dt2 = dt.AddDays(-7 * i);
                // The header shows the ISO 8601 week number and year from Workdays, and the
                // day.month span from the value GetStartOfWeek returns to six days after it.
                m.Header = ("KW" + Workdays.GetIso8601WeekOfYear(dt2).ToString() + " / " + Workdays.getIso8601Year(dt2).ToString()+" ("
                    + Workdays.global.GetStartOfWeek(dt2).ToString("dd.MM") + " - "
                    + Workdays.global.GetStartOfWeek(dt2).AddDays(6).ToString("dd.MM") + ")");
                m.Tag = i;
                m.Click += new RoutedEventHandler(WeekSelected);
                MI_Weeks.Items.Add(m);
            }
        }
        private void WeekSelected(object sender, RoutedEventArgs e)
        {
            int i;
            int.TryParse((sender as MenuItem).Tag.ToString(), out i);
            DateTime dt = DateTime.Now;
            dt = dt.AddDays(-7 * i);
            // Only the date part of the week start is kept. EndDate is the start plus seven days
            // minus one second, truncated, which is the sixth day after the start.
            dt = Workdays.global.GetStartOfWeek(dt);
            this.StartDate = dt.Date;
            dt = this.StartDate.Value;
            dt = dt.AddDays(7);
            dt = dt.AddSeconds(-1);
            dt = dt.Date;
            this.EndDate = dt;
            this.RootItem.IsSubmenuOpen = false;
            this.RaiseTimeChangedEvent();
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(() => { this.EndDate = dt; }));
        }
        // ############## Property change notification ################
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Calls PropertyChanged with the given property name when at least one handler is
        /// attached; with none attached, the null check makes this a no-op.
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }
    }
}
