using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using OBMENO.SMART.Map;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// The locations on the map: the location chosen in the list is shown on the map with the
    /// assets that are at it marked.
    /// </summary>
    public partial class LocationTrackingControl : UserControl
    {
        public LocationTrackingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The map model is shared with other pages, so the map is taken over and set up only
        /// while this page's tab is the one selected.
        /// </summary>
        private void LocationTrackingControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!Model.Instance.MainWindow.IsTabSelected("LocationTrackerOnMapTabTab"))
                return;

            map.MakeCurrent();
            MapModel.GlobalMapModel.CanZoomLastPosition = true;
            MapModel.GlobalMapModel.CanShowInTreeMenu = true;
            MapModel.GlobalMapModel.CanSetAssetLocation = false;
            MapModel.GlobalMapModel.CanShowAllLocations = true;
            MapModel.GlobalMapModel.CanShowAllAssets = true;
            MapModel.GlobalMapModel.CanEditMode = false;
            MapModel.GlobalMapModel.CanLoadTimestamps = false;
            MapModel.GlobalMapModel.CanShowGeofences = true;
            MapModel.GlobalMapModel.CanSelectAsset = true;
            MapModel.GlobalMapModel.ShowGeofences = false;
            MapModel.GlobalMapModel.EditGeofence = false;
            MapModel.GlobalMapModel.SelectedAsset = null;
            ShowLocation(LocationList.SelectedLocation);
        }

        private void LocationList_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (map.IsCurrent)
                ShowLocation(LocationList.SelectedLocation);
        }

        /// <summary>
        /// Selects the location on the map and marks the assets held at it; without a location
        /// nothing is marked.
        /// </summary>
        private void ShowLocation(Location location)
        {
            MapModel.GlobalMapModel.SelectedLocation = location;
            if (location == null)
                MapModel.GlobalMapModel.MarkNone(false);
            else
                MapModel.GlobalMapModel.MarkAssets(Model.Instance.AssetList.Where(a => a.IsOnLocation(location.LocationID)).ToList(), true);
        }
    }
}
