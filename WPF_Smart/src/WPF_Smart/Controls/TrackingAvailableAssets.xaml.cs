/*
 * Shows the filtered list of available assets beside the shared global map and keeps the two in
 * step. The constructor takes the view model from the DataContext and subscribes to list
 * refreshes, data loads and the map's selection changes. Each refresh or load re-marks the
 * filtered assets on the map, but only while this control's map is current. On load, if the
 * tracking tab is selected, the control makes its map current, sets the map's capability flags and
 * pushes its assets and selection to it. Selection flows both ways between the SelectedAsset
 * dependency property and the map, and a shared flag stops each side from echoing the other.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.Client;
using ElneRel.SmartDispo.DBLogic;
using OBMENO.SMART.Map;


using WWS.Common;
using System.Diagnostics.CodeAnalysis;

namespace WPF_Smart.Controls
{
    public partial class TrackingAvailableAssets : UserControl
    {
        public TrackingAvailableAssetsModel ViewModel
        {
            get
            {
                return DataContext as TrackingAvailableAssetsModel;
            }
        }

        /// <summary>
        /// Registered with a change callback, which WPF runs only when the value actually changes,
        /// so setting the same asset again does nothing.
        /// </summary>
        public static readonly DependencyProperty SelectedAssetProperty = DependencyProperty.Register(
            "SelectedAsset",
            typeof(Asset),
            typeof(TrackingAvailableAssets),
            new PropertyMetadata(null, SelectedAssetChangedStatic));

        public TrackingAvailableAssets()
        {
            InitializeComponent();

            // ViewModel is read from DataContext, so the XAML must set a
            // TrackingAvailableAssetsModel during InitializeComponent; otherwise ViewModel is null
            // and this line throws.
            ViewModel.AvailableAssets.AfterRefresh += new RefreshHandler<Asset>(AvailableAssets_AfterRefresh);

            this.Loaded += TrackingAvailableAssets_Loaded;

            MapModel.GlobalMapModel.SelectedAssetChanged += GlobalMapModel_SelectedAssetChanged;
            
            DataModel.Instance.OnDataLoaded += Instance_OnDataLoaded;

            // Only TrackingDataGrid is set here; DataGrid, which the search filter reads, is set
            // in the Loaded handler.
            ViewModel.TrackingDataGrid = this.lvAssets;
        }

        void AvailableAssets_AfterRefresh(AsyncFilterCollection<Asset> sender)
        {
            // ToList takes a snapshot of the filtered items; nothing is marked while another view
            // owns the map.
            if (map.IsCurrent)
                MapModel.GlobalMapModel.MarkAssets(ViewModel.AvailableAssets.ToList(), false);
        }

        void Instance_OnDataLoaded()
        {
            if (map.IsCurrent)
                MapModel.GlobalMapModel.MarkAssets(ViewModel.AvailableAssets.ToList(), false);
        }

        void TrackingAvailableAssets_Loaded(object sender, RoutedEventArgs e)
        {
            if (Model.Instance.MainWindow.IsTabSelected("TrackingAvailableAssetsTab"))
            {
                map.MakeCurrent();
                MapModel.GlobalMapModel.CanZoomLastPosition = false;
                MapModel.GlobalMapModel.CanShowInTreeMenu = true;
                MapModel.GlobalMapModel.CanSetAssetLocation = false;
                MapModel.GlobalMapModel.CanShowAllLocations = true;
                MapModel.GlobalMapModel.CanShowAllAssets = false;
                MapModel.GlobalMapModel.ShowAllAssets = true;
                MapModel.GlobalMapModel.CanEditMode = false;
                MapModel.GlobalMapModel.CanLoadTimestamps = true;
                MapModel.GlobalMapModel.CanSelectAsset = true;
                MapModel.GlobalMapModel.CanShowGeofences = true;

                MapModel.GlobalMapModel.MarkAssets(ViewModel.AvailableAssets.ToList(), false);
                MapModel.GlobalMapModel.SelectedAsset = this.SelectedAsset;
                MapModel.GlobalMapModel.SelectedLocation = null;
                MapModel.GlobalMapModel.ShowGeofences = false;
                MapModel.GlobalMapModel.EditGeofence = false;
            }

            // DataGrid must be set before Refresh because the filter builds its search string from
            // the grid's row values; until it is set, search text has no effect.
            ViewModel.DataGrid = lvAssets;
            ViewModel.AvailableAssets.Refresh();
        }

        /// <summary>
        /// Reentrancy guard shared by both selection handlers: while one side pushes a selection to
        /// the other, the resulting change notification returns early instead of bouncing back.
        /// </summary>
        private bool intern = false;
        void GlobalMapModel_SelectedAssetChanged(MapModel model, Asset oldValue, Asset newValue)
        {
            if (intern) return;
            intern = true;

            if (map.IsCurrent)
            {
                // This runs SelectedAssetChanged through the property callback, which returns at
                // once because intern is set.
                this.SelectedAsset = newValue;
                if (newValue != null)
                    this.lvAssets.BringDataItemIntoView(newValue, true);
            }

            intern = false;
        }

        public Asset SelectedAsset
        {
            get { return (Asset)GetValue(SelectedAssetProperty); }
            set { SetValue(SelectedAssetProperty, value); }
        }

        static void SelectedAssetChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TrackingAvailableAssets)d).SelectedAssetChanged();
        }

        void SelectedAssetChanged()
        {
            if (intern) return;
            // Map selection and panning happen only while this control's map is current; otherwise
            // the new value stays local to the control.
            if (map.IsCurrent)
            {
                intern = true;
                MapModel.GlobalMapModel.SelectedAsset = this.SelectedAsset;
                // The map pans to the asset only when its last position is valid; a null selection
                // just clears the map's selection.
                if (this.SelectedAsset != null && SelectedAsset.LastPosition.Valid)
                {
                    MapModel.GlobalMapModel.Map.MoveToGeo(new WMGeo.Point2D(SelectedAsset.LastPositionLongitude, SelectedAsset.LastPositionLatitude));
                }
                intern = false;
            }
        }
    }
}
