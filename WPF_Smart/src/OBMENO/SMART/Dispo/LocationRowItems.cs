/*
 * Supplies the bars of a location row by asking the shared DispoCache for all assignments at the
 * parent's LocationID inside the requested window, and relays changes to single items to the
 * timeline through ItemChanged.
 */
namespace OBMENO.SMART.Dispo
{
    using ElneRel.SmartDispo.BusinessObjects;
    using OBMENO.Controls.TimelineControls;
    using System;
    using System.Collections.Generic;

    public class LocationRowItems : IRowItems
    {
        #region Fields
        event ItemChangedHandler _itemChanged;
        LocationRow _parent;
        #endregion

        #region Constructors
        public LocationRowItems(LocationRow paremt)
        {
            _parent = paremt;
        }
        #endregion

        #region IRowItems Members
        public event ItemChangedHandler ItemChanged
        {
            add { _itemChanged += value; }
            remove { _itemChanged -= value; }
        }

        public List<IDataItem> GetItems(DateTime start, DateTime end)
        {
            return DispoCache.Instance.GetLocationTimespansByLocation(_parent.LocationID, start, end);
        }

        /// <summary>
        /// Called by code that changed one bar; does nothing when no handler is attached.
        /// </summary>
        public void RaiseItemChanged(LocationTimespan ts)
        {
            if (_itemChanged != null)
                _itemChanged(ts);
        }
        #endregion
    }
}
