/*
 * A modal window that shows where a set of tracker timestamps currently sit and lets the user pick
 * a new location. Saving writes each timestamp back to the service as a correction.
 * ShowDialogGetTimestamps returns the timestamps the service sent back, or null when the dialog is
 * cancelled. The text for the current location comes from string resources, chosen by how many
 * timestamps there are and whether their locations agree.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaction logic for ChangeLocationWindow.xaml
    /// </summary>
    public partial class ChangeLocationWindow : Window
    {
        /// <summary>
        /// Filled during saving and handed out by ShowDialogGetTimestamps.
        /// </summary>
        private List<TrackerTimestamp> changedTimestamps = new List<TrackerTimestamp>();
        /// <summary>
        /// Guards against a second click starting another save while the first is still awaiting
        /// the service.
        /// </summary>
        private bool saving;
        public ChangeLocationWindow()
        {
            InitializeComponent();
        }
        public List<TrackerTimestamp> TimestampList
        {
            get { return (List<TrackerTimestamp>)GetValue(TimestampListProperty); }
            set { SetValue(TimestampListProperty, value); }
        }
        // Using a DependencyProperty as the backing store for TimestampList.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TimestampListProperty =
            DependencyProperty.Register("TimestampList", typeof(List<TrackerTimestamp>), typeof(ChangeLocationWindow), new PropertyMetadata(null, TimestampListChangedStatic));

        private static void TimestampListChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ChangeLocationWindow)d).TimestampListChanged();
        }
        /// <summary>
        /// An empty or null list leaves the text unchanged. A single timestamp is described by its
        /// Location object. Several timestamps are compared by LocationID, and the count goes into
        /// the format.
        /// </summary>
        private void TimestampListChanged()
        {
            if (TimestampList == null)
            { return; }
            if (TimestampList.Count == 0)
            { return; }
            if (TimestampList.Count == 1)
            {
                if (TimestampList[0].Location == null)
                {
                    OldLocation.Text = (string)FindResource("NoLocation");
                    return;
                }
                else
                {
                    OldLocation.Text = string.Format((string)FindResource("OneLocation"), TimestampList[0].Location.Name);
                    return;
                }
            }
            // All timestamps are compared with the first one. For example, IDs 5, 5 and null give
            // allsame false, and the text uses MultiLocations with the count 3.
            long? loc = TimestampList[0].LocationID;
            bool allsame = true;
            foreach (TrackerTimestamp stamp in TimestampList)
            {
                if (stamp.LocationID != loc)
                {
                    allsame = false;
                }
            }
            if (allsame)
            {
                if (TimestampList[0].Location == null)
                {
                    OldLocation.Text = string.Format((string)FindResource("NoLocations"), TimestampList.Count);
                    return;
                }
                else
                {
                    OldLocation.Text = string.Format((string)FindResource("OneLocations"), TimestampList.Count, TimestampList[0].Location.Name);
                    return;
                }
            }
            else
            {
                OldLocation.Text = string.Format((string)FindResource("MultiLocations"), TimestampList.Count);
            }
        }
        public List<TrackerTimestamp> ShowDialogGetTimestamps()
        {
            changedTimestamps.Clear();
            // Closing the window without saving, or cancelling, yields null rather than an empty
            // list.
            if (ShowDialog() == true)
            {
                return changedTimestamps;
            }
            return null;
        }

        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (saving)
            { return; }
            saving = true;
            // Timestamps are saved one by one, each awaited before the next.
            foreach (TrackerTimestamp stamp in TimestampList)
            {
                stamp.Location = loclist.SelectedLocation;
                stamp.IsCorrection = true;
                TrackerTimestamp retval = await Model.Instance.Client.UpdateTrackerTimestampAsync2(stamp);
                // A null reply leaves that timestamp out of the returned list.
                if (retval != null)
                {
                    changedTimestamps.Add(retval);
                    // if the asset's latest timestamp is changed, show the new location in the asset view
                    if (retval != null)
                    {
                        // When the saved timestamp is its asset's latest, the asset view in the
                        // main window is updated to show the new location.
                        if (retval.TrackerTimestampID==retval.Asset.LastTimestampID)
                        {
                            Model.Instance.MainWindow.AssetTab.AssetViewForm.LocationBox.SelectedLocation = loclist.SelectedLocation;
                        }
                    }
                }
            }
            // Setting DialogResult closes the dialog, so the saving flag is never reset.
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Loclist_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Saving is possible only once a location is selected.
            SaveButton.IsEnabled = (loclist.SelectedLocation != null);
        }
    }
}
