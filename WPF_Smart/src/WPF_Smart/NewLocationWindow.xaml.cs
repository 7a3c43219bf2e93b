/*
 * Dialog for creating one new location: the user names it, fills in or geocodes an address, places
 * it on an embedded map, and saves it through the shared controller. The window is its own binding
 * context, so the XAML edits the Location dependency property directly. The address search joins
 * the address fields into one text and sends it to an asynchronous geocoding call, shows the
 * matches in a popup list, and copies the chosen match into Location, coordinates included. Name
 * validity is rechecked on each name change and on Longitude or Latitude changes, and only that
 * validity decides whether Save is enabled. Once the map reports ready, its model edits this same
 * Location object.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.ComponentModel;

using WPF_Smart.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart
{
    public partial class NewLocationWindow : Window
    {

        /// <summary>
        /// The location being edited; after a successful save it is replaced by the object
        /// DoCreateLocation returned, so a caller reading it after a true DialogResult gets that
        /// object.
        /// </summary>
        public Location Location
        {
            get { return (Location)GetValue(LocationProperty); }
            set { SetValue(LocationProperty, value); }
        }

        /// <summary>
        /// The metadata default is a single Location instance shared by every window; the
        /// constructor assigns a fresh one so each window edits its own.
        /// </summary>
        public static readonly DependencyProperty LocationProperty = DependencyProperty.Register("Location", typeof(Location), typeof(NewLocationWindow), new PropertyMetadata(new Location()));

        public NewLocationWindow()
        {
            this.DataContext = this;

            // Assigned before InitializeComponent so the bindings created there start on this
            // instance.
            Location = new Location();

            InitializeComponent();

            // Country is prefilled with the display name of the current system region, while the
            // other address fields start empty.
            Location.AddressObject.Country = RegionInfo.CurrentRegion.DisplayName;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            NewLocationNameBox.Focus();
            // The name box starts empty, so check tints it pink and disables Save until a name is
            // typed that no existing location has.
            check();

            locationMap.MapModel.MapReady += new EventHandler(MapModel_MapReady);
            // Only Longitude and Latitude changes trigger a recheck, and other property names are
            // ignored.
            Location.PropertyChanged += new PropertyChangedEventHandler(Location_PropertyChanged);
        }

        private void Location_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((e.PropertyName == "Longitude") || (e.PropertyName == "Latitude"))
            {
                check();
            }
        }

        #region EditMode

        /// <summary>
        /// The map takes this window's Location for editing, in circle mode with the configured
        /// initial radius when the config asks for one, otherwise in address mode.
        /// </summary>
        void MapModel_MapReady(object sender, EventArgs e)
        {
            locationMap.MapModel.SelectedLocation = Location;
            locationMap.MapModel.EditMode = true;

            if (Model.Instance.Config.InitialLocationHasRadius)
            {
                locationMap.MapModel.CircleMode = true;
                locationMap.MapModel.Radius = Model.Instance.Config.InitialLocationRadius;
            }
            else
            {
                locationMap.MapModel.AddressMode = true;
            }
        }


        #endregion

        private void NewLocationCancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void NewLocationSaveButton_Click(object sender, RoutedEventArgs e)
        {
            // The map model's SaveFinal runs before the location goes to the controller; a null
            // result keeps the dialog open and shows the client's last error message.
            locationMap.MapModel.SaveFinal();
            Location created = Model.Instance.Controller.DoCreateLocation(Location);
            if (created != null) { Location = created; DialogResult = true; }
            else { MessageBox.Show(Model.Instance.Client.LastError_Message); }
        }

        #region Check

        /// <summary>
        /// True only when the box text is non-empty and equals no Name in
        /// Model.Instance.LocationList; string equality is ordinal and case-sensitive, so with
        /// "Depot" existing, "depot" still passes.
        /// </summary>
        public bool validName
        {
            get
            {
                if (NewLocationNameBox.Text == null) { return false; }

                string s = NewLocationNameBox.Text;
                if (s.Length < 1) { return false; }

                foreach (Location l in Model.Instance.LocationList)
                {
                    if (l.Name == s) { return false; }
                }

                return true;
            }
        }

        void check()
        {
            // The null checks let check run before the named controls exist.
            if (NewLocationNameBox != null) { NewLocationNameBox.Background = validName ? SystemColors.WindowBrush as Brush : new SolidColorBrush(Colors.LightPink); }
            if (NewLocationSaveButton != null) { NewLocationSaveButton.IsEnabled = validName; }
        }

        #endregion

        private void NewLocationNameBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            check();
        }

        private void tbLocationQuery_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Return) || (e.Key == Key.Return))
            {
                // The Return key runs the same search as the button, passing null sender and args
                // because btSearch_Click reads neither.
                btSearch_Click(null, null);
            }
        }

        private void btSearch_Click(object sender, RoutedEventArgs e)
        {
            // Builds "Street, Zip City, Country" from the non-empty parts; Street "Main St 1", Zip
            // "12345", City "Berlin", Country "Germany" gives "Main St 1, 12345 Berlin, Germany",
            // and with only Country set it is ", Germany".
            String StreetHouse = "";
            
            if (Location == null) { return;  }
            if (Location.AddressObject == null) { return; }

            if ((Location.AddressObject.Street != null) && (Location.AddressObject.Street.Length > 0))
            {
                StreetHouse += Location.AddressObject.Street + ", ";
            }

            if ((Location.AddressObject.Zip != null) && (Location.AddressObject.Zip.Length > 0))
            {
                StreetHouse += Location.AddressObject.Zip + " ";
            }

            if ((Location.AddressObject.City != null) && (Location.AddressObject.City.Length > 0))
            {
                StreetHouse += Location.AddressObject.City;
            }

            if ((Location.AddressObject.Country != null) && (Location.AddressObject.Country.Length > 0))
            {
                StreetHouse += ", " + Location.AddressObject.Country;
            }

            // No request is sent when all four parts are empty, and results arrive later in
            // geocode_callback.
            if (StreetHouse.Length > 0)
            {
                WWS.Maps.RestServices.GeocodeAsync(WWS.Maps.RestServices.CurrentBackendKey, WWS.Maps.Map.MapCulture, StreetHouse, null, geocode_callback);
            }
        }

        private void geocode_callback(object state, List<WWS.Maps.Location> locations)
        {
            // The selection is cleared before the list is swapped, and the SelectionChanged
            // handler ignores a null selection.
            lbSearchResults.SelectedItem = null;
            lbSearchResults.ItemsSource = locations;
            pSearch.IsOpen = true;
        }

        private void lbSearchResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lbSearchResults.SelectedItem != null)
            {
                pSearch.IsOpen = false;
                // The X of the match's point becomes Longitude and the Y becomes Latitude.
                WWS.Maps.Location loc = lbSearchResults.SelectedItem as WWS.Maps.Location;

                if (loc != null)
                {
                    Location.AddressObject.City = loc.Locality;
                    Location.AddressObject.Street = loc.AddressLine;
                    Location.AddressObject.Zip = loc.PostalCode;
                    Location.AddressObject.Country = loc.CountryRegion;
                    // Both "DE" and "Germany" are rewritten to "Deutschland", and any other
                    // country value is kept as returned.
                    if (Location.AddressObject.Country == "DE") { Location.AddressObject.Country = "Deutschland"; }
                    if (Location.AddressObject.Country == "Germany") { Location.AddressObject.Country = "Deutschland"; }
                    Location.Longitude = loc.Point.X;
                    Location.Latitude = loc.Point.Y;
                    check();
                }
            }
        }



    }
}
