/*
 * Keeps one asset's schedule as non-overlapping time spans, each carrying location, amount, span
 * type, owner, order item and processing state. TimeLineSpanList holds the spans keyed by start
 * time next to a list of start and end timestamps; AddIntern and Remove keep both in step, and
 * InsertTimestamps and UpdateSpans rebuild the spans from the timestamps. TimeLineSpan's Move,
 * ResizeLeft and ResizeRight edit through their list by removing, changing and re-adding, so the
 * start-time key stays correct, and on a collision they try to place the span flush against a
 * neighbour. The lookups binary-search by index, relying on spans ordered by start and not
 * overlapping. When Model.Instance.DispoEnabled is false, adding, removing and creating spans are
 * skipped and a rebuild leaves the span list empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ElneRel.SmartDispo;
using ElneRel.SmartDispo.BusinessObjects;
using WPF_Smart.Controls;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// A span's identity is its id alone: Equals, == and GetHashCode use it, while PerfectFit
    /// compares field values. A span placed in a TimeLineSpanList is stored as a separate copy with
    /// the same id, so later edits to the object passed in do not reach the stored entry unless it
    /// is removed and added again.
    /// </summary>
    public class TimeLineSpan
    {
		/// <summary>
		/// These numbers are what AddIntern writes into AssetTimestamp.State, and UpdateSpans maps
		/// a State of N back to Model.Instance.SpanTypes[N - 1].
		/// </summary>
		public enum TimeLineSpanTypes
		{
			TLST_Released = 1,
			TLST_Reserved = 2,
			TLST_FixReserved = 3,
			TLST_Delivered = 4,
			TLST_Maintenance = 5,
            TLST_Transport = 6
        }

		/// <summary>
		/// Each value after Unprocessed is a distinct power of two, so several can be held together
		/// in one int with bitwise OR, as ProcessingState does.
		/// </summary>
		public enum TimeLineSpanProcessStates
		{
			TLSPS_Unprocessed = 0,
			TLSPS_PickingPrepared = 1,
			TLSPS_PickingPlanned = 2,
			TLSPS_PickingConfirmed = 4,
			TLSPS_DeliveryPrepared = 8,
			TLSPS_DeliveryPlanned = 16,
			TLSPS_DeliveryConfirmed = 32,
			TLSPS_EndPickingPrepared = 64,
			TLSPS_EndPickingPlanned = 128,
			TLSPS_EndPickingConfirmed = 256,
			TLSPS_EndTransportPrepared = 512,
			TLSPS_EndTransportPlanned = 1024,
			TLSPS_EndTransportConfirmed = 2048,
			TLSPS_Completed = 4096
		}


		private long id;
		private System.DateTime _from;
		/// <summary>
		/// Previous end, set only when the until setter actually changes the value; AddIntern,
		/// reset_olduntil and Copy clear it.
		/// </summary>
		private System.DateTime? _olduntil;
		private System.DateTime _until;
		private Location _location;
		private int _amount;
		private SpanType _spantype;
		private long? _OrderItemID;
		private Asset _asset;
		private User _owner;
        private int _ProcessingState;

        /// <summary>
        /// Owning list; while it is null, Move and both resize methods return 0 and ChangeTo does
        /// nothing.
        /// </summary>
        private TimeLineSpanList _list;
		/// <summary>
		/// With an original, every field is copied including id, asset and list, so the copy equals
		/// the original; without one, a new id is drawn.
		/// </summary>
		public TimeLineSpan(TimeLineSpan org = null)
		{
			
			if (org != null)
			{
                id = org.id;
                _from = org._from;
                _until = org.until;
                _olduntil = org._olduntil;
                _location = org.location;
                _amount = org.amount;
                _spantype = org.spantype;
                _owner = org.owner;
				_asset = org.asset;
				_list = org.list;
				_OrderItemID = org.OrderItemID;
                _ProcessingState = org.ProcessingState;
            }
            else
            {
                id = SimpleGUID.getGUID();
            }
        }
        /// <summary>
        /// Unlike the one-argument constructor, asset and list come from parent rather than from
        /// org, so with a null parent both stay null. AddIntern and UpdateSpans use this form to
        /// bind a stored span to its list.
        /// </summary>
        public TimeLineSpan(TimeLineSpan org, TimeLineSpanList parent)
        {
		  if(parent != null)
			{
                _asset = parent.asset;

            }
            if (org != null)
            {
                id = org.id;
                _from = org._from;
                _until = org.until;
                _olduntil = org._olduntil;
                _location = org.location;
                _amount = org.amount;
                _spantype = org.spantype;
                _owner = org.owner;
                _OrderItemID = org.OrderItemID;
                _ProcessingState = org.ProcessingState;
            }
            else
            {
                id = SimpleGUID.getGUID();
            }
            
            _list = parent;
        }

        /// <summary>
        /// The copy gets a new id derived from the start ticks, so it no longer equals this span;
        /// newparent is only recorded as its list, the copy is not added to it, and it carries no
        /// previous end.
        /// </summary>
        public TimeLineSpan Copy(TimeLineSpanList newparent = null)
        {
            TimeLineSpan copy = new TimeLineSpan(this);
            copy._olduntil = null;
            copy._list = newparent;
            copy.id = SimpleGUID.getGUID(_from.Ticks);
            return copy;
        }

        /// <summary>
        /// Overwrites everything except asset, including the id, so afterwards this span compares
        /// equal to org.
        /// </summary>
        public void SetValues(TimeLineSpan org)
        {
            id = org.id;
            _from = org._from;
            _until = org.until;
            _olduntil = org._olduntil;
            _location = org.location;
            _amount = org.amount;
            _spantype = org.spantype;
            _owner = org.owner;
            _OrderItemID = org.OrderItemID;
            _ProcessingState = org.ProcessingState;
            _list = org._list;
        }

        public override bool Equals(Object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;

            return ((TimeLineSpan)obj).id == id;

        }
        /// <summary>
        /// Two nulls are equal and one null is not; otherwise the ids decide, as in Equals, which
        /// also requires the same runtime type.
        /// </summary>
        public static bool operator ==(TimeLineSpan obj1, TimeLineSpan obj2)
        {
            if (ReferenceEquals(obj1, obj2)) return true;
            if (ReferenceEquals(obj1, null)) return false;
            if (ReferenceEquals(obj2, null)) return false;
            return obj1.id == obj2.id;
        }

        public static bool operator !=(TimeLineSpan obj1, TimeLineSpan obj2)
        {
            return !(obj1 == obj2);
        }

        /// <summary>
        /// Binds the span to parent's asset and list before AddIntern stores a copy and writes its
        /// stamps; Add calls this after its duplicate-start check, which this method does not
        /// repeat.
        /// </summary>
        public void AddTo(TimeLineSpanList parent)
        {
            if (parent == null)
                return;
            if (parent != null)
            {
                _asset = parent.asset;
            }
            _list = parent;
            parent.AddIntern(this);
        }
		/// <summary>
		/// Replaces this span by newvalues, which must already point at the same list; the list
		/// removes the entry keyed by this span's start, then adds newvalues.
		/// </summary>
		public void ChangeTo(TimeLineSpan newvalues)
		{

            if (newvalues == null)
				return;
			if (newvalues._list != _list)
				return;
			if (_list == null)
				return;

			_list.Change(this, newvalues);
		}
		public long ID
			{
				get { return id; }
			}
		public System.DateTime from
		{
			get { return _from; }
			set
			{
                // Stored after Model.CleanTime, so the value read back can differ from the one
                // assigned.
                _from = Model.CleanTime( value);
            }
		}
		public System.DateTime? olduntil
		{
			get { return _olduntil; }
		}
		public void reset_olduntil()
		{
			_olduntil = null;
		}
		public System.DateTime until
		{
			get { return _until; }
			// The comparison uses the uncleaned value; only a real change records the former end
			// in _olduntil.
			set {
				if(value != _until)
					{
                        _olduntil = _until;
                        _until = Model.CleanTime(value);
                    }
			}
		}
		public Location location
		{
			get { return _location; }
			set {
				if (!ReferenceEquals(value, _location))
				{
					_location = value;
				}
			}
		}
		public int amount
		{
			get { return _amount; }
			set {
				if (value != _amount)
				{
					_amount = value;
				}
			}
		}
		public SpanType spantype
		{
			get { return _spantype; }
			set
			{
				if (!ReferenceEquals(value,_spantype))
				{
					_spantype = value;
				}
			}
		}
		public long? OrderItemID
		{
			get { return _OrderItemID; }
			set
			{
				if (!Equals(_OrderItemID,value))
				{
					_OrderItemID = value;
				}
			}
		}
		public Asset asset
		{
			get { return _asset; }
		}
		public User owner
		{
			get { return _owner; }
			set
			{
				if (!ReferenceEquals(value, _owner))
				{
					_owner = value;
				}
			}
		}

        public int ProcessingState
        {
            get { return _ProcessingState; }
            set
            {
                if (_ProcessingState != value)
                {
                    _ProcessingState = value;
                }
            }
        }
        /// <summary>
        /// Shifts the whole span by dayoffset days, keeping its length, and returns the days
        /// actually moved, or 0 when nothing moved.
        /// </summary>
        public double Move(double dayoffset)
		{
			double count = 0;
			

			if (this.list == null)
				return 0;
            if (dayoffset == 0)
                return 0;
            SnapTo sn = SnapTo.Instance;
            // Only the new start is snapped; the end is shifted by the same difference, so the
            // duration is unchanged.
            DateTime from = sn.Snapped(this.from.AddDays(dayoffset),-1);
            DateTime until = this.until + (from - this.from);
            if (!this.list.hasCollision(from, until, this))
            {
                count = (from - this.from).TotalDays; ;
                // Remove looks the entry up by the current start, so it must run before from
                // changes; _until is written directly so no previous end is recorded. Add then
                // stores a fresh copy under the new start.
                this.list.Remove(this);
                this._until = until;
                this.from = from;
                this.list.Add(this);
                return count;
            }
            else
            {
                // On a collision the span is placed flush against the first colliding span: moving
                // left its new start becomes that span's end, moving right its new end becomes
                // that span's start. Example: a span from day 10 to 12 moved by -3 hits a span
                // from day 6 to 8, so dayoffset becomes 8 - 10 = -2 and the span lands on day 8 to
                // 10.
                TimeLineSpan colli = this.list.getCollision(from, until, this);
                if (colli != null)
                {
                    if (dayoffset < 0)
                    {
                        dayoffset = (colli.until- this.from).TotalDays;
                    }
                    else
                    {
                        dayoffset = (colli.from - this.until).TotalDays;

                    }
                    // This fallback position is not snapped and is accepted only if it is free as
                    // well.
                    from = this.from.AddDays(dayoffset);
                    until = this.until.AddDays(dayoffset);
                    
                    if (!this.list.hasCollision(from, until, this))
                    {
                        this.list.Remove(this);

                        this._until = until;
                        this.from = from;
                        this.list.Add(this);
                        return dayoffset;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Moves only the start by dayoffset days, snapped, and returns how many days the start
        /// changed, or 0 when refused.
        /// </summary>
        public double ResizeLeft(double dayoffset)
        {
            if (this.list == null)
                return 0;
            if (dayoffset == 0)
                return 0;
            SnapTo sn = SnapTo.Instance;
            DateTime from = sn.Snapped(this.from.AddDays(dayoffset),-1);

            if (!this.list.hasCollision(from, this.until, this))
            {
                double count = (from - this.from).TotalDays; ;
                // Removal must come before the start changes, because the entry is found by its
                // old start key.
                this.list.Remove(this);
                this.from = from;
                this.list.Add(this);
                return count;
            }
            else
            {
                // The neighbour is searched by end time up to this span's own start, and the new
                // start is set to that neighbour's end.
                TimeLineSpan before = this.list.getBefore(this.from);
                if (before != null)
                {
                    dayoffset = (before.until - this.from).TotalDays;
                    from = this.from.AddDays(dayoffset);
                    if (!this.list.hasCollision(from, this.until, this))
                    {
                        this.list.Remove(this);
                        this.from = from;
                        this.list.Add(this);
                        return dayoffset;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Moves only the end by dayoffset days, snapped, and returns how many days the end
        /// changed, or 0 when refused.
        /// </summary>
        public double ResizeRight(double dayoffset)
        {
            if (this.list == null)
                return 0;
            if (dayoffset == 0)
                return 0;
            SnapTo sn = SnapTo.Instance;
            DateTime until = sn.Snapped(this.until.AddDays(dayoffset),1);

            if (!this.list.hasCollision(this.from, until, this))
            {
                double count = (until - this.until).TotalDays; ;
                this.list.Remove(this);
                this.until = until;
                this.list.Add(this);
                return count;
            }
            else
            {
                // The neighbour is the first span whose start is at or after this span's end,
                // and the new end is set to that neighbour's start.
                TimeLineSpan after = this.list.getNext(this.until);
                if (after != null)
                {
                    dayoffset = (after.from - this.until).TotalDays;
                    until = this.until.AddDays(dayoffset);
                    // from here is this span's own start property, as this method has no local of
                    // that name.
                    if (!this.list.hasCollision(from, until, this))
                    {
                        this.list.Remove(this);
                        this.until = until;
                        this.list.Add(this);
                        return dayoffset;
                    }
                }
            }
                return 0;
        }
        
        
        /// <summary>
        /// Returns the intersection length in days, 0 when the spans are disjoint or only touch.
        /// Example: days 1-5 and 3-8 clip to 3 and 5, giving 2.0.
        /// </summary>
        public double Overlap(TimeLineSpan span)
		{
			if (span == null)
				return 0.0;

			if (this.from >= span.until)
				return 0;
			if (this.until <= span.from)
				return 0;

			DateTime from = this.from;
			DateTime until = this.until;
			if (span.from > from)
				from = span.from;
			if (span.until < until)
				until = span.until;

			return (until - from).TotalDays;

		}

		/// <summary>
		/// True when both are null or both are not, so the ID comparisons in PerfectFit only run
		/// when both sides exist.
		/// </summary>
		bool nullfit(object o1, object o2)
		{
			if (o1 != null)
			{
				if (o2 == null)
					return false;
			}
			else
			{
				if (o2 != null)
					return false;
			}
			return true;
		}
		/// <summary>
		/// Compares values: start, end, amount, span type by reference, processing state, and
		/// asset, owner and location by their IDs; ids and OrderItemID are not compared.
		/// hasCollision, getCollision and onlyThere use it to skip the span being edited, so any
		/// other span with identical values is skipped too.
		/// </summary>
		public bool PerfectFit(TimeLineSpan span)
		{
			if (span == null)
				return false;

			if (span.from != this.from)
				return false;
			if (span.until != this.until)
				return false;
			if (span.amount != this.amount)
				return false;
			if (!ReferenceEquals(span.spantype,this.spantype))
				return false;
			if (!nullfit(span.asset,this.asset))
				return false;
			if (this.asset != null)
			{
				if(span.asset.AssetID!=this.asset.AssetID)
					return false;
			}

			if (span.ProcessingState != this.ProcessingState)
				return false;

			if (!nullfit(span.owner, this.owner))
				return false;
			if (this.owner != null)
			{
				if (span.owner.UserID != this.owner.UserID)
					return false;
			}

			if (!nullfit(span.location, this.location))
				return false;
			if (this.location != null)
			{
				if (span.location.LocationID != this.location.LocationID)
					return false;
			}


			return true;
		}
		/// <summary>
		/// Depends only on id, consistent with Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return 1877310944 + id.GetHashCode();
		}

		public override string ToString()
		{
			return "(" + _from.ToString() + "-" + _until.ToString() +")";
		}

        public TimeLineSpanList list
        {
            get
            {
                return _list;
            }
        }
    }


	/// <summary>
	/// PerfectFit compares span types by reference, so two separate SpanType objects with equal
	/// fields count as different types.
	/// </summary>
	public class SpanType
	{
		public TimeLineSpan.TimeLineSpanTypes typeid { get; set; }
		public string typename { get; set; }
		public string typedescription { get; set; }
		public Brush brush { get; set; }
	}


	public class SpanStates
	{
		public TimeLineSpan.TimeLineSpanProcessStates stateid{ get; set;}
		public string name { get; set; }
	}

	/// <summary>
	/// One asset's spans keyed by unique start time, together with the stamp list that stores each
	/// span as a start and an end timestamp.
	/// </summary>
	public class TimeLineSpanList
	{
		public Asset asset 
		{ 
			get; 
		}
		/// <summary>
		/// The binary searches below read this by index, relying on index order following start
		/// times.
		/// </summary>
		TimeKeyList<TimeLineSpan> list = new TimeKeyList<TimeLineSpan>();
		TimeLineStampList stamplist = new TimeLineStampList();
		public TimeLineSpanList(Asset parentasset)
        {
			asset = parentasset;
			
			
  }

		/// <summary>
		/// UpdateSpans replaces this with the rebuilt span that overlaps it most.
		/// </summary>
		public TimeLineSpan SelectedSpan { get; set; } = null;

		/// <summary>
		/// Stores a copy of span bound to this list under its start and writes one stamp for its
		/// start and one for its end. It does not check for an existing entry at that start, which
		/// Add does; span.spantype must be set, as its typeid becomes the stamp State.
		/// </summary>
		public void AddIntern(TimeLineSpan span)
		{
			if (!Model.Instance.DispoEnabled)
				return;
            if (asset == null)
				return;
			TimeLineSpan extspan = new TimeLineSpan(span, this);
			list.Add(span.from, extspan);
			AssetTimestamp from = new AssetTimestamp();
			from.AssetID = asset.AssetID;
			from.Timestamp = span.from;
			from.OrderItemID = span.OrderItemID;
            from.State = (int)span.spantype.typeid;
			from.ProcessingState = span.ProcessingState;
			if (span.owner == null)
			{
				from.OwnerID = null;
			}
			else
			{
				from.OwnerID = span.owner.UserID;
			}
			if (span.location == null)
			{
				from.LocationID = null;
			}
			else
			{
				from.LocationID = span.location.LocationID;
			}
			from.Amount = span.amount;
			stamplist.Add(ref from);

			// The end stamp repeats owner, amount, order item and state from the start stamp; its
			// location and processing state are not set.
			AssetTimestamp until = new AssetTimestamp();
			until.AssetID = asset.AssetID;
			until.Timestamp = span.until;
			until.OwnerID = from.OwnerID;
			until.Amount = from.Amount;
			until.OrderItemID = from.OrderItemID;
			until.State = from.State;
			stamplist.Add(ref until);
			// The span is now in the list, so its record of a previous end is dropped.
			span.reset_olduntil();
		}
		/// <summary>
		/// A span whose start is already a key is ignored without notice.
		/// </summary>
		public void Add(TimeLineSpan span)
		{
			if (!Model.Instance.DispoEnabled)
				return;
			if (list.ContainsKey(span.from))
				return;
			span.AddTo(this);
		}

		public void Change(TimeLineSpan oldspan, TimeLineSpan newspan)
		{
			Change(oldspan.from, newspan);
		}
		/// <summary>
		/// If another span already starts at newspan.from, Add skips it and only the removal takes
		/// effect.
		/// </summary>
		public void Change(System.DateTime oldfrom,TimeLineSpan newspan)
		{
			Remove(oldfrom);
			Add(newspan);
			
		}
		/// <summary>
		/// Deletes the start stamp at from, the end stamp at the stored span's end, and then the
		/// span; unknown starts are ignored.
		/// </summary>
		public void Remove(System.DateTime from)
		{
			if (!Model.Instance.DispoEnabled)
				return;
			if (!list.ContainsKey(from))
				return;
			TimeLineSpan spanToRemove = new TimeLineSpan(null);
			if (!list.TryGetValue(from, out spanToRemove))
				return;
			stamplist.RemoveStart(from);
			stamplist.RemoveEnd(spanToRemove.until);
			list.Remove(from);
		}


		public void Remove(TimeLineSpan span)
		{
			Remove(span.from);
		}
		/// <summary>
		/// Clears spans and stamps whether or not DispoEnabled is set.
		/// </summary>
		public void RemoveAll()
		{
			stamplist.RemoveAll();
			list.Clear();	
		}
		/// <summary>
		/// Merges join into org, so org covers both and join is removed. Adjacent spans merge at
		/// once, spans with a gap merge only when no span reaches into the gap, and otherwise
		/// nothing changes.
		/// </summary>
		public void JoinSpans(TimeLineSpan join,TimeLineSpan org)
		{
			DateTime startDT;
			DateTime endDT;
			if (join.until == org.from)
			{
				// Join ends where org starts: join is removed first so its start key is free, then
				// org takes join's start and is re-keyed from its old start.
				startDT = join.from;
				endDT = org.from;
				Remove(startDT);
				org.from = startDT;
				// update key!
				Change(endDT, org);

				return;

			}
			if (org.until == join.from)
			{
				// Org ends where join starts: both entries are removed, org takes join's end, and
				// Change re-adds it; its Remove finds nothing, as org's key is already gone.
				DateTime insert_endDT = join.until;
				Remove(join.from);
				Remove(org.from);
                org.until = insert_endDT;
				// update key!
				Change(org.from, org);
				return;

			}
			DateTime minimal;
			DateTime maximal;

			// The gap runs from the earlier span's end to the later span's start. Example: join
			// 1-3 and org 5-8 give the gap 3 to 5, and with nothing in it org becomes 1-8.
			if (join.from < org.from)
			{
				minimal = join.until;
				maximal = org.from;
			}
			else
			{
				minimal = org.until;
				maximal = join.from;
			}
            foreach (TimeLineSpan span in list.Values)
            {
                if (span.from < maximal && span.until > minimal)
                {
                    return;
                }
            }
            if (join.until < org.from)
			{
				DateTime joinfrom = join.from;
                DateTime orgfrom = org.from;
                Remove(joinfrom);
				org.from = joinfrom;
				// update key!
				Change(orgfrom, org);
				return;
			}

			if (org.until < join.from)
			{

				// Org lies before join, so org is extended to join's end and re-added under its
				// unchanged start.
				DateTime joinuntil = join.until;
                Remove(join.from);
				org.until = joinuntil;
				// update key!
				Change(org.from, org);
				return;
				
			}
		}
		/// <summary>
		/// Matches by start time only, so any span starting at the same instant counts.
		/// </summary>
		public bool Contains(TimeLineSpan span)
		{
			if (span == null)
				return false;
			return list.ContainsKey(span.from);
		}
		public IList<TimeLineSpan> getList()
		{
			return list.Values;
		}
        public int Count
        {
            get { return list.Count; }
        }
        public int CountStamps
        {
            get
            {
                return stamplist.Count();
               
            }
        }
        /// <summary>
        /// The returned list is new, so adding to or removing from it leaves stamplist as it is.
        /// </summary>
        public List<AssetTimestamp> TimestampList()
        {
            List<AssetTimestamp> templist = new List<AssetTimestamp>();
            foreach (AssetTimestamp stamp in stamplist.values())
            {
                templist.Add(stamp);
            }
            return templist;
        }

        /// <summary>
        /// Binary search over start times for the first span starting at or after `after`; null
        /// when the list is empty or every span starts earlier. Example: starts on days 1, 4 and 9
        /// give the day-9 span for after = 5 and null for after = 12.
        /// </summary>
        public TimeLineSpan getNext(DateTime after)
		{
			int upperIndex = list.Count - 1;
			if (upperIndex < 0)
            {
                
                return null;
			}
			int lowerIndex = 0;
			while (lowerIndex <= upperIndex)
			{
				int nextIndex = ((upperIndex + lowerIndex) / 2);
				DateTime dt = list.DateTimeAt(nextIndex);
				if (dt < after)
				{
					lowerIndex = (nextIndex + 1);
				}
				else if (dt > after)
				{
					upperIndex = (nextIndex - 1);
				}
				else
				{
					return list.ElementAt(nextIndex);
				}
			}

			// The search ended below index 0, meaning every start is later, so the first span is
			// the answer.
			if (upperIndex < 0)
			{
				return list.ElementAt(0);
			}

			if (lowerIndex < list.Count)
			{
				return list.ElementAt(lowerIndex);
			}
			return null;
		}

		/// <summary>
		/// Returns an index: an exact start match gives that index, otherwise the last span
		/// starting before `after`. Example: starts 1, 4, 9 and after = 5 end with lowerIndex 2 and
		/// return 1. It returns 0 for an empty list, when every start is later, and when every
		/// start is earlier.
		/// </summary>
		public int getFirstRelevant(DateTime after)
		{
			int upperIndex = list.Count - 1;
			if (upperIndex < 0)
			{
				return 0;
			}
			int lowerIndex = 0;
			while (lowerIndex <= upperIndex)
			{
				int nextIndex = ((upperIndex + lowerIndex) / 2);
				DateTime dt = list.DateTimeAt(nextIndex);
				if (dt < after)
				{
					lowerIndex = (nextIndex + 1);
				}
				else if (dt > after)
				{
					upperIndex = (nextIndex - 1);
				}
				else
				{
					return nextIndex;
				}
			}

			if (upperIndex < 0)
			{
				return 0;
			}

			if (lowerIndex <= 0)
			{
				return 0;
			}


			if (lowerIndex < list.Count)
			{
				return (lowerIndex - 1);
			}

			return 0;
		}


		/// <summary>
		/// Binary search on end times in start order, which matches end order only because spans do
		/// not overlap; gives the span ending exactly at `before`, else the last one ending
		/// earlier, else null.
		/// </summary>
		public TimeLineSpan getBefore(DateTime before)
		{
			int upperIndex = list.Count - 1;
			if (upperIndex < 0)
			{
				return null;
			}
			int lowerIndex = 0;
			while (lowerIndex <= upperIndex)
			{
				int nextIndex = ((upperIndex + lowerIndex) / 2);
				DateTime dt = list.ElementAt(nextIndex).until;
				if (dt < before)
				{
					lowerIndex = (nextIndex + 1);
				}
				else if (dt > before)
				{
					upperIndex = (nextIndex - 1);
				}
				else
				{
					return list.ElementAt(nextIndex);
				}
			}

			if (upperIndex < 0)
			{
				return null;
			}


			if (upperIndex < list.Count)
			{
				return list.ElementAt(upperIndex);
			}

			return null;
		}

        /// <summary>
        /// Same search on start times: the span starting exactly at `before`, else the last one
        /// starting earlier, else null.
        /// </summary>
        public TimeLineSpan getFromBefore(DateTime before)
        {
            int upperIndex = list.Count - 1;
            if (upperIndex < 0)
            {
                return null;
            }
            int lowerIndex = 0;
            while (lowerIndex <= upperIndex)
            {
                int nextIndex = ((upperIndex + lowerIndex) / 2);
                DateTime dt = list.ElementAt(nextIndex).from;
                if (dt < before)
                {
                    lowerIndex = (nextIndex + 1);
                }
                else if (dt > before)
                {
                    upperIndex = (nextIndex - 1);
                }
                else
                {
                    return list.ElementAt(nextIndex);
                }
            }

            if (upperIndex < 0)
            {
                return null;
            }


            if (upperIndex < list.Count)
            {
                return list.ElementAt(upperIndex);
            }

            return null;
        }

		/// <summary>
		/// Linear scan over the half-open range; a span ending exactly at from or starting exactly
		/// at until is not included.
		/// </summary>
		public List<TimeLineSpan> getDuring(System.DateTime from,System.DateTime until)
		{
			List<TimeLineSpan> spans = new List<TimeLineSpan>();
			foreach (TimeLineSpan span in list.Values)
			{
				if ((span.from < until) && (span.until > from))
				{
					spans.Add(span);
				}
			}
			return spans;
		}

		/// <summary>
		/// Only the nearest span starting before until is checked, which relies on spans
		/// never overlapping.
		/// </summary>
		public bool isFree(System.DateTime from,System.DateTime until)
		{

			// One tick before until keeps a span starting exactly at until from counting. Example:
			// with spans 1-3 and 6-9, from 3 and until 6 find the 1-3 span, which ends at 3, so
			// the range is free.
			TimeLineSpan span = getFromBefore(until.AddTicks(-1));
			if(span == null)
			{
				return true;
			}
			if(span.until <= from)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// True when every span overlapping the range perfect-fits onlyspan, so nothing else
		/// occupies it.
		/// </summary>
		public bool onlyThere(DateTime from,DateTime until,TimeLineSpan onlyspan)
		{
			foreach (TimeLineSpan span in list.Values)
			{
				if(!span.PerfectFit(onlyspan))
				{
					if ((span.from < until) && (span.until > from))
					{
					return false;
					}
				}
			}
				return true;
		}

        /// <summary>
        /// Empty, reversed or shorter than 15 minutes ranges count as collisions, so Move and the
        /// resize methods cannot produce such a span. Spans that perfect-fit ignore are skipped,
        /// and touching ends do not collide.
        /// </summary>
        public bool hasCollision(DateTime from, DateTime until, TimeLineSpan ignore)
        {
            if (from >= until)
                return true;
            if ((until - from).TotalMinutes < 15) // only if bigger than 15 Minutes!
                return true;
            foreach (TimeLineSpan span in list.Values)
            {
                if (!span.PerfectFit(ignore))
                {
                    if ((span.from < until) && (span.until > from))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Same checks as hasCollision with no span skipped.
        /// </summary>
        public bool hasAnyCollision(DateTime from, DateTime until)
		{
			if (from >= until)
				return true;
            if ((until - from).TotalMinutes<15) // only if bigger than 15 Minutes!
                return true;
			foreach (TimeLineSpan span in list.Values)
			{
				
                    if ((span.from < until) && (span.until > from))
                    {
					return true;
                    }
				
			}
			return false;
		}

		/// <summary>
		/// Both ends are inclusive, so at an instant where one span ends and the next begins,
		/// whichever comes first in list order is returned.
		/// </summary>
		public TimeLineSpan getHit(DateTime date)
		{

			foreach (TimeLineSpan span in list.Values)
			{
				if((span.from<=date)&&(span.until>=date))
				{
					return span;
				}
			}
            return null;
		}

		/// <summary>
		/// Returns the first overlapping span in list order, not the nearest; Move places its span
		/// against this one.
		/// </summary>
		public TimeLineSpan getCollision(DateTime from,DateTime until, TimeLineSpan ignore)
		{
			foreach (TimeLineSpan span in list.Values)
			{
				if (!span.PerfectFit(ignore))
				{
					if ((span.from < until) && (span.until > from))
					{
						return span;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Replaces all stamps with the given ones and rebuilds the spans from them.
		/// </summary>
		internal void InsertTimestamps(List<AssetTimestamp> timestamps)
		{
			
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
		/// <summary>
		/// Rebuilds spans from consecutive stamp pairs: a stamp with nonzero State and a location
		/// starts a span ending at the next stamp's time, if that lies more than one second later.
		/// Rebuilt spans get new ids, so the selection is restored by overlap rather than identity.
		/// </summary>
		public void UpdateSpans()
		{
			if (list == null)
			{
				list = new TimeKeyList<TimeLineSpan>();

			}
			else
			{
				// Cleared before the DispoEnabled check, so when disabled the list stays empty.
				list.Clear();
			}

			if (!Model.Instance.DispoEnabled)
				return;

			// save selected Span
			TimeLineSpan saveselectedspan = null;
			if (SelectedSpan != null)
			{
				saveselectedspan = new TimeLineSpan(SelectedSpan);
			}

			// update span
            int count = 1;
            List<AssetTimestamp> t = stamplist.values();
            // Fewer than two stamps yield no span; this return also leaves SelectedSpan as it was.
            if (t.Count < 2)
            {
                return;
            }
            AssetTimestamp before = t[0];

            while (count < t.Count)
            {
                AssetTimestamp stamp = t[count];
                if (before != null)
                {
                    if (stamp != null)
                    {
                        int spani = before.State;
                        if (spani != 0)
                        {

                            if (before.LocationID != null)
                            {
                                if ((stamp.Timestamp - before.Timestamp).TotalSeconds > 1)
                                {
                                    TimeLineSpan createditem = new TimeLineSpan(null)
                                    {
                                        from = before.Timestamp,
                                        until = stamp.Timestamp,
                                        location = before.Location,
                                        amount = before.Amount,
                                        OrderItemID = before.OrderItemID,
                                        ProcessingState = before.ProcessingState,
                                        owner = before.Owner
                                    };
                                    if (spani > 0)
                                    {
                                        // The type is read at index State - 1, matching
                                        // TimeLineSpanTypes starting at 1; the bound check reads
                                        // the following stamp's State.
                                        if (stamp.State <= Model.Instance.SpanTypes.Count)
                                        {
                                            createditem.spantype = Model.Instance.SpanTypes[spani - 1];
                                        }
                                    }
                                    // A second span with the same start ends the rebuild here:
                                    // later stamps are not turned into spans and the selection is
                                    // not restored.
                                    if (list.ContainsKey(createditem.from))
                                    {
                                        return;
                                    }
                                    // Rewrapping binds the span to this list and its asset while
                                    // keeping its id.
                                    createditem = new TimeLineSpan(createditem, this);


                                    list.Add(createditem.from, createditem);
                                }
                            }
                        }
                    }
                }
                count++;
                before = stamp;
            }

            
			// Picks the span overlapping the saved selection most; ties keep the earlier span, a
			// selection overlapping nothing becomes the first span, and an empty list gives null.
			// Example: saved 2-6 against spans 1-3 and 3-7 overlaps 1 and 3 days, so 3-7 is
			// chosen.
			if (saveselectedspan != null)
			{
				TimeLineSpan maxSpan = null;
				foreach (TimeLineSpan span in list.Values)
				{
					if (maxSpan == null)
					{
						maxSpan = span;
						continue;
					}
					if (saveselectedspan.Overlap(maxSpan) < saveselectedspan.Overlap(span))
					{
						maxSpan = span;
					}

				}
				SelectedSpan = maxSpan;
			}

		}

		/// <summary>
		/// Only hands the stamp to stamplist; the spans are not rebuilt here.
		/// </summary>
		internal void UpdateTimestamp(AssetTimestamp stamp)
		{
			if (stamp == null)
			{
					return;
			}
			
			stamplist.LoadUpdatedTimestamp(stamp);
		}

		/// <summary>
		/// Builds and adds a span, returning false for a start below the fixed lower bound, a start
		/// after the end, or disabled dispo. It returns true even when Add skips the span because
		/// one already starts at the same time.
		/// </summary>
		public bool CreateSpan(System.DateTime startdate, System.DateTime enddate, Location location, int amount, SpanType spanType, User user,int processingstate, long? orderitemid)
		{
			if (startdate < new System.DateTime(1970, 1, 1))
				return false;
			if (startdate > enddate)
				return false;

			if (!Model.Instance.DispoEnabled)
			{
				return false;
			}
			TimeLineSpan newspan = new TimeLineSpan(null);
			// The checks below use the start as cleaned by the setter.
			newspan.from = startdate;
			newspan.until = enddate;
			if (list.Values != null)
			{
				// A new span that starts inside an earlier span is refused.
				TimeLineSpan prev = getFromBefore(newspan.from);
				if (prev != null && prev.from < newspan.from && prev.until > newspan.from)
				{
					return false;
				}
				// The end is clipped to the start of the next span. Example: with a span from day
				// 5 to 8, a request for 2 to 6 becomes 2 to 5.
				TimeLineSpan next = getNext(newspan.from);
				if (next != null)
				{
					if (next.from < newspan.until)
					{
						newspan.until = next.from;
					}
				}
			}

			newspan.owner = user;
			newspan.amount = amount;

			newspan.spantype = spanType;
			newspan.location = location;
			newspan.OrderItemID = orderitemid; 
			newspan.ProcessingState = processingstate;

			Add(newspan);
			return true;
		}


		/// <summary>
		/// Lists the spans in list order, separated by commas, or an empty string when there are
		/// none.
		/// </summary>
		public override string ToString()
		{
			if (list.Count < 1)
				return "";
			string text = "";
			foreach(TimeLineSpan span in list.Values)
			{
				if (text.Length == 0)
				{
					text = span.ToString();
				}
				else
				{
					text += ", "+span.ToString();
				}
			}
			return text;
		}
	}






}
