using System;
using System.Windows;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Fills in a new tracker timestamp of an asset; the caller adds it when the dialog returns
    /// true. The time must lie within MinTime and MaxTime (local, open where null).
    /// </summary>
    public partial class NewTimestampWindow : Window
    {
        public NewTimestampWindow()
        {
            InitializeComponent();
        }

        public DateTime? MinTime { get; set; }
        public DateTime? MaxTime { get; set; }

        /// <summary>
        /// The asset the timestamp is for; it gives the timestamp its asset and, for a new one,
        /// the asset's first tracker.
        /// </summary>
        public Asset asset { get; set; }

        public TrackerTimestamp CurrentTimestamp
        {
            get { return ((ViewTimestampModel)DataContext).CurrentTimestamp; }
            set { ((ViewTimestampModel)DataContext).CurrentTimestamp = value; }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            TrackerTimestamp timestamp = CurrentTimestamp;
            if ((MinTime != null && timestamp.TimestampLocal <= MinTime.Value) || (MaxTime != null && timestamp.TimestampLocal >= MaxTime.Value))
            {
                MessageBox.Show(string.Format(Model.GetSR("TimestampOutOfRange"), MinTime, MaxTime), Model.GetSR("Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (asset != null)
            {
                timestamp.AssetID = asset.AssetID;
                if (timestamp.TrackerID == 0)
                {
                    if (asset.AssignedTrackers == null || asset.AssignedTrackers.Count < 1)
                    {
                        MessageBox.Show(Model.GetSR("NoTracker"), Model.GetSR("Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    timestamp.TrackerID = asset.AssignedTrackers[0].TrackerID;
                }
            }
            DialogResult = true;
        }
    }
}
