using System;
using System.Collections.Generic;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// Holds one asset's spans keyed by start time, mirrored by a stamp list where each span is a
    /// start stamp carrying its data plus a bare end stamp at its until time.
    /// </summary>
    public class TimeLineSpanList
    {
        public Asset asset
        {
            get;
        }

        private TimeKeyList<TimeLineSpan> list = new TimeKeyList<TimeLineSpan>();
        private TimeLineStampList stamplist = new TimeLineStampList();

        public TimeLineSpanList(Asset parentasset)
        {
            asset = parentasset;
            stamplist.Asset = parentasset;
        }

        public TimeLineSpan SelectedSpan
        {
            get;
            set;
        }

        /// <summary>
        /// The start stamp carries all span data; State stores the span type id, so State 0 is
        /// reserved for stamps that open no span.
        /// </summary>
        private AssetTimestamp NewStartTimestamp(TimeLineSpan span)
        {
            return new AssetTimestamp()
            {
                AssetID = asset.AssetID,
                TimestampLocal = span.from,
                OrderItemID = span.OrderItemID,
                State = (int)span.spantype.typeid,
                ProcessingState = span.ProcessingState,
                OwnerID = span.OwnerID,
                LocationID = span.LocationID,
                Amount = span.amount,
            };
        }

        /// <summary>
        /// End stamps have State 0, no location and amount 0, so UpdateSpans never starts a span
        /// from them.
        /// </summary>
        private AssetTimestamp NewEndTimestamp(TimeLineSpan span)
        {
            return new AssetTimestamp()
            {
                AssetID = asset.AssetID,
                TimestampLocal = span.until,
                OwnerID = default(Nullable<long>),
                Amount = 0,
                OrderItemID = default(Nullable<long>),
                State = 0,
                LocationID = default(Nullable<long>),
                ProcessingState = 0,
            };
        }

        /// <summary>
        /// Does the real insertion, rounding from and until with CleanTime first so the span key
        /// and both stamp keys match the rounded times the stamp list uses.
        /// </summary>
        public void AddIntern(TimeLineSpan span)
        {
            if (Common.DispoHelper == null || !Common.DispoHelper.DispoEnabled)
            {
                return;
            }

            if (asset == null)
            {
                return;
            }

            span.from = Common.DispoHelper?.CleanTime(span.from) ?? span.from;
            span.until = Common.DispoHelper?.CleanTime(span.until) ?? span.until;

            // The list keeps its own copy bound to this list, so later edits to the caller's span
            // object do not change the stored entry.
            list.Add(span.from, new TimeLineSpan(span, this));

            AssetTimestamp tmpStart = NewStartTimestamp(span);
            // Start is added before end, so when the end of a previous span falls on this start
            // the stamp list meets the start stamp with its location already at that key.
            stamplist.Add(ref tmpStart);

            AssetTimestamp tmpEnd = NewEndTimestamp(span);
            stamplist.Add(ref tmpEnd);

            // Runs after both stamps are written.
            span.reset_olduntil();
        }

        /// <summary>
        /// adding a span to the stamplist
        /// </summary>
        /// <param name="span">the new span</param>
        public void Add(TimeLineSpan span)
        {
            if (Common.DispoHelper == null || !Common.DispoHelper.DispoEnabled)
            {
                return;
            }

            // Spans are keyed only by start time, so a second span with the same from is dropped
            // rather than replacing the first.
            if (list.ContainsKey(span.from))
            {
                // found the span already in the list -> do not add it
                return;
            }

            span.AddTo(this);
        }

        /// <summary>
        /// Change für the from/until timestamps of an existing span
        /// </summary>
        /// <param name="oldspan">the orignial span to be replaced</param>
        /// <param name="newspan">the new span to take its place</param>
        public void Change(TimeLineSpan oldspan, TimeLineSpan newspan)
        {
            Change(oldspan.from, newspan);
        }

        /// <summary>
        /// Removes by the old start key and then adds again, because the key is the start time and
        /// cannot be changed in place.
        /// </summary>
        public void Change(DateTime oldfrom, TimeLineSpan newspan)
        {
            Remove(oldfrom);
            Add(newspan);
        }

        /// <summary>
        /// remove the start and also the end stamp for the given start/end keys
        /// </summary>
        /// <param name="from"></param>
        public void Remove(DateTime from)
        {
            if (Common.DispoHelper == null || !Common.DispoHelper.DispoEnabled)
            {
                return;
            }
            // Checked before TryGetValue, so a missing key returns without touching any stamps.
            if (!list.ContainsKey(from))
            {
                // wow,the span is not there
                return;
            }

            TimeLineSpan prev = new TimeLineSpan(null);
            bool rc = list.TryGetValue(from, out prev);
            if (!rc)
            {
                // don't know how this can happen
                return;
            }
            // The end stamp is found by the stored span's until, not by a caller value, so both
            // stamps written by AddIntern are removed.
            stamplist.RemoveStart(from);
            stamplist.RemoveEnd(prev.until);

            // The span entry goes only after its stamps, because prev.until is read from it.
            list.Remove(from);
        }

        /// <summary>
        /// removes that list's start/end stamps to make this span disappear.
        /// <see cref="Remove(DateTime)"/>
        /// </summary>
        /// <param name="span"></param>
        public void Remove(TimeLineSpan span)
        {
            Remove(span.from);
        }

        /// <summary>
        /// Deletes every stamp through the helper before clearing spans, which leaves the span list
        /// empty even when dispo is disabled.
        /// </summary>
        public void RemoveAll()
        {
            stamplist.RemoveAll();
            list.Clear();
        }

        /// <summary>
        /// Remuves all stamps "between",i.e an existing SPAN between the given stamps are going
        /// away, i.e chnages in amount make the SPAN go away...
        /// <br/>
        /// <remarks>
        /// Either:
        /// set spans within the range to completely between from and until or
        /// set spans at the border to end/start at the border (f<until or until>from), add some  new
        /// spans too which will be the middle part that lays not inside the range
        /// </remarks>
        /// </summary>
        /// <param name="from"></param>
        /// <param name="until"></param>
        public void RemoveBetween(DateTime from, DateTime until)
        {
            if (Common.DispoHelper == null || !Common.DispoHelper.DispoEnabled)
            {
                return;
            }

            var during = getDuring(from, until);
            if (during == null)
            {
                return ;
            }
            if (during.Count < 1)
            {
                return ;
            }
            // A span over a range border is cut at that border, the outside piece is added back as
            // a new span, and the inside part is then removed. Example: a span from 08:00 to 12:00
            // with a range from 10:00 to 11:00 leaves spans from 08:00 to 10:00 and from 11:00 to
            // 12:00.
            foreach (var span in during)
            {
                if (span.from < from)
                {
                    /* split span */
                    DateTime old = span.from;
                    TimeLineSpan prevspan = span.Copy(this);
                    // The span is moved to start at the border before the head copy is added, so
                    // the two never share a start key.
                    span.from = from;

                   Change(old, span);

                    prevspan.until = from;
                    Add(prevspan);
                }

                if (span.until > until)
                {
                    TimeLineSpan follower = span.Copy(this);
                    span.until = until;
                    // The start key is unchanged here, so Change only rewrites the end stamp at
                    // the new until.
                    Change(span.from, span);

                    follower.from = until;
                    Add(follower);
                }

                Remove(span);
            }
        }

        /// <summary>
        /// Joins/appends the new span with the existing one.
        /// <pre>
        /// join.start==org.start and join.until==org.until->nothing is to be done
        /// join.start==org.start and join.until!=org.until->org.until = join.until
        /// join.until==org.until and join.start!=org.start->org.start = join.start
        /// join.until==org.start->org.start = join.start
        /// org.until==join.start->org.until = join.until
        /// otherwise->
        ///   if join is above==precessor org, we have to setup
        ///   a new span begin stamp to the join.start date and set
        ///   the start of org to start=join.end.
        ///   This is only allowed iff their middle is free.
        /// </pre>
        /// </summary>
        /// <param name="join"></param>
        /// <param name="org"></param>
        public void JoinSpans(TimeLineSpan join, TimeLineSpan org)
        {
            // Joins and extends only. Nothing is done when the gap between the two spans holds
            // another span.
            DateTime begin, end, dummyDateTime;

            // join ends exactly where org starts: join is dropped and org is re-keyed to start at
            // join.from.
            if (join.until == org.from)
            {
                begin = join.from;
                end = org.from;

                Remove(begin);
                org.from = begin;
                Change(end, org);
                return;
            }

            // org ends exactly where join starts: join is dropped and org is stretched to
            // join.until.
            if (org.until == join.from)
            {
                dummyDateTime = join.until;
                Remove(join.from);
                Remove(org.from);
                org.until = dummyDateTime;

                Add(org);
                return;
            }

            // The gap to test runs between the nearer ends of the two spans, whichever comes
            // first.
            if (join.from < org.from)
            {
                begin = join.until;
                end = org.from;
            }
            else
            {
                begin = org.until;
                end = join.from;
            }

            foreach (TimeLineSpan span in list.Values)
            {
                // Overlap is tested with strict comparisons, so spans that only touch the gap
                // borders do not block the join.
                if (span.from < end && span.until > begin)
                {
                    return; // we have collision so we won't join here
                }
            }

            // now what? there are no other SPANS in between
            // we need to move up the follower SPAN and toss the higher one

            if (join.until < org.from)
            {
                DateTime newFrom = join.from;
                DateTime oldFrom = org.from;

                Remove(newFrom);
                org.from = newFrom;
                Change(oldFrom, org);
            }
            else if (org.until < join.from)
            {
                DateTime end1 = join.until;
                Remove(join.from);
                Remove(org.from);
                org.until = end1;

                Add(org);
            }
        }

        /// <summary>
        /// checks whether a span with the same beginning is already there
        /// </summary>
        /// <param name="span"></param>
        /// <returns></returns>
        public bool Contains(TimeLineSpan span)
        {
            if (span == null)
            {
                return false;
            }

            return list.ContainsKey(span.from);
        }

        public IList<TimeLineSpan> getList()
        {
            return list.Values;
        }

        public int Count
        {
            get => list.Count;
        }

        public int CountStamps
        {
            get => (stamplist.Count());
        }

        public List<AssetTimestamp> TimestampList()
        {
            List<AssetTimestamp> rv = new List<AssetTimestamp>();
            foreach (AssetTimestamp stamp in stamplist.values())
            {
                rv.Add(stamp);
            }
            return rv;
        }

        public bool IsCacheEmpty()
        {
            return stamplist.IsWriteCacheEmpty();
        }

        /// <summary>
        /// Binary search over start keys. Returns the span starting exactly at after, or else the
        /// first span starting later, or null when every span starts earlier. Example: with starts
        /// 08:00 and 12:00, after=10:00 gives the 12:00 span.
        /// </summary>
        public TimeLineSpan getNext(DateTime after)
        {
            int high = list.Count - 1;
            if (high < 0)
            {
                return null;
            }
            int low = 0;

            while (low <= high)
            {       // binary search
                int mid = (high + low) / 2;
                DateTime datingHere = list.DateTimeAt(mid);
                if (datingHere < after)
                {
                    low = mid + 1;
                } // search upper half
                else if (datingHere > after)
                {
                    high = mid - 1;
                } // search lower half
                else
                {
                    return list.ElementAt(mid);
                }         // found it
            }

            // high drops below 0 only when every start is later than after, so the first span is
            // the answer.
            if (high < 0)
            {
                return list.ElementAt(0);
            }
            if (low < list.Count)
            {
                return list.ElementAt(low);
            }
            return null;
        }

        /// <summary>
        /// Returns the index of the span starting at after, or the one before the first later
        /// start. It returns 0 when the list is empty, when after is before all starts, and when
        /// after is past the last start.
        /// </summary>
        public int getFirstRelevant(DateTime after)
        {

            int high = list.Count - 1;
            if (high < 0)
            {
                // no spans at all
                return 0;
            }
            int low = 0;

            while (low <= high)
            {       // binary search
                int mid = (high + low) / 2;
                DateTime datingHere = list.DateTimeAt(mid);
                if (datingHere < after)
                {
                    low = mid + 1;
                } // search upper half
                else if (datingHere > after)
                {
                    high = mid - 1;
                } // search lower half
                else
                {
                    return (mid);
                }         // found it
            }

            if (high < 0)
            {
                return 0;
            }
            else if (low <= 0)
            {
                return (0);
            }
            if (low < list.Count)
            {
                return (low - 1);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Binary search over until values, which assumes spans are ordered by until as well as by
        /// from. Returns the span ending at before or the last one ending earlier, and null when
        /// none does.
        /// </summary>
        public TimeLineSpan getBefore(DateTime before)
        {
            int high = list.Count - 1;
            if (high < 0)
            {
                return null;
            }
            int low = 0;

            while (low <= high)
            {       // binary search
                int mid = (high + low) / 2;
                DateTime datingHere = list.ElementAt(mid).until;
                if (datingHere < before)
                {
                    low = mid + 1;
                } // search upper half
                else if (datingHere > before)
                {
                    high = mid - 1;
                } // search lower half
                else
                {
                    return list.ElementAt(mid);
                }         // found it
            }

            if (high < 0)
            {
                return null;
            }
            if (high < list.Count)
            {
                return list.ElementAt(high);
            }
            return null;
        }

        /// <summary>
        /// Same search over start times: the span starting at before or the last one starting
        /// earlier, and null when every span starts later.
        /// </summary>
        public TimeLineSpan getFromBefore(DateTime before)
        {
            int high = list.Count - 1;
            if (high < 0)
            {
                return null;
            }

            int low = 0;
            while (low <= high)
            {       // binary search
                int mid = (high + low) / 2;
                DateTime datingHere = list.ElementAt(mid).from;
                if (datingHere < before)
                {
                    low = mid + 1;
                } // search upper half
                else if (datingHere > before)
                {
                    high = mid - 1;
                } // search lower half
                else
                {
                    return list.ElementAt(mid);
                }         // found it
            }

            if (high < 0)
            {
                return null;
            }
            if (high < list.Count)
            {
                return list.ElementAt(high);
            }
            return null;
        }

        /// <summary>
        /// checks all spans currently in the list for their
        /// collision with the given from-until interval
        /// </summary>
        /// <param name="from"></param>
        /// <param name="until"></param>
        /// <returns>lists of all spans between from and until</returns>
        public List<TimeLineSpan> getDuring(DateTime from, DateTime until)
        {
            List<TimeLineSpan> spans = new List<TimeLineSpan>();
            foreach (TimeLineSpan span in list.Values)
            {
                if (span.from < until && span.until > from)
                {
                    spans.Add(span);
                }
            }

            return spans;
        }

        /// <summary>
        /// checks whether a new span between the given dates
        /// fits into an open gap in the timeline
        /// </summary>
        /// <param name="from"></param>
        /// <param name="until"></param>
        public bool isFree(DateTime from, DateTime until)
        {
            // A span that starts right at until only touches the range.
            TimeLineSpan old = getFromBefore(until.AddTicks(-1));
            if (old == null)
            {
                return true;
            }

            return old.until <= from;
        }

        /// <summary>
        /// Overlap test over the given interval that skips the span matching onlyspan through
        /// PerfectFit.
        /// </summary>
        public bool onlyThere(DateTime from, DateTime until, TimeLineSpan onlyspan)
        {

            foreach (TimeLineSpan span in list.Values)
            {
                if (span.PerfectFit(onlyspan))
                {
                    continue;
                }

                if (span.from < until && span.until > from)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Minimum span length in minutes, 60 when no dispo helper is set.
        /// </summary>
        public int MinLength()
        {
            return Common.DispoHelper == null ? 60 : Common.DispoHelper.MinLength();
        }

        /// <summary>
        /// checks whether a new span between the given dates
        /// has collisions
        /// </summary>
        /// <param name="from"></param>
        /// <param name="until"></param>
        public bool hasCollision(DateTime from, DateTime until, TimeLineSpan ignore)
        {

            // An empty or reversed interval, or one shorter than MinLength, counts as a collision,
            // so callers get true without any span being involved.
            if (from >= until)
            {
                return true;
            }

            if ((until - from).TotalMinutes < MinLength())
            {
                return true;
            }
            foreach (TimeLineSpan span in list.Values)
            {
                // The span matching ignore through PerfectFit is skipped, so a span being edited
                // does not collide with itself.
                if (!span.PerfectFit(ignore))
                {
                    if (span.from < until && span.until > from)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// checks whether any other span starts at the end
        /// or ends at the start of the given span
        /// </summary>
        /// <param name="span"></param>
        /// <param name="ignore"></param>
        public bool anyTouching(TimeLineSpan span, TimeLineSpan ignore)
        {
            // Exact equality on times. Overlapping spans that do not share a border are not
            // counted as touching.
            foreach (TimeLineSpan hit in list.Values)
            {
                if (!hit.PerfectFit(ignore))
                {
                    if (hit.from == span.until)
                    {
                        return true;
                    }
                    if (hit.until == span.from)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool anyTouching(TimeLineSpan span1, TimeLineSpan span2, TimeLineSpan ignore)
        {
            foreach (TimeLineSpan hit in list.Values)
            {
                if (!hit.PerfectFit(ignore))
                {
                    if (hit.from == span1.until)
                    {
                        return true;
                    }
                    if (hit.until == span1.from)
                    {
                        return true;
                    }

                    if (hit.from == span2.until)
                    {
                        return true;
                    }
                    if (hit.until == span2.from)
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// checks whether a new span between the given dates
        /// has collisions
        /// </summary>
        /// <param name="from"></param>
        /// <param name="until"></param>
        public bool hasAnyCollision(DateTime from, DateTime until)
        {

            if (from >= until)
            {
                return true;
            }

            if ((until - from).TotalMinutes < MinLength())
            {
                return true;
            }
            foreach (TimeLineSpan span in list.Values)
            {
                if (span.from < until && span.until > from)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// checks whether a span at the given location
        /// overlaps the given dates
        /// </summary>
        /// <param name="locationID"></param>
        /// <param name="from"></param>
        /// <param name="until"></param>
        public bool WasThere(long locationID, DateTime from, DateTime until)
        {
            // An empty or reversed interval returns true even when no span is at that location.
            if (from >= until)
            {
                return true;
            }

            foreach (TimeLineSpan span in list.Values)
            {
                if (span.LocationID == locationID)
                {
                    if (span.from < until && span.until > from)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// checks wether there is a span hit by the given date
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public TimeLineSpan getHit(DateTime date)
        {
            // Both ends are inclusive here, unlike the overlap checks, so a date on a shared
            // border returns the earlier span in list order.
            foreach (TimeLineSpan span in list.Values)
            {
                if (span.from <= date && span.until >= date)
                {
                    return span;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first overlapping span in start order, skipping the span matching ignore.
        /// </summary>
        public TimeLineSpan getCollision(DateTime from, DateTime until, TimeLineSpan ignore)
        {
            foreach (TimeLineSpan span in list.Values)
            {
                if (!span.PerfectFit(ignore))
                {
                    if (span.from < until && span.until > from)
                    {
                        return span;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Initialize the stamp list from the given list of timestamps
        /// </summary>
        /// <param name="timestamps"></param>
        public void InsertTimestamps(List<AssetTimestamp> timestamps)
        {
            /* so insert all timestamps from the list of!!! loaded stamps to the local stamp list */
            if (stamplist == null)
            {
                stamplist = new TimeLineStampList();
            }
            else
            {
                stamplist.Clear();
            }

            stamplist.Load(timestamps);

            UpdateSpans();
        }

        public void UpdateSpans()
        {
            // Cleared first, so the flag stays false even if the rebuild returns early.
            NeedsUpdate = false;
            if (list == null)
            {
                list = new TimeKeyList<TimeLineSpan>();
            }
            else
            {
                list.Clear();
            }

            // Spans are cleared before this check, so with dispo disabled the list ends up empty.
            if (Common.DispoHelper == null || !Common.DispoHelper.DispoEnabled)
            {
                return;
            }

            TimeLineSpan oldarea = null;
            // The selection is copied before the rebuild replaces all span objects, so it can be
            // mapped to the new span it overlaps most.
            if (SelectedSpan != null)
            {
                oldarea = new TimeLineSpan(SelectedSpan);
            }

            int i = 1;

            List<AssetTimestamp> stamps = stamplist.values();
            // A span needs a start and a following stamp, so fewer than two stamps give no spans.
            if (stamps.Count < 2)
            {
                return;
            }

            AssetTimestamp prev = stamps[0];
            AssetTimestamp stamp;
            while (i < stamps.Count)
            {
                stamp = stamps[i];

                // A span starts only at a stamp with non-zero State and a location, and ends at
                // the next stamp whatever that stamp is.
                if ((prev != null) && (stamp != null) && (prev.State != 0))
                {
                    if (prev.LocationID != null)
                    {
                        // Stamp pairs one second or less apart give no span.
                        if ((stamp.Timestamp - prev.Timestamp).TotalSeconds > 1)
                        {
                            TimeLineSpan span = new TimeLineSpan(null)
                            {
                                from = prev.TimestampLocal,
                                until = stamp.TimestampLocal,
                                LocationID = prev.LocationID,
                                amount = prev.Amount,
                                OrderItemID = prev.OrderItemID,
                                ProcessingState = prev.ProcessingState,
                                OwnerID = prev.OwnerID,
                            };
                            // State holds the type id, so GetSpanType is called with State minus
                            // 1.
                            if ((Common.DispoHelper != null) && (prev.State > 0) && (prev.State <= Common.DispoHelper.SpanTypeCount))
                            {
                                span.spantype = Common.DispoHelper.GetSpanType((prev.State - 1));
                            }

                            // A start key seen twice ends the rebuild at once, so later stamps are
                            // not turned into spans.
                            if (list.ContainsKey(span.from))
                            {
                                return;
                            }

                            span = new TimeLineSpan(span, this);

                            list.Add(span.from, span);
                        }
                    }
                }
                ++i;
                prev = stamp;
            }

            // When no span overlaps, the first span is kept, since later spans replace bestHit
            // only on a strictly larger overlap. With no spans, SelectedSpan becomes null.
            if (oldarea != null)
            {
                TimeLineSpan bestHit = null;
                foreach (TimeLineSpan span in list.Values)
                {
                    if (bestHit == null)
                    {
                        bestHit = span;
                    }
                    else if (oldarea.Overlap(bestHit) < oldarea.Overlap(span))
                    {
                        bestHit = span;
                    }
                }

                SelectedSpan = bestHit;
            }
        }

        public void UpdateTimestamp(AssetTimestamp stamp)
        {
            if (stamp == null)
            {
                return;
            }

            stamplist.LoadUpdatedTimestamp(stamp);
        }

        /// <summary>
        /// Stored on the stamp list, which sets it when a synced stamp arrives.
        /// </summary>
        public bool NeedsUpdate
        {
            get => stamplist.NeedsUpdate;
            set => stamplist.NeedsUpdate = value;
        }

        public bool CreateSpan(DateTime startdate, DateTime enddate, Location location, int amount, SpanType spanType,
            User user, int processingstate, Nullable<long> orderitemid)
        {
            // Start dates before 1970-01-01 are refused.
            if (startdate < new DateTime(1970,1,1))
            {
                return false;
            }
            if (startdate > enddate)
            {
                return false;
            }

            if (Common.DispoHelper == null || !Common.DispoHelper.DispoEnabled)
            {
                return false;
            }

            TimeLineSpan tmpnewspan = new TimeLineSpan(null)
            {
                from = startdate,
                until = enddate
            };

            // When the next span starts inside the new one, the new span is cut at that start, so
            // it never overlaps a later span. A new span that starts inside an earlier span is
            // refused.
            if (list.Values != null)
            {
                TimeLineSpan prev = getFromBefore(tmpnewspan.from);
                if (prev != null && prev.from < tmpnewspan.from && prev.until > tmpnewspan.from)
                {
                    return false;
                }
                // test if there is a span within the span
                TimeLineSpan span = getNext(tmpnewspan.from);
                if (span != null)
                {
                    if (span.from < tmpnewspan.until)
                    {
                        // next SPAN  is inside the current's, so shorten us to nexts beginning
                        tmpnewspan.until = span.from;
                    }
                }
            }

            // user must not be null, since its UserID is read without a check.
            tmpnewspan.OwnerID = user.UserID;
            tmpnewspan.amount = amount;
            tmpnewspan.spantype = spanType;
            tmpnewspan.location = location;
            tmpnewspan.OrderItemID = orderitemid;
            tmpnewspan.ProcessingState = processingstate;

            // Returns true even when Add drops the span for a duplicate start key.
            Add(tmpnewspan);

            return true;
        }

        public override string ToString()
        {
            if (list.Count < 1)
            {
                return "";
            }

            string rv = "";
            foreach (TimeLineSpan span in list.Values)
            {
                if (rv.Length == 0)
                {
                    rv = span.ToString();
                }
                else
                {
                    rv = rv + ", " + span.ToString();
                }
            }

            return rv;
        }

        /// <summary>
        /// Reads the cache state and discards it.
        /// </summary>
        public void WriteCache()
        {
            bool empty = stamplist.IsWriteCacheEmpty();
        }

    }
}
