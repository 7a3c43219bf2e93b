/*
 * Shows the data model's locations filtered by a search text and a show-ended choice, and exposes
 * the chosen one as a two-way bindable property. The constructor wraps
 * DataModel.Instance.LocationList in an AsyncFilterCollection with LocationCurrentlyShown as its
 * filter and a case-insensitive name comparison under the current culture. The search box and
 * check box handlers copy their values into fields, then refresh the collection. DelLocationIntern
 * checks delete rights and asks the user before calling the client, and clears the selection on
 * success.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// The list of the locations the user may read, to search in and choose one from. Locations
    /// ended before today are shown only on request.
    /// </summary>
    public partial class LocationListControl : UserControl
    {
        // The filter runs off the UI thread, so it reads these copies of the controls' values.
        private string _search;
        private bool _showEnded;

        /// <summary>
        /// The property is two-way by default, so a binding gets the user's choice written back.
        /// The callback raises SelectionChanged on every value change, including one made from
        /// code, such as the null set after a delete.
        /// </summary>
        public static readonly DependencyProperty SelectedLocationProperty =
            DependencyProperty.Register("SelectedLocation", typeof(Location), typeof(LocationListControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((LocationListControl)d).RaiseEvent(new RoutedEventArgs(SelectionChangedEvent))));

        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LocationListControl));

        public LocationListControl()
        {
            // Locations is assigned before InitializeComponent because the property raises no
            // change notice, so any binding made while the XAML loads would otherwise read null.
            Locations = new AsyncFilterCollection<Location>(DataModel.Instance.LocationList, LocationCurrentlyShown,
                (a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));
            InitializeComponent();
            // The first refresh runs with _search null and _showEnded false, so ended locations
            // start hidden.
            Locations.Refresh();
        }

        public AsyncFilterCollection<Location> Locations { get; private set; }

        public Location SelectedLocation
        {
            get { return (Location)GetValue(SelectedLocationProperty); }
            set { SetValue(SelectedLocationProperty, value); }
        }

        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>
        /// Whether the location passes the list's search and its choice of ended locations.
        /// </summary>
        public bool LocationCurrentlyShown(Location location)
        {
            if (location == null)
                return false;
            var rights = DataModel.Instance.CurrentUserRights;
            // Null rights hide nothing; only rights that exist and deny reading hide every
            // location.
            if (rights != null && !rights.CanReadLocations)
                return false;
            // Only end dates strictly before midnight UTC of today fail, so a location ending
            // today stays visible for the rest of that day.
            if (!_showEnded && location.EndDate.HasValue && location.EndDate.Value < DateTime.UtcNow.Date)
                return false;
            // Name, description, cost center and city are joined by spaces, and the search runs
            // over that text; a null part or a missing address adds only an empty string.
            return Common.SearchCompare(_search, location.Name + " " + location.Description + " " + location.CostCenter + " " + location.AddressObject?.City);
        }

        /// <summary>
        /// Deletes the selected location after the user agreed.
        /// </summary>
        public void DelLocationIntern()
        {
            Location location = SelectedLocation;
            if (location == null)
                return;
            var rights = DataModel.Instance.CurrentUserRights;
            // Unlike reading, missing rights deny deletion.
            if (rights == null || !rights.CanDeleteLocations)
                return;
            if (MessageBox.Show(string.Format(Model.GetSR("DeleteLocationQuestion"), location.Name), Model.GetSR("Rueckfrage"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            // On failure the selection is kept and the client's last error is shown.
            if (Model.Instance.Client.DeleteLocation(location))
                SelectedLocation = null;
            else
                MessageBox.Show(Model.Instance.Client.LastError_Message, Model.GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The field is set before the refresh because the filter reads the field, not the box.
            _search = SearchBox.Text;
            Locations.Refresh();
        }

        private void ClearSearch_Click(object sender, RoutedEventArgs e)
        {
            // Setting Text fires TextChanged, which updates _search and refreshes the list.
            SearchBox.Text = "";
        }

        private void ShowEnded_Changed(object sender, RoutedEventArgs e)
        {
            // IsChecked is a bool?, so an indeterminate (null) state counts as not showing ended
            // locations.
            _showEnded = ShowEnded.IsChecked == true;
            Locations.Refresh();
        }
    }
}
