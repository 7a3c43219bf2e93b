/*
 * Hosts the location timeline tlLocations and carries its state through the user configuration.
 * After data is loaded it restores the saved columns, visible time range and pinned location IDs,
 * and before shutdown it writes them back. A double click on a bar opens the edit window for that
 * location timespan.
 */
using ElneRel.SmartDispo.DBLogic;
using OBMENO.Controls.TimelineControls;
using OBMENO.SMART.Dispo;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Controls;

namespace WPF_Smart.Personnel
{
    /// <summary>
    /// Interaktionslogik für EmployeeLocationView.xaml
    /// </summary>
    public partial class EmployeeLocationView : UserControl
    {
        public EmployeeLocationView()
        {
            InitializeComponent();
            DataModel.Instance.OnDataLoaded += Instance_OnDataLoaded;
            DataModel.Instance.OnBeforeShutdown += Instance_OnBeforeShutdown;
        }

        private void Instance_OnBeforeShutdown()
        {
            ViewModel.UserConfig.DispoConfig.LocationViewConfig.TableColumns = tlLocations.SaveColumnsState();
            ViewModel.UserConfig.DispoConfig.LocationViewConfig.Minimum = tlLocations.Minimum;
            ViewModel.UserConfig.DispoConfig.LocationViewConfig.Maximum = tlLocations.Maximum;

            // Pinned IDs are stored as one comma-separated string; for example, the set {12, 40}
            // is saved as "12,40".
            ViewModel.UserConfig.DispoConfig.LocationViewConfig.Pinned = string.Join<long>(",", LocationRow.PinnedLocations);
        }

        public DispoViewModel ViewModel
        {
            get
            {
                // Null when the DataContext is not a DispoViewModel; both handlers use it without
                // a check.
                return DataContext as DispoViewModel;
            }
        }

        private void Instance_OnDataLoaded()
        {
            string columns = ViewModel.UserConfig.DispoConfig.LocationViewConfig.TableColumns;
            // A null column string keeps the grid's current columns.
            if (columns != null)
                tlLocations.LoadColumnsState(columns);

            // The stored bounds are converted with ToLocalTime before the grid is moved to them.
            tlLocations.MoveGrid(ViewModel.UserConfig.DispoConfig.LocationViewConfig.Minimum.ToLocalTime(), ViewModel.UserConfig.DispoConfig.LocationViewConfig.Maximum.ToLocalTime());

            // The saved string is split back into IDs, so "12,40" gives {12, 40}, and long.Parse
            // throws on an entry that is not a number. A blank value empties the current set
            // instead of replacing it.
            if (!string.IsNullOrWhiteSpace(ViewModel.UserConfig.DispoConfig.LocationViewConfig.Pinned))
                LocationRow.PinnedLocations = ViewModel.UserConfig.DispoConfig.LocationViewConfig.Pinned.Split(',').Select(long.Parse).ToHashSet();
            else
                LocationRow.PinnedLocations.Clear();
        }

        /// <summary>
        /// A double click on a bar edits its planning.
        /// </summary>
        private void tlLocations_TimelineDoubleClick(object sender, TimelineClickEventArgs e)
        {
            // A click without an item, or on data of another type, does nothing.
            ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = e.Item?.Data as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
            if (timespan != null)
                EmployeeLocationTimespanWindow.EditTimespan(timespan, TimeSpan.Zero);
        }
    }
}
