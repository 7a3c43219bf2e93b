/*
 * User control for linking QR-type trackers to the asset in its SelectedItem property and for
 * removing tracker links. Selection changes set IsAsset, which the create and unlink actions check
 * first. Creating a QR code rejects an ERP ID already used as a tracker identifier and asks before
 * adding a second QR tracker. It then creates the tracker through the server client, links it and
 * saves the asset. Unlinking removes the pair on both sides, and the remove menu deletes the whole
 * tracker after confirmation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart
{
    /// <summary>
    /// Interaction logic for TagPage.xaml
    /// </summary>
    public partial class TagPage : UserControl
    {
        public TagPage()
        {
            DataContext = Model.Instance;
            InitializeComponent();
        }

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem",
                typeof(object),
                typeof(TagPage),
                new PropertyMetadata(null));

        /// <summary>
        /// Kept in step with SelectedItem by the selection handler.
        /// </summary>
        public static readonly DependencyProperty IsAssetProperty =
    DependencyProperty.Register("IsAsset",
        typeof(bool),
        typeof(TagPage),
        new PropertyMetadata(false));




        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public bool IsAsset
        {
            get { return (bool)GetValue(IsAssetProperty); }
            set { SetValue(IsAssetProperty, value); }
        }



        /// <summary>
        /// The TrackerName resource is a format string that receives the asset name as {0} and its
        /// ERP ID as {1}.
        /// </summary>
        private string TrackerName(Asset asset)
        {
            return String.Format((string)FindResource("TrackerName"), asset.Name, asset.ErpID);
        }


        /// <summary>
        /// Does nothing when the asset is null or no qr tracker type exists. The link and save
        /// happen only when the server returns the created tracker, and the link uses the TrackerID
        /// the server assigned.
        /// </summary>
        private void AddTracker(Asset asset)
        {
            if (asset == null)
                return;
            var tracktype = DataModel.Instance.GetTrackerType("qr");
            if (tracktype == null)
                return;

            Tracker tracker = new Tracker()
            {
                TrackerIdentifier = asset.ErpID,
                Name = TrackerName(asset),
                TrackerTypeID = tracktype.TrackerTypeID
            };

            Tracker newtrack = Model.Instance.Client.CreateTracker(tracker);
            if (newtrack != null)
            {
                asset.Tracker.Add(new TrackerAsset()
                {
                    TrackerID = newtrack.TrackerID,
                    AssetID = asset.AssetID
                });

                Model.Instance.Controller.DoSaveAsset(asset, false);
            }
        }

        /// <summary>
        /// Looks through asset.AssignedTrackers for any tracker of the qr type.
        /// </summary>
        private bool HasQRTracker(Asset asset)
        {
            if (asset == null)
                return false;
            var tracktype = DataModel.Instance.GetTrackerType("qr");
            if (tracktype == null)
                return false;

            foreach (var tracker in asset.AssignedTrackers)
            {
                if (tracker.TrackerTypeID == tracktype.TrackerTypeID)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Matches the ERP ID against each identifier in Model.Instance.TrackerList; a null or
        /// empty ERP ID never matches.
        /// </summary>
        private bool ExistingQR(Asset asset)
        {
            if (asset == null)
                return false;

            var newqrname = asset.ErpID;
            if (newqrname == null)
                return false;
            if (newqrname.Length < 1)
                return false;


            foreach (var tracker in Model.Instance.TrackerList)
            {
                if (tracker.TrackerIdentifier.CompareTo(newqrname) == 0)
                    return true;
            }

            return false;
        }

        private void CreateQRCode_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedItem == null)
                return;
            if (IsAsset == false)
                return;
            var asset = SelectedItem as Asset;
            // A clash with another tracker's identifier stops creation outright. An existing QR
            // tracker on this asset only needs a Yes; No or Cancel aborts.
            if (ExistingQR(asset))
            {
                MessageBox.Show((string)FindResource("QRExists"), (string)FindResource("Error"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (HasQRTracker(asset))
            {
                var rt = MessageBox.Show((string)FindResource("AlreadyQR"), (string)FindResource("Asking"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (rt != MessageBoxResult.Yes)
                    return;
            }

            AddTracker(asset);
            TrackerList.Items.Refresh();
            // A repeated click does nothing until an item is selected again.
            SelectedItem = null;
        }

        private void StammTagAssetSelect_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (SelectedItem is Asset)
                IsAsset = true;
            else
                IsAsset = false;
        }

        /// <summary>
        /// Both halves of the link must exist before anything is removed, so a link missing on
        /// either side leaves both untouched. The tracker side is sent to the server first, then
        /// the asset side goes through Model.UpdateAsset.
        /// </summary>
        private void DeleteConnection(Asset asset, Tracker tracker)
        {
            if (asset == null)
                return;
            if (tracker == null)
                return;
            if (tracker.TrackerID == 0)
                return;

            TrackerAsset ta = asset.Tracker.Find(x => x.TrackerID == tracker.TrackerID);
            if (ta == null)
                return;

            //in dieser Zuordnung auch die Zuordnung der Ressource suchen und löschen
            TrackerAsset ra = tracker.Assets.Find(x => x.AssetID == asset.AssetID);
            if (ra == null)
                return;
            tracker.Assets.Remove(ra);

            Model.Instance.Client.UpdateTracker(tracker);

            //Zuordnung am Objekt löschen
            asset.Tracker.Remove(ta);
            Model.Instance.UpdateAsset(asset);
        }


        private void DelConnection()
        {
            if (SelectedItem == null)
                return;
            if (IsAsset == false)
                return;
            var asset = SelectedItem as Asset;

            if (TrackerList.SelectedItem == null)
                return;
            if (!(TrackerList.SelectedItem is Tracker))
                return;
            var tracker = TrackerList.SelectedItem as Tracker;

            DeleteConnection(asset, tracker);
            TrackerList.Items.Refresh();
        }

        private void CMI_DEL_Click(object sender, RoutedEventArgs e)
        {
            DelConnection();
        }

        private void CMI_REMOVE_Click(object sender, RoutedEventArgs e)
        {
            if (TrackerList.SelectedItem == null)
                return;
            if (!(TrackerList.SelectedItem is Tracker))
                return;

            var tracker = TrackerList.SelectedItem as Tracker;

            if (tracker.TrackerID == 0)
                return;

            // The tracker is deleted only on Yes, but the list is refreshed whatever the answer.
            var rt = MessageBox.Show((string)FindResource("CallbackMessage"), (string)FindResource("Callback"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

            if (rt == MessageBoxResult.Yes)
            {
                Model.Instance.DeleteTracker(tracker);
            }

            TrackerList.Items.Refresh();

        }

        private void CMI_SelectColumns_Click(object sender, RoutedEventArgs e)
        {
            TrackerList.SelectColumns();
        }
    }
}
