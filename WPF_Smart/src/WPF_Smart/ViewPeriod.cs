/*
 * Holds a timeline view's center moment and zoom, stored in pixels per day, plus a plain start/end
 * pair.
 */
using System;

namespace WPF_Smart
{
    public class ViewPeriod
    {
        private DateTime center;
        private double ppday;

        public ViewPeriod(DateTime CenterTime, double PixelPerDay)
        {
            // UTC centers are converted so the stored time is never of UTC kind.
            if (CenterTime.Kind == DateTimeKind.Utc)
            {
                CenterTime = CenterTime.ToLocalTime();
            }
            center = CenterTime;
            ppday = PixelPerDay;
        }

        public ViewPeriod()
        {
            // Defaults to the current local time at 80 pixels per day.
            center = DateTime.Now;
            ppday = 80.0;
        }

        public DateTime CenterTime
        {
            get { return center; }
        }

        public double PixelPerDay
        {
            get { return ppday; }
        }

        public bool SameAs (ViewPeriod other)
        {
            // Centers must match to the tick, while zooms count as equal within 0.001, so 80.0 and
            // 80.0005 are the same.
            return center.Ticks == other.center.Ticks && Math.Abs(ppday - other.ppday) < 0.001;
        }
    }

    public class TimePeriod
    {
        private DateTime _start;
        private DateTime _end;

        /// <summary>
        /// No check is made that start precedes end.
        /// </summary>
        public TimePeriod(DateTime start, DateTime end)
        {
            _start = start;
            _end = end;
        }

        public DateTime Start { get => _start; }
        public DateTime End { get => _end; }
    }
}
