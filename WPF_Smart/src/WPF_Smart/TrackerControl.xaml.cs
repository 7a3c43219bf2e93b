/*
 * Connects a tracker view to a shared global map model. On construction it gives the view model
 * its two grids and subscribes to three events: timestamp collection resets, view model property
 * changes and the map model's timestamp selection. Timestamp selection flows both ways between the
 * view model and the map model, but only while this control's map is the current one. When the
 * control loads with the tracker tab selected, it makes its map current and sets which map
 * features are allowed. TimeFrameSize describes a window reaching back a number of days from an
 * end time.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Collections.Specialized;

namespace WPF_Smart
{
    public class TimeFrameSize
    {
        /// <summary>
        /// Defaults to empty strings and zero days, so GetStart returns the end time unchanged
        /// until Days is set.
        /// </summary>
        public TimeFrameSize()
        {
            Name = "";
            Tag = "";
            Days = 0;
        }
        public string Name { get; set; }
        public string Tag { get; set; }

        public int Days { get; set; }

        public DateTime GetStart(DateTime endtime)
        {
            // Counts back from the end time: an end time on the 10th with Days = 7 gives the 3rd.
            // A negative Days would move the start forward instead.
            return endtime.AddDays(-Days);
        }
    }

    /// <summary>
    /// Interaktionslogik für TrackerControl.xaml
    /// </summary>
    public partial class TrackerControl : UserControl
    {
        public TrackerControl()
        {
            InitializeComponent();
            // ViewModel is read through DataContext, so these lines need DataContext to already
            // hold a TrackerViewModel when the constructor runs.
            ViewModel.TrackerDataGrid = lvTracker;
            ViewModel.TrackerTimestampDataGrid = dgTimestamps2;
            ViewModel.Timestamps.CollectionChanged += Timestamps_CollectionChanged;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            OBMENO.SMART.Map.MapModel.GlobalMapModel.SelectedTrackerTimestampChanged += GlobalMapModel_SelectedTrackerTimestampChanged;
        }

        private void GlobalMapModel_SelectedTrackerTimestampChanged(OBMENO.SMART.Map.MapModel model, ElneRel.SmartDispo.BusinessObjects.TrackerTimestamp oldValue, ElneRel.SmartDispo.BusinessObjects.TrackerTimestamp newValue)
        {
            // Only the control whose map is current takes the map's selection, so other views
            // sharing the global model are not affected.
            if (map.IsCurrent)
            {
                ViewModel.SelectedTimestamp = newValue;
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property is matched by its string name, so renaming SelectedTimestamp in the
            // view model needs this literal changed too.
            if (e.PropertyName == "SelectedTimestamp")
            {
                if (map.IsCurrent)
                {
                    OBMENO.SMART.Map.MapModel.GlobalMapModel.SelectedTrackerTimestamp = ViewModel.SelectedTimestamp;
                }
            }

        }

        /// <summary>
        ///       this method is called when the Timestamps-collection in the ViewModel has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timestamps_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only a Reset, such as a full reload for another tracker, updates the map. Single Add
            // or Remove changes are ignored here.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // the new tracker is shown on the map
                if (map.IsCurrent)
                {
                    OBMENO.SMART.Map.MapModel.GlobalMapModel.SelectedAsset = ViewModel.FirstMapAsset;
                    OBMENO.SMART.Map.MapModel.GlobalMapModel.MarkAsset(ViewModel.FirstMapAsset, true);                          
                    // ToList passes the map a separate list holding the current timestamps, not
                    // the observable collection itself.
                    OBMENO.SMART.Map.MapModel.GlobalMapModel.LonelyTrackerTimestamps = ViewModel.Timestamps.ToList(); // show lonely tracker timestamps on map
                }
            }
        }

        /// <summary>
        /// returns the current ViewModel of this control
        /// </summary>
        public TrackerViewModel ViewModel
        {
            // Returns null when DataContext is not a TrackerViewModel.
            get { return DataContext as TrackerViewModel; }
        }

        /// <summary>
        /// this method is called when the UserControl is loaded
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // if the tracker component´s tab is selected
            if (Model.Instance.MainWindow.IsTabSelected("TrackerTabTab"))
            {
                // Making this map current is what lets the IsCurrent checks in the event handlers
                // above pass.
                map.MakeCurrent();

                // configure what the map model allows
                OBMENO.SMART.Map.MapModel.GlobalMapModel.CanZoomLastPosition = true;
                OBMENO.SMART.Map.MapModel.GlobalMapModel.CanShowInTreeMenu = true;
                OBMENO.SMART.Map.MapModel.GlobalMapModel.CanSetAssetLocation = false;
                OBMENO.SMART.Map.MapModel.GlobalMapModel.CanShowAllLocations = true;
                OBMENO.SMART.Map.MapModel.GlobalMapModel.CanShowAllAssets = true;
                OBMENO.SMART.Map.MapModel.GlobalMapModel.CanEditMode = false;
                OBMENO.SMART.Map.MapModel.GlobalMapModel.CanLoadTimestamps = false;
                OBMENO.SMART.Map.MapModel.GlobalMapModel.CanShowGeofences = true;
                OBMENO.SMART.Map.MapModel.GlobalMapModel.CanSelectAsset = true;

                // unselect the selected location and hide geofences
                OBMENO.SMART.Map.MapModel.GlobalMapModel.SelectedLocation = null;
                OBMENO.SMART.Map.MapModel.GlobalMapModel.ShowGeofences = false;
                OBMENO.SMART.Map.MapModel.GlobalMapModel.EditGeofence = false;
            }
        }

        private void CopyAllClick(object sender, RoutedEventArgs e)
        {
            // Hands the copy to the grid's own command, with no parameter.
            lvTracker.CopyAllCommand.Execute(null);
        }

        private void CopySelectedClick(object sender, RoutedEventArgs e)
        {
            lvTracker.CopySelectedCommand.Execute(null);
        }
    }
}
