using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// The form of a location. Read only it also lists the users' rights for the location and
    /// offers to add one and to create availabilities of assets at the location.
    /// </summary>
    public partial class LocationControl : UserControl
    {
        /// <summary>
        /// The access an entry of the right dialog grants (LocationRights.Access bits: read,
        /// write, create, delete).
        /// </summary>
        static readonly uint[] AccessOfLevel = { 0x01, 0x03, 0x07, 0x0F };

        public static readonly DependencyProperty CurrentLocationProperty =
            DependencyProperty.Register("CurrentLocation", typeof(Location), typeof(LocationControl),
                new PropertyMetadata(null, (d, e) => ((LocationControl)d).UpdateRights()));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(LocationControl),
                new PropertyMetadata(false, (d, e) => d.SetValue(IsEditableProperty, !(bool)e.NewValue)));

        public LocationControl()
        {
            InitializeComponent();
        }

        public Location CurrentLocation
        {
            get { return (Location)GetValue(CurrentLocationProperty); }
            set { SetValue(CurrentLocationProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// The opposite of IsReadOnly, for the choices that have no read-only state.
        /// </summary>
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
        }

        static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(LocationControl), new PropertyMetadata(true));

        /// <summary>
        /// Lists the users with a right of their own for the location.
        /// </summary>
        private void UpdateRights()
        {
            if (RightsList == null)
                return;
            RightsList.Items.Clear();
            Location location = CurrentLocation;
            if (location == null)
                return;
            foreach (User user in DataModel.Instance.UserList.Where(u => u.LocationRights != null))
                foreach (LocationRights right in user.LocationRights.Where(r => r.LocationID == location.LocationID))
                    RightsList.Items.Add(user.LegalNameWithUsername + ": " + AccessText(right));
        }

        private static string AccessText(LocationRights right)
        {
            var parts = new List<string>();
            if (right.ReadAccess) parts.Add(Model.GetSR("AccessRead"));
            if (right.WriteAccess) parts.Add(Model.GetSR("AccessWrite"));
            if (right.CreateAccess) parts.Add(Model.GetSR("AccessCreate"));
            if (right.DeleteAccess) parts.Add(Model.GetSR("AccessDelete"));
            return string.Join(", ", parts);
        }

        /// <summary>
        /// Gives a user a right for the location, replacing one the user had.
        /// </summary>
        private void AddRight_Click(object sender, RoutedEventArgs e)
        {
            Location location = CurrentLocation;
            var rights = DataModel.Instance.CurrentUserRights;
            if (location == null || rights == null || !rights.CanWrite(ResourceTypes.rtUser))
                return;
            var window = new AddLocationRightWindow { Owner = Model.Instance.MainWindow };
            window.NewTypeCombo.ItemsSource = DataModel.Instance.UserList.OrderBy(u => u.LegalNameWithUsername).ToList();
            window.NewTypeCombo.DisplayMemberPath = "LegalNameWithUsername";
            window.NewAccessCombo.ItemsSource = new[] { Model.GetSR("AccessRead"), Model.GetSR("AccessReadWrite"), Model.GetSR("AccessReadWriteCreate"), Model.GetSR("AccessAll") };
            if (window.ShowDialog() != true || !(window.NewTypeCombo.SelectedItem is User) || window.accessLevel < 0)
                return;

            var user = new User((User)window.NewTypeCombo.SelectedItem);
            user.LocationRights = user.LocationRights ?? new List<LocationRights>();
            user.LocationRights.RemoveAll(r => r.LocationID == location.LocationID);
            user.LocationRights.Add(new LocationRights { LocationID = location.LocationID, UserID = user.UserID, Access = AccessOfLevel[window.accessLevel] });
            if (Model.Instance.Client.UpdateUser(user) == null)
                MessageBox.Show(Model.Instance.Client.LastError_Message, Model.GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            // The user list has the change once the posted change is in.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(UpdateRights));
        }

        /// <summary>
        /// Asks for the assets to make available at the location, for the coming week.
        /// </summary>
        private void CreateAvailabilities_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentLocation == null)
                return;
            var rights = DataModel.Instance.CurrentUserRights;
            if (rights == null || !rights.CanCreateAssetAvailability)
                return;
            NewLocationAvailabilityWindow.CreateAvailabilityForLocation(CurrentLocation, DateTime.Now.Date, DateTime.Now.Date.AddDays(7));
        }
    }
}
