/*
 * Modal window that records a manual correction placing an asset at a location at a chosen time.
 * Changes in the date picker are copied into Date. When both Location and Asset are set, the Save
 * button builds a TrackerTimestamp for the asset's first assigned tracker and sends it through
 * Model.Instance.Client.AddTrackerTimestamp. Callers set Asset and Location, then call
 * ShowDialogGetTimestamp, which returns the record the server sent back, or null when the dialog
 * was cancelled or the add failed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaction logic for InsertLocationDialog.xaml
    /// </summary>
    public partial class InsertLocationDialog : Window
    {
        public static readonly DependencyProperty MyPropertyProperty = DependencyProperty.Register("MyProperty", typeof(TrackerTimestamp), typeof(InsertLocationDialog), new PropertyMetadata(null));
        public static readonly DependencyProperty LocationProperty = DependencyProperty.Register("Location", typeof(Location), typeof(InsertLocationDialog), new PropertyMetadata(null));
        /// <summary>
        /// DateTime.Now here is read once, when the type is initialised, so this default is fixed;
        /// each instance gets the current time because the constructor sets DTPicker.
        /// </summary>
        public static readonly DependencyProperty DateProperty = DependencyProperty.Register("Date", typeof(DateTime), typeof(InsertLocationDialog), new PropertyMetadata(DateTime.Now));
        public static readonly DependencyProperty AssetProperty = DependencyProperty.Register("Asset", typeof(Asset), typeof(InsertLocationDialog), new PropertyMetadata(null));

        /// <summary>
        /// Holds the record returned by the last save; ShowDialogGetTimestamp hands it out only
        /// when the dialog closed with true.
        /// </summary>
        private TrackerTimestamp result = null;

        public InsertLocationDialog()
        {
            InitializeComponent();
            // CenterOwner only takes effect when the caller has set Owner before showing the
            // dialog.
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            this.DTPicker.Value = DateTime.Now;
        }

        #region Properties

        public TrackerTimestamp Timestamp
        {
            get { return (TrackerTimestamp)GetValue(MyPropertyProperty); }
            set { SetValue(MyPropertyProperty, value); }
        }

        public Location Location
        {
            get { return (Location)this.GetValue(LocationProperty); }
            set { this.SetValue(LocationProperty, value); }
        }

        public DateTime Date
        {
            get { return (DateTime)this.GetValue(DateProperty); }
            set { this.SetValue(DateProperty, value); }
        }

        public Asset Asset
        {
            get { return (Asset)this.GetValue(AssetProperty); }
            set { this.SetValue(AssetProperty, value); }
        }

        #endregion Properties

        private void DTPicker_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A cleared picker gives a null Value; Date then keeps the last valid time.
            if (this.DTPicker.Value != null)
            {
                this.Date = this.DTPicker.Value.Value;
            }
        }

        private void NewLocationCancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void NewLocationSaveButton_Click(object sender, RoutedEventArgs e)
        {
            // If either value is missing, the click does nothing: no message is shown and the
            // dialog stays open.
            if (Location != null && Asset != null)
            {
                result = NewTimestamp(Date, Asset, Location);
                // Setting DialogResult closes the window in both cases, so a null reply from the
                // server closes it with false.
                this.DialogResult = (result != null);
            }
        }

        /// <summary>
        /// Each guard returns null without contacting the server.
        /// </summary>
        private TrackerTimestamp NewTimestamp(DateTime when, Asset asset, Location loc)
        {
            if (asset == null)
            {
                return null;
            }
            if (asset.AssignedTrackers == null)
            {
                return null;
            }
            if (asset.AssignedTrackers.Count < 1)
            {
                return null;
            }
            // Neuen Timestamp anlegen
            TrackerTimestamp ts = new TrackerTimestamp();
            ts.TimestampLocal = when;
            ts.UserID = DataModel.Instance.CurrentUser.UserID;
            ts.Status = 0;
            ts.Asset = asset;
            // Only the first tracker is used; with trackers [A, B], the correction is recorded for
            // A.
            ts.TrackerID = asset.AssignedTrackers[0].TrackerID;
            ts.Location = loc;
            ts.IsCorrection = true;
            ts.Amount = 1;
            ts.RelationEnum = RelationType.Insert;

            return Model.Instance.Client.AddTrackerTimestamp(ts);
        }

        public TrackerTimestamp ShowDialogGetTimestamp()
        {
            // ShowDialog returns a nullable bool, so only an explicit true yields the stored
            // result.
            if (this.ShowDialog() == true)
            {
                return result;
            }
            return null;
        }
    }
}
