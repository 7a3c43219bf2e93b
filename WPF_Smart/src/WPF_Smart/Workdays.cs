using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart
{
    /// <summary>
    /// Working days and working hours of the company, used for lead times, service durations,
    /// operating hours and the dispo's snapping. They are kept in the global configuration:
    /// WEEKDAY1 (Monday) to WEEKDAY7 (Sunday) hold the work spans of that weekday, e.g.
    /// "07:00-12:00;13:00-16:30", empty for a free day; WEEKDAYHOLIDAYS holds the holidays, e.g.
    /// "2025-12-25;2025-12-26". Without a configuration Monday to Friday 08:00-17:00 are working
    /// time. All times are local; a UTC time is taken as its local time.
    /// </summary>
    public class Workdays
    {
        public const string WeekdayConfiguration = "WEEKDAY";
        public const string HolidayConfiguration = "WEEKDAYHOLIDAYS";

        /// <summary>
        /// The working time the program uses.
        /// </summary>
        public static Workdays global { get; } = new Workdays();

        // Index 0 is Monday, 6 Sunday; each span from/until as time of day.
        private readonly List<Tuple<TimeSpan, TimeSpan>>[] _spans = new List<Tuple<TimeSpan, TimeSpan>>[7];
        private readonly HashSet<DateTime> _holidays = new HashSet<DateTime>();
        private bool _read;

        public Workdays()
        {
            for (int i = 0; i < 7; i++)
                _spans[i] = new List<Tuple<TimeSpan, TimeSpan>>();
            // A new sign-in brings the configuration of another server.
            DataModel.Instance.OnDataLoaded += () => _read = false;
        }

        #region configuration
        /// <summary>
        /// Reads the work spans of the weekdays and the holidays again from the configuration.
        /// </summary>
        public void ReadHolidays()
        {
            _read = true;
            _holidays.Clear();
            for (int i = 0; i < 7; i++)
            {
                _spans[i].Clear();
                string value = DataModel.Instance.DataLoaded ? Model.Instance.GetConfiguration(WeekdayConfiguration + (i + 1)) : null;
                if (value == null)
                {
                    if (i < 5)
                        _spans[i].Add(Tuple.Create(TimeSpan.FromHours(8), TimeSpan.FromHours(17)));
                    continue;
                }
                foreach (string part in value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] limits = part.Split('-');
                    TimeSpan from, until;
                    if (limits.Length == 2 && TimeSpan.TryParse(limits[0].Trim(), CultureInfo.InvariantCulture, out from)
                        && TimeSpan.TryParse(limits[1].Trim(), CultureInfo.InvariantCulture, out until) && until > from)
                        _spans[i].Add(Tuple.Create(from, until));
                }
                _spans[i].Sort((a, b) => a.Item1.CompareTo(b.Item1));
            }
            string holidays = DataModel.Instance.DataLoaded ? Model.Instance.GetConfiguration(HolidayConfiguration) : null;
            if (holidays != null)
            {
                foreach (string part in holidays.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    DateTime day;
                    if (DateTime.TryParseExact(part.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day))
                        _holidays.Add(day);
                }
            }
        }

        /// <summary>
        /// Writes the work spans of the weekdays to the configuration.
        /// </summary>
        public void SaveWorkTime()
        {
            Read();
            for (int i = 0; i < 7; i++)
            {
                string value = string.Join(";", _spans[i].Select(s => s.Item1.ToString(@"hh\:mm") + "-" + s.Item2.ToString(@"hh\:mm")));
                Model.Instance.SetConfiguration(WeekdayConfiguration + (i + 1), value);
            }
        }

        private void Read()
        {
            if (!_read)
                ReadHolidays();
        }

        private static DateTime Local(DateTime time)
        {
            return time.Kind == DateTimeKind.Utc ? time.ToLocalTime() : time;
        }

        /// <summary>
        /// The work spans of the day as times, none on a free day or holiday.
        /// </summary>
        private List<Tuple<DateTime, DateTime>> SpansOn(DateTime day)
        {
            Read();
            day = day.Date;
            var spans = new List<Tuple<DateTime, DateTime>>();
            if (_holidays.Contains(day))
                return spans;
            foreach (var span in _spans[((int)day.DayOfWeek + 6) % 7])
                spans.Add(Tuple.Create(day + span.Item1, day + span.Item2));
            return spans;
        }
        #endregion

        #region calendar
        /// <summary>
        /// The ISO 8601 week: weeks start on Monday, week 1 is the week with the year's first
        /// Thursday, so 31 December 2024 is in week 1 (of 2025).
        /// </summary>
        public static int GetIso8601WeekOfYear(DateTime time)
        {
            DayOfWeek day = CultureInfo.InvariantCulture.Calendar.GetDayOfWeek(time);
            if (day >= DayOfWeek.Monday && day <= DayOfWeek.Wednesday)
                time = time.AddDays(3);
            return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(time, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        }

        /// <summary>
        /// The year the ISO 8601 week of the day belongs to: the year of that week's Thursday.
        /// </summary>
        public static int getIso8601Year(DateTime time)
        {
            return time.Date.AddDays(3 - ((int)time.DayOfWeek + 6) % 7).Year;
        }

        public DateTime StartOfDay(DateTime time)
        {
            return time.Date;
        }

        /// <summary>
        /// The last second of the day.
        /// </summary>
        public DateTime EndOfDay(DateTime time)
        {
            return time.Date.AddDays(1).AddSeconds(-1);
        }

        public DateTime GetStartOfWeek(DateTime time)
        {
            return time.Date.AddDays(-(((int)time.DayOfWeek + 6) % 7));
        }

        public DateTime GetStartOfQuarter(DateTime time)
        {
            return new DateTime(time.Year, (time.Month - 1) / 3 * 3 + 1, 1);
        }
        #endregion

        #region working days
        public bool isWorkday(DateTime day)
        {
            return SpansOn(Local(day)).Count > 0;
        }

        /// <summary>
        /// The number of working days that start within from..until, e.g. Monday 00:00 to Sunday
        /// 23:59 of a normal week gives 5.
        /// </summary>
        public int WorkingDaysDuring(DateTime from, DateTime until)
        {
            from = Local(from);
            until = Local(until);
            int count = 0;
            for (DateTime day = from.Date < from ? from.Date.AddDays(1) : from.Date; day <= until; day = day.AddDays(1))
                if (isWorkday(day))
                    count++;
            return count;
        }

        /// <summary>
        /// The day that lies the given number of working days after from, at the same time of day;
        /// 0 days gives from itself.
        /// </summary>
        public DateTime WorkdaysAfter(DateTime from, long days)
        {
            DateTime day = from;
            // A year without a single working day does not end the search.
            for (int guard = 0; days > 0 && guard < 3660; guard++)
            {
                day = day.AddDays(1);
                if (isWorkday(day))
                    days--;
            }
            return day;
        }
        #endregion

        #region working hours
        /// <summary>
        /// The hours of working time between from and until.
        /// </summary>
        public double WorkingHoursDuring(DateTime from, DateTime until)
        {
            from = Local(from);
            until = Local(until);
            double hours = 0;
            for (DateTime day = from.Date; day <= until; day = day.AddDays(1))
            {
                foreach (var span in SpansOn(day))
                {
                    DateTime start = span.Item1 > from ? span.Item1 : from;
                    DateTime end = span.Item2 < until ? span.Item2 : until;
                    if (end > start)
                        hours += (end - start).TotalHours;
                }
            }
            return hours;
        }

        /// <summary>
        /// The time at which the given hours of working time after start have passed; null when
        /// there is no working time within ten years.
        /// </summary>
        public DateTime? WorkingHoursLater(DateTime start, double hours)
        {
            start = Local(start);
            for (DateTime day = start.Date; day < start.Date.AddDays(3660); day = day.AddDays(1))
            {
                foreach (var span in SpansOn(day))
                {
                    if (span.Item2 <= start)
                        continue;
                    DateTime from = span.Item1 > start ? span.Item1 : start;
                    double available = (span.Item2 - from).TotalHours;
                    if (hours <= available)
                        return from.AddHours(hours);
                    hours -= available;
                }
            }
            return null;
        }

        /// <summary>
        /// Moves a time outside the working time of its day to the day's nearest limit: before the
        /// start of work to the start, after its end to the end. On a day without working time
        /// every time becomes the given hour of that day, so such days hold no time at all.
        /// </summary>
        public DateTime ClipDay(DateTime time, int hour)
        {
            var spans = SpansOn(time);
            if (spans.Count == 0)
                return time.Date.AddHours(hour);
            if (time < spans[0].Item1)
                return spans[0].Item1;
            if (time > spans[spans.Count - 1].Item2)
                return spans[spans.Count - 1].Item2;
            return time;
        }

        /// <summary>
        /// The start of work on the day, null on a free day.
        /// </summary>
        public DateTime? GetWorktimeStart(DateTime day)
        {
            var spans = SpansOn(Local(day));
            return spans.Count > 0 ? (DateTime?)spans[0].Item1 : null;
        }

        /// <summary>
        /// The end of the last working day of the week the day is in, null for a week without
        /// working time.
        /// </summary>
        public DateTime? GetEndOfWorkOfWeek(DateTime day)
        {
            DateTime monday = GetStartOfWeek(Local(day));
            for (int i = 6; i >= 0; i--)
            {
                var spans = SpansOn(monday.AddDays(i));
                if (spans.Count > 0)
                    return spans[spans.Count - 1].Item2;
            }
            return null;
        }

        /// <summary>
        /// The start or end of a work span on the day of time that is nearest to it: only starts
        /// for a negative direction, only ends for a positive one, both for 0. Null on a free day.
        /// </summary>
        public DateTime? GetNextWorktimeLimitOnDay(DateTime time, int startEndOrAnything)
        {
            DateTime? nearest = null;
            foreach (var span in SpansOn(time))
            {
                if (startEndOrAnything <= 0 && (nearest == null || Math.Abs((span.Item1 - time).Ticks) < Math.Abs((nearest.Value - time).Ticks)))
                    nearest = span.Item1;
                if (startEndOrAnything >= 0 && (nearest == null || Math.Abs((span.Item2 - time).Ticks) < Math.Abs((nearest.Value - time).Ticks)))
                    nearest = span.Item2;
            }
            return nearest;
        }
        #endregion
    }
}
