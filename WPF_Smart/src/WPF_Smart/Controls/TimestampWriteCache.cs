/*
 * Queues creates, updates and deletes of AssetTimestamp records for the asset of one
 * TimeLineStampList and sends them to the server client on flush. New records get negative
 * temporary ids. addList holds pending creates and updates by id, delList holds pending deletes,
 * and translateList maps a sent id to the record the server returned, so later edits can reach the
 * real id. Each change registers the cache in the static dirtyCaches by asset id, and
 * CleanupAllDirty flushes every registered cache. One static mutex serialises list access across
 * all instances.
 */
using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace WPF_Smart.Controls
{
    class TimestampWriteCache : ITimestampWriteCache
    {
        /// <summary>
        /// Static and never reset, so temporary ids stay unique across all caches.
        /// </summary>
        private static int unknownid = -1;
        /// <summary>
        /// Shared by every instance, so a flush of one asset blocks edits to any other. A .NET
        /// Mutex is reentrant for its owning thread, which lets CleanUp hold it while WriteCache
        /// takes it again, as long as each wait has its own release.
        /// </summary>
        private static Mutex mutex = new Mutex();
        private TimeLineStampList Parent;

        private Dictionary<long, AssetTimestamp> addList = new Dictionary<long, AssetTimestamp>();
        private List<AssetTimestamp> delList = new List<AssetTimestamp>();
        private Dictionary<long, AssetTimestamp> translateList = new Dictionary<long, AssetTimestamp>();

        /// <summary>
        /// Holds one cache per asset id. AddDirty keeps the first cache registered for an id and
        /// ignores later ones.
        /// </summary>
        private static Dictionary<long, TimestampWriteCache> dirtyCaches = new Dictionary<long, TimestampWriteCache>();

        //Helpers
        private static Mutex listmutex = new Mutex();
        static int taskswaiting = 0;
        static List<Tuple<AssetTimestamp, long>> ResultList = new List<Tuple<AssetTimestamp, long>>();

        public TimestampWriteCache(TimeLineStampList parent)
        {
            Parent = parent;
        }

        private void AddDirty()
        {
            long id = Parent.Asset.AssetID;
            if (!dirtyCaches.ContainsKey(id))
            {
                dirtyCaches.Add(id, this);
            }
        }

        private void RemoveDirty()
        {
            long id = Parent.Asset.AssetID;
            if (dirtyCaches.ContainsKey(id))
            {
                dirtyCaches.Remove(id);
            }
        }

        /// <summary>
        /// Iterates over a copy because WriteCache can call RemoveDirty, which edits the
        /// dictionary. The final Clear also drops registrations whose writes were refused and stay
        /// queued in their lists.
        /// </summary>
        public static void CleanupAllDirty()
        {
            foreach(var item in dirtyCaches.Values.ToList())
            {
                item.WriteCache();
            }

            dirtyCaches.Clear();
        }

        /// <summary>
        /// Flushes the queue, then discards everything still pending, including writes the server
        /// refused.
        /// </summary>
        public void CleanUp()
        {
            mutex.WaitOne();
            try
            {
                WriteCache();
                addList.Clear();
                delList.Clear();
                translateList.Clear();
                RemoveDirty();
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }


        /// <summary>
        /// Returns early, without taking the mutex, when nothing is queued or no client exists.
        /// Deletes are sent first, then creates and updates, chosen by the sign of the id.
        /// </summary>
        private void WriteCache()
        {
            if(addList.Count < 1 && delList.Count < 1)
            {
                return;
            }

            if (Model.Instance.Client == null)
            {
                return;
            }

            mutex.WaitOne();
            try
            {

            // Each delete is sent and removed once, and the server's result is not checked.
            foreach (var item in delList.ToList())
            {
                Model.Instance.Client.DeleteAssetTimestamp(item);
                delList.Remove(item);
            }

            delList.Clear();

            foreach (var item in addList.Values.ToList())
            {
                AssetTimestamp timestamp = null;
                // Example: a record created with temporary id -3 is sent through
                // CreateAssetTimestamp. If the server returns a record with id 57, the entry under
                // -3 leaves addList, translateList maps -3 to that record, and the matching Parent
                // entry takes id 57 and the new Version.
                long oldid = item.AssetTimestampID;
                if (oldid < 0)
                {
                    timestamp = Model.Instance.Client.CreateAssetTimestamp(item);
                }
                else
                {
                    timestamp = Model.Instance.Client.UpdateAssetTimestamp(item);
                }

                // A write the server refused stays queued and is sent again with the next flush.
                if (timestamp != null)
                {
                    addList.Remove(oldid);
                    if (translateList.ContainsKey(oldid))
                    {
                        translateList[oldid] = timestamp;
                    }
                    else
                    {
                        translateList.Add(oldid, timestamp);
                    }

                    int index = Parent.values().FindIndex(x => x.AssetTimestampID == oldid);
                    if (index >= 0)
                    {
                        var current = Parent.values()[index];
                        current.AssetTimestampID = timestamp.AssetTimestampID;
                        current.Version = timestamp.Version;

                        // Puts the Parent's entry back in local time, like the timestamps passed
                        // through the public methods.
                        if (current.Timestamp.Kind == DateTimeKind.Utc)
                        {
                            current.Timestamp = current.Timestamp.ToLocalTime();
                        }
                    }
                }
                
            }

            // The cache unregisters only when every create and update was accepted.
            if (addList.Count < 1)
            {
                RemoveDirty();
            }
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// True means nothing waits to be created or updated. Pending deletes are not counted.
        /// </summary>
        public bool EmptyAddList()
        {
            WriteCache();
            return (addList == null || addList.Count == 0);
        }

        public AssetTimestamp CreateAssetTimestamp(AssetTimestamp assetTimestamp)
        {
            if (assetTimestamp == null)
            {
                return null;
            }

            // ToLocalTime leaves a Local value as it is, but converts a Utc or Unspecified value
            // as if it were UTC.
            assetTimestamp.Timestamp = assetTimestamp.Timestamp.ToLocalTime();

            AddDirty();

            mutex.WaitOne();
            // The pre-decrement starts at -2, so temporary ids run -2, -3, -4 and so on, and never
            // collide with a server id of zero or above.
            assetTimestamp.AssetTimestampID = --unknownid;
            addList.Add(assetTimestamp.AssetTimestampID, assetTimestamp);
            mutex.ReleaseMutex();

            return assetTimestamp;
        }

        public bool DeleteAssetTimestamp(AssetTimestamp assetTimestamp, bool notimer = false)
        {
            if (assetTimestamp == null)
            {
                return false;
            }

            assetTimestamp.Timestamp = assetTimestamp.Timestamp.ToLocalTime();

            AddDirty();

            mutex.WaitOne();

            long oldid = assetTimestamp.AssetTimestampID;
            // A temporary id that has already been sent is replaced by the server's id and
            // version. Its translation is then dropped, so a second delete of the same object no
            // longer finds it.
            if ((oldid < 0) && translateList.ContainsKey(oldid)) //In addList
            {
                var newest = translateList[oldid];
                if (newest != null)
                {
                    assetTimestamp.AssetTimestampID = newest.AssetTimestampID;
                    assetTimestamp.Version = newest.Version;
                }
                translateList.Remove(oldid);
            }

            // A record still under a temporary id was never sent, so removing it from addList
            // cancels the create with no server call. An unknown temporary id returns false.
            if (assetTimestamp.AssetTimestampID < 0)
            {
                if(addList.ContainsKey(assetTimestamp.AssetTimestampID))
                {
                    addList.Remove(assetTimestamp.AssetTimestampID);
                } else
                {
                    // There is no finally block here, so each early return has to release the
                    // mutex itself.
                    mutex.ReleaseMutex();
                    return false;
                }
            } 
            else if (!notimer)
            {
                delList.Add(assetTimestamp);
            } else
            {
                // With notimer set, the delete goes to the server at once instead of waiting for
                // the next flush, and its result is discarded.
                bool result = Model.Instance.Client.DeleteAssetTimestamp(assetTimestamp);
            }

            mutex.ReleaseMutex();
            return true;
        }

        /// <summary>
        /// The interface path always queues the delete for the next flush.
        /// </summary>
        bool ITimestampWriteCache.DeleteAssetTimestamp(AssetTimestamp assetTimestamp)
        {
            return DeleteAssetTimestamp(assetTimestamp);
        }

        public AssetTimestamp UpdateAssetTimestamp(AssetTimestamp assetTimestamp)
        {
            if (assetTimestamp == null)
            {
                return null;
            }

            assetTimestamp.Timestamp = assetTimestamp.Timestamp.ToLocalTime();

            AddDirty();

            mutex.WaitOne();

            // The translation is kept here, unlike in DeleteAssetTimestamp, so further updates
            // through the same temporary id keep reaching the server record.
            if ((assetTimestamp.AssetTimestampID < 0) && translateList.ContainsKey(assetTimestamp.AssetTimestampID)) //In addList
            {
                var newest = translateList[assetTimestamp.AssetTimestampID];
                assetTimestamp.AssetTimestampID = newest.AssetTimestampID;
                assetTimestamp.Version = newest.Version;
            }

            // A temporary id not found in addList returns null. A record at zero or above replaces
            // any pending entry or is queued anew, and the flush sends it as an update.
            if (assetTimestamp.AssetTimestampID < 0)
            {
                if(addList.ContainsKey(assetTimestamp.AssetTimestampID))
                {
                    addList[assetTimestamp.AssetTimestampID] = assetTimestamp;
                } else
                {
                    mutex.ReleaseMutex();
                    return null;
                }
            } else if (addList.ContainsKey(assetTimestamp.AssetTimestampID))
            {
                addList[assetTimestamp.AssetTimestampID] = assetTimestamp;
            } else
            {
                addList.Add(assetTimestamp.AssetTimestampID, assetTimestamp);
            }

            mutex.ReleaseMutex();
            return assetTimestamp;
        }
    }
}
