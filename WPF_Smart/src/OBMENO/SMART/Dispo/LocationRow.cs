/*
 * Represents one location as a multi-line timeline row. Its date bounds come from the wrapped
 * Location, and its bars come from a LocationRowItems that queries the DispoCache by LocationID.
 * Its pinned state lives in a static set shared by all rows. Location rows carry no absence
 * ranges.
 */
namespace OBMENO.SMART.Dispo
{
    using ElneRel.SmartDispo.BusinessObjects;
    using OBMENO.Controls.TimelineControls;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using WWS.Common;

    public class LocationRow : PropertyNotifyBase, IDataRow
    {
        #region Location
        Location _location;
        public Location Location
        {
            get { return _location; }
            set
            {
                _location = value;
                OnPropertyChanged("Location");
                OnPropertyChanged("MinimumDate");
                // MinimumDate and MaximumDate read straight from Location, so replacing the
                // location must refresh them as well.
                OnPropertyChanged("MaximumDate");
            }
        }
        #endregion

        public long LocationID
        {
            // Reads through Location, so it only works once a location has been assigned.
            get { return Location.LocationID; }
        }

        #region LocationTimespans
        ObservableCollectionEx<EmployeeLocationTimespan> _LocationTimespans = new ObservableCollectionEx<EmployeeLocationTimespan>();
        public ObservableCollectionEx<EmployeeLocationTimespan> LocationTimespans
        {
            get { return _LocationTimespans; }
        }
        #endregion
        #region MultiLine
        public bool MultiLine
        {
            get { return true; }
        }
        #endregion
        #region HasLineNumberOrder
        bool _HasLineNumberOrder;
        public bool HasLineNumberOrder
        {
            get { return _HasLineNumberOrder; }
            set
            {
                _HasLineNumberOrder = value;
                OnPropertyChanged("HasLineNumberOrder");
            }
        }
        #endregion
        #region MinimumDate
        public DateTime? MinimumDate
        {
            get { return Location.StartDate; }
        }
        #endregion
        #region MaximumDate
        public DateTime? MaximumDate
        {
            get { return Location.EndDate; }
        }
        #endregion
        /// <summary>
        /// Static and keyed by LocationID, so a pin belongs to the location rather than to the row
        /// object: a row rebuilt for the same location comes back pinned. Adding an ID that is
        /// already pinned, or removing one that is not, changes nothing.
        /// </summary>
        public static HashSet<long> PinnedLocations = new HashSet<long>();
        public bool IsPinned
        {
            get { return PinnedLocations.Contains(LocationID); }
            set { if (value) PinnedLocations.Add(LocationID); else PinnedLocations.Remove(LocationID); }
        }

        #region Constructors
        public LocationRow(Location location)
        {
            this.Location = location;
            _items = new LocationRowItems(this);
        }
        #endregion
        #region IDataRow Members

        LocationRowItems _items;
        public IRowItems Items
        {
            get { return _items; }
        }

        public IRowRanges Ranges
        {
            // Location rows have no ranges; null is returned instead of an empty list.
            get { return null; }
        }
        #endregion
    }
}
