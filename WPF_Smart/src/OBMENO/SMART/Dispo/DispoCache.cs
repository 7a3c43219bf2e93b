/*
 * Keeps an in-memory copy of employees' location and absence timespans and of crews' location
 * plans, so timeline views can query ranges without a server call for each row. When the data
 * model reports loaded data, light index entries are fetched once, grouped per employee (location
 * entries also per location), and each gets a cache entry whose details are still empty. Range
 * queries return these entries at once and push IDs whose details are empty onto stacks, which a
 * background loader drains in batches and fills in. Server notifications for created, updated,
 * deleted, locked and unlocked entities keep indexes and cache in step and raise the change
 * events. Shutdown unsubscribes, clears queues and indexes, and waits for the loader to stop
 * before it clears the caches.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.Client;
using ElneRel.SmartDispo.DBLogic;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WWS.Common;
using WWS.Trace;

namespace OBMENO.SMART.Dispo
{
    /// <summary>
    /// Single shared cache of location and absence timespans. Light index entries are kept per
    /// employee (and per location for locations), and full details are loaded on demand. The
    /// crews' plans are few and kept whole, by their own IDs.
    /// </summary>
    public class DispoCache : PropertyNotifyBase
    {
        private static DispoCache _instance;
        /// <summary>
        /// Created on first access. The constructor hooks the data model's load and shutdown
        /// events, so reaching this property for the first time is what starts the cache.
        /// </summary>
        public static DispoCache Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DispoCache();
                }

                return _instance;
            }
        }

        #region CacheIsLoaded (read-only)

        private bool _CacheIsLoaded;
        /// <summary>
        /// False while a load is in progress and after shutdown. It turns true only once the
        /// indexes and crew plans are filled and the loader has been started.
        /// </summary>
        public bool CacheIsLoaded
        {
            get { return _CacheIsLoaded; }
            private set
            {
                _CacheIsLoaded = value;
                OnPropertyChanged(nameof(CacheIsLoaded), false);
            }
        }

        #endregion CacheIsLoaded (read-only)

        #region LocationTimespanChanged

        public delegate void LocationTimespanChangedHandler(LocationTimespan ts);

        /// <summary>
        /// The event keeps its handlers in this private delegate through explicit add and remove
        /// accessors, so only the Raise method below invokes them.
        /// </summary>
        private LocationTimespanChangedHandler _locationTimespanChanged;
        public event LocationTimespanChangedHandler LocationTimespanChanged
        {
            add { _locationTimespanChanged += value; }
            remove { _locationTimespanChanged -= value; }
        }

        /// <summary>
        /// Invokes a local copy of the delegate, so a handler removed on another thread between the
        /// null check and the call cannot leave a null to invoke.
        /// </summary>
        private void RaiseLocationTimespanChanged(LocationTimespan ts)
        {
            LocationTimespanChangedHandler temp = _locationTimespanChanged;
            temp?.Invoke(ts);
        }

        #endregion LocationTimespanChanged

        #region AbsenceTimespanChanged

        public delegate void AbsenceTimespanChangedHandler(AbsenceTimespan ts);

        private AbsenceTimespanChangedHandler _absenceTimespanChanged;
        public event AbsenceTimespanChangedHandler AbsenceTimespanChanged
        {
            add { _absenceTimespanChanged += value; }
            remove { _absenceTimespanChanged -= value; }
        }

        /// <summary>
        /// Uses the same local-copy pattern as the location event. Listeners receive the absence
        /// entry that was created, updated or removed.
        /// </summary>
        private void RaiseAbsenceTimespanChanged(AbsenceTimespan ts)
        {
            AbsenceTimespanChangedHandler temp = _absenceTimespanChanged;
            temp?.Invoke(ts);
        }

        #endregion AbsenceTimespanChanged

        /// <summary>
        /// Maps an employee ID to that employee's location index entries. Lists filled at load keep
        /// the order the server returns them in. Create and update re-sort the affected employee's
        /// list by Start, and GetLocationTimespanBefore relies on that order.
        /// </summary>
        private Dictionary<long, List<EmployeeLocationTimespanIndex>> _locationTimespanIndexByEmployee = new Dictionary<long, List<EmployeeLocationTimespanIndex>>();
        /// <summary>
        /// Holds the same index objects as the per-employee lists, grouped by location ID, so field
        /// changes made to an entry show in both maps. Entries without a location are not listed
        /// here, and these lists are never sorted.
        /// </summary>
        private Dictionary<long, List<EmployeeLocationTimespanIndex>> _locationTimespanIndexByLocation = new Dictionary<long, List<EmployeeLocationTimespanIndex>>();
        /// <summary>
        /// Maps a location timespan ID to its entry, which holds the index object plus details that
        /// stay null until they are loaded.
        /// </summary>
        private ConcurrentDictionary<long, LocationTimespan> _locationTimespanCache = new ConcurrentDictionary<long, LocationTimespan>();
        /// <summary>
        /// IDs whose details have been asked for. Range queries push to it and Loader pops from it,
        /// so the most recently queued IDs load first.
        /// </summary>
        private ConcurrentStack<long> loadLocationTimespans = new ConcurrentStack<long>();

        /// <summary>
        /// Absence index entries per employee ID. There is no per-location map for absences.
        /// </summary>
        private Dictionary<long, List<EmployeeAbsenceTimespanIndex>> _absenceTimespanIndex = new Dictionary<long, List<EmployeeAbsenceTimespanIndex>>();
        private ConcurrentDictionary<long, AbsenceTimespan> _absenceTimespanCache = new ConcurrentDictionary<long, AbsenceTimespan>();
        private ConcurrentStack<long> loadAbsenceTimespans = new ConcurrentStack<long>();

        /// <summary>
        /// Crew plans keyed by the crew plan's own ID. They are stored with full details, so
        /// nothing is queued for them.
        /// </summary>
        private ConcurrentDictionary<long, LocationTimespan> _crewLocationTimespanCache = new ConcurrentDictionary<long, LocationTimespan>();

        /// <summary>
        /// Starts true so that a shutdown before any loader has run does not wait. Loader clears it
        /// on entry and sets it again on exit.
        /// </summary>
        private bool LoaderTerminated = true;

        private DispoCache()
        {
            DataModel.Instance.OnDataLoaded += Instance_OnDataLoaded;
            DataModel.Instance.OnShutdown += Instance_OnShutdown;

            // When the data model has already loaded, its event will not fire again for this
            // instance, so the load handler is run at once.
            if (DataModel.Instance.DataLoaded)
            {
                Instance_OnDataLoaded();
            }
        }

        /// <summary>
        /// The call has to go through Instance, which creates the cache and hooks its events. The
        /// method itself only writes a trace line.
        /// </summary>
        public void Init()
        {
            Trace.WriteLine("Init DispoCache");
        }

        /// <summary>
        /// Set by shutdown to end the loop in Loader, and cleared before every loader start.
        /// </summary>
        private bool terminateLoader;
        /// <summary>
        /// Serves as both the largest number of IDs fetched per request and the pause in
        /// milliseconds after a pass that had work.
        /// </summary>
        private const int LoadCount = 100;
        /// <summary>
        /// Runs on its own long-running task until terminateLoader is set. Each pass takes up to
        /// 100 location IDs and up to 100 absence IDs, fetches their details in one request per
        /// kind, and attaches the results to cache entries that still exist.
        /// </summary>
        private void Loader()
        {
            LoaderTerminated = false;

            // The buffer is reused for both kinds and on every pass. After each pop only its first
            // r slots are valid.
            long[] ids = new long[LoadCount];

            int r = 0;
            bool isLoaded = false;
            while (!terminateLoader)
            {
                isLoaded = false;
                try
                {
                if (loadLocationTimespans.Count > 0)
                {
                    isLoaded = true;
                    Metrics.SetMetric("DispoCache_Loader_Location", loadLocationTimespans.Count);
                    // TryPopRange returns how many IDs it took, between 0 and 100, and GetRange
                    // keeps only those. With 250 IDs waiting, three passes fetch 100, 100 and 50.
                    r = loadLocationTimespans.TryPopRange(ids, 0, LoadCount);
                    List<EmployeeLocationTimespan> ts = DataModel.Instance.Client.GetEmployeeLocationTimespans(ids.ToList().GetRange(0, r));
                    if (ts != null)
                    {
                        foreach (EmployeeLocationTimespan t in ts)
                        {
                            // The entry may have been deleted by a notification after its ID was
                            // queued. Details for such IDs are dropped.
                            if (_locationTimespanCache.ContainsKey(t.EmployeeLocationTimespanID))
                            {
                                _locationTimespanCache[t.EmployeeLocationTimespanID].Timespan = t;
                            }
                        }
                    }
                }

                if (loadAbsenceTimespans.Count > 0)
                {
                    isLoaded = true;
                    Metrics.SetMetric("DispoCache_Loader_Absence", loadAbsenceTimespans.Count);
                    r = loadAbsenceTimespans.TryPopRange(ids, 0, LoadCount);
                    List<EmployeeAbsenceTimespan> ts = DataModel.Instance.Client.GetEmployeeAbsenceTimespans(ids.ToList().GetRange(0, r));
                    if (ts != null)
                    {
                        foreach (EmployeeAbsenceTimespan t in ts)
                        {
                            if (_absenceTimespanCache.ContainsKey(t.EmployeeAbsenceTimespanID))
                            {
                                _absenceTimespanCache[t.EmployeeAbsenceTimespanID].Timespan = t;
                            }
                        }
                    }
                }

                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                }

                // Pauses 100 ms after a pass that fetched something and 10 ms when both stacks
                // were empty.
                Thread.Sleep(isLoaded ? LoadCount : 10);
            }

            // Lets Instance_OnShutdown, which waits on this flag, go on to clear the caches.
            LoaderTerminated = true;
        }

        /// <summary>
        /// Returns cached entries for the employee that overlap the range, whether or not their
        /// details have arrived. Entries without details are queued, so the loader can fill them in
        /// later.
        /// </summary>
        public List<OBMENO.Controls.TimelineControls.IDataItem> GetLocationTimespans(long empID, DateTime start, DateTime end)
        {
            List<OBMENO.Controls.TimelineControls.IDataItem> tss = new List<OBMENO.Controls.TimelineControls.IDataItem>();
            if (_locationTimespanIndexByEmployee.ContainsKey(empID))
            {
                foreach (EmployeeLocationTimespanIndex t in _locationTimespanIndexByEmployee[empID])
                {
                    // Overlap uses strict comparisons, so ranges that only touch do not count. For
                    // a query from 08:00 to 12:00, a span from 12:00 to 14:00 is left out, and
                    // spans from 08:00 to 12:00, from 10:00 to 14:00 and from 10:00 without end
                    // are included.
                    if (t.Start < end && (!t.End.HasValue || t.End > start))
                    {
                        LocationTimespan ts = null;
                        // An index entry without a cache entry is skipped rather than returned.
                        if (_locationTimespanCache.ContainsKey(t.ID))
                        {
                            ts = _locationTimespanCache[t.ID];
                            // The Contains check keeps an ID from being queued twice while it
                            // waits. Once Loader has popped it, a query made before its details
                            // arrive will push it again.
                            if (ts.Timespan == null && !loadLocationTimespans.Contains(t.ID))
                            {
                                loadLocationTimespans.Push(t.ID);
                            }
                            tss.Add(ts);
                        }
                    }
                }
            }


            return tss;
        }

        /// <summary>
        /// The plans of the crew that overlap the range; an open-ended plan runs past end.
        /// </summary>
        public List<OBMENO.Controls.TimelineControls.IDataItem> GetCrewLocationTimespans(long crewID, DateTime start, DateTime end)
        {
            // Scans every cached crew plan, because they are keyed by plan ID and not grouped by
            // crew. The overlap test is the same strict one used for employees.
            return _crewLocationTimespanCache.Values.Where(t => t.TimespanIndex.CrewID == crewID && t.Start < end && (!t.End.HasValue || t.End > start))
                .ToList<OBMENO.Controls.TimelineControls.IDataItem>();
        }

        /// <summary>
        /// Keeps the crew's plan as a bar of the crew's row, in place of an older copy.
        /// </summary>
        private LocationTimespan CacheCrewLocationTimespan(CrewLocationTimespan t)
        {
            // The index entry is built from the plan itself. It lives only in the crew cache and
            // is never added to the employee or location maps.
            EmployeeLocationTimespanIndex i = new EmployeeLocationTimespanIndex() { ID = t.CrewLocationTimespanID, Version = t.Version, Start = t.Start, End = t.End, LocID = t.LocationID, CrewID = t.CrewID };
            // Indexer assignment replaces any entry with the same ID. The new entry is returned so
            // callers can raise the change event with it.
            return _crewLocationTimespanCache[t.CrewLocationTimespanID] = new LocationTimespan(i, t);
        }

        public bool IsLocationInDateRange(long empID, long locID, DateTime start, DateTime end)
        {
            // Uses index entries only, so no details are needed. Entries without a location never
            // match. For example, an entry at location 7 from 08:00 with no end, queried for
            // location 7 from 10:00 to 11:00, gives true.
            if (_locationTimespanIndexByEmployee.ContainsKey(empID) && _locationTimespanIndexByEmployee[empID].Where(a => a.LocID.HasValue ? (a.LocID.Value == locID ? (a.Start < end && (!a.End.HasValue || a.End > start)) : false) : false).Count() > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Works like GetLocationTimespans but starts from the location map. Its list is unsorted,
        /// so results come in insertion order.
        /// </summary>
        public List<OBMENO.Controls.TimelineControls.IDataItem> GetLocationTimespansByLocation(long locID, DateTime start, DateTime end)
        {
            List<OBMENO.Controls.TimelineControls.IDataItem> tss = new List<OBMENO.Controls.TimelineControls.IDataItem>();
            if (_locationTimespanIndexByLocation.ContainsKey(locID))
            {
                foreach (EmployeeLocationTimespanIndex t in _locationTimespanIndexByLocation[locID])
                {
                    if (t.Start < end && (!t.End.HasValue || t.End > start))
                    {
                        LocationTimespan ts = null;
                        if (_locationTimespanCache.ContainsKey(t.ID))
                        {
                            ts = _locationTimespanCache[t.ID];
                            if (ts.Timespan == null && !loadLocationTimespans.Contains(t.ID))
                            {
                                loadLocationTimespans.Push(t.ID);
                            }
                            tss.Add(ts);
                        }
                    }
                }
            }


            return tss;
        }

        /// <summary>
        /// Returns the details of the employee's latest span that ends before dt, or null. Details
        /// are fetched synchronously if they have not loaded yet, so this call can block on the
        /// server.
        /// </summary>
        public EmployeeLocationTimespan GetLocationTimespanBefore(long empID, DateTime dt)
        {
            EmployeeLocationTimespan fts = null;
            if (_locationTimespanIndexByEmployee.ContainsKey(empID))
            {
                EmployeeLocationTimespanIndex nearest = null;
                // Walks the list in order and stops at the first entry that is open-ended or ends
                // at or after dt, because a comparison with a null End is false. With spans 06–08,
                // 09–10 and 11–open, and dt at 10:30, the result is 09–10.
                foreach (EmployeeLocationTimespanIndex t in _locationTimespanIndexByEmployee[empID])
                {
                    if (t.End < dt)
                    {
                        nearest = t;
                    }
                    else
                    {
                        break;
                    }
                }


                if (nearest != null)
                {
                    if (_locationTimespanCache.ContainsKey(nearest.ID))
                    {
                        LocationTimespan ts = _locationTimespanCache[nearest.ID];
                        if (ts.Timespan == null)
                        {
                            // The fetched details are stored on the entry, so later range queries
                            // will not queue this ID.
                            ts.Timespan = DataModel.Instance.Client.GetEmployeeLocationTimespan(nearest.ID, false);
                        }

                        fts = ts.Timespan;
                    }
                }
            }

            return fts;
        }

        /// <summary>
        /// Works like GetLocationTimespans over the absence index. Overlap is strict at both ends,
        /// so an absence ending exactly at start is left out.
        /// </summary>
        public List<OBMENO.Controls.TimelineControls.IDataRange> GetAbsenceTimespans(long empID, DateTime start, DateTime end)
        {
            List<OBMENO.Controls.TimelineControls.IDataRange> tss = new List<OBMENO.Controls.TimelineControls.IDataRange>();
            if (_absenceTimespanIndex.ContainsKey(empID) == true)
            {
                foreach (EmployeeAbsenceTimespanIndex t in _absenceTimespanIndex[empID])
                {
                    if (t.Start < end && t.End > start)
                    {
                        AbsenceTimespan ts = null;
                        if (_absenceTimespanCache.ContainsKey(t.ID))
                        {
                            ts = _absenceTimespanCache[t.ID];
                            if (ts.Timespan == null && !loadAbsenceTimespans.Contains(t.ID))
                            {
                                loadAbsenceTimespans.Push(t.ID);
                            }
                            tss.Add(ts);
                        }
                    }
                }
            }

            return tss;
        }

        /// <summary>
        /// Compares every pair of the employee's location entries with distinct IDs and returns
        /// true at the first pair that overlaps. For example, 08–12 and 11–14 collide, while 08–12
        /// and 12–14 do not. An open end counts as running on indefinitely.
        /// </summary>
        public bool CheckCollisions(long empID)
        {
            if (_locationTimespanIndexByEmployee.ContainsKey(empID) == true)
            {
                List<EmployeeLocationTimespanIndex> sts = _locationTimespanIndexByEmployee[empID];
                foreach (EmployeeLocationTimespanIndex c in sts)
                {
                    foreach (EmployeeLocationTimespanIndex t in sts)
                    {
                        if (c.ID != t.ID)
                        {
                            if ((!t.End.HasValue || c.Start < t.End) && (!c.End.HasValue || c.End > t.Start))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The order matters. Loaded state and the loader flag are set first, and notifications are
        /// unhooked so nothing else changes the maps. Queues and indexes are cleared next. The
        /// caches are cleared only after the loader has exited, since Loader writes into them.
        /// </summary>
        private void Instance_OnShutdown()
        {
            CacheIsLoaded = false;
            terminateLoader = true;

            DataModel.Instance.Client.EntityCreatedNotification -= Client_EntityCreatedNotification;
            DataModel.Instance.Client.EntityUpdatedNotification -= Client_EntityUpdatedNotification;
            DataModel.Instance.Client.EntityDeletedNotification -= Client_EntityDeletedNotification;
            DataModel.Instance.Client.EntityLockedNotification -= Client_EntityLockedNotification;
            DataModel.Instance.Client.EntityUnlockedNotification -= Client_EntityUnlockedNotification;

            loadAbsenceTimespans.Clear();
            loadLocationTimespans.Clear();
            _locationTimespanIndexByEmployee.Clear();
            _locationTimespanIndexByLocation.Clear();
            _absenceTimespanIndex.Clear();

            // Blocks the calling thread in 10 ms steps until Loader reports that it has finished.
            while(LoaderTerminated == false)
            {
                Thread.Sleep(TimeSpan.FromMilliseconds(10));
            }

            _locationTimespanCache.Clear();
            _absenceTimespanCache.Clear();
            _crewLocationTimespanCache.Clear();
        }

        /// <summary>
        /// Rebuilds the whole cache on every data load. Declared async void, it returns to the
        /// event source at the first await and finishes the load later, flagging the end by setting
        /// CacheIsLoaded.
        /// </summary>
        private async void Instance_OnDataLoaded()
        {
            CacheIsLoaded = false;

            loadAbsenceTimespans.Clear();
            loadLocationTimespans.Clear();
            _locationTimespanIndexByEmployee.Clear();
            _locationTimespanIndexByLocation.Clear();
            _locationTimespanCache.Clear();
            _absenceTimespanCache.Clear();
            _crewLocationTimespanCache.Clear();

            // The handlers are added on each load, and Instance_OnShutdown removes them again.
            DataModel.Instance.Client.EntityCreatedNotification += Client_EntityCreatedNotification;
            DataModel.Instance.Client.EntityUpdatedNotification += Client_EntityUpdatedNotification;
            DataModel.Instance.Client.EntityDeletedNotification += Client_EntityDeletedNotification;
            DataModel.Instance.Client.EntityLockedNotification += Client_EntityLockedNotification;
            DataModel.Instance.Client.EntityUnlockedNotification += Client_EntityUnlockedNotification;

            // A null reply is treated as no locks at all.
            List<EntityLock> locks = await DataModel.Instance.Client.GetLockedEntitiesAsync();
            if (locks == null)
            {
                locks = new List<EntityLock>();
            }

            // Goes back the configured number of days from now, 365 if none is set; with a setting
            // of 30, both index requests get the date 30 days ago.
            DateTime startDate = DateTime.Now.Subtract(TimeSpan.FromDays(DataModel.Instance.GetConfigurationAsInteger("EMPLOYEEPLANNING_MAXIMUMDAYSINPAST", 365)));

            List<EmployeeLocationTimespanIndex> lti = await DataModel.Instance.Client.GetEmployeeLocationTimespanIndexAsync(startDate);
            if (lti != null)
            {
                // Each entry goes into its employee's list, into its location's list when it has a
                // location, and into the cache with null details.
                foreach (EmployeeLocationTimespanIndex t in lti)
                {
                    if (_locationTimespanIndexByEmployee.ContainsKey(t.EmpID) == false)
                    {
                        _locationTimespanIndexByEmployee[t.EmpID] = new List<EmployeeLocationTimespanIndex>();
                    }

                    _locationTimespanIndexByEmployee[t.EmpID].Add(t);


                    if (t.LocID.HasValue)
                    {
                        if (_locationTimespanIndexByLocation.ContainsKey(t.LocID.Value) == false)
                        {
                            _locationTimespanIndexByLocation[t.LocID.Value] = new List<EmployeeLocationTimespanIndex>();
                        }

                        _locationTimespanIndexByLocation[t.LocID.Value].Add(t);
                    }

                    // An entry counts as locked only when a lock on this location timespan is held
                    // by someone else, meaning HasOwnership is false. Locks the client owns leave
                    // it unlocked.
                    bool isLocked = locks.Where(a => a.EntityTypeEnum == EntityTypes.etEmployeeLocationTimespan && a.EntityID == t.ID && a.HasOwnership == false).FirstOrDefault() != null;
                    _locationTimespanCache[t.ID] = new LocationTimespan(t, null, isLocked);
                }
            }

            List<EmployeeAbsenceTimespanIndex> ati = await DataModel.Instance.Client.GetEmployeeAbsenceTimespanIndexAsync(startDate);
            if (ati != null)
            {
                foreach (EmployeeAbsenceTimespanIndex t in ati)
                {
                    if (_absenceTimespanIndex.ContainsKey(t.EmpID) == false)
                    {
                        _absenceTimespanIndex[t.EmpID] = new List<EmployeeAbsenceTimespanIndex>();
                    }

                    _absenceTimespanIndex[t.EmpID].Add(t);
                    _absenceTimespanCache[t.ID] = new AbsenceTimespan(t, null);
                }
            }

            // The crew plans are fetched in full by a synchronous call on the thread pool. Each
            // element is cast to CrewLocationTimespan by the foreach, so the call must return only
            // that type.
            List<EntityBase> cts = await Task.Run(() => DataModel.Instance.Client.GetAll(EntityTypes.etCrewLocationTimespan));
            if (cts != null)
            {
                foreach (CrewLocationTimespan t in cts)
                    CacheCrewLocationTimespan(t);
            }

            // The flag is reset first, so a flag left set by an earlier shutdown does not end the
            // new loader at once.
            terminateLoader = false;
            Task.Factory.StartNew(Loader, TaskCreationOptions.LongRunning);
            CacheIsLoaded = true;
        }

        /// <summary>
        /// Only location timespans carry a lock state. Other entity types are ignored.
        /// </summary>
        private void Client_EntityUnlockedNotification(EntityTypes type, long id, long version)
        {
            if (type == EntityTypes.etEmployeeLocationTimespan)
            {
                if (_locationTimespanCache.ContainsKey(id))
                {
                    _locationTimespanCache[id].IsLocked = false;
                }
            }
        }

        /// <summary>
        /// Asks the server for the lock and marks the entry only when the lock is held by someone
        /// else, the same rule the load applies.
        /// </summary>
        private void Client_EntityLockedNotification(EntityTypes type, long id, long version)
        {
            if (type == EntityTypes.etEmployeeLocationTimespan)
            {
                if (_locationTimespanCache.ContainsKey(id))
                {
                    LocationTimespan ts = _locationTimespanCache[id];
                    EntityLock l = DataModel.Instance.Client.GetLockEntity(new EntityReference(type, id));
                    if (l != null && !l.HasOwnership)
                    {
                        ts.IsLocked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the entry from every map it sits in and raises the change event with the removed
        /// entry. For crew plans only the crew cache is touched.
        /// </summary>
        private void Client_EntityDeletedNotification(EntityTypes type, long id, long version)
        {
            switch (type)
            {
                case EntityTypes.etEmployeeAbsenceTimespan:
                    {
                        if (_absenceTimespanCache.ContainsKey(id))
                        {
                            AbsenceTimespan ts = _absenceTimespanCache[id];
                            if (_absenceTimespanIndex.ContainsKey(ts.TimespanIndex.EmpID))
                            {
                                // The cache entry holds the same index object that was added to
                                // the lists, so it can be removed from them by reference.
                                _absenceTimespanIndex[ts.TimespanIndex.EmpID].Remove(ts.TimespanIndex);
                            }

                            _absenceTimespanCache.TryRemove(id, out _);
                            RaiseAbsenceTimespanChanged(ts);
                        }
                        break;
                    }

                case EntityTypes.etEmployeeLocationTimespan:
                    {
                        if (_locationTimespanCache.ContainsKey(id))
                        {
                            LocationTimespan ts = _locationTimespanCache[id];
                            if (_locationTimespanIndexByEmployee.ContainsKey(ts.TimespanIndex.EmpID))
                            {
                                _locationTimespanIndexByEmployee[ts.TimespanIndex.EmpID].Remove(ts.TimespanIndex);
                            }

                            if (ts.TimespanIndex.LocID.HasValue)
                            {
                                if (_locationTimespanIndexByLocation.ContainsKey(ts.TimespanIndex.LocID.Value))
                                {
                                    _locationTimespanIndexByLocation[ts.TimespanIndex.LocID.Value].Remove(ts.TimespanIndex);
                                }
                            }

                            _locationTimespanCache.TryRemove(id, out _);
                            RaiseLocationTimespanChanged(ts);
                        }
                        break;
                    }

                case EntityTypes.etCrewLocationTimespan:
                    {
                        if (_crewLocationTimespanCache.TryRemove(id, out LocationTimespan ts))
                            RaiseLocationTimespanChanged(ts);
                        break;
                    }
            }
        }

        /// <summary>
        /// Fetches the changed entity's details and applies them in place. Declared async void, its
        /// changes land after the awaited fetch, not when the notification returns.
        /// </summary>
        private async void Client_EntityUpdatedNotification(EntityTypes type, long id, long version)
        {
            switch (type)
            {
                case EntityTypes.etEmployeeAbsenceTimespan:
                    {
                        EmployeeAbsenceTimespan ts = await DataModel.Instance.Client.GetEmployeeAbsenceTimespanAsync(id);
                        if (_absenceTimespanCache.ContainsKey(id))
                        {
                            AbsenceTimespan t = _absenceTimespanCache[id];
                            t.Timespan = ts;
                            // When the employee changed, the index object moves from the old
                            // employee's list to the new one before its fields are overwritten.
                            if (ts.EmployeeID != t.TimespanIndex.EmpID)
                            {
                                if (_absenceTimespanIndex.ContainsKey(t.TimespanIndex.EmpID))
                                {
                                    _absenceTimespanIndex[t.TimespanIndex.EmpID].Remove(t.TimespanIndex);
                                }
                                if (_absenceTimespanIndex.ContainsKey(ts.EmployeeID) == false)
                                {
                                    _absenceTimespanIndex[ts.EmployeeID] = new List<EmployeeAbsenceTimespanIndex>();
                                }
                                _absenceTimespanIndex[ts.EmployeeID].Add(t.TimespanIndex);
                            }
                            // Fields are overwritten on the shared index object, so every list
                            // that holds it sees the new values.
                            t.TimespanIndex.Start = ts.Start;
                            t.TimespanIndex.End = ts.End;
                            t.TimespanIndex.Version = ((EntityBase)ts).Version;
                            t.TimespanIndex.EmpID = ts.EmployeeID;

                            // Re-sorts because Start may have changed. Only the current employee's
                            // list is sorted.
                            _absenceTimespanIndex[ts.EmployeeID].Sort((a, b) => a.Start.CompareTo(b.Start));
                            RaiseAbsenceTimespanChanged(t);
                        }
                        else
                        {
                            Trace.WriteLine("Update AbsenceTimespan error. No local data!");
                            // The break skips the IndexUpdated call, since there is no entry to
                            // notify.
                            break;
                        }

                        _absenceTimespanCache[id].IndexUpdated();
                        break;
                    }

                case EntityTypes.etEmployeeLocationTimespan:
                    {
                        EmployeeLocationTimespan ts = await DataModel.Instance.Client.GetEmployeeLocationTimespanAsync(id, false);
                        if (_locationTimespanCache.ContainsKey(id))
                        {
                            LocationTimespan t = _locationTimespanCache[id];
                            // A move between employees raises the change event here and again at
                            // the end, so listeners can receive up to three events for one update.
                            if (ts.EmployeeID != t.TimespanIndex.EmpID)
                            {
                                if (_locationTimespanIndexByEmployee.ContainsKey(t.TimespanIndex.EmpID))
                                {
                                    _locationTimespanIndexByEmployee[t.TimespanIndex.EmpID].Remove(t.TimespanIndex);
                                }
                                if (_locationTimespanIndexByEmployee.ContainsKey(ts.EmployeeID) == false)
                                {
                                    _locationTimespanIndexByEmployee[ts.EmployeeID] = new List<EmployeeLocationTimespanIndex>();
                                }
                                _locationTimespanIndexByEmployee[ts.EmployeeID].Add(t.TimespanIndex);

                                RaiseLocationTimespanChanged(t);
                            }

                            // Nullable comparison, so two nulls count as equal. For a change from
                            // location 5 to none, the entry leaves list 5 and joins no list.
                            if (ts.LocationID != t.TimespanIndex.LocID)
                            {
                                if (t.TimespanIndex.LocID.HasValue)
                                {
                                    if (_locationTimespanIndexByLocation.ContainsKey(t.TimespanIndex.LocID.Value))
                                    {
                                        _locationTimespanIndexByLocation[t.TimespanIndex.LocID.Value].Remove(t.TimespanIndex);
                                    }
                                }

                                if (ts.LocationID.HasValue)
                                {
                                    if (_locationTimespanIndexByLocation.ContainsKey(ts.LocationID.Value) == false)
                                    {
                                        _locationTimespanIndexByLocation[ts.LocationID.Value] = new List<EmployeeLocationTimespanIndex>();
                                    }
                                    _locationTimespanIndexByLocation[ts.LocationID.Value].Add(t.TimespanIndex);
                                }

                                RaiseLocationTimespanChanged(t);
                            }

                            t.Timespan = ts;
                            t.TimespanIndex.Start = ts.Start;
                            t.TimespanIndex.End = ts.End;
                            // Takes the version from the notification, whereas the absence branch
                            // takes it from the fetched entity.
                            t.TimespanIndex.Version = version;
                            t.TimespanIndex.EmpID = ts.EmployeeID;
                            t.TimespanIndex.LocID = ts.LocationID;
                            t.TimespanIndex.CrewID = ts.CrewID;

                            // Location lists are not re-sorted here.
                            _locationTimespanIndexByEmployee[ts.EmployeeID].Sort((a, b) => a.Start.CompareTo(b.Start));
                            RaiseLocationTimespanChanged(t);
                        }
                        else
                        {
                            // An ID that is not in the cache is handled like a creation: it is
                            // fetched again and added to both maps and the cache as unlocked.
                            EmployeeLocationTimespan t = await DataModel.Instance.Client.GetEmployeeLocationTimespanAsync(id, false);
                            if (_locationTimespanIndexByEmployee.ContainsKey(t.EmployeeID) == false)
                            {
                                _locationTimespanIndexByEmployee[t.EmployeeID] = new List<EmployeeLocationTimespanIndex>();
                            }

                            List<EmployeeLocationTimespanIndex> tsi = _locationTimespanIndexByEmployee[t.EmployeeID];
                            EmployeeLocationTimespanIndex i = new EmployeeLocationTimespanIndex()
                            {
                                ID = id,
                                EmpID = t.EmployeeID,
                                Version = version,
                                Start = t.Start,
                                End = t.End,
                                LocID = t.LocationID,
                                CrewID = t.CrewID
                            };

                            tsi.Add(i);
                            tsi.Sort((a, b) => { return a.Start.CompareTo(b.Start); });

                            if (t.LocationID.HasValue == true)
                            {
                                if (_locationTimespanIndexByLocation.ContainsKey(t.LocationID.Value) == false)
                                {
                                    _locationTimespanIndexByLocation[t.LocationID.Value] = new List<EmployeeLocationTimespanIndex>();
                                }

                                _locationTimespanIndexByLocation[t.LocationID.Value].Add(i);
                            }

                            _locationTimespanCache[id] = new LocationTimespan(i, t, false);
                            RaiseLocationTimespanChanged(_locationTimespanCache[id]);
                        }

                        // Runs for both the known-entry and the new-entry paths, after the change
                        // events.
                        _locationTimespanCache[id].IndexUpdated();
                        break;
                    }

                case EntityTypes.etCrewLocationTimespan:
                    // The create handler fetches the plan again and replaces the cached one.
                    Client_EntityCreatedNotification(type, id, version);
                    break;
            }
        }

        /// <summary>
        /// Adds a newly created entity to the maps and cache with full details, then raises the
        /// change event. No date filter is applied, so entries older than the load window are added
        /// too.
        /// </summary>
        private async void Client_EntityCreatedNotification(EntityTypes type, long id, long version)
        {
            switch (type)
            {
                case EntityTypes.etEmployeeAbsenceTimespan:
                    {
                        EmployeeAbsenceTimespan ts = await DataModel.Instance.Client.GetEmployeeAbsenceTimespanAsync(id);

                        if (_absenceTimespanIndex.ContainsKey(ts.EmployeeID) == false)
                        {
                            _absenceTimespanIndex[ts.EmployeeID] = new List<EmployeeAbsenceTimespanIndex>();
                        }

                        List<EmployeeAbsenceTimespanIndex> ai = _absenceTimespanIndex[ts.EmployeeID];
                        // The version comes from the notification. The new index object is shared
                        // by the employee list and the cache entry.
                        EmployeeAbsenceTimespanIndex i = new EmployeeAbsenceTimespanIndex()
                        {
                            ID = id,
                            EmpID = ts.EmployeeID,
                            Version = version,
                            Start = ts.Start,
                            End = ts.End
                        };

                        ai.Add(i);
                        // Re-sorts after the append so the list stays ordered by Start.
                        ai.Sort((a, b) => { return a.Start.CompareTo(b.Start); });


                        _absenceTimespanCache[id] = new AbsenceTimespan(i, ts);
                        RaiseAbsenceTimespanChanged(_absenceTimespanCache[id]);
                        break;
                    }

                case EntityTypes.etEmployeeLocationTimespan:
                    {
                        EmployeeLocationTimespan ts = await DataModel.Instance.Client.GetEmployeeLocationTimespanAsync(id, false);
                        if (_locationTimespanIndexByEmployee.ContainsKey(ts.EmployeeID) == false)
                        {
                            _locationTimespanIndexByEmployee[(ts.EmployeeID)] = new List<EmployeeLocationTimespanIndex>();
                        }

                        List<EmployeeLocationTimespanIndex> tsi = _locationTimespanIndexByEmployee[ts.EmployeeID];
                        // A new location timespan always starts as unlocked. A later lock
                        // notification sets its state.
                        EmployeeLocationTimespanIndex i = new EmployeeLocationTimespanIndex()
                        {
                            ID = id,
                            EmpID = ts.EmployeeID,
                            Version = version,
                            Start = ts.Start,
                            End = ts.End,
                            LocID = ts.LocationID,
                            CrewID = ts.CrewID
                        };

                        tsi.Add(i);
                        tsi.Sort((a, b) => { return a.Start.CompareTo(b.Start); });

                        if (ts.LocationID.HasValue == true)
                        {
                            if (_locationTimespanIndexByLocation.ContainsKey(ts.LocationID.Value) == false)
                            {
                                _locationTimespanIndexByLocation[ts.LocationID.Value] = new List<EmployeeLocationTimespanIndex>();
                            }

                            _locationTimespanIndexByLocation[ts.LocationID.Value].Add(i);
                        }

                        _locationTimespanCache[id] = new LocationTimespan(i, ts, false);
                        RaiseLocationTimespanChanged(_locationTimespanCache[id]);
                        break;
                    }

                // A crew's plan is taken whole, also when it was updated.
                case EntityTypes.etCrewLocationTimespan:
                    {
                        // The fetch runs synchronously on the thread pool. When the result is null
                        // or not a crew plan, nothing is cached and no event is raised.
                        if (await Task.Run(() => DataModel.Instance.Client.GetEntity(type, id)) is CrewLocationTimespan ts)
                            RaiseLocationTimespanChanged(CacheCrewLocationTimespan(ts));
                        break;
                    }
            }
        }
    }
}
