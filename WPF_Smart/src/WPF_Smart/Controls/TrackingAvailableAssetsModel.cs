/*
 * Holds the state behind the available-assets list: an AsyncFilterCollection over the global asset
 * list, filtered by FilterAsset. Changing SearchText or TargetLocation refreshes the collection,
 * so every asset is filtered again and its distance to the target is recomputed. The filter also
 * writes to the assets it inspects: it clears CurrentAvailability on available ones and
 * DistanceToTargetLocation on every unlocked one.
 */
using System.Linq;
using WWS.Common;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.Client;
using ElneRel.SmartDispo.DBLogic;


namespace WPF_Smart.Controls
{
    public class TrackingAvailableAssetsModel : ViewModelBase
    {
        private AsyncFilterCollection<Asset> _availableAssets;
        private Location _targetLocation;
        private ISmartDataGrid _TrackingDataGrid;

        public TrackingAvailableAssetsModel()
        {
            this._availableAssets = new AsyncFilterCollection<Asset>(DataModel.Instance.AssetList, FilterAsset, null);
        }

        private string _searchText = "";

        /// <summary>
        /// Keeps an unlocked asset that either sits at a read-only location or is currently
        /// available, then narrows the result by search text and records the distance to the
        /// target.
        /// </summary>
        private bool FilterAsset(Asset a)
        {
            if (a == null) return false;
            if (a.IsLocked) return false;

            bool matches = false;
            if (a.Location != null && a.Location.LocationTypeEnum == LocationTypes.ReadOnlyLocation) matches = true;
            if (!matches)
            {
                if (a.CurrentAvailable)
                {
                    matches = true;
                    // just reset current availability to avoid wrong calculations of availability days
                    a.CurrentAvailability = null;
                }
            }
            // The search text is matched against the grid's row values joined by spaces, so a
            // match in any displayed column keeps the asset.
            if (matches && !string.IsNullOrWhiteSpace(_searchText) && this.DataGrid != null)
            {
                string all = string.Join(" ", this.DataGrid.GetRowValues(a));
                matches = Common.SearchCompare(_searchText, all);
            }
            
            // Cleared first so that an asset which fails the filter, or has no valid position,
            // keeps no distance from an earlier target.
            a.DistanceToTargetLocation = null;
            if (matches && _targetLocation != null && _targetLocation.Coordinate.Valid && a.LastPosition.Valid)
            {
                var geo = new WMGeo.Point2D(_targetLocation.Longitude, _targetLocation.Latitude);
                // Both points are projected into the target's UTM zone so that their difference
                // lies in one planar grid; the norm of that difference divided by 1000 becomes the
                // distance.
                int zone = WMGeo.CoordConvert.getZoneFromGeo(geo);
                var utm = WMGeo.CoordConvert.geoToUTM(geo, zone);
                var autm = WMGeo.CoordConvert.geoToUTM(new WMGeo.Point2D(a.LastPositionLongitude, a.LastPositionLatitude), zone);
                a.DistanceToTargetLocation = (autm - utm).getNorm() / 1000;
            }
            return matches;
        }

        public AsyncFilterCollection<Asset> AvailableAssets
        {
            get { return _availableAssets; }
        }

        /// <summary>
        /// Read by FilterAsset for searching; separate from TrackingDataGrid, which is only stored
        /// and announced.
        /// </summary>
        public SmartDataGrid DataGrid { get; set; }

        public string SearchText
        {
            get { return this._searchText; }
            set
            {
                this._searchText = value;
                this.OnPropertyChanged("SearchText");
                this.AvailableAssets.Refresh();
            }
        }

        public Location TargetLocation
        {
            get { return this._targetLocation; }
            set
            {
                this._targetLocation = value;
                this.OnPropertyChanged("TargetLocation");
                this.AvailableAssets.Refresh();
            }
        }

        public ISmartDataGrid TrackingDataGrid
        {
            get { return _TrackingDataGrid; }
            set 
            { 
                _TrackingDataGrid = value;
                this.OnPropertyChanged("TrackingDataGrid");
            }
        }
       
    }
}
