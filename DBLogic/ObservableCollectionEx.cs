using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

// The client's files use ObservableCollectionEx with only the business objects' namespace in common
// (OBMENO/SMART/Dispo/employeerow.cs imports no DBLogic), so it is declared in that namespace.
namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// An ObservableCollection that can take many items, or sort them, with one Reset notification
    /// instead of one per item.
    /// </summary>
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        public void AddRangeFast(IEnumerable<T> items)
        {
            CheckReentrancy();
            foreach (T item in items)
                Items.Add(item);
            RaiseReset();
        }

        /// <summary>
        /// Sorts in place; items that compare equal keep their order.
        /// </summary>
        public void Sort(Comparison<T> comparison)
        {
            CheckReentrancy();
            List<T> sorted = Items.OrderBy(i => i, Comparer<T>.Create(comparison)).ToList();
            Items.Clear();
            foreach (T item in sorted)
                Items.Add(item);
            RaiseReset();
        }

        bool _largeUpdate;

        /// <summary>
        /// While set, changes are not announced one by one; clearing it announces them all with
        /// one Reset.
        /// </summary>
        public bool LargeUpdate
        {
            get { return _largeUpdate; }
            set
            {
                if (_largeUpdate == value)
                    return;
                _largeUpdate = value;
                if (!value)
                    RaiseReset();
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_largeUpdate)
                base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!_largeUpdate)
                base.OnPropertyChanged(e);
        }

        protected void RaiseReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
