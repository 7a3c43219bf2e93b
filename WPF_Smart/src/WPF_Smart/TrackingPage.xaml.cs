/*
 * Keeps the tracking page's view model, its activity timeline, its tracker list and the
 * application-wide map model in step. The constructor wires handlers in both directions:
 * view-model changes push the selected asset, timestamp and category to the shared map, and map
 * selections flow back into the view model. Most writes to the shared map are guarded by
 * map.IsCurrent, because other pages use the same map model. On load, the page sets the map's
 * capabilities for tracking when its tab is selected. The chosen time frame sets the visible range
 * of both the timeline and the map.
 */
#region Using directives
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using OBMENO.SMART.Map;
using ElneRel.SmartDispo.BusinessObjects;
using WPF_Smart.Controls;
using System.ComponentModel;
#endregion

namespace WPF_Smart
{
    public partial class TrackingPage : UserControl
    {
        #region Constructors -----------------------------

        /// <summary>
        /// Constructor for TrackingPage
        /// </summary>
        public TrackingPage()
        {
            // Required to initialize variables
            InitializeComponent();

            // ViewModel is read from DataContext. DataContext must hold a TrackingViewModel once
            // InitializeComponent returns, or the subscriptions below fail on a null ViewModel.
            MapModel.GlobalMapModel.SelectedAssetChanged += MapModel_SelectedAssetChanged;
            MapModel.GlobalMapModel.SelectedTrackerTimestampChanged += GlobalMapModel_SelectedTrackerTimestampChanged;

            Loaded += TrackingPage_Loaded;

            ViewModel.ActiveAssetChanged += ViewModel_ActiveAssetChanged;
            ViewModel.SelectedCategoryChanged += ViewModel_SelectedCategoryChangedHandler;
            ViewModel.SelectedTimestampChanged += ViewModel_SelectedTimestampChanged;
            // Links the tracker list's view model to the page's view model so both work on the
            // same data.
            ViewModel.ListModel = TrackerDataList.ViewModel;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            ViewModel.AssetWithoutLocationsDataList = AssetListWithoutLocations;

            // Timestamps added to or removed from the list are mirrored in the view model's cache.
            TrackerDataList.ViewModel.TimestampChanged += ViewModel_TimestampChanged;
        }

        void ViewModel_TimestampChanged(object sender, TrackerTimestamp timestamp, TimestampChangedActions action)
        {
            // Any action other than Added or Removed leaves the cache unchanged.
            switch (action)
            {
                case TimestampChangedActions.Added:
                    ViewModel.AddTimestampToCache(timestamp);
                    break;
                case TimestampChangedActions.Removed:
                    ViewModel.RemoveTimestampFromCache(timestamp);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Only the page whose map is current may change the shared map selection.
        /// </summary>
        void ViewModel_SelectedTimestampChanged(object sender, PropertyChangedEventArgs<TrackerTimestamp> e)
        {
            if (map.IsCurrent)
            {
                MapModel.GlobalMapModel.SelectedTrackerTimestamp = e.NewValue;
            }
        }

        /// <summary>
        /// Dispatches on property-name strings, so these must match the names the view model
        /// raises.
        /// </summary>
        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedTimestamp")
            {
                if (ViewModel.SelectedTimestamp != null)
                {
                    // The timeline is centred even when the map is not current; only the map
                    // update below is guarded.
                    activitycontrol.CenterOn(ViewModel.SelectedTimestamp.TimestampLocal);

                    if (map.IsCurrent)
                    {
                        MapModel.GlobalMapModel.SelectedTrackerTimestamp = ViewModel.SelectedTimestamp;
                    }
                }
            }
            else
            {
                if (e.PropertyName == "CurrentTimeFrame" || e.PropertyName == "TimeFrameStart" || e.PropertyName == "TimeFrameEnd")
                {
                    if (ViewModel.CurrentTimeFrame != null)
                    {
                        // A frame with Days of 0 uses the explicit start and end. The end is moved
                        // to the last second of its date, so an end at 14:00 becomes 23:59:59 on
                        // that day. CorrectFrame runs only in this branch.
                        if (ViewModel.CurrentTimeFrame.Days == 0)
                        {
                            MapModel.GlobalMapModel.userStart = activitycontrol.Start = ViewModel.TimeFrameStart;
                            MapModel.GlobalMapModel.userEnd = activitycontrol.End = ViewModel.TimeFrameEnd.HasValue ? (DateTime?)ViewModel.TimeFrameEnd.Value.Date.AddDays(1).AddSeconds(-1D) : null;

                            activitycontrol.CorrectFrame();
                            activitycontrol.Redraw();
                        }
                        else
                        {
                            // Otherwise the range is relative and ends now, with its start
                            // computed from the current time. Unlike the selection updates, these
                            // map writes are not gated by IsCurrent.
                            MapModel.GlobalMapModel.userStart = activitycontrol.Start = ViewModel.CurrentTimeFrame.GetStart(DateTime.Now); ;
                            MapModel.GlobalMapModel.userEnd = activitycontrol.End = DateTime.Now;

                            activitycontrol.Redraw();
                        }
                    }
                }
                else
                {
                    // Redraws only when loading finishes, not when it starts.
                    if (e.PropertyName == "DataLoading")
                    {
                        if (!ViewModel.DataLoading)
                        {
                            activitycontrol.Redraw();
                        }
                    }
                }
            }
        }

        void ViewModel_ActiveAssetChanged(object sender, PropertyChangedEventArgs<Asset> e)
        {
            // Marks the asset on the map and redraws the timeline so both show the new active
            // asset.
            if (map.IsCurrent)
            {
                MapModel.GlobalMapModel.SelectedAsset = e.NewValue;
                MapModel.GlobalMapModel.MarkAsset(e.NewValue, true);
                activitycontrol.Redraw();
            }
        }

        void ViewModel_SelectedCategoryChangedHandler(object sender, PropertyChangedEventArgs<Category> e)
        {
            if (map.IsCurrent && e.NewValue != null)
            {
                // A category with ID 0 marks every asset; any other category marks only its own
                // members.
                if (e.NewValue.CategoryID == 0)
                {
                    MapModel.GlobalMapModel.MarkAll(true);
                }
                else
                {
                    MapModel.GlobalMapModel.MarkCategory(e.NewValue, true);
                }
            }
        }

        #endregion ----------------- Constructors

        #region ViewModels -------------------------------

        /// <summary>
        /// Custom ViewModel for this UserControl type.
        /// </summary>
        public TrackingViewModel ViewModel
        {
            // Returns null when DataContext is anything other than a TrackingViewModel.
            get 
            {
                return DataContext as TrackingViewModel;
            }
        }

        #endregion ----------------- ViewModels

        #region Private ----------------------------------

        /// <summary>
        /// Handles the Loaded event of the TrackingPage control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void TrackingPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Preselects the status item whose key is "1" whenever the page loads.
            TrackerDataList.ViewModel.SelectedStatusItem = TrackerDataList.ViewModel.StatusItems.GetItem("1");

            // MakeCurrent runs first so that the IsCurrent checks in the other handlers pass from
            // now on.
            if (Model.Instance.MainWindow.IsTabSelected("TrackerOnMapItem"))
            {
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

                MapModel.GlobalMapModel.SelectedLocation = null;
                MapModel.GlobalMapModel.ShowGeofences = false;
                MapModel.GlobalMapModel.EditGeofence = false;
                // This assignment raises SelectedAssetChanged back into this page. The equality
                // check in that handler stops it from being assigned again.
                MapModel.GlobalMapModel.SelectedAsset = ViewModel.ActiveAsset;

                if (ViewModel.ActiveAsset != null)
                {
                    MapModel.GlobalMapModel.MarkAsset(ViewModel.ActiveAsset, true);
                }
            }
        }

        private void MapModel_SelectedAssetChanged(MapModel model, Asset oldValue, Asset newValue)
        {
            // Skipping equal values avoids setting ActiveAsset again, which would raise
            // ActiveAssetChanged and write back to the map in a loop.
            if (map.IsCurrent && newValue != ViewModel.ActiveAsset)
            {
                ViewModel.ActiveAsset = newValue;
            }
        }

        void GlobalMapModel_SelectedTrackerTimestampChanged(MapModel model, TrackerTimestamp oldValue, TrackerTimestamp newValue)
        {
            // A cleared map selection (null) leaves the view model's selected timestamp as it is.
            if (map.IsCurrent && newValue != null)
            {
                ViewModel.SelectedTimestamp = newValue;
                // Scrolls the tracker list to the timestamp chosen on the map.
                TrackerDataList.CenterOn(newValue);
            }
        }

        private void SelectControl_DoubleClicked(object selectedItem)
        {
            // Reads SelectControl.SelectedItem and ignores the selectedItem parameter.
            Asset asset = SelectControl.SelectedItem as Asset;
            if (asset != null)
            {
                long assetid = asset.AssetID;
                // Finds the instance in the model's asset list by AssetID and navigates to it. If
                // several assets share the ID, GoToAsset runs for each one.
                foreach (Asset item in Model.Instance.AssetList)
                {
                    if (assetid == item.AssetID)
                    {
                        Model.Instance.GoToAsset(item, false);
                    }
                }
            }
        }

        private void CopyAllClick(object sender, RoutedEventArgs e)
        {
            // Both copy handlers pass the page itself as the command parameter.
            AssetListWithoutLocations.CopyAllCommand.Execute(this);
        }

        private void CopySelectedClick(object sender, RoutedEventArgs e)
        {
            AssetListWithoutLocations.CopySelectedCommand.Execute(this);
        }

        #endregion ----------------- Private
    }
}
