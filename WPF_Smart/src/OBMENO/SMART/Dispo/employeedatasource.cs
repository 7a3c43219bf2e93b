/*
 * Adapts an observable collection of EmployeeRow objects to the IDataSource interface of the
 * timeline controls. Any change to the collection is forwarded as a parameterless RowsChanged
 * event, and GetRows returns a list of all current rows.
 */
using System.Collections.Generic;

using OBMENO.Controls.TimelineControls;
using ElneRel.SmartDispo.BusinessObjects;
using WWS.Common;
using ElneRel.SmartDispo.DBLogic;

using System.Windows;
using System.Windows.Controls;

namespace OBMENO.SMART.Dispo
{
    public class EmployeeDataSource : PropertyNotifyBase, IDataSource
    {
        ObservableCollectionEx<EmployeeRow> _rows;

        public EmployeeDataSource(ObservableCollectionEx<EmployeeRow> rows)
        {
            _rows = rows;

            // The data source keeps the caller's collection and stays subscribed to it, so rows
            // added later appear in GetRows.
            _rows.CollectionChanged += _rows_CollectionChanged;
        }

        void _rows_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (_rowsChanged != null)
            {
                _rowsChanged();
            }
        }

        RowsChangedHandler _rowsChanged = null;

        #region IDataSource Members

        public event RowsChangedHandler RowsChanged
        {
            add { _rowsChanged += value; }
            remove { _rowsChanged -= value; }
        }

        public List<IDataRow> GetRows(int? offset = null, int? count = null)
        {
            List<IDataRow> list = new List<IDataRow>();

            // offset and count are not applied: every row is returned in collection order, in a
            // new list on each call.
            foreach (EmployeeRow row in _rows)
            {
                list.Add(row);
            }
            return list;
        }
        #endregion IDataSource Members
    }
}
