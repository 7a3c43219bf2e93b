/*
 * Represents one weekday for data binding: its index, name, a free flag that raises
 * PropertyChanged on change, and an observable list of work spans whose lengths WorkingHours
 * totals.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using WPF_Smart.Controls;

namespace WPF_Smart
{
    public class Weekday : INotifyPropertyChanged
    {
        public int dayofweek { get; set; }  // day of week, starting on monday with 0
        public string name { get; set; }  // day of name, ie. 'Monday'
        private bool _free;
        public bool free
        {
            get
            {
                return _free;
            }
            set
            {
                // Comparing first means assigning the same value raises no event.
                if  (_free != value)
                {
                    _free = value;
                    NotifyPropertyChanged("free");
                }
            }
        }

        public ObservableCollection<SelectableWorkSpan> WorkSpans
        { get {  return _WorkSpans; } }

        private ObservableCollection<SelectableWorkSpan> _WorkSpans = new ObservableCollection<SelectableWorkSpan>();

        public double WorkingHours()  // hour work per day base on on workspan
        {
            double summe = 0;
            // Each entry is cast to WorkSpan and its Length added; an empty list gives 0.
            foreach (WorkSpan ws in this.WorkSpans)
            {
               summe += ws.Length;
            }
            return summe;
        }


        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(String propName)
        {
            // The event is null when nothing has subscribed.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
