/*
 * Lists every asset, sorted by name, as checkable entries, and creates an availability at Location
 * for each checked asset. The view sets LocAvlDataGrid and checks assets through SetAllChecked or
 * SetChecked; SetChecked scrolls the grid to the first checked asset. CreateGroup then sends one
 * availability per checked asset to the client, covering StartDate to EndDate, and ties them
 * together through the ID of the first one created. CreateGroup reads Location.LocationID, so
 * Location has to be set before it runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using WWS.Common;

namespace WPF_Smart
{
    /// <summary>
    /// View model of the dialog that makes checked assets available at a location from StartDate
    /// to EndDate (whole days), as one group of availabilities.
    /// </summary>
    public class NewLocationAvailabilityWindowModel : ViewModelBase
    {
        /// <summary>
        /// An asset of the list and whether it is chosen.
        /// </summary>
        public class AssetEntry : PropertyNotifyBase
        {
            private bool _isChecked;

            public Asset Asset { get; set; }

            public bool IsChecked
            {
                get { return _isChecked; }
                set
                {
                    _isChecked = value;
                    OnPropertyChanged(nameof(IsChecked));
                }
            }
        }

        private Location _location;
        /// <summary>
        /// Both dates default to today, so a dialog left untouched produces a one-day availability.
        /// </summary>
        private DateTime _startDate = DateTime.Now.Date;
        private DateTime _endDate = DateTime.Now.Date;

        public NewLocationAvailabilityWindowModel()
        {
            // The entries are copied from DataModel.AssetList once, at construction, so assets
            // added to that list later do not appear here.
            Assets = new ObservableCollection<AssetEntry>(DataModel.AssetList.OrderBy(a => a.Name).Select(a => new AssetEntry { Asset = a }));
        }

        public ObservableCollection<AssetEntry> Assets { get; private set; }

        /// <summary>
        /// The chosen assets.
        /// </summary>
        public List<Asset> AssetList
        {
            // Rebuilt on every read and kept in the name order of Assets; it is empty when nothing
            // is checked.
            get { return Assets.Where(e => e.IsChecked).Select(e => e.Asset).ToList(); }
        }

        /// <summary>
        /// Set by the view; SetChecked scrolls only when this grid is present.
        /// </summary>
        public DataGrid LocAvlDataGrid { get; set; }

        public Location Location
        {
            get { return _location; }
            set
            {
                _location = value;
                OnPropertyChanged(nameof(Location));
            }
        }

        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                _startDate = value;
                OnPropertyChanged(nameof(StartDate));
            }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
            set
            {
                _endDate = value;
                OnPropertyChanged(nameof(EndDate));
            }
        }

        public void SetAllChecked()
        {
            foreach (AssetEntry entry in Assets)
                entry.IsChecked = true;
        }

        /// <summary>
        /// Chooses exactly the assets of the list and shows the first of them.
        /// </summary>
        public void SetChecked(List<Asset> assets)
        {
            foreach (AssetEntry entry in Assets)
                entry.IsChecked = assets != null && assets.Any(a => a.AssetID == entry.Asset.AssetID);
            AssetEntry first = Assets.FirstOrDefault(e => e.IsChecked);
            if (first != null && LocAvlDataGrid != null)
                LocAvlDataGrid.ScrollIntoView(first);
        }

        /// <summary>
        /// Creates the availabilities of the chosen assets; they share the ID of the first as
        /// their GroupID.
        /// </summary>
        public void CreateGroup()
        {
            // Stays null until the first availability comes back. For example, with assets A, B
            // and C, A is created without a group and gets ID 17. A is then updated to GroupID 17,
            // and B and C are created with 17.
            long? groupID = null;
            foreach (Asset asset in AssetList)
            {
                var availability = new AssetAvailability
                {
                    AssetID = asset.AssetID,
                    LocationID = Location.LocationID,
                    StartDateLocal = StartDate.Date,
                    EndDateLocal = Workdays.global.EndOfDay(EndDate),
                    GroupID = groupID,
                };
                // StartDate is cut to midnight and EndDate goes through Workdays.global.EndOfDay,
                // so the range covers whole days.
                AssetAvailability created = Client.CreateAssetAvailability(availability);
                // The loop stops at the first refusal and shows the client's message;
                // availabilities already created are kept.
                if (created == null)
                {
                    MessageBox.Show(Client.LastError_Message, GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                if (groupID == null)
                {
                    // The first availability's ID exists only after it is created, so its own
                    // GroupID is written back with a separate update.
                    groupID = created.AssetAvailabilityID;
                    created.GroupID = groupID;
                    Client.UpdateAssetAvailability(created);
                }
            }
        }
    }
}
