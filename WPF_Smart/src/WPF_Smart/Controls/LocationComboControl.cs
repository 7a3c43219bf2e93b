using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Chooses one of the locations (those not archived, by name); null is none. Each change of
    /// SelectedLocation raises LocationChanged.
    /// </summary>
    public class LocationComboControl : UserControl
    {
        public static readonly DependencyProperty SelectedLocationProperty =
            DependencyProperty.Register("SelectedLocation", typeof(Location), typeof(LocationComboControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (o, e) => ((LocationComboControl)o).SelectedLocationChanged()));

        public static readonly RoutedEvent LocationChangedEvent = EventManager.RegisterRoutedEvent(
            "LocationChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LocationComboControl));

        private readonly ComboBox combo = new ComboBox { DisplayMemberPath = "Name", IsTextSearchEnabled = true };
        private bool updating;

        public LocationComboControl()
        {
            Content = combo;
            // The list is filled again on every opening, so locations added since the last fill
            // appear.
            combo.DropDownOpened += (s, e) => FillList();
            combo.SelectionChanged += Combo_SelectionChanged;
            // The list is also filled again whenever data has been loaded.
            DataModel.Instance.OnDataLoaded += FillList;
            FillList();
        }

        public Location SelectedLocation
        {
            get { return (Location)GetValue(SelectedLocationProperty); }
            set { SetValue(SelectedLocationProperty, value); }
        }

        public event RoutedEventHandler LocationChanged
        {
            add { AddHandler(LocationChangedEvent, value); }
            remove { RemoveHandler(LocationChangedEvent, value); }
        }

        /// <summary>
        /// Lists the current locations; the selected one stays selected, a location made after the
        /// last fill too.
        /// </summary>
        private void FillList()
        {
            updating = true;
            // A new list each time, without archived locations.
            combo.ItemsSource = Model.Instance.LocationList.Where(l => !l.IsArchived).OrderBy(l => l.Name).ToList();
            ShowSelected();
            updating = false;
        }

        private void ShowSelected()
        {
            // Matched by LocationID. An archived or unknown location shows as nothing, but
            // SelectedLocation keeps it.
            combo.SelectedItem = SelectedLocation == null ? null : combo.Items.Cast<Location>().FirstOrDefault(l => l.LocationID == SelectedLocation.LocationID);
        }

        private void SelectedLocationChanged()
        {
            // Set from outside, the list is filled again so that a location made after the last
            // fill can be found. Set from the combo box, the list is left as it is.
            if (!updating)
                FillList();
            // Raised for every change, whatever set it.
            RaiseEvent(new RoutedEventArgs(LocationChangedEvent));
        }

        private void Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes caused by replacing ItemsSource are ignored, so a fill never
            // clears SelectedLocation.
            if (updating)
                return;
            // Marks the user's choice so SelectedLocationChanged does not fill the list again.
            updating = true;
            SelectedLocation = combo.SelectedItem as Location;
            updating = false;
        }
    }
}
