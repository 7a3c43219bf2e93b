/*
 * Keeps a searchable tree of categories and assets as an observable collection for a WPF view, and
 * rebuilds it whenever the search text, the location filter or the tracker-type filter changes.
 * SearchChanged cancels the running BackgroundWorker, clears the shared queue and the displayed
 * tree, and starts a new worker. That worker walks Model.Instance.CategoryTree and queues copies
 * of the matching nodes. A 50 ms DispatcherTimer moves up to ten queued nodes per tick into the
 * collection. The queue and the threadstate list are the only state shared between worker and
 * timer, each guarded by its own lock. When the worker has finished and the queue is empty, the
 * timer stops, restores expanded categories if needed and raises SearchFinished.
 */
using ElneRel.SmartDispo.DBAccess;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Collections;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart
{
    public class AssetSelectionViewModel : ObservableCollection<object>, INotifyPropertyChanged
    {
        /// <summary>
        /// Copied nodes produced by the worker thread and consumed by TimerTickIntern; every access
        /// happens under lock(tmplist).
        /// </summary>
        private readonly Queue<Object> tmplist = new Queue<Object>();

        /// <summary>
        /// Holds two entries while a worker runs: slot 0 is 0 for a changed search or -1 for a
        /// forced refresh, and the value 1 marks an unfinished worker. RefreshSearch removes the 1
        /// when it completes uncancelled, leaving one entry that tells the timer it may stop.
        /// </summary>
        private List<int> threadstate = new List<int>();
        /// <summary>
        /// Starts as a string no typed search is expected to equal, so the first SearchChanged call
        /// counts as a change.
        /// </summary>
        private string lastSearch = "\n\n\n";
        /// <summary>
        /// Set when a search starts and cleared by the tick that finishes it; WaitForSearchComplete
        /// polls it.
        /// </summary>
        private bool stillsearching;
        private DispatcherTimer timer;
        /// <summary>
        /// These three global fields hold the parameters of the current search and are read by the
        /// worker thread through RefreshSearch and AddNode.
        /// </summary>
        private string globalsearchstring = "";
        private Location globalsearchlocation;
        private TrackerType globaltrackertype;

        private Nullable<long> lastLocationID;
        private TrackerType lastTrackerType;

        private BackgroundWorker worker;
        /// <summary>
        /// Each worker thread sees its own value here, so the cancellation checks written as
        /// (currentWorker ?? worker) test the worker that is actually running, not a newer one that
        /// SearchChanged has stored in the worker field. On other threads it is null and the field
        /// is used instead.
        /// </summary>
        [ThreadStatic]
        private static BackgroundWorker currentWorker;

        private object _selectedNode;

        private Location _SelectedFilter = null;
        private TrackerType _SelectedTrackerFilter = null;

        private bool _ShowSearchTree = true;

        /// <summary>
        /// The initial empty search fills the collection with the root level once data is loaded.
        /// </summary>
        public AssetSelectionViewModel() {
            Model.Instance.PropertyChanged += Instance_PropertyChanged;
            SearchChanged("");
        }

        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CategoryTree")
            {
                CategoryChanged();
            }
        }

        private void CategoryChanged()
        {
            // Queues the re-run on the dispatcher of the thread that raised the event, with always
            // set to true, so that an unchanged search is redone and its expanded categories are
            // restored.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action<string, bool> (SearchChanged), globalsearchstring, true);
        }

        public bool ShowSearchTree
        {
            get { return _ShowSearchTree; }
            set
            {
                if (value != _ShowSearchTree)
                {
                    _ShowSearchTree = value;
                    NotifyPropertyChanged("ShowSearchTree");
                }
            }
        }

        private bool _ShowJumpToMap = true;
        public bool ShowJumpToMap
        {
            get { return _ShowJumpToMap; }
            set
            {
                if (value != _ShowJumpToMap)
                {
                    _ShowJumpToMap = value;
                    NotifyPropertyChanged("ShowJumpToMap");
                }
            }
        }

        /// <summary>
        /// Builds the text that search terms are matched against. An asset with ErpID 7 and Name
        /// Pump starts as "7 : Pump". AttachedSerial is appended with no separator, and missing
        /// parts leave empty fields between the commas. Dates use a 12-hour hour (hh).
        /// </summary>
        private static string GetName(Object obj)
        {
            if(obj==null)
            {
                return "";
            }
            var cat = obj as Category;
            if (cat != null)
            {
                return cat.Name;
            }
            var asset= obj as Asset;
            if (asset!=null)
            {
                var result= asset.Name;
                if (asset.ErpID != null)
                {
                    result = asset.ErpID + " : " + result;
                }
                if (asset.AssetType != null)
                {
                    result = result + ", " + asset.AssetType.combinedName;
                }
                result+=asset.AttachedSerial;
                result = result + ", " + asset.Amount;
                result = result + ", " + asset.ParentCategory?.CategoryPath;
                result = result + ", " + asset.AssetType?.AttributeGroup?.Name;
                result = result + ", " + asset.Location?.Name;
                result = result + ", " + asset.Location?.CostCenter;
                result = result + ", " + asset.CreatedAtLocal.ToString("dd.MM.yyyy hh:mm");
                result = result + ", " + asset.CreatedByUser?.LegalName;
                result = result + ", " + asset.ModifiedAtLocal.ToString("dd.MM.yyyy hh:mm");
                result = result + ", " + asset.ModifiedByUser?.LegalName;
                return result;
            }
            return "";
        }

        /// <summary>
        /// Categories are always queued. An asset is dropped if it is deleted, if a location filter
        /// is set and its location differs or is missing, or if a tracker filter is set and none of
        /// its trackers has that type. Copies are queued instead of the model objects, because
        /// DestroyTree later unlinks the displayed objects.
        /// </summary>
        private void AddNode(Object node)
        {
            if (node==null)
            {
                return;
            }
            var cat = node as Category;
            if (cat!=null)
            {
                
                node = new Category(cat);
            }
            else
            {
                var asset = node as Asset;
                if (asset.Status == (long)AssetState.DELETED)
                {
                    return;
                }

                if (globalsearchlocation != null)
                {
                    if (asset.Location == null)
                    {
                        return;
                    }
                    if (asset.Location.LocationID != globalsearchlocation.LocationID)
                    {
                        return;
                    }
                }
                if (globaltrackertype != null)
                {
                    if (asset.AssignedTrackers == null)
                    {
                        return;
                    }
                    bool found = false;
                    foreach (var tracker in asset.AssignedTrackers)
                    {
                        var check = tracker.TrackerType;
                        // A tracker with no TrackerType or no Type counts as no match.
                        if (check?.Type?.Equals(globaltrackertype.Type) == true)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        return;
                    }
                }

                node = new Asset(asset);
            }
            // The cancellation check sits under the same lock that SearchChanged uses to clear the
            // queue. SearchChanged calls CancelAsync before clearing, so a cancelled worker cannot
            // enqueue anything after the clear.
            lock (tmplist)
            {
                if ((currentWorker ?? worker).CancellationPending)
                {
                    return;
                }
                tmplist.Enqueue(node);
            }
        }

        /// <summary>
        /// Unfiltered mode: queues only the top-level categories and assets, and queues nothing
        /// until the model reports that its data is loaded.
        /// </summary>
        private void AddRoots()
        {
            if (!Model.Instance.DataLoaded)
            {
                return;
            }
            foreach(var c in Model.Instance.CategoryTree.Children)
            {
                AddNode(c);
            }
            foreach (var a in Model.Instance.CategoryTree.Assets)
            {
                AddNode(a);
            }
        }

        /// <summary>
        /// Depth-first: sub-branches first, then this branch's assets. Only assets are queued, so a
        /// search produces a flat list of hits. It returns as soon as its worker is cancelled.
        /// </summary>
        private void addAssetHits(string search, Category branch)
        {
            foreach (Category cat in branch.Children)
            {
                addAssetHits(search, cat);
                if ((currentWorker ?? worker).CancellationPending)
                {
                    return;
                }
            }
            foreach (Asset a in branch.Assets)
            {
                if (search == "" || Common.SearchCompare(search, GetName(a)))
                {
                    AddNode(a);
                }
                if ((currentWorker ?? worker).CancellationPending)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The search is lower-cased here, and GetName's text is compared through
        /// Common.SearchCompare. An empty search queues every asset that passes AddNode's filters.
        /// </summary>
        private void addAssetHits(string search)
        {
            search=search.ToLower();
            foreach (Category cat in Model.Instance.CategoryTree.Children)
            {
                addAssetHits(search, cat);
            }
            foreach (Asset a in Model.Instance.CategoryTree.Assets)
            {
                if (String.IsNullOrEmpty(search) || Common.SearchCompare(search, GetName(a)))
                {
                    AddNode(a);
                }
            }
        }

        /// <summary>
        /// Re-runs the current search even though nothing changed, which keeps the expanded state
        /// of categories.
        /// </summary>
        public void updateSearch()
        {
            SearchChanged(globalsearchstring, true);
        }

        /// <summary>
        /// Records the IDs of expanded categories, descending only into branches that are
        /// themselves expanded.
        /// </summary>
        private void AddOpenCats(List<object> parent)
        {
            foreach (var a in parent)
            {
                var cat = a as Category;
                if (cat!=null)
                {
                    if (cat.IsExpandedLocal)
                    {
                        if (!CatOpenHash.ContainsKey(cat.CategoryID))
                        {
                            CatOpenHash.Add(cat.CategoryID, true);
                        }
                        AddOpenCats(cat.Children.Cast<object>().ToList());
                    }
                }
            }
        }

        /// <summary>
        /// Snapshot of the displayed tree, taken before DestroyTree discards it.
        /// </summary>
        private void SaveOpenCats()
        {
            CatOpenHash.Clear();
            AddOpenCats(this.ToList());
        }

        private void ReopenCats(List<object> parent)
        {
            foreach (var a in parent)
            {
                var cat = a as Category;
                if (cat != null)
                {
                    // A match requires the entry's value to be true, which is the only value
                    // AddOpenCats stores.
                    if (CatOpenHash.Contains(new KeyValuePair<long,bool>(cat.CategoryID,true)))
                    {
                        cat.IsExpandedLocal = true;
                        ReopenCats(cat.Children.Cast<object>().ToList());
                    }
                }
            }
        }

        private void ReopenCats()
        {
            ReopenCats(this.ToList());
        }

        /// <summary>
        /// Runs on the worker thread. It switches to flat hit mode when the text has at least two
        /// characters or a filter is set; a single character such as "a" with no filter shows the
        /// root level. ShowSearchTree therefore raises PropertyChanged on the worker thread.
        /// </summary>
        public void RefreshSearch(string searchstring, Location loc, TrackerType tr)
        {
            if (searchstring.Length > 1 || loc != null || tr!=null)
            {
                ShowSearchTree = false;
                addAssetHits(searchstring);
                if ((currentWorker ?? worker).CancellationPending)
                {
                    return;
                }
            }
            else
            {
                ShowSearchTree = true;
                AddRoots();
            }
            // Removing the value 1 takes out slot 1, because slot 0 holds 0 or -1. This lets the
            // timer see a finished worker. A cancelled worker leaves threadstate alone, since the
            // new search has already reset it.
            lock (threadstate)
            {
                if (!(currentWorker ?? worker).CancellationPending)
                {
                    threadstate.Remove(1);
                }
            }
            return;
        }

        /// <summary>
        /// Example: the constructor's SearchChanged("") compares "" with the initial lastSearch,
        /// sees a change and sets threadstate to [0,1]. It skips SaveOpenCats. The last fields then
        /// receive the parameters of the search being replaced, and the global fields receive the
        /// new ones.
        /// </summary>
        public void SearchChanged(string searchstring, bool always = false)
        {
            searchstring = searchstring.ToLower();
            bool changed = lastSearch != searchstring || lastLocationID!=SelectedFilter?.LocationID || lastTrackerType!=SelectedTrackerFilter;
            if (changed || always) //only act when the search string changes...
            {
                if (timer == null)
                {
                    timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromMilliseconds(50);
                    timer.Tick += OnTimerTick;
                }
                // The timer is paused while the shared state is reset and is restarted once the
                // new worker is created.
                timer.Stop();

                if (worker != null)
                {
                    worker.CancelAsync();
                }
                lock (tmplist)
                {
                    tmplist.Clear();
                }
                lock (threadstate)
                {
                    threadstate.Clear();
                    threadstate.Add(changed?0:-1);
                    threadstate.Add(1);
                }
                // Only a forced refresh keeps the expanded state; a changed search starts with
                // everything collapsed.
                if (!changed)
                {
                    SaveOpenCats();
                }
                lastSearch = globalsearchstring;
                lastTrackerType = globaltrackertype;
                lastLocationID = globalsearchlocation?.LocationID;
                globalsearchstring = searchstring;
                globalsearchlocation = SelectedFilter;
                globaltrackertype = SelectedTrackerFilter;
                DestroyTree();
                
                stillsearching = true;
                timer.Start();
                // A fresh worker is created for each search; the cancelled one keeps running until
                // it next checks CancellationPending.
                worker = new BackgroundWorker();
                worker.DoWork += Worker_DoWork;
                worker.WorkerSupportsCancellation = true;
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Breaks the parent and child links of the displayed copies, empties the collection and
        /// forces a garbage collection.
        /// </summary>
        private void DestroyTree()
        {
            foreach(var o in this)
            {
                var cat = o as Category;
                if (cat!=null)
                {
                    DestroyBranch(cat);
                }
                else
                {
                    var ass = o as Asset;
                    if (ass != null)
                    { ass.ParentCategory = null; }
                }
            }
            this.Clear();
            System.GC.Collect();
        }

        private void DestroyBranch(Category branch)
        {
            foreach (Category cat in branch.Children)
            {
                DestroyBranch(cat);
            }
            branch.Children.Clear();
            foreach (Asset a in branch.Assets)
            {
                a.ParentCategory = null;
            }
            branch.Assets.Clear();
            branch.ParentCategory = null;
        }

        /// <summary>
        /// The thread-static worker must be set before the search and reset afterwards, because
        /// BackgroundWorker threads come from the thread pool and are reused.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            currentWorker = (BackgroundWorker)sender;
            RefreshSearch(globalsearchstring, globalsearchlocation, globaltrackertype);
            currentWorker = null;
        }
        private void Worker_RunWorkerCompleted(object sender, DoWorkEventArgs e)
        {
            worker = null;
        }
        private void OnTimerTick(Object sender, EventArgs e)
        {
            TimerTickIntern();
        }

        /// <summary>
        /// Lock order is tmplist then threadstate, and this is the only place both are held at
        /// once. With 25 hits and a finished worker, the ticks add 10, 10 and 5, and the fourth
        /// tick stops the timer. WaitForSearchComplete also calls this, in which case Add runs on
        /// the caller's thread.
        /// </summary>
        private void TimerTickIntern()
        {
            var stop = false;
            var reopen = false;
            lock (tmplist)
            {
                int numToAdd = tmplist.Count();
                if (numToAdd > 10)
                {
                    numToAdd = 10;
                }
                lock (threadstate)
                {
                    if (threadstate.Count() <= 1 && numToAdd == 0)
                    {
                        timer.Stop();
                        stop = true;
                        if (threadstate.Count() == 1)
                        {
                            // Only a forced refresh (-1 in slot 0) restores the categories saved
                            // by SaveOpenCats.
                            reopen = threadstate[0] != 0;
                        }
                        threadstate.Clear();
                    }
                }
                for (int i = 0; i < numToAdd; i++)
                {
                    var o = tmplist.Dequeue();
                    if (o != null)
                    {
                        Add(o);
                    }
                }
            }
            if (stop)
            {
                if (reopen)
                {
                    ReopenCats();
                }
                if (stillsearching)
                {
                    stillsearching = false;
                    NotifyPropertyChanged("SearchFinished");
                    // Signals that an asset selection made during the search may not be in the new
                    // result.
                    if (_selectedNode != null && _selectedNode is Asset)
                    {
                        NotifyPropertyChanged("SelectionNeedsCleaning");
                    }
                }
            }

        }

        /*SelectedAsset is handed out from the search-TreeView.
        IMPORTANT: don't make decisions based on this. The search is allways there and running in the background until you change it.
        Only search for selection results if there are none otherwise and the current node is an Asset!*/
        public object selectedNode
        {
            get { return _selectedNode; }
            // Every real change raises both selectedNode and selectedAsset.
            set
            {
                if (Equals(_selectedNode, value))
                    return;
                if (value == null)
                {
                    value = null;
                }
                if (Equals(_selectedNode, value))
                {
                    return;
                }
                // isSelectedAnAsset is raised only when the selection switches between asset
                // and non-asset.
                bool wasAsset = _selectedNode is Asset;
                _selectedNode = value;
                NotifyPropertyChanged("selectedNode");
                NotifyPropertyChanged("selectedAsset");
                bool isAsset= _selectedNode is Asset;
                if (wasAsset != isAsset)
                {
                    NotifyPropertyChanged("isSelectedAnAsset");
                }
            }
        }
        /*Blocks and waits until the search is done
        WARNING: don't call from UI, only ever from another Thread!
        May return useless data if called from own Thread on searches requested from own thread
        */
        public void WaitForSearchComplete()
        {
            // Polls every 5 ms and drains the queue itself, so a search can finish without the
            // dispatcher timer running.
            while (stillsearching)
            {
                Thread.Sleep(5);
                TimerTickIntern();
            }
        }

        public Location SelectedFilter
        {
            get { return _SelectedFilter; }
            // Each assignment raises SelectedFilter and re-runs the search with always set, even
            // if the same location is assigned again.
            set { _SelectedFilter = value; NotifyPropertyChanged("SelectedFilter");updateSearch(); }
        }

        public TrackerType SelectedTrackerFilter
        {
            get { return _SelectedTrackerFilter; }
            set { _SelectedTrackerFilter = value; NotifyPropertyChanged("SelectedTrackerFilter");updateSearch(); }
        }

        /// <summary>
        /// returns the selected asset to the UI, if there is any (just processes the SelectedNode result otherwise).
        /// </summary>
        public Asset selectedAsset
        {
            // A selected category gives an empty new Asset rather than null; no selection returns
            // null.
            get
            {
                if (_selectedNode is Category)
                    return new Asset();
                var asset = (Asset)_selectedNode;
                return asset;
            }
        }

        /// <summary>
        /// FALSE if its a category! Or if the search is still returning no value.
        /// </summary>
        public bool isSelectedAnAsset
        {
            get
            {
                return _selectedNode is Asset;
            }
        }

        public ObservableCollection<Location> LocationList
        {
            get
            {
                return Model.Instance.LocationList;
            }
        }

        /// <summary>
        /// Because the class lists INotifyPropertyChanged again, this public event is the one the
        /// interface exposes to bindings.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event synchronously on the calling thread.
        /// </summary>
        public void NotifyPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        private Dictionary<long, bool> _CatOpenHash = new Dictionary<long, bool>();
        /// <summary>
        /// IDs of the categories that were expanded at the last SaveOpenCats; every stored value is
        /// true.
        /// </summary>
        public Dictionary<long,bool> CatOpenHash
        {
            get
            {
                return _CatOpenHash;
            }
        }
    }
}
