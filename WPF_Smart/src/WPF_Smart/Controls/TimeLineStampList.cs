/*
 * Keeps one asset's timeline of AssetTimestamp entries keyed by their time, and routes edits
 * through a TimestampWriteCache. The public edit methods Add, RemoveStart, RemoveEnd and
 * RemoveClean lead into the private AddStampIntern, ChangeStampIntern and RemoveStampIntern. Those
 * return early when Model.Instance.DispoEnabled is false or ServerLocked is true; otherwise they
 * record the stamp in Model.Instance.JustChangedATS and call the cache before updating the local
 * list. Load(AssetTimestamp) and LoadUpdatedTimestamp write straight into the list without
 * touching the cache or JustChangedATS. Neighbour lookups such as GetBefore treat positions in the
 * list as time order.
 */
using System.Collections.Generic;

namespace WPF_Smart.Controls
{
    using ElneRel.SmartDispo.BusinessObjects;
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using WPF_Smart.Steuerelemente.Konstantenliste;

    /// <summary>
    /// represents the list of stamps
    /// </summary>
    internal class TimeLineStampList
    {
        /// <summary>
        /// holds the cache variable
        /// </summary>
        private TimestampWriteCache Cache;

        /// <summary>
        /// holds the actual list of stamps
        /// </summary>
        private TimeKeyList<AssetTimestamp> stamplist = new TimeKeyList<AssetTimestamp>();

        /// <summary>
        /// initializes a new instance of the class
        /// </summary>
        public TimeLineStampList()
        {
            // The cache receives a reference back to this list when it is created.
            this.Cache = new TimestampWriteCache(this);
        }

        /// <summary>
        /// returns the count of stamps in the list
        /// </summary>
        /// <returns></returns>
        public int Count()
        {
            return this.stamplist.Count;
        }

        public List<AssetTimestamp> values()
        {
            // Returns a new list, so callers can iterate it while this instance changes.
            return this.stamplist.Values.ToList();
        }

        /// <summary>
        /// changes a stamp in the list
        /// </summary>
        /// <param name="oldstamp"></param>
        /// <param name="stamp"></param>
        private void ChangeStampIntern(ref AssetTimestamp oldstamp, AssetTimestamp stamp)
        {
            // Replaces the entry stored under oldstamp's time with whatever the cache returns for
            // stamp; nothing changes while disposition is off or the server is locked.
            if (!Model.Instance.DispoEnabled)
            {
                return;
            }
            if (Model.Instance.ServerLocked)
            {
                return;
            }

            // ID and Version come from the old entry, so the stored replacement keeps the record
            // identity and version of the entry it replaces.
            stamp.AssetTimestampID = oldstamp.AssetTimestampID;
            stamp.Version = oldstamp.Version;
            Model.Instance.JustChangedATS.Add(stamp);
            // The key is oldstamp.Timestamp, not stamp.Timestamp, so if the two times differ the
            // entry stays under the old time.
            this.stamplist[oldstamp.Timestamp] = this.Cache.UpdateAssetTimestamp(stamp);
        }

        private void RemoveStampIntern(DateTime date)
        {
            // Disposition is checked before the lookup and the server lock after it, so a missing
            // date returns quietly either way.
            if (!Model.Instance.DispoEnabled)
            {
                return;
            }

            var stamp = new AssetTimestamp();

            if (!this.stamplist.TryGetValue(date, out stamp)) return;

            if (Model.Instance.ServerLocked)
            {
                return;
            }

            // The stamp is recorded and handed to the cache for deletion before it leaves the
            // local list.
            Model.Instance.JustChangedATS.Add(stamp);
            this.Cache.DeleteAssetTimestamp(stamp);
            this.stamplist.Remove(date);
        }

        private void AddStampIntern(ref AssetTimestamp stamp)
        {
            // Because stamp is passed by ref, the caller's variable ends up holding the object
            // returned by the cache, which may be null.
            if (stamp == null)
            {
                return;
            }
            if (!Model.Instance.DispoEnabled)
            {
                return;
            }
            if (Model.Instance.ServerLocked)
            {
                return;
            }

            // The stamp is recorded in JustChangedATS before creation, so it stays recorded even
            // when the cache returns null and nothing is added locally.
            Model.Instance.JustChangedATS.Add(stamp);
            stamp = this.Cache.CreateAssetTimestamp(stamp);
            if (stamp == null)
            {
                return;
            }
            this.stamplist.Add(stamp.Timestamp, stamp);
        }

        /// <summary>
        /// adds a stamp to the list
        /// </summary>
        /// <param name="stamp"></param>
        public void Add(ref AssetTimestamp stamp)
        {
            // An existing entry at the same time is changed rather than duplicated; otherwise a
            // new stamp is created through the cache.
            if (stamp == null)
            {
                return;
            }
            if (!Model.Instance.DispoEnabled)
            {
                return;
            }

            if (this.stamplist.ContainsKey(stamp.Timestamp))
            {
                var oldstamp = new AssetTimestamp();
                if (!this.stamplist.TryGetValue(stamp.Timestamp, out oldstamp)) return;
                // Example: if the existing 09:00 entry has a Location, any incoming 09:00 stamp
                // replaces it; if it has none, an incoming stamp without Location is ignored and
                // one with a Location replaces it.
                if (oldstamp.Location != null)
                {
                    this.ChangeStampIntern(ref oldstamp, stamp);
                    return;
                }
                else
                {
                    if (stamp.Location == null)
                    {
                        return;
                    }
                    this.ChangeStampIntern(ref oldstamp, stamp);
                    return;
                }
            }

            this.AddStampIntern(ref stamp);
        }

        internal void RemoveAll()
        {
            // Each stored stamp is deleted through Model.Instance.Client directly, bypassing the
            // cache, JustChangedATS and the disposition and lock checks; the local list is emptied
            // afterwards.
            foreach (var assetTS in stamplist.Values)
            {
                Model.Instance.Client.DeleteAssetTimestamp(assetTS);
            }
            this.stamplist.Clear();
        }

        /// <summary>
        /// adds a stamp to the list
        /// </summary>
        /// <param name="stamp"></param>
        public void Load(AssetTimestamp stamp)
        {
            if (stamp == null)
            {
                return;
            }
            if (!Model.Instance.DispoEnabled)
            {
                return;
            }

            // The existing entry at the same time wins and the incoming stamp is dropped, unlike
            // Add, which changes the existing one.
            if (this.stamplist.ContainsKey(stamp.Timestamp))
            {
                return;
            }
            this.stamplist.Add(stamp.Timestamp, stamp);
        }

        public void Load(List<AssetTimestamp> list)
        {
            foreach (var stamp in list)
            {
                if (stamp == null)
                {
                    continue;
                }

                // A duplicate time first goes through RemoveClean, which deletes the old entry via
                // the cache; if that removal is skipped because disposition is off or the server
                // is locked, the following Load finds the key still present and keeps the old
                // entry.
                if (this.stamplist.ContainsKey(stamp.Timestamp))
                {
                    this.RemoveClean(stamp.Timestamp);
                }

                this.Load(stamp);
            }
        }

        /// <summary>
        /// removes a stamp from the list, if there is one on that date
        /// and changes the timestamps location to "busy"
        /// </summary>
        /// <param name="date"></param>
        public void RemoveStart(DateTime date)
        {
            if (!Model.Instance.DispoEnabled)
            {
                return;
            }
            // The lookup and every later step use the date after Model.CleanTime, not the value
            // passed in.
            date = Model.CleanTime(date);
            if (this.stamplist.ContainsKey(date))
            {
                // With no earlier stamp, or an earlier one without Location, the stamp at date is
                // deleted outright.
                var before = this.GetBefore(date);
                if (before == null)
                {
                    this.RemoveStampIntern(date);
                }
                else
                {
                    if (before.Location == null)
                    {
                        this.RemoveStampIntern(date);
                        return;
                    }
                    // Otherwise the entry is kept but replaced. Example: with entries at 08:00
                    // (with Location) and 10:00, RemoveStart(10:00) leaves a 10:00 entry with
                    // LocationID null, carrying asset, creator, owner, order item, State and
                    // Status from 08:00 and ID and Version from the old 10:00 entry.
                    int ind = this.GetIndex(date);
                    if (ind < 0) return;
                    var ATS = this.stamplist.ElementAt(ind);

                    var stamp = new AssetTimestamp();
                    stamp.Timestamp = date;
                    stamp.LocationID = null;
                    stamp.AssetTimestampID = ATS.AssetTimestampID;
                    stamp.AssetID = before.AssetID;
                    stamp.CreatedBy = before.CreatedBy;
                    stamp.OwnerID = before.OwnerID;
                    stamp.OrderItemID = before.OrderItemID;
                    stamp.State = before.State;
                    stamp.Status = before.Status;
                    stamp.Version = ATS.Version;

                    this.ChangeStampIntern(ref ATS, stamp);
                }
            }
        }

        /// <summary>
        /// removes the stamp on the end time, if its location is "busy"
        /// </summary>
        /// <param name="date"></param>
        public void RemoveEnd(DateTime date)
        {
            if (!Model.Instance.DispoEnabled)
            {
                return;
            }
            // As in RemoveStart, the cleaned date is used; only a stamp without Location is
            // removed, and one with a Location stays.
            date = Model.CleanTime(date);
            if (this.stamplist.ContainsKey(date))
            {
                var stamp = new AssetTimestamp();

                if (!this.stamplist.TryGetValue(date, out stamp)) return;
                if (stamp == null)
                {
                    return;
                }
                if (stamp.Location == null)
                {
                    this.RemoveStampIntern(date);
                }
            }
        }

        public void RemoveClean(DateTime date)
        {
            // There is no CleanTime here, so date must match a key exactly; RemoveStampIntern
            // still applies the disposition and lock checks.
            if (this.stamplist.ContainsKey(date))
            {
                this.RemoveStampIntern(date);
            }
        }

        /// <summary>
        /// gets a stamp from the list
        /// </summary>
        /// <param name="date"></param>
        private AssetTimestamp Get(DateTime date)
        {
            if (this.stamplist == null)
            {
                return null;
            }
            if (this.stamplist.Count < 1)
            {
                return null;
            }
            if (this.stamplist.ContainsKey(date))
            {
                // Returns the value at the key's position, or null for an empty list or an unknown
                // date.
                var ind = this.stamplist.IndexOfKey(date);
                return this.stamplist.Values[ind];
            }
            return null;
        }

        /// <summary>
        /// gets the index of a stamp in the list
        /// </summary>
        /// <param name="date"></param>
        private int GetIndex(DateTime date)
        {
            if (this.stamplist == null)
            {
                return -1;
            }
            if (this.stamplist.Count < 1)
            {
                return -1;
            }
            if (this.stamplist.ContainsKey(date))
            {
                // -1 signals an empty list or an unknown date, and RemoveStart stops on it.
                return this.stamplist.IndexOfKey(date);
            }
            return -1;
        }

        /// <summary>
        /// returns the previous stamp if there is one before the selected date
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private AssetTimestamp GetBefore(DateTime date)
        {
            if (this.stamplist == null)
            {
                return null;
            }
            if (this.stamplist.Count < 1)
            {
                return null;
            }
            if (this.stamplist.ContainsKey(date))
            {
                // For a stored date the entry one position earlier is returned, or null when the
                // date is first.
                var ind = this.stamplist.IndexOfKey(date);
                if (ind < 1)
                {
                    return null;
                }
                return this.stamplist.Values[ind - 1];
            }
            // For an unstored date the list is scanned from the end, skipping null entries, and
            // the first entry earlier than date is returned; with keys 08:00 and 10:00, date 09:00
            // returns the 08:00 stamp.
            for (var i = this.stamplist.Count - 1; i >= 0; i--)
            {
                var stamp = this.stamplist.Values[i];
                if (stamp != null)
                {
                    if (stamp.Timestamp < date)
                    {
                        return stamp;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// deletes the list
        /// </summary>
        internal void Clear()
        {
            // Empties only the local list; neither the cache nor the client is told.
            this.stamplist.Clear();
        }

        internal void LoadUpdatedTimestamp(AssetTimestamp stamp)
        {
            if (stamp == null)
            {
                return;
            }
            if (!Model.Instance.DispoEnabled)
            {
                return;
            }

            // A stamp with Status 99 removes the entry at its time and is not stored again; any
            // other status replaces that entry.
            if (this.stamplist.ContainsKey(stamp.Timestamp))
            {
                this.stamplist.Remove(stamp.Timestamp);
                if (stamp.Status != 99)
                {
                    this.stamplist.Add(stamp.Timestamp, stamp);
                }

                return;
            }
            // When no entry has the stamp's time, an entry with the same AssetTimestampID is
            // looked up instead; the method returns right after changing the list, so enumeration
            // over Values does not continue on a modified collection.
            foreach (var item in stamplist.Values)
            {
                if (item.AssetTimestampID == stamp.AssetTimestampID)
                {
                    if (stamp.Status == 99)
                    {
                        stamplist.Remove(item.Timestamp);
                    }
                    else
                    {
                        // The entry under the old time key is removed and the stamp is stored
                        // under its own Timestamp.
                        stamplist.Remove(item.Timestamp);
                        stamplist.Add(stamp.Timestamp, stamp);
                    }

                    return;
                }
            }
            // With neither a time nor an ID match, the stamp is added as new unless its Status is
            // 99.
            if (stamp.Status != 99)
            {
                this.stamplist.Add(stamp.Timestamp, stamp);
            }
        }

        public override string ToString()
        {
            // Returns the timestamps in list order separated by ", ", or an empty string when the
            // list is empty.
            if (stamplist.Count < 1)
            { return ""; }
            string strRet = "";
            foreach (AssetTimestamp ats in this.stamplist.Values)
            {
                if (strRet.Length == 0)
                {
                    strRet = ats.Timestamp.ToString();
                }
                else
                {
                    strRet = strRet + ", " + ats.Timestamp.ToString();
                }
            }
            return strRet;
        }
    }
}
