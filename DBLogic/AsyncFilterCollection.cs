using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ElneRel.SmartDispo.DBLogic
{
    public delegate void RefreshHandler<T>(AsyncFilterCollection<T> sender);

    /// <summary>
    /// The items of a source collection that pass a filter, sorted when a comparison is given. It
    /// is filled when made and filtered again on every change of the source and on Refresh. The
    /// filter runs later on the synchronization context the collection was made on, since the
    /// screens' filters read their grids there (on a worker thread without one); the result
    /// replaces the items between BeforeRefresh and AfterRefresh. When refreshes overlap, only the
    /// last one is carried out.
    /// </summary>
    public class AsyncFilterCollection<T> : ObservableCollectionEx<T>
    {
        #region Fields

        readonly ObservableCollection<T> _source;
        readonly Func<T, bool> _filter;
        readonly Comparison<T> _sort;
        readonly SynchronizationContext _context = SynchronizationContext.Current;
        readonly object _applyLock = new object();
        int _run;

        #endregion

        /// <summary>
        /// filter null lets every item pass.
        /// </summary>
        public AsyncFilterCollection(ObservableCollection<T> source, Func<T, bool> filter, Comparison<T> sort = null)
        {
            _source = source;
            _filter = filter;
            _sort = sort;
            AddRangeFast(Select(source.ToList()));
            source.CollectionChanged += (s, e) => Refresh();
        }

        public event RefreshHandler<T> BeforeRefresh;
        public event RefreshHandler<T> AfterRefresh;

        /// <summary>
        /// Filters the source again; the task ends when the result is in.
        /// </summary>
        public Task Refresh()
        {
            int run = Interlocked.Increment(ref _run);
            var done = new TaskCompletionSource<bool>();
            SendOrPostCallback apply = _ =>
            {
                try
                {
                    lock (_applyLock)
                        if (run == _run)
                        {
                            List<T> result = Select(_source.ToList());
                            OnBeforeRefresh();
                            Items.Clear();
                            AddRangeFast(result);
                            OnAfterRefresh();
                        }
                    done.SetResult(true);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            };
            if (_context != null)
                _context.Post(apply, null);
            else
                Task.Run(() => apply(null));
            return done.Task;
        }

        List<T> Select(List<T> items)
        {
            List<T> result = _filter == null ? items : items.Where(_filter).ToList();
            if (_sort != null)
                result = result.OrderBy(i => i, Comparer<T>.Create(_sort)).ToList();
            return result;
        }

        protected virtual void OnBeforeRefresh()
        {
            BeforeRefresh?.Invoke(this);
        }

        protected virtual void OnAfterRefresh()
        {
            AfterRefresh?.Invoke(this);
        }
    }

    /// <summary>
    /// The same filtered view, for lists the screens fill themselves; its events name this class.
    /// </summary>
    public class AsyncFilterCollection2<T> : AsyncFilterCollection<T>
    {
        public AsyncFilterCollection2(ObservableCollection<T> source, Func<T, bool> filter, Comparison<T> sort = null)
            : base(source, filter, sort)
        {
        }

        public new event Action<AsyncFilterCollection2<T>> BeforeRefresh;
        public new event Action<AsyncFilterCollection2<T>> AfterRefresh;

        protected override void OnBeforeRefresh()
        {
            BeforeRefresh?.Invoke(this);
        }

        protected override void OnAfterRefresh()
        {
            AfterRefresh?.Invoke(this);
        }
    }
}
