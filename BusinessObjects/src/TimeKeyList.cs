/*
 * Stores values in a SortedList keyed by time. Every key passed in is first normalized through
 * Common.DispoHelper.CleanTime when that helper is set, so adding, looking up and removing all use
 * the same normalized key. Times that normalize to the same key share one slot, and entries stay
 * in ascending key order for index-based access.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;


namespace ElneRel.SmartDispo.BusinessObjects
{
    public class TimeKeyList<T>
    {
        SortedList<DateTime, T> list = new SortedList<DateTime, T>();

        public TimeKeyList()
        {
        }

        private DateTime CleanTime(DateTime dt)
        {
            // Without a DispoHelper the time is used as given, so keys must match to the tick.
            if (Common.DispoHelper == null)
                return dt;

            return Common.DispoHelper.CleanTime(dt);
        }

        public void Add(DateTime datetime, T obj)
        {
            var dt = CleanTime(datetime);

            // A duplicate normalized key is ignored and the first value is kept. The indexer
            // setter overwrites instead.
            if (list.ContainsKey(dt))
                return;

            list.Add(dt, obj);
        }

        public void Clear()
        {
            list.Clear();
        }

        public int Count
        {
            get { return list.Count; }
        }

        public int IndexOfKey(DateTime datetime)
        {
            // Returns -1 when the normalized key is absent, as SortedList does.
            return list.IndexOfKey(CleanTime(datetime));
        }

        public bool TryGetValue(DateTime datetime, out T value)
        {
            return list.TryGetValue(CleanTime(datetime), out value);
        }

        public T this[DateTime datetime]
        {
            // Throws KeyNotFoundException for a missing key. TryGetValue avoids that.
            get { return list[CleanTime(datetime)]; }
            set { list[CleanTime(datetime)] = value; }
        }

        public bool ContainsKey(DateTime datetime)
        {
            return list.ContainsKey(CleanTime(datetime));
        }

        public bool Remove(DateTime datetime)
        {
            return list.Remove(CleanTime(datetime));
        }

        public IList<T> Values
        {
            get 
            {
                // Builds a new list in ascending key order, so changes to it do not affect the
                // stored entries.
                IList<T> l = new List<T>();
                foreach (var i in list)
                {
                    l.Add(i.Value);
                }

                return l;
            }
        }

        public IList<DateTime> Keys
        {
            get
            {
                IList<DateTime> l = new List<DateTime>();
                foreach (var i in list)
                {
                    l.Add(i.Key);
                }

                return l;
            }
        }

        public T ElementAt(int index)
        {
            // Enumerates up to the index, and throws for an index outside 0 to Count - 1.
            return list.ElementAt(index).Value;
        }

        public DateTime DateTimeAt(int index)
        {
            return list.ElementAt(index).Key;
        }

        public override string ToString()
        {
            if (list.Count < 1)
                return "";

            string s = "";
            foreach (var kvp in list)
            {
                if (s.Length == 0)
                    s = kvp.Key.ToString();
                else
                    s += ", " + kvp.Key.ToString();
            }

            return s;
        }

        public string ToString2()
        {
            if (list.Count < 1)
                return "";

            string s = "";
            foreach (var kvp in list)
            {
                // Each key is wrapped in a DateTimeOffset, so the text includes a UTC offset: zero
                // for Utc-kind keys and the local offset for other kinds.
                if (s.Length == 0)
                    s = new DateTimeOffset(kvp.Key).ToString();
                else
                    s += ", " + new DateTimeOffset(kvp.Key).ToString();
            }

            return s;
        }
    }
}
