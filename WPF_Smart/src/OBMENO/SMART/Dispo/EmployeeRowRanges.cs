/*
 * Supplies the absence ranges drawn on an employee row of the timeline and passes changes to
 * single ranges on to listeners. Ranges come from the shared DispoCache, looked up by the parent
 * row's EntityID; crew rows yield none.
 */
namespace OBMENO.SMART.Dispo {
    using ElneRel.SmartDispo.BusinessObjects;
    using OBMENO.Controls.TimelineControls;
    using System;
    using System.Collections.Generic;

    public class EmployeeRowRanges : IRowRanges {
        #region Fields
        EmployeeRow _parent;
        /// <summary>
        /// Delegate behind the RangeChanged event; it stays null until a listener subscribes.
        /// </summary>
        RangeChangedHandler _rangeChanged;
        #endregion

        #region Constructors
        public EmployeeRowRanges(EmployeeRow parent) {
            _parent = parent;
        }
        #endregion

        #region IRowRanges Members
        public event OBMENO.Controls.TimelineControls.RangeChangedHandler RangeChanged {
            add { _rangeChanged += value; }
            remove { _rangeChanged -= value; }
        }

        /// <summary>
        /// The window bounds go unchanged to the cache, which picks the overlapping absences. Crews
        /// have no absences.
        /// </summary>
        public List<IDataRange> GetRanges(DateTime start, DateTime end) {
            if (!_parent.IsEmployee)
                return new List<IDataRange>();
            return DispoCache.Instance.GetAbsenceTimespans(_parent.EntityID, start, end);
        }

        /// <summary>
        /// Forwards one changed absence to every subscriber; the null check skips the call when
        /// nobody listens.
        /// </summary>
        public void RaiseRangeChanged(AbsenceTimespan ts) {
            if (_rangeChanged != null)
                _rangeChanged(ts);
        }
        #endregion
    }
}
