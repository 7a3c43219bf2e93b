/*
 * Filters a shared tracker collection by free-text search and reports selection changes as a
 * bubbling routed event. The constructor wraps Model.Instance.TrackerList in an
 * AsyncFilterCollection that uses TrackerFilter as its predicate. Setting CurrentFilter copies the
 * text into _SearchText and refreshes that collection, which reruns TrackerFilter against the
 * grid's row values. Setting CurrentTracker raises SelectionChanged, and the context-menu handlers
 * copy rows from the grid.
 */
using Infragistics.Windows.DataPresenter;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System;
using System.Linq;
using System.Windows;

namespace WPF_Smart.Controls
{
    public partial class SelectTrackerControl
    {
        /// <summary>
        /// WPF calls SelectedTrackerChanged only when the effective value actually changes, so
        /// assigning the same tracker again raises no SelectionChanged.
        /// </summary>
        public static readonly DependencyProperty CurrentTrackerProperty =
            DependencyProperty.Register("CurrentTracker", typeof (Tracker), typeof (SelectTrackerControl),
                                        new PropertyMetadata(null, SelectedTrackerChanged));

        public static readonly DependencyProperty TrackerListProperty =
            DependencyProperty.Register("TrackerList", typeof (AsyncFilterCollection<Tracker>), typeof (SelectTrackerControl),
                                        new PropertyMetadata(null, ListUpdatedStatic));

        /// <summary>
        /// The default value does not invoke FilterChanged, so _SearchText stays null until
        /// CurrentFilter is first changed.
        /// </summary>
        public static readonly DependencyProperty CurrentFilterProperty =
            DependencyProperty.Register("CurrentFilter", typeof (string), typeof (SelectTrackerControl),
                                        new PropertyMetadata("", FilterChanged));

        // Create a custom routed event by first registering a RoutedEventID
        // This event uses the bubbling routing strategy
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (SelectTrackerControl));

        /// <summary>
        /// Holds the search text that TrackerFilter reads; null or whitespace lets every tracker
        /// through.
        /// </summary>
        private string _SearchText;

        public SelectTrackerControl()
        {
            InitializeComponent();

            // Assigning the property runs ListUpdatedStatic; Refresh is not awaited because a
            // constructor cannot await.
            TrackerList = new AsyncFilterCollection<Tracker>(Model.Instance.TrackerList, TrackerFilter) ;
            TrackerList.Refresh();
            
        }
        public Tracker CurrentTracker
        {
            get { return (Tracker) GetValue(CurrentTrackerProperty); }
            set { SetValue(CurrentTrackerProperty, value); }
        }

        private static void SelectedTrackerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SelectTrackerControl) d).RaiseSelectionChangedEvent();
        }

        public AsyncFilterCollection<Tracker> TrackerList
        {
            get { return (AsyncFilterCollection<Tracker>) GetValue(TrackerListProperty); }
            set { SetValue(TrackerListProperty, value); }
        }

        private static void ListUpdatedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SelectTrackerControl) d).ListUpdated();
        }

        private void ListUpdated()
        {
        }


        public string CurrentFilter
        {
            get { return (string) GetValue(CurrentFilterProperty); }
            set { SetValue(CurrentFilterProperty, value); }
        }


        private static void FilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SelectTrackerControl) d).Update();
        }

        /// <summary>
        /// _SearchText must be set before Refresh, since the refresh evaluates TrackerFilter, which
        /// reads that field. For example, CurrentFilter "abc" gives _SearchText "abc", and Refresh
        /// then tests each tracker against "abc".
        /// </summary>
        async private void Update()
        {
            _SearchText = CurrentFilter;

            // The list can be null if a binding or caller replaced it, so the refresh is skipped
            // in that case.
            if (TrackerList != null)
            {
                await TrackerList.Refresh();
            }
        }
        private bool TrackerFilter(object item)
        {
            var tracker = item as Tracker;
            if (tracker != null)
            {
                var t = item as Tracker;
                if (t == null)
                    return false;

                // Reading the field once keeps the same text for the whole check of this item.
                var searchText = _SearchText;
                if (string.IsNullOrWhiteSpace(searchText))
                    return true;

                // Joining the grid's values for the row lets one search string match across
                // columns; values "A12" and "Berlin" become "A12 Berlin".
                string valueString = string.Join(" ", trackerdatagrid.GetRowValues(t));

                return Common.SearchCompare(searchText, valueString);
            }
            

            // Items that are not Tracker instances are always excluded.
            return false;
        }
        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>
        /// Bubbling lets ancestor elements handle SelectionChanged without subscribing to this
        /// control directly.
        /// </summary>
        private void RaiseSelectionChangedEvent()
        {
            var newEventArgs = new RoutedEventArgs(SelectionChangedEvent);
            RaiseEvent(newEventArgs);
        }

        private void MI_ChooseColumns_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Copying is delegated to the grid, which owns the rows and their displayed values.
        /// </summary>
        private void MI_CopyAll_Click(object sender, RoutedEventArgs e)
        {
            trackerdatagrid.CopyAll();
        }

        private void MI_CopySelected_Click(object sender, RoutedEventArgs e)
        {
            trackerdatagrid.CopySelected();
        }
    }

}
