/*
 * Wraps one timeline bar, which is either an employee's assignment or a crew's plan, positioned by
 * an index entry that supplies local start and end times. The bar's time bounds always come from
 * the index, while Data exposes whichever business object was given. GetInnerSpans cuts the
 * working hours of the assignment's shift out of the bar's duration.
 */
namespace OBMENO.SMART.Dispo
{
    using ElneRel.SmartDispo.BusinessObjects;
    using OBMENO.Controls.TimelineControls;
    using System;
    using System.Collections.Generic;
    using WWS.Common;

    public class LocationTimespan : PropertyNotifyBase, IDataItem
    {
        #region Fields
        EmployeeLocationTimespanIndex _timespanIndex;
        EmployeeLocationTimespan _timespan;
        CrewLocationTimespan _crewTimespan;
        #endregion

        #region Constructors
        public LocationTimespan(EmployeeLocationTimespanIndex timespanIndex, EmployeeLocationTimespan timespan, bool isLocked)
        {
            _timespanIndex = timespanIndex;
            _timespan = timespan;
            // Only this constructor sets the lock; crew bars keep the default of false.
            _IsLocked = isLocked;
        }

        /// <summary>
        /// A crew's plan, shown on the crew's row; its Data is the crew's timespan.
        /// </summary>
        public LocationTimespan(EmployeeLocationTimespanIndex timespanIndex, CrewLocationTimespan crewTimespan)
        {
            _timespanIndex = timespanIndex;
            _crewTimespan = crewTimespan;
        }
        #endregion
        #region TimespanIndex
        public EmployeeLocationTimespanIndex TimespanIndex
        {
            get { return _timespanIndex; }
        }
        #endregion
        #region Timespan
        public EmployeeLocationTimespan Timespan
        {
            get { return _timespan; }
            set
            {
                _timespan = value;
                OnPropertyChanged("Timespan");
                // Data is derived from the employee timespan, so it is announced as changed too.
                OnPropertyChanged("Data", true);
            }
        }
        #endregion
        #region Start
        public DateTime Start
        {
            get { return _timespanIndex.StartLocal; }
            set { }
        }
        #endregion
        #region End
        public DateTime? End
        {
            get { return _timespanIndex.EndLocal; }
            set { }
        }
        #endregion
        #region Length
        public TimeSpan Length
        {
            get
            {
                // An open-ended bar reports the largest possible length instead of a difference.
                if (End == null)
                    return TimeSpan.MaxValue;
                return End.Value - Start;
            }
        }
        #endregion

        #region Data
        public object Data
        {
            // The employee timespan is preferred; the crew timespan is returned only when no
            // employee timespan was given.
            get { return (object)_timespan ?? _crewTimespan; }
        }

        bool _IsLocked;
        public bool IsLocked
        {
            get { return _IsLocked; }
            set
            {
                _IsLocked = value;
                OnPropertyChanged("IsLocked");
            }
        }
        #endregion

        #region IDataItem Members
        public long LineNumberOrder
        {
            // Bars are ordered into lines by the index's EmpID.
            get { return _timespanIndex.EmpID; }
        }

        public void IndexUpdated()
        {
            // Call this after the index entry's times change, so bindings re-read Start and End.
            OnPropertyChanged("Start", false);
            OnPropertyChanged("End", false);
        }

        public List<IInnerSpan> GetInnerSpans()
        {
            List<IInnerSpan> result = new List<IInnerSpan>();
            // Crew bars, assignments without a shift and open-ended bars all yield an empty list.
            if (Timespan != null)
            {
                WorkTimeShift shift = Timespan.WorkTimeShift;
                if (shift != null)
                {
                    if (End != null)
                    {

                        // Walks whole days from midnight of Start up to End and clips each shift
                        // span for that weekday to the bar. For example, a bar from Monday 10:00
                        // to Tuesday 12:00 with an 08:00-16:00 span on both days gives Monday
                        // 10:00-16:00 and Tuesday 08:00-12:00, and Wednesday is never visited.
                        DateTime it = Start.Date;
                        while (it < End)
                        {
                            foreach (ElneRel.SmartDispo.BusinessObjects.WorkTimeShift_Span span in shift.GetDaySpans(it.DayOfWeek))
                            {
                                LocationTimespanInnerSpan ispan = new LocationTimespanInnerSpan();
                                ispan.Start = it + span.StartTimeSpan;
                                if (ispan.Start < Start)
                                    ispan.Start = Start;
                                ispan.End = it + span.EndTimeSpan;
                                if (ispan.End > End.Value)
                                    ispan.End = End.Value;
                                // Keeps only the spans that still overlap the bar after clipping,
                                // which drops, for example, a span that ended before Start on the
                                // first day.
                                if (ispan.End > Start)
                                    if (ispan.Start < End.Value)
                                        result.Add(ispan);
                            }
                            it = it.AddDays(1);
                        }
                    }
                }
            }

            return result;
        }
        #endregion
    }
}
