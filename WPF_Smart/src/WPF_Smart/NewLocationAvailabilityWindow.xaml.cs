/*
 * Shows a modal dialog that creates availability entries for a location over a date range. Both
 * static entry points build the window, pass the location and dates to the view model held in the
 * XAML resource "viewmodel", and then pre-check either all assets or a given list before showing
 * the dialog. The Create button checks three things before calling CreateGroup on the view model:
 * at least one asset is selected, the start date is not in the past unless the user is an admin,
 * and the user confirms when the location is a storage location. A failed check shows a warning
 * and leaves the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// Interaktionslogik für NewLocationAvailabilityWindow.xaml
    /// </summary>
    public partial class NewLocationAvailabilityWindow : System.Windows.Window
    {
        /// <summary>
        /// Reads the view model from the window's resource dictionary, so it can only be used after
        /// InitializeComponent has loaded the XAML resources.
        /// </summary>
        protected NewLocationAvailabilityWindowModel viewmodel
        {
            get { return (NewLocationAvailabilityWindowModel)Resources["viewmodel"]; }
        }

        public NewLocationAvailabilityWindow()
        {
            InitializeComponent();

            // Passes the asset DataGrid to the view model so it can work with the grid directly.
            viewmodel.LocAvlDataGrid = dgAssetList;
        }

        public static void CreateAvailabilityForLocation(Location location, DateTime startdate, DateTime enddate)
        {
            // The object initializer runs after the constructor, so the view model already exists
            // when the Location, StartDate and EndDate setters forward their values to it.
            var w = new NewLocationAvailabilityWindow()
            {
                Owner = Model.Instance.MainWindow,
                Location = location,
                StartDate = startdate,
                EndDate = enddate,
            };

            w.viewmodel.SetAllChecked();
            // The dialog result is ignored, so callers cannot tell whether anything was created.
            w.ShowDialog();
        }

        public static void CreateAvailabilityForAssetList(Location location, List<Asset> assetList, DateTime startdate, DateTime enddate)
        {
            var w = new NewLocationAvailabilityWindow()
            {
                Owner = Model.Instance.MainWindow,
                Location = location,
                StartDate = startdate,
                EndDate = enddate,
            };

            w.viewmodel.SetChecked(assetList);
            w.ShowDialog();
        }

        /// <summary>
        /// These three properties can only be set; each one just forwards its value to the view
        /// model.
        /// </summary>
        public Location Location
        {
            set
            {
                viewmodel.Location = value;
            }
        }
        public DateTime StartDate
        {
            set
            {
                viewmodel.StartDate = value;
            }
        }
        public DateTime EndDate
        {
            set
            {
                viewmodel.EndDate = value;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            if(viewmodel.AssetList == null || viewmodel.AssetList.Count == 0)
            {
                MessageBox.Show((string)FindResource("NoAsset"), (string)FindResource("Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Compares against midnight today, so a start later today passes while any earlier
            // day, such as yesterday at 23:00, is refused for users who are not admins.
            if (viewmodel.StartDate < DateTime.Now.Date && !Model.Instance.CurrentUser.IsAdmin)
            {
                MessageBox.Show((string)this.FindResource("Past"), (string)this.FindResource("Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // For a storage (Lager) location the user must answer Yes; No or Cancel leaves the dialog open
            // without creating anything.
            if (viewmodel.Location.LocationTypeEnum == LocationTypes.ltLager
                && MessageBox.Show((string)FindResource("Lager"), (string)FindResource("Warning"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            // CreateGroup runs only after every check has passed, and setting DialogResult then
            // closes the dialog.
            viewmodel.CreateGroup();
            DialogResult = true;
        }
    }
}
