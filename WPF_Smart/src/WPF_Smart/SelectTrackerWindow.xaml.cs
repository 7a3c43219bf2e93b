/*
 * Dialog in which the user either picks a tracker for an asset or creates a QR tracker for it. A
 * selection in the CSelectTracker control is copied into SelectedTracker, and the Select button
 * closes with true so the caller can read it. The QR path checks the local tracker cache and the
 * asset's own trackers. It then creates a tracker whose identifier is the asset's ERP id, links it
 * to the asset, saves, and closes with false.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace WPF_Smart
{
    /// <summary>
    /// Interaktionslogik für SelectTrackerWindow.xaml
    /// </summary>
    public partial class SelectTrackerWindow : Window
    {
        /// <summary>
        /// Asset given by the caller; only the QR creation uses it, and a null asset makes that
        /// button do nothing.
        /// </summary>
        Asset CurrentAsset;
        public SelectTrackerWindow(Window parent, Asset curAsset)
        {
            this.InitializeComponent();
            Owner = parent;
            CurrentAsset = curAsset;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public static readonly DependencyProperty SelectedTrackerProperty =
            DependencyProperty.Register("SelectedTracker", typeof(Tracker), typeof(SelectTrackerWindow), new PropertyMetadata( null, changed));

        public Tracker SelectedTracker
        {
            get { return (Tracker)this.GetValue(SelectedTrackerProperty); }
            set { this.SetValue(SelectedTrackerProperty, value); }
        }

        private static void changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private void btSelect_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }


        /// <summary>
        /// Keeps SelectedTracker equal to the control's current tracker, so it holds the last
        /// selection when the dialog closes.
        /// </summary>
        private void CSelectTracker_SelectionChanged(object sender, RoutedEventArgs e)
        {
            SelectedTracker = CSelectTracker.CurrentTracker;
        }

        /// <summary>
        /// Fills the localized "TrackerName" format with the asset's Name as argument 0 and ErpID
        /// as argument 1.
        /// </summary>
        private string TrackerName( Asset asset )
        {
            return String.Format(Model.GetSR("TrackerName"), asset.Name, asset.ErpID);
        }


        /// <summary>
        /// Returns silently when the asset is null or no tracker type "qr" exists. The new tracker
        /// takes the asset's ErpID as identifier; the link is added and the asset saved only if the
        /// server returns a Tracker.
        /// </summary>
        void AddTracker( Asset asset)
        {
            if (asset == null)
                return;
            TrackerType type = DataModel.Instance.GetTrackerType("qr");
            if (type == null)
                return;
            Tracker t = new Tracker() { TrackerIdentifier = asset.ErpID, Name = TrackerName(asset), TrackerTypeID = type.TrackerTypeID};
            Tracker newTracker = Model.Instance.Client.CreateTracker(t) as Tracker;
            if (newTracker != null)
            {
                asset.Tracker.Add(new TrackerAsset { TrackerID = newTracker.TrackerID, AssetID = asset.AssetID });
                Model.Instance.Controller.DoSaveAsset(asset, false);
            }
        }

        /// <summary>
        /// True when any tracker already assigned to the asset has the "qr" type's id; without that
        /// type it returns false.
        /// </summary>
        bool HasQRTracker(Asset asset)
        {
            if (asset == null)
                return false;
            TrackerType type = DataModel.Instance.GetTrackerType("qr");
            if (type == null)
                return false;
            foreach (Tracker t in asset.AssignedTrackers)
            {
                if (t.TrackerTypeID == type.TrackerTypeID)
                    return true;
            }
            return false;
        }

        bool ExistingQR( Asset asset )
        {
            if (asset == null)
                return false;
            // Matches a cached tracker whose identifier compares equal to the ERP id under
            // String.CompareTo; a missing or empty ERP id skips the search and returns false.
            String tid = asset.ErpID;
            if (tid == null)
                return false;
            if (tid.Length < 1)
                return false;
            // Im LocalCache suchen !
            foreach (Tracker t in Model.Instance.TrackerList)
            {
                if (t.TrackerIdentifier.CompareTo(tid)==0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Order matters: an ERP id already used by a cached tracker stops with a warning. An
        /// existing QR tracker on the asset needs a Yes, and No or Cancel abort. After AddTracker
        /// the dialog closes with false, so the caller sees the same result as Cancel.
        /// </summary>
        private void CreateQRCode_Click(object sender, RoutedEventArgs e)
        {
            Asset ca = CurrentAsset;
            if (ca != null)
            {
                if (ExistingQR(ca))
                {
                    MessageBox.Show(Model.GetSR("QRExists"), Model.GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Schon ein QR-Code zugewiesen ?
                if (HasQRTracker(ca))
                {
                    if (MessageBox.Show(Model.GetSR("AlreadyQR"),
                        Model.GetSR("Asking"),MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        return;
                }
                // trage Tracker mit selbiger ERP-Nummer aus dem Asset ein.

                AddTracker(ca);
                // und fertig
                DialogResult = false;
            }
        }
    }
}
