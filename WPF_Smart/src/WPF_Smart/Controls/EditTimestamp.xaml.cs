/*
 * A view model that holds the timestamp being edited and a flag for showing all attributes, and
 * raises a change notification through the base class whenever either property is set.
 */
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    public class ViewTimestampModel : ViewModelBase
    {
        private TrackerTimestamp _CurrentTimestamp;
        private long? originalLocation;

        public TrackerTimestamp CurrentTimestamp
        {
            get { return _CurrentTimestamp; }
            set { _CurrentTimestamp = value; originalLocation = _CurrentTimestamp?.LocationID; OnPropertyChanged("CurrentTimestamp", false); }
        }

        /// <summary>
        /// Static, so every instance shares one value, but only the instance whose setter runs
        /// raises the notification.
        /// </summary>
        static bool _ShowAllAttributes;

        public bool ShowAllAttributes
        {
            get { return _ShowAllAttributes; }
            set { _ShowAllAttributes = value; OnPropertyChanged("ShowAllAttributes", false); }
        }
    }

}
