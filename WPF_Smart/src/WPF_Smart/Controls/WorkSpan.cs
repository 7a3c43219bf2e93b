using System;
using System.ComponentModel;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// A span of working time within one day, from StartHour to EndHour. Times past 24:00 (up to
    /// 36:00) stand for a shift that runs into the next day.
    /// </summary>
    public class WorkSpan : INotifyPropertyChanged
    {
        private WorkTime _StartHour = new WorkTime();
        private WorkTime _EndHour = new WorkTime();

        public WorkSpan()
        {
        }

        public WorkSpan(WorkTime from, WorkTime until)
        {
            StartHour = from;
            EndHour = until;
        }

        /// <summary>
        /// The copy gets its own WorkTime objects, so editing it leaves the original as it is.
        /// </summary>
        public WorkSpan(WorkSpan org)
        {
            StartHour = new WorkTime(org.StartHour);
            EndHour = new WorkTime(org.EndHour);
        }

        public WorkTime StartHour
        {
            get { return _StartHour; }
            set
            {
                if (_StartHour != value)
                {
                    _StartHour = value;
                    NotifyPropertyChanged("StartHour");
                    NotifyPropertyChanged("Length");
                    NotifyPropertyChanged("HourMinuteSpanString");
                }
            }
        }

        public WorkTime EndHour
        {
            get { return _EndHour; }
            set
            {
                if (_EndHour != value)
                {
                    _EndHour = value;
                    NotifyPropertyChanged("EndHour");
                    NotifyPropertyChanged("Length");
                    NotifyPropertyChanged("HourMinuteSpanString");
                }
            }
        }

        /// <summary>
        /// Length in hours, e.g. 7:30 to 16:00 gives 8.5.
        /// </summary>
        public double Length
        {
            get { return EndHour - StartHour; }
        }

        /// <summary>
        /// "7:30 - 16:00"; an end on the next day is marked "(+1)".
        /// </summary>
        public string HourMinuteSpanString
        {
            get { return StartHour.HourMinString + " - " + EndHour.HourMinString; }
        }

        /// <summary>
        /// The start counts as inside, the end not.
        /// </summary>
        public bool IsIn(WorkTime time)
        {
            return StartHour <= time && EndHour > time;
        }

        /// <summary>
        /// True when the two spans overlap; spans that only touch at one end do not collide.
        /// </summary>
        public bool CollisionWith(WorkSpan span)
        {
            if (span == null)
            {
                return false;
            }
            return StartHour < span.EndHour && EndHour > span.StartHour;
        }

        /// <summary>
        /// Spans are equal when start and end are equal.
        /// </summary>
        public static bool operator ==(WorkSpan s1, WorkSpan s2)
        {
            if (ReferenceEquals(s1, null))
            {
                return ReferenceEquals(s2, null);
            }
            if (ReferenceEquals(s2, null))
            {
                return false;
            }
            return s1.StartHour == s2.StartHour && s1.EndHour == s2.EndHour;
        }

        public static bool operator !=(WorkSpan s1, WorkSpan s2)
        {
            return !(s1 == s2);
        }

        public override bool Equals(object obj)
        {
            return obj is WorkSpan && this == (WorkSpan)obj;
        }

        public override int GetHashCode()
        {
            return StartHour.GetHashCode() ^ EndHour.GetHashCode();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
