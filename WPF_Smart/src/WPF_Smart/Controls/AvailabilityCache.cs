/*
 * Caches every asset availability from the client service, grouped by AssetID, and answers range
 * and location queries against that cache. The single instance loads the full list once when it is
 * created. It loads it again whenever the model's AssetAvailabilities collection changes or is
 * replaced. After each load it calls the one update delegate registered for each asset found in
 * the new data. The range checks treat intervals as half-open, so entries that only touch at an
 * edge do not overlap. AvailableBetween and BlockAvailableBetween split the requested range around
 * the first matching entry and recurse on the uncovered parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElneRel.SmartDispo.BusinessObjects;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;

namespace WPF_Smart.Controls
{
    public class AvailabilityCache
    {
        private static AvailabilityCache _instance;

        /// <summary>
        /// Created lazily on first access; that first access also subscribes the cache to
        /// Model.Instance, so the model must exist by then.
        /// </summary>
        public static AvailabilityCache Instance
        {
            get
            {
                if (_instance == null)
                { _instance = new AvailabilityCache(); }
                return _instance;
            }
        }
        public delegate void UpdateDelegate();
        /// <summary>
        /// One callback per asset; registering again for the same AssetID replaces the earlier
        /// callback rather than adding to it.
        /// </summary>
        private Dictionary<long, UpdateDelegate> delegates = new Dictionary<long, UpdateDelegate>();
        /// <summary>
        /// Holds the result of the last successful load, keyed by AssetID; an asset with no entries
        /// has no key at all.
        /// </summary>
        private Dictionary<long, List<AssetAvailability>> data = new Dictionary<long, List<AssetAvailability>>();
        /// <summary>
        /// Collects the AssetIDs seen in the current load; SignalUpdate notifies only these assets.
        /// </summary>
        private HashSet<long> updated = new HashSet<long>();
        /// <summary>
        /// Makes a load that starts while another is awaiting the service return at once, without
        /// fetching.
        /// </summary>
        private bool StillUpdating = false;
        private ObservableCollection<AssetAvailability> observedAvailabilities;

        private AvailabilityCache()
        {
            // The load starts before the subscriptions below and is not awaited, so queries can
            // see an empty cache until it finishes.
            Init();
            observedAvailabilities = (ObservableCollection<AssetAvailability>)Model.Instance.AssetAvailabilities;
            observedAvailabilities.CollectionChanged+=new NotifyCollectionChangedEventHandler(AssetAvailabilities_CollectionChanged);
            Model.Instance.PropertyChanged += new PropertyChangedEventHandler(Instance_PropertyChanged);
        }

        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When the whole collection is replaced, the handler moves from the old instance to
            // the new one before reloading, so the old collection no longer triggers loads.
            if (e.PropertyName.Equals("AssetAvailabilities"))
            {
                if (observedAvailabilities != null)
                { observedAvailabilities.CollectionChanged -= AssetAvailabilities_CollectionChanged; }
                observedAvailabilities = (ObservableCollection<AssetAvailability>)Model.Instance.AssetAvailabilities;
                if (observedAvailabilities != null)
                { observedAvailabilities.CollectionChanged += new NotifyCollectionChangedEventHandler(AssetAvailabilities_CollectionChanged); }
                AssetAvailabilities_PropertyChanged();
            }
        }
        private void AssetAvailabilities_PropertyChanged()
        { 
            UpdateAvailableLists(); 
        }
        /// <summary>
        /// Any add, remove or reset in the collection triggers a full reload rather than an
        /// incremental update.
        /// </summary>
        private void AssetAvailabilities_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        { UpdateAvailableLists(); }
        

        /// <summary>
        /// Registering again for an AssetID overwrites the earlier callback.
        /// </summary>
        public void AddUpdate(long AssetID, UpdateDelegate update)
        {
            if (!delegates.ContainsKey(AssetID))
            { delegates.Add(AssetID, update); }
            else { delegates[AssetID] = update; }
        }
        /// <summary>
        /// Removing an AssetID that has no callback does nothing.
        /// </summary>
        public void DelUpdate(long AssetID)
        {
            if (delegates.ContainsKey(AssetID))
            { delegates.Remove(AssetID); }
        }
        private void Init()
        {
            _ = UpdateAvailableLists();
        }
        /// <summary>
        /// Returns the cached list itself, so changes made by the caller affect the cache; returns
        /// null when the asset is unknown.
        /// </summary>
        public List<AssetAvailability> GetList(long AssetID)
        {
            if (!data.ContainsKey(AssetID))
            { return null; }
            return data[AssetID];
        }
        /// <summary>
        /// Overlap is half-open. For example, an entry from 10:00 to 12:00 and a range from 12:00
        /// to 14:00 give 10&lt;14 but not 12&gt;12, so the entry is left out. Unknown assets give
        /// null, while a known asset with no match gives an empty list.
        /// </summary>
        public List<AssetAvailability> GetList(long AssetID, DateTime from, DateTime until)
        {
            if (!data.ContainsKey(AssetID))
            { return null; }
            List<AssetAvailability> list = data[AssetID];
            List<AssetAvailability> list2 = new List<AssetAvailability>();
            foreach (AssetAvailability avail in list)
            {
                if (avail.StartDate < until && avail.EndDate > from)
                {
                    list2.Add(avail);
                }
            }
            return list2;
        }
        /// <summary>
        /// Same overlap test as above, also restricted to one location.
        /// </summary>
        public List<AssetAvailability> GetList(long AssetID, long LocationID, DateTime from, DateTime until)
        {
            if (!data.ContainsKey(AssetID))
            { return null; }
            List<AssetAvailability> list = data[AssetID];
            List<AssetAvailability> list2 = new List<AssetAvailability>();
            foreach (AssetAvailability avail in list)
            {
                if (avail.StartDate < until && avail.EndDate > from && avail.LocationID==LocationID)
                {
                    list2.Add(avail);
                }
            }
            return list2;
        }
        /// <summary>
        /// Returns the first overlapping entry in list order, not the one that covers the most of
        /// the range. Entries blocked by BlockAvailableBetween are passed over.
        /// </summary>
        public AssetAvailability GetOne(long AssetID, long LocationID, DateTime from, DateTime until)
        {
            if (!data.ContainsKey(AssetID))
            { return null; }
            List<AssetAvailability> list = data[AssetID];
            foreach (AssetAvailability avail in list)
            {
                if (avail.StartDate < until && avail.EndDate > from && avail.LocationID == LocationID && avail.StatusEnum != StatusValues.svLocked)
                {
                    return avail;
                }
            }
            return null;
        }
        /// <summary>
        /// Unlike GetOne, this counts locked entries as well.
        /// </summary>
        public bool AnyAvailabilities(long AssetID, DateTime from, DateTime until)
        {
            if (!data.ContainsKey(AssetID))
            { return false; }
            List<AssetAvailability> list = data[AssetID];
            foreach (AssetAvailability avail in list)
            {
                if (avail.StartDate < until && avail.EndDate > from)
                {
                    return true;
                }
            }
            return false;
        }
        public bool AnyAvailabilities(long AssetID, long LocationID, DateTime from, DateTime until)
        {
            if (!data.ContainsKey(AssetID))
            { return false; }
            List<AssetAvailability> list = data[AssetID];
            foreach (AssetAvailability avail in list)
            {
                if (avail.StartDate < until && avail.EndDate > from && avail.LocationID==LocationID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Succeeds only if non-locked entries at the location cover the whole range with no gap.
        /// Example: entries 8–12 and 12–18, query 9–17. GetOne finds 8–12; its start is not after
        /// 9, and its end 12 is before 17, so the method recurses on 12–17. That finds 12–18, which
        /// covers the rest, so the result is true. With only an entry 10–12 and query 9–13, the
        /// sub-range 9–10 finds nothing, so the result is false.
        /// </summary>
        public bool AvailableBetween(long AssetID, long LocationID, DateTime from, DateTime until)
        {
            // Stops the recursion when a sub-range is empty. It also rejects reversed input.
            if (from >= until)
            { return false; }
            if (!data.ContainsKey(AssetID))
            { return false; }
            AssetAvailability avail = GetOne(AssetID, LocationID,from, until);
            if (avail == null)
            { return false; }
            DateTime start = avail.StartDate;
            DateTime end = avail.EndDate;
            if (start > from)
            {
                if (end < until)
                {
                    // Each recursive range lies strictly outside the found entry, so the ranges
                    // shrink, but the same entry can be found again in a later call.
                    return AvailableBetween(AssetID, LocationID,from, start) && AvailableBetween(AssetID,LocationID, end, until);
                }
                else
                {
                    return AvailableBetween(AssetID, LocationID, from, start);
                }
            }
            else
            {
                if (end < until)
                {
                    return AvailableBetween(AssetID, LocationID, end, until);
                }
            }
            return true;
        }
        /// <summary>
        /// Marks as locked every non-locked entry at the location that overlaps the range. It sends
        /// each change to the service without awaiting it. If nothing overlaps, it returns
        /// silently.
        /// </summary>
        public void BlockAvailableBetween(long AssetID, long LocationID, DateTime from, DateTime until)
        {
            if (from >= until)
            { return; }
            if (!data.ContainsKey(AssetID))
            { return; }
            AssetAvailability avail = GetOne(AssetID, LocationID, from, until);
            if (avail == null)
            { return; }
            DateTime start = avail.StartDate;
            DateTime end = avail.EndDate;
            if (start > from)
            {
                // The entry is locked locally before the recursion, so GetOne skips it and the
                // recursive calls move on to other entries.
                avail.StatusEnum = StatusValues.svLocked; // blocked
                _=Model.Instance.Client.UpdateAssetAvailabilityAsync2(avail);
                if (end < until)
                {
                    BlockAvailableBetween(AssetID, LocationID, from, start);
                    BlockAvailableBetween(AssetID, LocationID, end, until);
                }
                else
                {
                    BlockAvailableBetween(AssetID, LocationID, from, start);
                }
            }
            else
            {
                avail.StatusEnum = StatusValues.svLocked; // blocked
                _ =Model.Instance.Client.UpdateAssetAvailabilityAsync2(avail);
                if (end < until)
                {
                    BlockAvailableBetween(AssetID, LocationID, end, until);
                }
            }
        }
        /// <summary>
        /// Checks a timeline span against a range. It returns false when the span, its asset or its
        /// LocationID is missing, or when the range is empty or reversed.
        /// </summary>
        public bool AvailableBetween(TimeLineSpan span, DateTime from, DateTime until)
        {
            if (span == null)
            { return false; }
            if (span.asset == null)
            { return false; }
            if (span.LocationID == null)
            { return false; }
            if (from >= until)
            { return false; }
            long locationid = span.LocationID.Value;
            long assetid = span.asset.AssetID;
            // Clamps the range to the span. For example, a span from 8 to 12 and a range from 10
            // to 14 give the range 10–12. A span lying entirely outside the range leaves from >=
            // until, so the overload below returns false.
            if (span.from > from) { from = span.from; }
            if (span.until < until) { until = span.until; }
            return AvailableBetween(assetid, locationid, from, until);
        }
        /// <summary>
        /// Fetches all availabilities with no filters and rebuilds the cache from them. It then
        /// notifies the registered assets.
        /// </summary>
        private async Task UpdateAvailableLists()
        {
            if (StillUpdating)
            { return; }
            StillUpdating = true;
            // The clear happens before the await, so the set fills only from this load.
            updated.Clear();
            List<AssetAvailability> availslist;
            try
            {
                availslist = await Model.Instance.Client.GetAssetAvailabilitiesAsync2(null, null, null, null, null, null, null, false, new List<OrderByItem>(), null);
            }
            catch (Exception ex)
            {
                // A failed fetch is traced; the next change loads again.
                StillUpdating = false;
                System.Diagnostics.Trace.WriteLine(ex.ToString());
                return;
            }

            // The cache is cleared only after a successful fetch. A null result empties it.
            data.Clear();
            if (availslist != null)
            {
                foreach (AssetAvailability avail in availslist)
                {
                    if (!data.ContainsKey(avail.AssetID))
                    {
                        data.Add(avail.AssetID, new List<AssetAvailability>());
                    }
                    data[avail.AssetID].Add(avail);
                    if (!updated.Contains(avail.AssetID))
                    { updated.Add(avail.AssetID); }
                }
            }
            StillUpdating = false;
            // StillUpdating is reset before the callbacks, so a callback that triggers another
            // load is not skipped.
            SignalUpdate();
        }

        /// <summary>
        /// Assets that vanished from the new data get no callback, even though their entries are
        /// gone.
        /// </summary>
        private void SignalUpdate()
        {
            foreach (long id in updated)
            {
                if (delegates.ContainsKey(id))
                { delegates[id](); }
            }
        }

        /// <summary>
        /// Searches every cached asset for entries with the given GroupID. A group of 0 always
        /// yields an empty list.
        /// </summary>
        public List<AssetAvailability> GetGroupMembers(long availabilitygroup)
        {
            List<AssetAvailability> retval = new List<AssetAvailability>();
            if (availabilitygroup==0)//no group
            {
                return retval;
            }
            if (data == null)
            { return retval; }
            if (data.Values == null)
            { return retval; }
            foreach (List<AssetAvailability> avails in data.Values)
            {
                foreach (AssetAvailability avail in avails)
                {
                    if (avail.GroupID == availabilitygroup)
                    {
                        retval.Add(avail);
                    }
                }
            }
            return retval;
        }
        /// <summary>
        /// Quickly decides whether the asset is available right now at its current location
        /// </summary>
        public bool IsCurrentlyAvailable(Asset asset)
        {
            if (asset == null)
                return false;
            if (!data.ContainsKey(asset.AssetID))
            { return false; }
            if (asset.Location == null)
            { return false; }
            foreach (AssetAvailability avail in data[asset.AssetID])
            {
                // Uses the local clock and, unlike GetOne, also counts locked entries.
                if (avail.StartDate < DateTime.Now && avail.EndDate > DateTime.Now && avail.LocationID == asset.Location.LocationID)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
