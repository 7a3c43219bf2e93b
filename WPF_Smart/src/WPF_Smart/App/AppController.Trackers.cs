using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart
{
    /// <summary>
    /// Trackers and tracker types.
    /// </summary>
    public partial class AppController
    {
        /// <summary>
        /// Stores the new tracker type of Model.SelectedTrackerType; false (after a message) when
        /// the server refused it.
        /// </summary>
        public bool CreateTrackerType()
        {
            TrackerType created = Model.Instance.Client.CreateTrackerType(Model.Instance.SelectedTrackerType);
            if (created == null)
            {
                MessageBox.Show(Model.Instance.Client.LastError_Message, Model.GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            Model.Instance.SelectedTrackerType = Model.Instance.TrackerTypes.FirstOrDefault(t => t.TrackerTypeID == created.TrackerTypeID) ?? created;
            return true;
        }

        /// <summary>
        /// Stores the changes of Model.SelectedTrackerType.
        /// </summary>
        public bool SaveTrackerType()
        {
            if (Model.Instance.SelectedTrackerType == null)
                return false;
            if (Model.Instance.Client.UpdateTrackerType(Model.Instance.SelectedTrackerType) == null)
            {
                MessageBox.Show(Model.Instance.Client.LastError_Message, Model.GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The asset the tracker is linked to, null when it is linked to none.
        /// </summary>
        public Asset TrackerConnection(Tracker tracker)
        {
            return tracker == null ? null : TrackerConnectionsOf(tracker).FirstOrDefault();
        }

        /// <summary>
        /// Links the tracker to the asset, taking it from the assets it was linked to before. For an
        /// active tracker activityHours is the asset's operating hours at this moment (its
        /// ACTIVITYHOURS attribute), which later counts go on from. The asset (a form's edit copy too)
        /// goes on with the stored version, so its own Save is not refused.
        /// </summary>
        public void ConnectTracker(Tracker tracker, Asset asset, double? activityHours)
        {
            if (tracker == null || asset == null)
                return;
            var client = Model.Instance.Client;

            foreach (Asset other in TrackerConnectionsOf(tracker).Where(a => a.AssetID != asset.AssetID))
            {
                var changed = new Asset(other);
                changed.Tracker = changed.Tracker.Where(ta => ta.TrackerID != tracker.TrackerID).ToList();
                client.UpdateAsset(changed);
            }

            var link = new TrackerAsset { TrackerID = tracker.TrackerID, AssetID = asset.AssetID };
            var editTracker = new Tracker(tracker);
            editTracker.Assets = new List<TrackerAsset> { link };
            if (client.UpdateTracker(editTracker) == null)
            {
                MessageBox.Show(client.LastError_Message, Model.GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            List<TrackerAsset> links = asset.Tracker ?? new List<TrackerAsset>();
            if (!links.Any(ta => ta.TrackerID == tracker.TrackerID))
                asset.Tracker = links.Concat(new[] { new TrackerAsset(link) }).ToList();
            if (activityHours != null)
            {
                AttributeType hours = Model.Instance.GetFixAttributeType("ACTIVITYHOURS", EntityTypes.etAsset);
                if (hours != null)
                    asset.SetAttributeValue(hours.AttributeTypeID, activityHours.Value);
            }
            Asset stored = asset.AssetID > 0 ? client.UpdateAsset(asset) : asset;
            if (stored == null)
                MessageBox.Show(client.LastError_Message, Model.GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            else
                asset.Version = stored.Version;
        }

        private static IEnumerable<Asset> TrackerConnectionsOf(Tracker tracker)
        {
            return DataModel.Instance.AssetList.Where(a => a.Tracker != null && a.Tracker.Any(ta => ta.TrackerID == tracker.TrackerID)).ToList();
        }
    }
}
