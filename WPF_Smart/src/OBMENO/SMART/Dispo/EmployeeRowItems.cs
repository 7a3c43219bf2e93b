namespace OBMENO.SMART.Dispo
{
    using ElneRel.SmartDispo.BusinessObjects;
    using OBMENO.Controls.TimelineControls;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Supplies the assignment bars for one employee row, or the plans of a crew for a crew row. It
    /// reads them from the shared DispoCache, keyed by the parent row's EntityID.
    /// </summary>
    public class EmployeeRowItems : IRowItems
    {
        #region Fields
        event ItemChangedHandler _itemChanged;
        EmployeeRow _parent;
        #endregion

        #region Constructors
        /// <summary>
        /// The parent is stored once. Every later query reads its EntityID at call time, so the ID
        /// is not captured here.
        /// </summary>
        public EmployeeRowItems(EmployeeRow paremt)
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

        /// <summary>
        /// The start and end window is passed straight to the cache. Which bars overlap the window
        /// is decided there, not here.
        /// </summary>
        public List<IDataItem> GetItems(DateTime start, DateTime end)
        {
            if (_parent.IsEmployee)
                return DispoCache.Instance.GetLocationTimespans(_parent.EntityID, start, end);
            return DispoCache.Instance.GetCrewLocationTimespans(_parent.EntityID, start, end);
        }

        /// <summary>
        /// Lets the owner push one changed bar to the timeline. With no subscriber the call does
        /// nothing.
        /// </summary>
        public void RaiseItemChanged(LocationTimespan ts)
        {
            if (_itemChanged != null)
                _itemChanged(ts);
        }
        #endregion
    }
}
