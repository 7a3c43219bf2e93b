/*
 * Edits a work-time shift as one list of spans per day slot, so a week table can bind to it and
 * report how spans meet across midnight. Setting CurrentShift writes the edited slots back into
 * the old shift through Save, then fills the slots from the new shift through Load. The weekdays
 * dictionary holds these slots and is the only state that Load, Save and the collision checks
 * share. GetCollisions compares where each slot ends with where the slot after it begins.
 */
using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Adds change notification to the save contract of WorkTimeInterface, so a bound view sees
    /// when the shift is swapped.
    /// </summary>
    public class WorkTimeWeekTableModel : WorkTimeInterface, INotifyPropertyChanged
    {
        private WorkTimeShift _CurrentShift;

        public WorkTimeShift CurrentShift
        {
            get
            {
                return _CurrentShift;
            }
            set
            {
                // Assigning the same shift again does nothing, so unsaved slot edits are not
                // reloaded over.
                if (_CurrentShift != value)
                {
                    
                    // Save must run before the field is replaced, because it writes into whatever
                    // _CurrentShift holds at that moment. After the assignment, the old shift's
                    // edits would be lost and the new shift would get the old slots.
                    if (_CurrentShift != null)
                    {
                        Save();
                    }
                    _CurrentShift = value;
                    // Load runs only after the assignment, because it reads from _CurrentShift.
                    Load();
                    NotifyPropertyChanged("CurrentShift");
                }
            }
        }

        /// <summary>
        /// Rebuilds every slot from the shift's spans, dropping any edits that have not been saved.
        /// A null shift leaves the slots unchanged.
        /// </summary>
        public void Load()
        {

            if (_CurrentShift == null)
                return;

            // Clearing all slots first stops spans from the previous shift from mixing with the
            // new ones.
            foreach(Weekday w in weekdays.Values)
            {
                w.WorkSpans.Clear();
            }

            foreach (WorkTimeShift_Span s in _CurrentShift.Spans)
            {
                int day = s.DayOfWeek;
                SelectableWorkSpan sws = new SelectableWorkSpan();
                sws.Workday = day;
                sws.StartHour.Time = s.StartTimeSpan.TotalHours;
                sws.EndHour.Time = s.EndTimeSpan.TotalHours;
                // An end of exactly 0:00 that lies before the start means the span runs to
                // midnight. For example, 22:00–0:00 becomes 22:00–23:59, so the span ends inside
                // its own day and not at its start.
                if(s.EndTimeSpan.TotalHours == 0 && s.EndTimeSpan < s.StartTimeSpan)
                {
                    sws.EndHour.Hour = 23;
                    sws.EndHour.Minute = 59;
                }

                // DayOfWeek is used directly as a key, so a value outside 0–7 throws
                // KeyNotFoundException.
                weekdays[day].WorkSpans.Add(sws);
            }
        }

        public WorkTimeWeekTableModel(bool usefree)
        {
            InitWeekdays(usefree);
        }

        /// <summary>
        /// Keys 0 to 6 are the week's days and key 7 is one more slot. Only keys 0, 6 and 7 take
        /// the usefree flag; keys 1 to 5 are never free. Key 0 reads resource WorkdayDay7 and key 7
        /// reads WorkdayDay8. FindResource throws if a key is missing.
        /// </summary>
        private void InitWeekdays(bool usefree)
        {
            weekdays = new Dictionary<int, Weekday>();
            weekdays.Add(1, new Weekday() { dayofweek = 1, name = (string)Application.Current.FindResource("WorkdayDay1"), free = false });
            weekdays.Add(2, new Weekday() { dayofweek = 2, name = (string)Application.Current.FindResource("WorkdayDay2"), free = false });
            weekdays.Add(3, new Weekday() { dayofweek = 3, name = (string)Application.Current.FindResource("WorkdayDay3"), free = false });
            weekdays.Add(4, new Weekday() { dayofweek = 4, name = (string)Application.Current.FindResource("WorkdayDay4"), free = false });
            weekdays.Add(5, new Weekday() { dayofweek = 5, name = (string)Application.Current.FindResource("WorkdayDay5"), free = false });
            weekdays.Add(6, new Weekday() { dayofweek = 6, name = (string)Application.Current.FindResource("WorkdayDay6"), free = usefree });
            weekdays.Add(
                0, new Weekday() {
                    dayofweek = 0, 
                    name = (string)Application.Current.FindResource("WorkdayDay7"), free = usefree });
            weekdays.Add(7, new Weekday() {
                    dayofweek = 7, 
                    name = (string)Application.Current.FindResource("WorkdayDay8"), free = usefree });
        }

        public Dictionary<int, Weekday> weekdays { get; set; }

        /// <summary>
        /// Rebuilds the shift's span list from all eight slots, key 7 included. Times are copied as
        /// hour, minute and second, so any fraction of a second is dropped.
        /// </summary>
        public override void Save()
        {
            if (_CurrentShift == null)
                return;
            List<WorkTimeShift_Span> spans = new List<WorkTimeShift_Span>();
            foreach(Weekday w in weekdays.Values)
            {
                foreach(SelectableWorkSpan s in w.WorkSpans)
                {
                    WorkTimeShift_Span span = new WorkTimeShift_Span() {
                        DayOfWeek = w.dayofweek, 
                        StartTimeSpan = new TimeSpan(s.StartHour.Hour, s.StartHour.Minute, s.StartHour.Second), 
                        EndTimeSpan = new TimeSpan(s.EndHour.Hour, s.EndHour.Minute, s.EndHour.Second) };
                    spans.Add(span);

                }
            }

            // The list is filled first and the shift changed only afterwards, so a failing
            // TimeSpan constructor leaves the shift's spans as they were.
            _CurrentShift.Spans.Clear();
            foreach(WorkTimeShift_Span s in spans)
            {
                _CurrentShift.Spans.Add(s);
            }
        }

        /// <summary>
        /// Returns the earliest start among the slot's spans, found by comparing each one, or null
        /// if the slot has no spans. Several spans sharing the earliest start give the first one
        /// met.
        /// </summary>
        private WorkTime StartOfDay(int weekday)
        {
            if (weekdays[weekday] == null)
                return null;

            if (weekdays[weekday].WorkSpans == null)
                return null;

            if (weekdays[weekday].WorkSpans.Count == 0)
                return null;

            WorkTime result = null;
            foreach(SelectableWorkSpan sws in weekdays[weekday].WorkSpans)
            {
                if (result == null)
                    result = sws.StartHour;
                else if (sws.StartHour < result)
                    result = sws.StartHour;
            }

            return result;
        }

        /// <summary>
        /// Returns the latest end among the slot's spans, or null if there are none. Ties keep the
        /// first span met.
        /// </summary>
        private WorkTime EndOfDay(int weekday)
        {
            if (weekdays[weekday] == null)
                return null;

            if (weekdays[weekday].WorkSpans == null)
                return null;

            if (weekdays[weekday].WorkSpans.Count == 0)
                return null;

            WorkTime result = null;
            foreach (SelectableWorkSpan sws in weekdays[weekday].WorkSpans)
            {
                if (result == null)
                    result = sws.EndHour;
                else if (sws.EndHour > result)
                    result = sws.EndHour;
            }

            return result;
        }

        /// <summary>
        /// Always returns 21 values in three blocks of seven, and 99 fills every position where no
        /// comparison applies. Block one is each day d (0–6) against day (d+1)%7, so day 6 wraps to
        /// day 0. Block two is slot 7 against each day. Block three is each day against slot 7.
        /// </summary>
        internal List<double> GetCollisions()
        {
            List<double> result = new List<double>();
            for(int d=0; d< 7; d++)
            {
                WorkTime endofday = EndOfDay(d);
                if (endofday != null)
                {
                    // Only a day whose latest end passes 24 hours spills into the next day. For
                    // example, an end of 26 and a next-day start of 6 give 6 − (26 − 24) = 4.
                    if (endofday > 24)
                    {
                        WorkTime start = StartOfDay((d+1)%7);
                        if (start == null)
                        {
                            result.Add(99);
                        }
                        else
                        {
                            result.Add(start - (endofday - 24));
                        }

                    }
                    else
                    {
                        result.Add(99);
                    }
                    
                }
                else
                    result.Add(99);

            }
            // Slot 7's overflow past 24 is compared with the start of every day 0–6, not only one
            // following day.
            WorkTime endoffree = EndOfDay(7);
            if(endoffree != null)
            {
                if (endoffree > 24)
                {
                    endoffree = endoffree - 24;
                    for (int d = 0; d < 7; d++)
                    {
                        WorkTime start = StartOfDay(d);
                        if (start != null)
                        {
                            result.Add(start - endoffree);
                        }
                        else
                            result.Add(99);
                    }
                }
                else
                {
                    for (int d = 0; d < 7; d++)
                    {
                        result.Add(99);
                    }
                }
            }
            else
            {
                for (int d = 0; d < 7; d++)
                {
                    result.Add(99);
                }
            }

            // Here slot 7's start is compared with the overflow of each day 0–6. Days that do not
            // pass 24 get 99.
            WorkTime startoffree = StartOfDay(7);
            if (startoffree != null)
            {
                
                for (int d = 0; d < 7; d++)
                {
                    WorkTime endofday = EndOfDay(d);
                    if (endofday != null && endofday > 24)
                    {
                        endofday = endofday - 24;
                        result.Add(startoffree - endofday);
                    }
                    else
                    {
                        result.Add(99);
                    }
                }
            }
            else
            {
                for (int d = 0; d < 7; d++)
                {
                    result.Add(99);
                }
            }



            return result;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached, so an unbound model changes
        /// state without error.
        /// </summary>
        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
