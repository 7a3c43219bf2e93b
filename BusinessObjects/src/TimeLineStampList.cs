using System;
using System.Collections.Generic;
using System.Linq;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// Sorted stamps keyed by their rounded timestamp. Every persisting write goes through the
    /// write cache, and is skipped when dispo is disabled or the server is locked.
    /// </summary>
    public class TimeLineStampList
    {
        private ITimestampWriteCache Cache;
        public bool NeedsUpdate;

        /// <summary>
        /// The asset the stamps belong to; the write cache keeps its pending writes per asset.
        /// </summary>
        public Asset Asset { get; set; }

        private TimeKeyList<AssetTimestamp> stamplist = new TimeKeyList<AssetTimestamp>();

        public TimeLineStampList()
        {
            // The cache is null when no helper exists at construction, and the write paths then
            // call members of a null cache.
            Cache = Common.DispoHelper?.CreateWriteCache(this);
        }

        public int Count()
        {
            return stamplist.Count;
        }

        public List<AssetTimestamp> values()
        {
            return stamplist.Values.ToList();
        }

        /// <summary>
        /// do we have any data in the stamp write cache
        /// </summary>
        /// <returns></returns>
        public bool IsWriteCacheEmpty()
        {
            if (Cache == null)
            {
                return true;
            }

            return (Cache.EmptyAddList());
        }

        /// <summary>
        /// changes the stamp olddate into the given new
        /// </summary>
        /// <param name="olddate"></param>
        public void ChangeStamp(DateTime olddate, AssetTimestamp stamp)
        {
            if (stamp == null)
            {
                return;
            }

            AssetTimestamp oldstamp = Get(olddate);
            if (oldstamp == null)
            {
                return;
            }

            ChangeStampIntern(ref oldstamp, stamp);
        }

        private void ChangeStampIntern(ref AssetTimestamp oldstamp, AssetTimestamp stamp)
        {
            if (Common.DispoHelper == null || !Common.DispoHelper.DispoEnabled)
            {
                return;
            }

            if (Common.DispoHelper != null && Common.DispoHelper.ServerLocked)
            {
                // no stamps may be disposed, cause we are not the server
                return;
            }

            // The new stamp takes over the ID and Version of the stored one, so the cache treats
            // it as an update of the same record.
            stamp.AssetTimestampID = oldstamp.AssetTimestampID;
            stamp.Version = oldstamp.Version;

            // Stored under the old key, so a new stamp with a different time still sits at the old
            // position.
            stamplist[oldstamp.Timestamp] = Cache.UpdateAssetTimestamp(stamp);
        }

        public void RemoveCleanLowLevel(AssetTimestamp stamp)
        {
            // Rounded with CleanTime to match the key used when the stamp was added. The cache
            // delete is not blocked by the server lock here.
            DateTime date = Common.DispoHelper?.CleanTime(stamp.Timestamp) ?? stamp.Timestamp;
            Cache.DeleteAssetTimestamp(stamp);
            stamplist.Remove(date);

            return;
        }

        private void RemoveStampIntern(DateTime date)
        {
            if (Common.DispoHelper == null || !Common.DispoHelper.DispoEnabled)
            {
                return;
            }

            AssetTimestamp stamp = new AssetTimestamp();
            bool rc = stamplist.TryGetValue(date, out stamp);
            if (!rc)
            {
                // nothing to remove
                return;
            }

            if (Common.DispoHelper != null && Common.DispoHelper.ServerLocked)
            {
                // no stamps may be disposed, cause we are not the server
                return;
            }

            RemoveCleanLowLevel(stamp);
        }

        private void AddStampIntern(ref AssetTimestamp stamp)
        {
            if (stamp == null)
            {
                return;
            }

            if (Common.DispoHelper == null || !Common.DispoHelper.DispoEnabled)
            {
                return;
            }

            if (Common.DispoHelper != null && Common.DispoHelper.ServerLocked)
            {
                // no stamps may be disposed, cause we are not the server
                return;
            }

            // The cache may return a different object or null. Only a non-null result goes into
            // the list, keyed by its own Timestamp.
            stamp = Cache.CreateAssetTimestamp(stamp);
            if (stamp == null)
            {
                return;
            }

            stamplist.Add(stamp.Timestamp, stamp);
        }

        /// <summary>
        /// Add the given stamp into the list. If for its date there's
        /// a stamp already present, change that one.
        /// </summary>
        /// <param name="stamp"></param>
        public void Add(ref AssetTimestamp stamp)
        {
            if (stamp == null)
            {
                return;
            }

            if (Common.DispoHelper == null || !Common.DispoHelper.DispoEnabled)
            {
                return;
            }

            // Rounded before the key lookup, so stamps that round to the same key merge instead of
            // sitting side by side.
            stamp.Timestamp = Common.DispoHelper?.CleanTime(stamp.Timestamp) ?? stamp.Timestamp;

            if (stamplist.ContainsKey(stamp.Timestamp))
            {
                AssetTimestamp oldstamp = new AssetTimestamp();

                bool rc = stamplist.TryGetValue(stamp.Timestamp, out oldstamp);
                if (!rc)
                {
                    // don't know why it should happen,but be careful!
                    return;
                }

                // The stored stamp has no location, so it is only a span end, and the new stamp
                // replaces it. This is how a span's end becomes the next span's start.
                if (oldstamp.Location == null)
                {
                    // we test whether by adding a new stamp with the same timestamp we change the
                    // started stamp into an area stamp -> need to update our spans
                    ChangeStampIntern(ref oldstamp, stamp);
                    return;
                }
                // The stored stamp starts a span and the new one is a bare end, so it is ignored
                // and the start is kept.
                if (stamp.Location == null)
                {
                    // we test whether by adding a new stamp with the same timestamp we stop an area stamp
                    // earlier -> do not add this stamp
                    return;
                }

                ChangeStampIntern(ref oldstamp, stamp);
                return;
            }

            AddStampIntern(ref stamp);
        }

        /// <summary>
        /// Deletes through the helper, not the write cache, and clears the list even if the helper
        /// is null.
        /// </summary>
        internal void RemoveAll()
        {
            foreach (AssetTimestamp stamp in stamplist.Values)
            {
                Common.DispoHelper?.DeleteAssetTimestamp(stamp);
            }
            stamplist.Clear();
        }

        /// <summary>
        /// Add the given stamp into the list. If for its date there's
        /// a stamp already present, change that one.
        /// </summary>
        /// <param name="stamp"></param>
        public void Load(AssetTimestamp stamp)
        {
            if (stamp == null)
            {
                return;
            }

            if (Common.DispoHelper == null || !Common.DispoHelper.DispoEnabled)
            {
                return;
            }

            if (stamplist.ContainsKey(stamp.Timestamp))
            {
                return;
            }

            stamplist.Add(stamp.Timestamp, stamp);
        }


        /// <summary>
        /// Add all stamps from the given list
        /// </summary>
        /// <param name="list"></param>
        public void Load(List<AssetTimestamp> list)
        {
            // All keys are rounded before any are inserted, so the duplicate check below compares
            // rounded times.
            foreach (AssetTimestamp stamp in list)
            {
                stamp.Timestamp = Common.DispoHelper?.CleanTime(stamp.Timestamp) ?? stamp.Timestamp;
            }

            // Runs from the last entry to the first, and the stamp already stored under a key is
            // deleted through the cache before loading, unless dispatching is off or the server
            // is locked; then the stored stamp stays and the incoming one is skipped. When the
            // input holds two stamps with the same key, the one nearer the front wins.
            for (int i = list.Count - 1; i >= 0; --i)
            {
                AssetTimestamp stamp = list[i];
                if (stamp != null)
                {
                    if (stamplist.ContainsKey(stamp.Timestamp))
                    {
                        RemoveStampIntern(stamp.Timestamp);
                    }

                    Load(stamp);
                }
            }
        }

        /// <summary>
        /// Removes a span's start stamp. If the stamp before it carries a location, this key is
        /// still the end of that earlier span, so it is rewritten as a bare end stamp with no
        /// location instead of being deleted.
        /// </summary>
        public void RemoveStart(DateTime date)
        {
            if (Common.DispoHelper == null || !Common.DispoHelper.DispoEnabled)
            {
                return;
            }

            date = Common.DispoHelper?.CleanTime(date) ?? date;
            if (!stamplist.ContainsKey(date))
            {
                // hmm, nohting to do
                return;
            }

            AssetTimestamp stamp = GetBefore(date);
            if (stamp == null)
            {
                // we are the first stamp too -> hey, we're apparently a single position stamp
                RemoveStampIntern(date);
                return;
            }

            if (stamp.Location == null)
            {
                // this will change our from-location into a single POS stamp
                RemoveStampIntern(date);
                return;
            }

            var idx = GetIndex(date);
            if (idx < 0)
            {
                return;
            }
            AssetTimestamp changestamp = stamplist.ElementAt(idx);

            // Keeps the ID and Version of the stamp at this key while copying owner, order item
            // and State from the stamp before. LocationID null makes it act as an end.
            AssetTimestamp newstamp = new AssetTimestamp()
            {
                Timestamp = date,
                LocationID = default(Nullable<long>),
                AssetTimestampID = changestamp.AssetTimestampID,
                AssetID = stamp.AssetID,
                CreatedBy = stamp.CreatedBy,
                OwnerID = stamp.OwnerID,
                OrderItemID = stamp.OrderItemID,
                State = stamp.State,
                Status = stamp.Status,
                Version = changestamp.Version
            };

            ChangeStampIntern(ref changestamp, newstamp);
        }

        /// <summary>
        /// Deletes only an end stamp with no location. A stamp carrying a location here is a
        /// following span's start and is kept.
        /// </summary>
        public void RemoveEnd(DateTime date)
        {
            if (Common.DispoHelper == null || !Common.DispoHelper.DispoEnabled)
            {
                return;
            }

            date = Common.DispoHelper?.CleanTime(date) ?? date;
            if (!stamplist.ContainsKey(date))
            {
                return;
            }

            AssetTimestamp stamp = new AssetTimestamp();

            bool rc = stamplist.TryGetValue(date, out stamp);
            if (!rc)
            {
                // don't know why
                return;
            }

            if (stamp == null)
            {
                return;
            }

            if (stamp.Location == null)
            {
                // this wll be removed - it is the one and only single POS stamp
                RemoveStampIntern(date);
            }
        }

        /// <summary>
        /// just try to remove the given stamp, if it is there and don't
        /// consider changing it to a startstamp or an endstamp in case
        /// it had that state
        /// <remarks>
        /// This is only used to clean the synchronization backlog. And they are single
        /// POS stamps.
        /// </remarks>
        /// </summary>
        /// <param name="date"></param>
        public void RemoveClean(DateTime date)
        {
            date = Common.DispoHelper?.CleanTime(date) ?? date;
            if (!stamplist.ContainsKey(date))
            {
                return;
            }

            RemoveStampIntern(date);
        }

        /// <summary>
        /// get a stamp per its date or null if there is none
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private AssetTimestamp Get(DateTime date)
        {
            if (stamplist == null)
            {
                return null;
            }

            if (stamplist.Count < 1)
            {
                return null;
            }

            date = Common.DispoHelper?.CleanTime(date) ?? date;
            if (stamplist.ContainsKey(date))
            {
                int rv = stamplist.IndexOfKey(date);
                return stamplist.Values[rv];
            }

            return null;
        }

        /// <summary>
        /// get the index of a stamp per its date or -1 if there is none
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private int GetIndex(DateTime date)
        {
            if (stamplist == null)
            {
                return -1;
            }

            if (stamplist.Count < 1)
            {
                return -1;
            }

            date = Common.DispoHelper?.CleanTime(date) ?? date;
            if (stamplist.ContainsKey(date))
            {
                return stamplist.IndexOfKey(date);
            }

            return -1;
        }

        /// <summary>
        /// get the stamp before its current one. will return null if there is none.
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private AssetTimestamp GetBefore(DateTime date)
        {
            if (stamplist == null)
            {
                return null;
            }

            if (stamplist.Count < 1)
            {
                return null;
            }

            // For a date that is not a key, the list is searched from the end for the last stamp
            // earlier than it.
            date = Common.DispoHelper?.CleanTime(date) ?? date;
            if (stamplist.ContainsKey(date))
            {
                int index = stamplist.IndexOfKey(date);
                if (index < 1)
                {
                    return null;
                }
                return stamplist.Values[index - 1];
            }
            else
            {
                for (int i = stamplist.Count - 1; i >= 0; --i)
                {
                    AssetTimestamp stamp = stamplist.Values[i];
                    if (stamp != null)
                    {
                        if (stamp.TimestampLocal < date)
                        {
                            return stamp;
                        }
                    }
                }
            }

            return null;
        }

        internal void Clear()
        {
            stamplist.Clear();
        }

        /// <summary>
        /// Applies a stamp from sync. It is matched by AssetTimestampID rather than by time, and a
        /// match with Status svDeleted deletes the stored stamp. Only memory changes; the cache is not
        /// called.
        /// </summary>
        internal void LoadUpdatedTimestamp(AssetTimestamp stamp)
        {
            if (stamp == null)
            {
                return;
            }

            if (Common.DispoHelper == null || !Common.DispoHelper.DispoEnabled)
            {
                return;
            }

            stamp.Timestamp = Common.DispoHelper?.CleanTime(stamp.Timestamp) ?? stamp.Timestamp;

            NeedsUpdate = true;

            foreach (AssetTimestamp dispostamp in stamplist.Values)
            {
                if (dispostamp.AssetTimestampID == stamp.AssetTimestampID)
                {
                    // we found the timestamp
                    if (stamp.Status == (int)StatusValues.svDeleted)
                    {
                        // deleted stamp, so throw it out of our list
                        stamplist.Remove(dispostamp.Timestamp);
                        return;
                    }

                    // otherwise just update the stamplist, under the stamp's own time
                    stamplist.Remove(dispostamp.Timestamp);
                    stamplist[stamp.Timestamp] = stamp;
                    return;
                }
            }

            // apparently it's a new stamp - may be some stamps copied locally and now syncced -> add it
            if (stamp.Status != (int)StatusValues.svDeleted)
            {
                // An unknown ID whose time matches an existing key replaces the stamp stored
                // there.
                if (stamplist.ContainsKey(stamp.Timestamp))
                {
                    // remove the old stamp with this timestamp - apparently a synchho has occured to us
                    stamplist.Remove(stamp.Timestamp);
                    stamplist.Add(stamp.Timestamp, stamp);
                }
                else
                {
                    stamplist.Add(stamp.Timestamp, stamp);
                }
            }

            return;
        }


        public override string ToString()
        {
            if (stamplist.Count < 1)
            {
                return "";
            }

            string rv = "";
            foreach (AssetTimestamp stamp in stamplist.Values)
            {
                if (rv.Length == 0)
                {
                    rv = stamp.Timestamp.ToString();
                }
                else
                {
                    rv = rv + ", " + stamp.Timestamp.ToString();
                }
            }

            return rv;
        }

        public string ToString2()
        {
            if (stamplist.Count < 1)
            {
                return "";
            }

            string rv = "";
            foreach (AssetTimestamp stamp in stamplist.Values)
            {
                if (rv.Length == 0)
                {
                    // Formats through DateTimeOffset, so the offset is shown.
                    rv = new System.DateTimeOffset(stamp.Timestamp).ToString();
                }
                else
                {
                    rv = rv + ", " + new System.DateTimeOffset(stamp.Timestamp).ToString();
                }
            }

            return rv;
        }
    }
}
