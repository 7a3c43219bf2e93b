/*
 * Exposes an observable collection of location rows to the timeline as its row source. The
 * collection stays owned by the caller; each CollectionChanged event it raises becomes a
 * RowsChanged event with no details, and listeners then call GetRows for the current rows.
 */
namespace OBMENO.SMART.Dispo
{
    using ElneRel.SmartDispo.BusinessObjects;
    using OBMENO.Controls.TimelineControls;
    using System.Collections.Generic;
    using WWS.Common;

    public class LocationDataSource : PropertyNotifyBase, IDataSource
    {
        #region Fields
        ObservableCollectionEx<LocationRow> _rows;
        RowsChangedHandler _rowsChanged;
        #endregion

        #region Constructors
        public LocationDataSource(ObservableCollectionEx<LocationRow> rows)
        {
            _rows = rows;
            _rows.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(_rows_CollectionChanged);
        }
        #endregion

        #region Events
        void _rows_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // No change details are passed, so subscribers must re-read the whole row list.
            if (_rowsChanged != null)
                _rowsChanged();
        }
        #endregion
        #region IDataSource Members
        public event RowsChangedHandler RowsChanged
        {
            add { _rowsChanged += value; }
            remove { _rowsChanged -= value; }
        }

        public List<IDataRow> GetRows(int? offset = null, int? count = null)
        {
            // A new list is built on every call, so the caller gets a snapshot that later changes
            // to the collection do not alter.
            List<IDataRow> result = new List<IDataRow>();
            foreach (LocationRow loc in _rows)
                result.Add(loc);
            return result;
        }
        #endregion
    }
}
