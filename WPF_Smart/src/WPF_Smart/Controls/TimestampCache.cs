using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Per-asset cache of tracker timestamps for a padded date range. A null start or end date
    /// means unbounded on that side.
    /// </summary>
    public class TimestampCache
    {
        private Dictionary<long, CachedTimestampList> data = new Dictionary<long, CachedTimestampList>();

        public TimestampCache()
        {
        }

        /// <summary>
        /// Compares two start dates, where null is unbounded and so the earliest: a null a comes
        /// before any b, and a null b only follows a null a.
        /// </summary>
        private bool IsBeforeOrEqual(DateTime? a, DateTime? b)
        {
            if (!a.HasValue)
            {
                return true;
            }

            if (!b.HasValue)
            {
                return false;
            }

            return (a.Value <= b.Value);
        }

        /// <summary>
        /// Mirror of IsBeforeOrEqual for two end dates, where null is the latest: a null a comes
        /// after any b, and a null b only follows a null a.
        /// </summary>
        private bool IsAfterOrEqual(DateTime? a, DateTime? b)
        {
            if (!a.HasValue)
            {
                return true;
            }

            if (!b.HasValue)
            {
                return false;
            }

            return (a.Value >= b.Value);
        }

        public List<TrackerTimestamp> GetTimestamps(long assetid, DateTime? startdate, DateTime? enddate)
        {
            // Blocks on the async call through .Result. The call runs on the thread pool, so its
            // continuations do not wait for the blocked calling thread.
            return Task.Run(() => GetTimestampsAsync(assetid, startdate, enddate)).Result;
        }

        public async Task<List<TrackerTimestamp>> GetTimestampsAsync(long assetid, DateTime? startdate, DateTime? enddate)
        {
            // Asset id 0 and a start after the end both return null, not an empty list.
            if (assetid == 0)
            {
                return null;
            }

            if (startdate > enddate)
            {
                return null;
            }

            bool newcache = false;
            CachedTimestampList cache;
            if (data.ContainsKey(assetid))
            {
                cache = data[assetid];
                // Waits for another load of the same asset, a first one or a wider reload, to
                // finish before checking its range.
                while (cache.loading) await Task.Delay(50);

                // A cache hit needs the cached range to enclose the requested one on both sides.
                if (IsBeforeOrEqual(cache.startdate, startdate) && IsAfterOrEqual(cache.enddate, enddate))
                {
                    return cache.data;
                }
            } else
            {
                cache = new CachedTimestampList() { assetid = assetid};
                newcache = true;
            }

            cache.loading = true;

            // Pads the range by three months each way so nearby requests hit the cache. Example: a
            // 10 Jun to 20 Jun request caches 10 Mar to 20 Sep.
            if (startdate.HasValue)
            {
                startdate = startdate.Value.AddMonths(-3);
            }

            if (enddate.HasValue)
            {
                enddate = enddate.Value.AddMonths(3);
            }

            cache.startdate = startdate;
            cache.enddate = enddate;
            // Data is cleared before the fetch, so a reader during the load sees null.
            cache.data = null;

            var list = new List<long>() { assetid };
            if (newcache)
            {
                data.Add(assetid, cache);
            }
            else
            {
                data[assetid] = cache;
            }
            var val = await Model.Instance.Client.GetTrackerTimestampsReducedAsync(list, startdate, enddate);

            // An empty or null server result leaves data null, but loaded is still set.
            if (val !=null && val.Count > 0)
            {
                var newdata = val[0].Timestamps;

                cache.data = newdata;
            }

            cache.loaded = true;
            cache.loading = false;
            data[assetid] = cache;
            return cache.data;
        }

        /// <summary>
        /// Fetches every asset whose cached range does not cover the request in one server call,
        /// and returns without a call when all are covered.
        /// </summary>
        public async Task BlockLoadTimestampsAsync(List<long> assetids, DateTime? startdate, DateTime? enddate)
        {
            if (assetids == null)
            {
                return;
            }

            if (assetids.Count < 1)
            {
                return;
            }

            if (startdate > enddate)
            {
                return;
            }

            var tofetch = new List<long>();

            foreach (var assetid in assetids)
            {
                if (data.ContainsKey(assetid))
                {
                    var cache = data[assetid];
                    while (cache.loading) await Task.Delay(50);

                    if (IsBeforeOrEqual(cache.startdate, startdate) && IsAfterOrEqual(cache.enddate, enddate))
                    {
                        continue;
                    }

                    cache.loading = true;
                }
                else
                {
                    // New entries are marked loading, so parallel single-asset calls wait for this
                    // batch.
                    data.Add(assetid, new CachedTimestampList() { assetid = assetid, startdate = startdate, enddate = enddate, loaded = false, loading = true, data = null });
                }

                tofetch.Add(assetid);
            }

            if (tofetch.Count < 1)
            {
                return;
            }

            if (startdate.HasValue)
            {
                startdate = startdate.Value.AddMonths(-3);
            }

            if (enddate.HasValue)
            {
                enddate = enddate.Value.AddMonths(3);
            }


            var val = await Model.Instance.Client.GetTrackerTimestampsReducedAsync(tofetch, startdate, enddate);

            foreach (var assetid in tofetch)
            {
                // Each fetched entry is completed in place with the padded range, so the calls
                // waiting on it go on; an asset the server returned nothing for keeps no data.
                var cache = data[assetid];
                cache.startdate = startdate;
                cache.enddate = enddate;
                cache.data = val?.FirstOrDefault(a => a.AssetID == assetid)?.Timestamps;
                cache.loaded = true;
                cache.loading = false;
            }
        }
    }

    /// <summary>
    /// Entry state: loading is set while a fetch runs, and loaded once one has finished.
    /// </summary>
    public class CachedTimestampList
    {
        public long assetid;
        public DateTime? startdate;
        public DateTime? enddate;
        public bool loaded = false;
        public bool loading = false;
        public List<TrackerTimestamp> data = new List<TrackerTimestamp>();
    }
}
