using System.Windows;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart
{
    /// <summary>
    /// Trackers, tracker types and tracking.
    /// </summary>
    public partial class Model
    {
        #region trackers and tracker types
        public EntityCollection<Tracker> TrackerList { get { return DataModel.Instance.TrackerList; } }

        private EntityCollection<TrackerType> _trackerTypes;

        /// <summary>
        /// All tracker types, kept current by the data cache.
        /// </summary>
        public EntityCollection<TrackerType> TrackerTypes
        {
            get
            {
                if (_trackerTypes == null)
                    _trackerTypes = new EntityCollection<TrackerType>(DataModel.Instance.DataCache);
                return _trackerTypes;
            }
        }

        private TrackerType _selectedTrackerType;

        /// <summary>
        /// The tracker type shown in the tracker type form; a new one not yet stored while it is
        /// being created.
        /// </summary>
        public TrackerType SelectedTrackerType
        {
            get { return _selectedTrackerType; }
            set
            {
                _selectedTrackerType = value;
                OnPropertyChanged(nameof(SelectedTrackerType));
            }
        }

        /// <summary>
        /// The tracker type whose Type is the key ("qr"), or null.
        /// </summary>
        public TrackerType GetTrackerType(string key)
        {
            return DataModel.Instance.GetTrackerType(key);
        }

        /// <summary>
        /// Deletes the tracker on the server; false when the server refused.
        /// </summary>
        public bool DeleteTracker(Tracker tracker)
        {
            return Client.DeleteTrackerAsync2(tracker).Result;
        }
        #endregion

        #region tracking
        /// <summary>
        /// Raised when the tracking screen has loaded other tracker timestamps for its asset.
        /// </summary>
        public event RoutedEventHandler TimestampsChanged;

        public void RaiseTimestampsChangedEvent()
        {
            TimestampsChanged?.Invoke(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Shows the tracking of the asset on the tracking tab.
        /// </summary>
        public void GoToTracking(Asset asset)
        {
            if (asset == null || MainWindow == null)
                return;
            if (MainWindow.OpenTab("TrackerOnMapItem"))
                MainWindow.TrackingTab.ViewModel.ActiveAsset = asset;
        }
        #endregion
    }
}
