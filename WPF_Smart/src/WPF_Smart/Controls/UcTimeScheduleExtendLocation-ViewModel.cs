/*
 * Backs a window that extends, at one location, the spans that assets have there up to a chosen
 * date. Setting Location or ReferenceDate rebuilds Assets from every asset whose span at the
 * reference date belongs to that location; each row starts selected and carries that span's end.
 * Each row's use flag feeds NumSelected through UseUpdated. TryGetLocks locks every asset that
 * ExtendAsSelected will resize, and ExtendAsSelected then stretches those spans to ExtendTo and
 * releases all locks. Selected rows whose extension would collide with another span are gathered
 * in Conflicts, and ExportOrders turns them into a single order.
 */
using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using WWS.Common;
using System.Windows.Input;


namespace WPF_Smart.Controls
{
    public class TimeLineExtendLocationWindowViewmodel : PropertyNotifyBase
    {
        private int _NumSelected = 0;

        ObservableCollection<CheckAsset> _Assets = new ObservableCollection<CheckAsset>();
        Location _Location;
        DateTime _ReferenceDate = DateTime.Now.Date;
        /// <summary>
        /// Defaults to the end of the work week falling seven days from now; .Value assumes that
        /// Workdays returns a date.
        /// </summary>
        DateTime _ExtendTo = Workdays.global.GetEndOfWorkOfWeek(DateTime.Now.AddDays(7)).Value;


        ObservableCollection<Asset> _Conflicts = new ObservableCollection<Asset>();

        ICommand _ExtendSpansCommand;
        ICommand _ExportOrdersCommand;
        

        public TimeLineExtendLocationWindowViewmodel()
        {
        }

        public ObservableCollection<CheckAsset> Assets
        {
            get { return _Assets; }
        }

        /// <summary>
        /// Example: with ReferenceDate on a Monday, an asset whose span covering that Monday is at
        /// the selected location and ends on Wednesday gets a row with until set to Wednesday.
        /// </summary>
        void UpdateAssets()
        {
            Assets.Clear();
            if (Location != null)
            {
                long lid = Location.LocationID;
                foreach(Asset asset in Model.Instance.AssetList)
                { 
                    if (asset.SpanList != null)
                    {
                        var overhit = asset.SpanList.getHit(ReferenceDate);
                        if (overhit != null)
                        {
                            long? nlid = overhit.LocationID;
                            if (nlid != null && nlid == lid)
                            {
                                // Setting use here calls UseUpdated before the row is in Assets;
                                // the UseUpdated after the loop sets the final count.
                                Assets.Add(new CheckAsset()
                                {
                                    model = this,
                                    asset = asset,
                                    use = true,
                                    until = overhit.until
                                });
                            }
                        }
                    }
                }
            }
            UseUpdated();
            NotifyPropertyChanged("Assets");
        }

        /// <summary>
        /// Locks exactly the assets ExtendAsSelected will resize, using the same tests: the row is
        /// selected, its span ends before ExtendTo, the gap has no collision and a span exists at
        /// the reference date. If any lock fails, every lock taken so far is released and false is
        /// returned, so no partial set stays held.
        /// </summary>
        public bool TryGetLocks()
        {
            DateTime reference = ReferenceDate;
            bool ok = true;

            foreach (CheckAsset ca in Assets)
            {
                if (ca.use && ca.until < ExtendTo)
                {
                    if (!ca.asset.SpanList.hasAnyCollision(ca.until, ExtendTo))
                    {
                        if (ca.asset.SpanList.getHit(reference) != null)
                        {
                            if (!TimeLineControl.GetLock(ca.asset))
                            {
                                ok = false;
                                break;
                            }
                        }
                    }
                }
            }
            if (!ok)
            {
                TimeLineControl.ReleaseAll();
                return false;
            }
            else return true;
        }

        /// <summary>
        /// Unselected rows are counted nowhere. A selected row that already ends at or after
        /// ExtendTo is ignored, and a collision or a missing span at the reference date counts as a
        /// conflict. Example: until on Wednesday and ExtendTo on Friday resize the span right by
        /// 2.0 days. All locks are released at the end, whatever the outcome.
        /// </summary>
        internal void ExtendAsSelected(out int numsuccess, out int numconflict, out int numignored)
        {
            numsuccess = 0;
            numconflict = 0;
            numignored = 0;

            DateTime reference = ReferenceDate;
            foreach (CheckAsset ca in Assets)
            {
                if (ca.use)
                {
                    if (ca.until < ExtendTo)
                    {
                        if (!ca.asset.SpanList.hasAnyCollision(ca.until, ExtendTo))
                        {
                            var span = ca.asset.SpanList.getHit(reference);
                            if (span != null)
                            {
                                span.ResizeRight((ExtendTo - ca.until).TotalDays);

                                Model.Instance.UpdateAsset(ca.asset);
                                numsuccess++;
                            }
                            else numconflict++;
                        }
                        else numconflict++;
                    }
                    else numignored++;
                }
            }
            TimeLineControl.ReleaseAll();
        }

        public int NumSelected
        {
            get { return this._NumSelected; }
            set
            {
                if (this._NumSelected != value)
                {
                    this._NumSelected = value;
                    NotifyPropertyChanged("NumSelected");
                }
            }
        }

        public DateTime ReferenceDate 
        {
            get { return _ReferenceDate; }
            set 
            {
                if (value != _ReferenceDate)
                {
                    _ReferenceDate = value;
                    NotifyPropertyChanged("ReferenceDate");
                    // Keeps ExtendTo from lying before the new reference date by moving it to the
                    // end of the work week seven days later.
                    if (ExtendTo < ReferenceDate)
                    {
                        ExtendTo = Workdays.global.GetEndOfWorkOfWeek(value.AddDays(7)).Value;
                    }
                    // Both lists depend on the reference date; the rows are rebuilt first because
                    // Conflicts is computed from them.
                    UpdateAssets();
                    UpdateConflicts();
                }
            }
        }

        public DateTime ExtendTo
        {
            get { return _ExtendTo; }
            set
            {
                if (value != _ExtendTo)
                {
                    _ExtendTo = value;
                    NotifyPropertyChanged("ExtendTo");
                    // Lets WPF re-evaluate CanExtendSpans, which compares ExtendTo with
                    // ReferenceDate. Conflicts is not rebuilt here; UpdateConflicts does that.
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        /// <summary>
        /// Called by each CheckAsset whenever its use flag is set, and once after UpdateAssets has
        /// filled the list.
        /// </summary>
        internal void UseUpdated()
        {
            int ct = 0;
            foreach (CheckAsset ca in Assets)
            {
                if(ca.use)ct++;
            }
            NumSelected = ct;
        }

        public Location Location
        {
            get { return _Location; }
            set
            {
                if (_Location != value)
                {
                    _Location = value;
                    NotifyPropertyChanged("Location");
                    // Only the rows are rebuilt here; Conflicts is rebuilt by the ReferenceDate
                    // setter or by a call to UpdateConflicts.
                    UpdateAssets();
                }
            }
        }

        public ObservableCollection<Asset> Conflicts 
        { 
            get { return _Conflicts; } 
            set { _Conflicts = value; }
        }

        internal void UpdateConflicts()
        {
            Conflicts.Clear();
            // An ExtendTo before this cutoff leaves Conflicts empty.
            if (ExtendTo < new DateTime(1970, 1, 1)) return;
            foreach (CheckAsset ca in Assets)
            {
                // The reverse of the success test in ExtendAsSelected: selected rows whose gap up
                // to ExtendTo collides with another span.
                if (ca.use && ca.until < ExtendTo)
                {
                    if (ca.asset.SpanList.hasAnyCollision(ca.until, ExtendTo))
                    {
                        Conflicts.Add(ca.asset);
                    }
                }
            }
        }

        private bool CanExtendSpans()
        {
            if (Assets == null) return false;
            if (Assets.Count < 1) return false;
            if (ExtendTo < ReferenceDate) return false;
            return true;
        }

        public void ExtendSpans()
        {
        }

        public ICommand ExtendSpansCommand
        {
            get
            {
                if (_ExtendSpansCommand == null)
                {
                    _ExtendSpansCommand = new RelayCommand(
                        param => ExtendSpans(),
                        param => CanExtendSpans());
                }
                return _ExtendSpansCommand;
            }
        }

        private bool CanExportOrders()
        {
            if (Conflicts == null) return false;
            if (Conflicts.Count < 1) return false;
            return true;
        }

        /// <summary>
        /// Builds one order for the location, ending at ExtendTo, with one item per conflicting row
        /// that covers the gap from its until to ExtendTo; returns the number of items added.
        /// </summary>
        public int ExportOrders()
        {
            int numsuccess = 0;
            Order order = new Order();
            order.Location = Location;
            order.Orderer = Model.Instance.CurrentUser;
            order.EndDateLocal = ExtendTo;

            foreach(CheckAsset ca in Assets)
            {
                if (ca.use && ca.until < ExtendTo)
                {
                    if (ca.asset.SpanList.hasAnyCollision(ca.until, ExtendTo))
                    {
                        OrderItem oi = new OrderItem();
                        oi.EndDateLocal = ExtendTo;
                        oi.StartDateLocal = ca.until;
                        oi.ItemID = ca.asset.AssetID;
                        oi.ItemType = (int)EntityTypes.etAsset;

                        order.OrderItems.Add(oi);
                        numsuccess++;
                    }
                }
            }

            Model.Instance.Client.CreateOrder(order);
            Model.Instance.OrderListChanged();
            return numsuccess;
        }

        public ICommand ExportOrdersCommand
        {
            get
            {
                if (_ExportOrdersCommand == null)
                {
                    _ExportOrdersCommand = new RelayCommand(
                        param => { },
                        param => CanExportOrders());
                }
                return _ExportOrdersCommand;
            }
        }

        public void NotifyPropertyChanged(string propName)
        {
            OnPropertyChanged(propName, false);
        }

    }

    /// <summary>
    /// One row in Assets: an asset, the end of its span at the reference date, and whether that
    /// span takes part in the extension.
    /// </summary>
    public class CheckAsset
    {
        bool _use;
        public TimeLineExtendLocationWindowViewmodel model;
        public bool use
        {
            get { return _use; }
            set 
            { 
                _use = value;
                // Keeps the owner's NumSelected current. In an object initializer, model must be
                // assigned before use, as UpdateAssets does, or the count is not updated.
                if (model != null) model.UseUpdated();
            }
        }

        public DateTime until { get; set; }
        public Asset asset { get; set; }


    }
}
