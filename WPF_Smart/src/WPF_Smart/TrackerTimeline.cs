/*
 * Keeps one asset's tracker timestamps in time order and answers questions over them: which
 * location applies at a time, when the next stamp after a time comes, and how many working or
 * operating hours were spent at a location. Tracker lookups and the three attribute type IDs are
 * static and shared by all instances. Until UpdateTrackerCache runs, the cache is empty and the
 * IDs keep their initial value. Operating hours at an arbitrary moment are interpolated between
 * the nearest stamps that carry a value, weighted by working hours from Workdays.global. The
 * location totals walk the stamps in order, keep a count of items at the location, and add each
 * interval's hours times that count.
 */
using System;
using System.Collections.Generic;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    public class TrackerTimeline
    {
        public Asset asset { get; }
        /// <summary>
        /// Keyed by local timestamp, so keys are unique and Values come back in time order;
        /// AddStamp shifts colliding stamps to keep the keys unique.
        /// </summary>
        private SortedList<DateTime, TrackerTimestamp> stamplist;

        /// <summary>
        /// Static, so it is shared by every timeline and filled only by UpdateTrackerCache.
        /// </summary>
        private static Dictionary<long,Tracker> TrackerCache = new Dictionary<long, Tracker>(); // one is enough since they are all 1:1 linked

        /// <summary>
        /// Chooses whether Clip passes times through Workdays.global.ClipDay.
        /// OperatingHoursAtLocationDuring overwrites it from the config on each call, so the new
        /// value stays in effect for later Clip calls on this instance.
        /// </summary>
        private bool clip = true;

        /// <summary>
        /// Read by the attribute getters below and set only in UpdateTrackerCache.
        /// </summary>
        private static long ActivityHoursAttributeTypeID = 0;
        private static long OPHoursAttributeTypeID = 0;
        private static long ActivityHoursPerDayAttributeTypeID = 0;

        public TrackerTimeline(Asset parentasset) {
            asset = parentasset;
            stamplist = new SortedList<DateTime, TrackerTimestamp>();
        }

        /// <summary>
        /// Rebuilds the cache from Model.Instance.TrackerList. Add throws on a duplicate TrackerID,
        /// and the empty catch keeps the first tracker seen for that ID.
        /// </summary>
        static public void UpdateTrackerCache() {
            TrackerCache.Clear();
            foreach (Tracker tracker in Model.Instance.TrackerList) {
                try {
                    TrackerCache.Add(tracker.TrackerID, tracker);
                }
                catch {
                    // no problem, already in there
                }
            }
            ActivityHoursAttributeTypeID = Model.Instance.GetFixAttributeType("ACTIVITYHOURS", EntityTypes.etTracker).AttributeTypeID;
            OPHoursAttributeTypeID = Model.Instance.GetFixAttributeType("OPHOURS", EntityTypes.etTracker).AttributeTypeID;
            ActivityHoursPerDayAttributeTypeID = Model.Instance.GetFixAttributeType("ACTIVITYHOURSDAILY", EntityTypes.etTracker).AttributeTypeID;
        }

        /// <summary>
        /// Returns null when the ID is not cached, because TryGetValue leaves the out value at its
        /// default.
        /// </summary>
        public static Tracker GetTracker(long trackerid) {
            Tracker tracker;
            TrackerCache.TryGetValue(trackerid, out tracker);
            return tracker;
        }

        /// <summary>
        /// Changes the stamp's own TimestampLocal while its time is taken, moving it 1 ms later
        /// each time until the key is free. For example, three stamps at 10:00:00.000 end up at
        /// .000, .001 and .002. Any exception is swallowed, and the stamp is then not stored.
        /// </summary>
        public void AddStamp(TrackerTimestamp stamp) {
            try {
                while (stamplist.ContainsKey(stamp.TimestampLocal)) {
                    // this can occur if two events of the same type are logged at the exact same time (e.g. DEL+PUT)
                    // -> make sure that we log all these events, only slightly further apart than they actually occured
                    stamp.TimestampLocal = stamp.TimestampLocal.AddMilliseconds(1);
                }
                stamplist.Add(stamp.TimestampLocal, stamp);
            }
            catch {
            }
        }

        /// <summary>
        /// Counts stamps in the half-open range [from, until) with a full linear scan.
        /// StampsBetween uses the same bounds and returns the matching stamps in time order.
        /// </summary>
        public int NumStampsBetween(DateTime from, DateTime until) {
            int counter = 0;
            foreach (TrackerTimestamp timestamp in stamplist.Values) {
                if (timestamp.TimestampLocal >= from && timestamp.TimestampLocal < until) {
                    ++counter;
                }
            }
            return counter;
        }

        public List <TrackerTimestamp> StampsBetween(DateTime from, DateTime until) {
            List<TrackerTimestamp> list = new List<TrackerTimestamp>();
            foreach (TrackerTimestamp timestamp in stamplist.Values) {
                if (timestamp.TimestampLocal >= from && timestamp.TimestampLocal < until) {
                    list.Add(timestamp);
                }
            }
            return list;
        }

        /// <summary>
        /// Picks the activity-hours or the operating-hours attribute. The result is null when the
        /// stamp has no value for it.
        /// </summary>
        public double? GetOperatingHoursFrom(TrackerTimestamp stamp, bool ActivityHours) {
            return stamp.GetAttributeDoubleValue(ActivityHours ? ActivityHoursAttributeTypeID : OPHoursAttributeTypeID);
        }

        /// <summary>
        /// Fills both outs in every case and returns true when at least one of them has a value.
        /// </summary>
        public bool GetOPandAC(TrackerTimestamp stamp, out double? OPHour, out double? ACHour) {
            OPHour = stamp.GetAttributeDoubleValue(OPHoursAttributeTypeID);
            ACHour = stamp.GetAttributeDoubleValue(ActivityHoursAttributeTypeID);
            if (OPHour != null || ACHour != null) {
                return true;
            }
            return false;
        }

        public double? GetActivityHoursPerDay(TrackerTimestamp stamp) {
            return stamp.GetAttributeDoubleValue(ActivityHoursPerDayAttributeTypeID);
        }

        /// <summary>
        /// Returns null unless there are at least two stamps and date lies between the first and
        /// last key. From the stamp at or before date it walks backward to the nearest stamp with a
        /// value. It then walks forward from the next index to the nearest later stamp with a value
        /// and interpolates linearly by working hours.
        /// </summary>
        public double? GetOperatingHoursAt(DateTime date, bool ActivityHours) {
            if (stamplist.Count < 2) { return null; }
            if (stamplist.Keys[0] > date) { return null; }
            if (stamplist.Keys[stamplist.Count - 1] < date) { return null; }

            int AfterIndex = GetFirstRelevantIndex(date);
            int firstindex = AfterIndex; // will travel BACKWARD !!!
            DateTime earlierdate = new DateTime();
            double earlierOH = -1.0;
            for (; firstindex >= 0; --firstindex) { // go backward to beginning
                TrackerTimestamp earlierstamp = stamplist.Values[firstindex];
                double? earlierOHnullable = GetOperatingHoursFrom(earlierstamp, ActivityHours);
                if (earlierOHnullable != null && earlierOHnullable.HasValue) {
                    earlierOH = earlierOHnullable.Value;
                    earlierdate = earlierstamp.TimestampLocal;
                    break;
                }
            }
            if (firstindex < 0) { return null; }
            if (earlierOH < 0) { return null; }
            // If no working hours pass between the earlier stamp and date, the earlier value is
            // returned directly.
            double hourslater = Workdays.global.WorkingHoursDuring(earlierdate, date);
            if (hourslater < 0.0001) { return earlierOH; }

            int laterindex = AfterIndex + 1; // start with the directly next stamp 
            double laterOH = -1;
            DateTime laterdate = new DateTime();
            for (; laterindex < stamplist.Count; ++laterindex) { // go forward to end
                TrackerTimestamp laterstamp = stamplist.Values[laterindex];
                double? laterOHnullable = GetOperatingHoursFrom(laterstamp, ActivityHours);
                if (laterOHnullable != null && laterOHnullable.HasValue) {
                    laterOH = laterOHnullable.Value;
                    laterdate = laterstamp.TimestampLocal;
                    break;
                }
            }
            // Returns null if there is no later value, or if the later value or date is below the
            // earlier one.
            if (laterindex >= stamplist.Count) { return null; }
            if (laterOH < 0) { return null; }
            if (laterOH < earlierOH) { return null; }
            if (laterdate < earlierdate) { return null; }

            double hoursearlier = Workdays.global.WorkingHoursDuring(date, laterdate);
            if (hoursearlier < 0.0001) { return laterOH; }

            // Example: an earlier value of 100 and a later value of 110, with 2 working hours from
            // the earlier stamp to date and 8 from date to the later stamp, give (2*110 + 8*100) /
            // 10 = 102.
            return (hourslater * laterOH + hoursearlier * earlierOH) / (hourslater + hoursearlier);
        }

        /// <summary>
        /// Binary search over the keys: an exact match returns its index, otherwise the result is
        /// the index of the last key before 'after'. For keys 08:00, 10:00 and 12:00 with after at
        /// 11:00, the search ends with low at 2 and returns 1. An empty list, a time before the
        /// first key, or a time past the last key all return 0; GetOperatingHoursAt rules out the
        /// last case beforehand.
        /// </summary>
        public int GetFirstRelevantIndex(DateTime after) { // returns the index of first entry before 'after' (if exists)
            Int32 high = stamplist.Count - 1;
            if (high < 0) { return 0; }
            Int32 low = 0;
            while (low <= high) { // binary search
                Int32 middle = (high + low) / 2;
                DateTime middleDT = stamplist.Keys[middle];
                if (middleDT < after) {
                    low = middle + 1;
                } else if (middleDT > after) {
                    high = middle - 1;
                } else {
                    return middle;
                }
            }
            if (high < 0) { return 0; }
            if (low <= 0) { return 0; }
            if (low < stamplist.Count) {
                return low - 1;
            } else {
                return 0;
            }
        }

        /// <summary>
        /// Returns the working hours of [from, until) after clamping it to [min, max], or 0 when
        /// the range is empty or lies wholly outside.
        /// </summary>
        private double HoursDuring(DateTime from, DateTime until, DateTime min, DateTime max) {
            if (from >= until) { return 0; }
            if (from >= max) { return 0; }
            if (until <= min) { return 0; }
            if (from < min) { from = min; }
            if (until > max) { until = max; }
            return Workdays.global.WorkingHoursDuring(from, until);
        }

        /// <summary>
        /// Clamps like HoursDuring but returns the difference between the interpolated readings at
        /// both ends. It returns null if either end cannot be interpolated, which makes the
        /// caller's whole total null.
        /// </summary>
        private double? OperatingHoursDuring(DateTime from, DateTime until, DateTime min, DateTime max, bool ActivityHours) {
            if (from >= until) { return (double)0; }
            if (from >= max) { return (double)0; }
            if (until <= min) { return (double)0; }
            if (from < min) { from = min; }
            if (until > max) { until = max; }
            double? start = GetOperatingHoursAt(from, ActivityHours);
            if (start == null) { return null; }
            double? end = GetOperatingHoursAt(until, ActivityHours);
            if (end == null) { return null; }
            return end - start;
        }

        /// <summary>
        /// A stamp changes location only if its tracker is cached and has a type. QR trackers pass
        /// whatever their LocationID is; other trackers need a non-null, nonzero LocationID.
        /// </summary>
        private bool LegitStampLocation(TrackerTimestamp stamp) {
            if (stamp == null) {
                return false;
            }
            Tracker tracker = GetTracker(stamp.TrackerID);
            if (tracker == null) {
                return false;
            }
            if (tracker.TrackerTypeID == null) {
                return false;
            }
            if (tracker.IsQRTracker()) { // for QR, the Amount is also a valid Location!
                return true;
            }
            if (stamp.LocationID == null) {
                return false;
            }
            if (stamp.LocationID.Value == 0) {
                return false;
            }
            return true;
        }

        private DateTime Clip(DateTime org) {
            if (clip) {
                return Workdays.global.ClipDay(org, 12);
            } else {
                return org;
            }
        }

        /// <summary>
        /// Scans in order and keeps the location of the last qualifying stamp whose time is not
        /// after dateTime, or null if none qualifies. amount keeps the last non-null Amount among
        /// those stamps and is otherwise 0.
        /// </summary>
        public long? LocationIDAt(DateTime dateTime, out int amount) { // returns last matching before, not at exactly (time) !
            long? foundlocationid = null;
            amount = 0;
            for (int i = 0; i < stamplist.Count; ++i) {
                TrackerTimestamp stamp = stamplist.Values[i]; // advance chronologically
                if (stamp.TimestampLocal > dateTime) {
                    return foundlocationid;
                }
                if (LegitStampLocation(stamp)) {
                    foundlocationid = stamp.LocationID;
                    if (stamp.Amount != null) {
                        amount = stamp.Amount.Value;
                    }
                }
            }
            return foundlocationid;
        }


        /// <summary>
        /// Returns the time of the first stamp strictly after AfterDateTime, or null if there is
        /// none. The out values come from the last qualifying stamp up to and including the
        /// returned one, so they give the state that stamp brings.
        /// </summary>
        public DateTime? NextAfter(DateTime AfterDateTime, out long? locationid, out int amount) {
            locationid = null;
            amount = 0;
            for (int i = 0; i < stamplist.Count; ++i) {
                TrackerTimestamp stamp = stamplist.Values[i]; // advance chronologically
                if (LegitStampLocation(stamp)) {
                    locationid = stamp.LocationID;
                    if (stamp.Amount != null) {
                        amount = stamp.Amount.Value;
                    }
                }
                if ((stamp.TimestampLocal > AfterDateTime)) {
                    return stamp.TimestampLocal;
                }
            }
            return null;
        }


        /// <summary>
        /// For each interval between consecutive stamps, adds the working hours inside [from,
        /// until] times the item count at the location during that interval. The first stamp sets
        /// the starting count from its LocationID alone, without LegitStampLocation. Later stamps
        /// change the count only when they qualify: another location resets it to 0, and the same
        /// location sets it to Amount, or 1 if Amount is null.
        /// </summary>
        public double HoursAtLocationDuring(Location location, DateTime from, DateTime until) {
            if (stamplist == null) { return 0; }
            if (stamplist.Count < 1) { return 0; }
            if (until < from) { return 0; }

            // Both bounds, and every stamp time below, go through the same ClipDay call with 12.
            from = Workdays.global.ClipDay(from, 12);
            until = Workdays.global.ClipDay(until, 12);

            int chargecount = 0; // backpack, thus multiple entries per tracker allowed !
            double minutesincharge = 0;
            TrackerTimestamp prevstamp = stamplist.Values[0];
            if (prevstamp.LocationID == location.LocationID) {
                if (prevstamp.Amount != null) { // define how many items are "in" location
                    chargecount = prevstamp.Amount.Value;
                } else {
                    chargecount = 1;
                }
            }
            for (int i = 1; i < stamplist.Count; ++i) {
                TrackerTimestamp stamp = stamplist.Values[i]; // advance chronologically
                // Intervals that end before from are skipped, and HoursDuring clamps the rest. For
                // example, a count of 3 over an interval with 4 working hours inside the range
                // adds 12.
                if (stamp.TimestampLocal >= from) {
                    if (chargecount > 0) {
                        minutesincharge += HoursDuring(Workdays.global.ClipDay(prevstamp.TimestampLocal, 12), Workdays.global.ClipDay(stamp.TimestampLocal, 12), from, until) * chargecount;
                    }
                }

                if (LegitStampLocation(stamp)) {
                    if (stamp.LocationID != location.LocationID) {
                        chargecount = 0; // not in location anymore
                    } else { // same location again
                        if (stamp.Amount != null) { // one more (or less) item in it
                            chargecount = stamp.Amount.Value;
                        } else {
                            chargecount = 1; // 1 by default
                        }
                    }
                }
                prevstamp = stamp;
                // Stops after the first stamp past until, since later intervals would clamp to
                // zero.
                if (prevstamp.TimestampLocal > until) {
                    break;
                }
            }
            // now also from last status change necessary...
            if (chargecount > 0) {
                minutesincharge += HoursDuring(Workdays.global.ClipDay(prevstamp.TimestampLocal, 12), until, from, until) * chargecount;
            }
            return minutesincharge;
        }

        /// <summary>
        /// Works like HoursAtLocationDuring but sums differences of interpolated operating or
        /// activity hours instead of working hours. Any interval that cannot be interpolated makes
        /// the whole result null. An empty list gives 0, and until before from gives null.
        /// </summary>
        public double? OperatingHoursAtLocationDuring(Location location, DateTime from, DateTime until, bool ActivityHours) {
            if (stamplist == null) { return (double)0; }
            if (stamplist.Count < 1) { return (double)0; }
            if (until < from) { return null; }

            clip = Model.Instance.Config.Clip2OPH;

            from = Clip(from);
            until = Clip(until);

            int chargecount = 0; // backpack, thus multiple entries per tracker allowed !
            double minutesincharge = 0;
            TrackerTimestamp prevstamp = stamplist.Values[0];
            if (prevstamp.LocationID == location.LocationID) {
                if (prevstamp.Amount != null) { // define how many items are "in" location
                    chargecount = prevstamp.Amount.Value;
                } else {
                    chargecount = 1;
                }
            }
            for (int i = 1; i < stamplist.Count; ++i) {
                TrackerTimestamp stamp = stamplist.Values[i]; // advance chronologically

                // Unlike HoursAtLocationDuring, there is no from check here; OperatingHoursDuring
                // returns 0 for intervals that end at or before from.
                if (chargecount > 0) {
                    double? minutesduring = OperatingHoursDuring(Clip(prevstamp.TimestampLocal), Clip(stamp.TimestampLocal), from, until, ActivityHours);
                    if (minutesduring == null) { return null; }

                    minutesincharge += minutesduring.Value * chargecount;
                }
                if (LegitStampLocation(stamp)) {
                    if (stamp.LocationID != location.LocationID) {
                        chargecount = 0; // not in location anymore
                    } else { // same location again
                        if (stamp.Amount != null) { // one more (or less) item in it
                            chargecount = stamp.Amount.Value;
                        } else {
                            chargecount = 1; // 1 by default
                        }
                    }
                }
                prevstamp = stamp;
                if (prevstamp.TimestampLocal > until) {
                    break;
                }
            }
            // now also from last status change necessary...
            if (chargecount > 0) {
                double? minutesduring = OperatingHoursDuring(Clip(prevstamp.TimestampLocal), until, from, until, ActivityHours);
                if (minutesduring == null) { return null; }

                minutesincharge += minutesduring.Value * chargecount;
            }
            return minutesincharge;
        }

    }
}
