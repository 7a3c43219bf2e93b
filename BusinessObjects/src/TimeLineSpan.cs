/*
 * Models a planned time span for an asset, running from `from` to `until`, with a span type,
 * amount, location, owner, order item and a bit field of processing states. `SpanType` holds the
 * display settings for each type. A span points to the `TimeLineSpanList` that holds it. Move and
 * the two resize methods ask that list about collisions, then take the span out, change its times
 * and put it back. Identity rests on `id` alone in Equals, == and GetHashCode. Location and owner
 * are loaded by id through `Common.DatabaseHelper` and cached until the id changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace ElneRel.SmartDispo.BusinessObjects
{
	/// <summary>
	/// Display settings for one span type. `hide` starts true.
	/// </summary>
	public class SpanType {        

		public TimeLineSpan.TimeLineSpanTypes typeid { get; set; }
		public string typename { get; set; }
		public string typedescription { get; set; }
		public Brush brush { get; set; }
        public bool hide { get => _hide; set => _hide = value; }

        /// <summary>
        /// The brush stays unset until `color` changes from this transparent default, because the
        /// setter only builds a SolidColorBrush when the new color differs.
        /// </summary>
        private Color _color = Colors.Transparent;
        public Color color{ 
			get=> _color;
			set {
				if (value != _color) {
					_color = value;
					brush = new SolidColorBrush (value);
				}
			}
		}
		/// <summary>
		/// Shallow copy. The new instance shares the same brush object, and the backing fields are
		/// assigned directly, so no new brush is built.
		/// </summary>
		public SpanType GetCopy()
		{
			return new SpanType () {
				typeid = typeid,
				typename = typename,
				typedescription = typedescription,
				brush = brush,
				_color = _color,
				_hide = _hide
			};
		}
        private bool _hide = true;
    }
	public class SpanStates {

		public TimeLineSpan.TimeLineSpanProcessStates stateid { get; set; }
		public string name { get; set; }
	}

	public class TimeLineSpan{
		/// <summary>
		/// Numbering starts at 1, so 0 is not a defined type.
		/// </summary>
		public enum TimeLineSpanTypes
			{
				TLST_Released=1,
				TLST_Reserved=2,
				TLST_FixReserved=3,
				TLST_Delivered=4,
				TLST_Maintenance=5,
				TLST_Transport=6
			}
		/// <summary>
		/// Each state past Unprocessed is a single bit, so `ProcessingState` can combine several;
		/// for example, PickingConfirmed plus DeliveryPrepared is 0x4 | 0x8 = 0xC, and 0 means no
		/// step is set.
		/// </summary>
		public enum TimeLineSpanProcessStates
		{
			TLSPS_Unprocessed=0,
			TLSPS_PickingPrepared=0x1,
			TLSPS_PickingPlanned=0x2,
			TLSPS_PickingConfirmed=0x4,
			TLSPS_DeliveryPrepared=0x8,
			TLSPS_DeliveryPlanned=0x10,
			TLSPS_DeliveryConfirmed=0x20,
			TLSPS_EndPickingPrepared=0x40,
			TLSPS_EndPickingPlanned=0x80,
			TLSPS_EndPickingConfirmed=0x100,
			TLSPS_EndTransportPrepared=0x200,
			TLSPS_EndTransportPlanned=0x400,
			TLSPS_EndTransportConfirmed = 0x800,
			TLSPS_Completed=0x1000
		}

		private long id;
		private DateTime _from;
		/// <summary>
		/// Previous end, recorded by the `until` setter whenever the end changes; cleared by
		/// reset_olduntil and Copy.
		/// </summary>
		private DateTime? _olduntil;
		private DateTime _until;
		private Location _location;
		private long? _LocationID;
		private int _amount;
		private SpanType _spantype;
		private long? _OrderItemID;
		private Asset _asset;
		private User _owner;
		private long? _OwnerID;
		private int _ProcessingState;
		private TimeLineSpanList _list;
		
        /// <summary>
        /// With `org`, copies its values, id, asset and list, and marks both times as local. The
        /// cached location and owner objects are not copied and reload from their ids. Without
        /// `org`, a new id comes from SimpleGUID.getGUID(0).
        /// </summary>
        public TimeLineSpan (TimeLineSpan org = null)  {

			if (org != null) {
				id = org.id;
				_from = org._from;
				_until = org.until;
				_olduntil = org._olduntil;
				_LocationID = org.LocationID;
				_amount = org.amount;
				_spantype = org.spantype;
				_OwnerID = org.OwnerID;
				_asset = org.asset;
				_list = org.list;
				_OrderItemID = org.OrderItemID;
				_ProcessingState = org.ProcessingState;
				_from = DateTime.SpecifyKind (_from, DateTimeKind.Local);
				_until = DateTime.SpecifyKind (_until, DateTimeKind.Local);
			} else {
				id = SimpleGUID.getGUID (0);
			}
		}
		/// <summary>
		/// Unlike the one-argument constructor, asset and list come from `parent` even when `org`
		/// is given. The span is not added to the parent's list here.
		/// </summary>
		public TimeLineSpan(TimeLineSpan org, TimeLineSpanList parent){
			if (parent != null)
				_asset = parent.asset;
			if (org != null) {
				id = org.id;
				_from = org._from;
				_until = org.until;
				_olduntil = org._olduntil;
				_LocationID = org.LocationID;
				_amount = org.amount;
				_spantype = org.spantype;
				_OwnerID = org.OwnerID;
				_OrderItemID = org.OrderItemID;
				_ProcessingState = org.ProcessingState;
				_from = DateTime.SpecifyKind (_from, DateTimeKind.Local);
				_until = DateTime.SpecifyKind (_until, DateTimeKind.Local);
			} else {
				id = SimpleGUID.getGUID (0);
			}
			_list = parent;
		}

		/// <summary>
		/// The copy gets a fresh id seeded from the start ticks and no recorded old end. It points
		/// at `newparent`, or at no list by default, without being added to it, but keeps this
		/// span's asset.
		/// </summary>
		public TimeLineSpan Copy(TimeLineSpanList newparent=null){
			TimeLineSpan span = new TimeLineSpan(this);
			span._olduntil = null;
			span._list = newparent;
			span.id = SimpleGUID.getGUID (_from.Ticks);

			return span;
		}
		/// <summary>
		/// Overwrites id, times, ids, state and list from `org`; the asset is left as it was.
		/// </summary>
		public void SetValues(TimeLineSpan org){
			id = org.id;
			_from = org._from;
			_until = org.until;
			_olduntil = org._olduntil;
			_LocationID = org.LocationID;
			_amount = org.amount;
			_spantype = org.spantype;
			_OwnerID = org.OwnerID;
			_OrderItemID = org.OrderItemID;
			_ProcessingState = org.ProcessingState;

			_list = org._list;
			_from = DateTime.SpecifyKind (_from, DateTimeKind.Local);
			_until = DateTime.SpecifyKind (_until, DateTimeKind.Local);
		}
		/// <summary>
		/// Two spans are equal when they have the same runtime type and the same id, whatever their
		/// times or values.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || this.GetType()!=obj.GetType()) {
				return false;
			}

			return ((TimeLineSpan)obj).id == id;
		}
		/// <summary>
		/// object.Equals covers the cases where both sides are null or are the same instance; after
		/// that, one null side gives false, and otherwise the ids decide.
		/// </summary>
		public static bool operator == (TimeLineSpan obj1,TimeLineSpan obj2)
		{
			if (object.Equals (obj1, obj2))
				return true;

			if (object.Equals (obj1, null))
				return false;

			if (object.Equals (obj2, null))
				return false;


			return obj1.id == obj2.id; 
		}
		public static bool operator !=(TimeLineSpan obj1, TimeLineSpan obj2) {
			return !(obj1 == obj2);
		}
		/// <summary>
		/// Takes the parent's asset and sets the list before handing the span to the parent's
		/// AddIntern. A null parent leaves the span unchanged.
		/// </summary>
		public void AddTo( TimeLineSpanList parent )
		{
			if (parent == null)
				return;
			if (parent != null)
				_asset = parent.asset;	
			_list = parent;
			parent.AddIntern (this);

		}
		/// <summary>
		/// Only acts when both spans belong to the same non-null list; that list's Change then
		/// applies `newvalues` to this span.
		/// </summary>
		public void ChangeTo(TimeLineSpan newvalues){
			if (newvalues == null)
				return;
			if (newvalues._list != _list) 
				return;
			if(_list == null) 
				return;
			_list.Change (this, newvalues);
		}
		public long ID{
			get{
				return id;
			}
		}
		public DateTime from{ 
			get{
				return _from;
			}
			set{
				// The value is cleaned through DispoHelper when it exists; unlike `until`, no
				// previous value is kept.
				_from = (Common.DispoHelper != null)?Common.DispoHelper.CleanTime(value):value;
				_from = DateTime.SpecifyKind (_from, DateTimeKind.Local);
			}
		}
		public DateTime? olduntil{ 
			get{
				return _olduntil;
			}
		}
		public void reset_olduntil()
		{
			_olduntil = null;
		}
		public DateTime until{
			get{
				return _until;
			}
			set{
				// The comparison uses the raw value, before cleaning, and the old end is recorded
				// only on a real change.
				if (value != _until) {
					_olduntil = _until;
					_until = (Common.DispoHelper != null)?Common.DispoHelper.CleanTime(value):value;
					_until = DateTime.SpecifyKind (_until, DateTimeKind.Local);
				}
			}
		}
		public Location location{
			get{ 
				// Loads on first read once an id is known; setting LocationID drops this cache so
				// the next read reloads.
				if (_location == null && _LocationID.HasValue)
					_location = Common.DatabaseHelper.GetLocation (_LocationID.Value);
				return _location;
			}
			set{ 
				// Keeps `_LocationID` in step with the object, with null clearing both.
				if (value != _location) {
					if (value != null)
						_LocationID = value.LocationID;
					else
						_LocationID = null;
					_location = value;
				}
			}
		}
		public long? LocationID{ 
			get{ 
				return _LocationID;
			}
			set{ 
				// Only a different id discards the cached location.
				if (value != _LocationID) {
					_LocationID = value;
					_location = null;
				}

			}
		}
		public int amount{ 
			get{ 
				return _amount;
			}
			set{ 
				if (value != _amount) {
					_amount = value;
				}
			}
		}
		public SpanType spantype{ 
			get{ 
				return _spantype;
			}
			set{ 
				if (value != _spantype) {
					_spantype = value;
				}
			}
		}
		public long? OrderItemID {
			get {
				return _OrderItemID;
			}
			set {
				if (_OrderItemID != value) {
					_OrderItemID = value;
				}
			}
		}
		/// <summary>
		/// The order of the span's order item, looked up on each read; null without an order item.
		/// </summary>
		public Order Order {
			get {
				if (!_OrderItemID.HasValue || Common.DatabaseHelper == null)
					return null;
				OrderItem item = Common.DatabaseHelper.GetOrderItem (_OrderItemID.Value);
				return item == null ? null : item.Order;
			}
		}
		public Asset asset{ 
			get{ 
				return _asset;
			}
		}
		public User owner{ 
			get{ 
				// Loaded lazily from OwnerID, like `location`.
				if (OwnerID.HasValue && _owner == null)
					_owner = Common.DatabaseHelper.GetUser (OwnerID.Value);
				return _owner;
			}
			set{ 
				if (value != _owner) {
					if (value != null)
						_OwnerID = value.UserID;
					else
						_OwnerID = null;
					_owner = value;
				}
			}
		}
		public long? OwnerID  
		{ 
				get{ 
					return _OwnerID;
				}
				set{ 
					// A new id drops the cached user so the next read of `owner` reloads it.
					if (value != _OwnerID) {
						_OwnerID = value;
						_owner = null;
					}
				}
		}
		public int ProcessingState {
			get {
				return _ProcessingState;
			}
			set {
				if (_ProcessingState != value) {
					_ProcessingState = value;
				}
			}
		}
		/// <summary>
		/// Shifts the whole span by `dayoffset` days and returns the offset actually used, or 0 if
		/// it could not move. The new start is snapped, and the end moves by the same real
		/// difference, so the length is kept. On a collision the span is pushed up against the
		/// colliding span instead; for example, 10th–12th moved +3 into a span starting on the 14th
		/// gets offset 14−12 = 2 and becomes 12th–14th. That fallback offset is not snapped.
		/// </summary>
		public double Move(double dayoffset)
		{
			if (list == null)
				return 0;

			if (dayoffset != 0) {
				DateTime newfrom = (Common.DispoHelper==null)?from.AddDays(dayoffset): Common.DispoHelper.Snapped(from.AddDays(dayoffset), -1);
				DateTime newutil = until + (newfrom - from);
				if (!list.hasCollision (newfrom, newutil, this)) {
					
					// Measured after snapping, so it can differ from the requested offset.
					double actualdayoffset = (newfrom - from).TotalDays;
					list.Remove (this);
					// The end is written to the field directly, so no old end is recorded for a
					// move, while the start goes through the cleaning setter.
					_until = newutil;
					from = newfrom;
					list.Add (this);
					return actualdayoffset;
				} else {
					TimeLineSpan cspan = list.getCollision (newfrom, newutil,this);

					if (cspan != null) {
						if (dayoffset < 0)
							dayoffset = (cspan.until - from).TotalDays;
						else
							dayoffset = (cspan.from - until).TotalDays;


						newfrom = from.AddDays (dayoffset);
						newutil = until.AddDays (dayoffset);					
						if (!list.hasCollision (newfrom, newutil, this)) {

							list.Remove (this);
							_until = newutil;
							from = newfrom;
							list.Add (this);
							return dayoffset;
						}


					}
				}
			}

			return 0;
		}
		/// <summary>
		/// Moves only the start, snapped with direction −1, and returns the applied day offset, or
		/// 0 when neither the requested start nor the fallback fits.
		/// </summary>
		public double ResizeLeft(double dayoffset)
		{
			if (list == null)
				return 0;
			if (dayoffset != 0) {
				DateTime newfrom = (Common.DispoHelper==null)?from.AddDays(dayoffset):Common.DispoHelper.Snapped(from.AddDays(dayoffset), -1);

				if (!list.hasCollision (newfrom, until,this)) {
					double actualdayoffset = (newfrom - from).TotalDays;
					list.Remove (this);
					from = newfrom;
					list.Add (this);
					return actualdayoffset;
				}else {

					// On collision the start is set to the end of the span before from, which
					// only succeeds if no other span lies in between.
					TimeLineSpan cSpan = list.getBefore (from);

					if (cSpan != null) {

						
						dayoffset = (cSpan.until - from).TotalDays;
						newfrom = from.AddDays (dayoffset);
						if (!list.hasCollision (newfrom, until,this)) {
							list.Remove (this);
							from = newfrom;
							list.Add (this);
							return dayoffset;
						}

					}
				}
			}
			return 0;
		}
		/// <summary>
		/// Moves only the end, snapped with direction 1. It goes through the `until` setter, so the
		/// previous end is recorded. It returns the applied offset or 0.
		/// </summary>
		public double ResizeRight(double dayoffset)
		{
			if (list == null)
				return 0;
			if (dayoffset != 0) {
				DateTime newfrom = from;
				DateTime newuntil =(Common.DispoHelper==null)?until.AddDays(dayoffset):Common.DispoHelper.Snapped(until.AddDays(dayoffset), 1);

				if (!list.hasCollision (newfrom, newuntil,this)) {

					double actualdayoffset = (newuntil - until).TotalDays;
					list.Remove (this);
					until = newuntil;
					list.Add (this);
					return actualdayoffset;
				} else {

					// On collision the end is extended or cut to the start of the next span after
					// until.
					TimeLineSpan cSpan = list.getNext (until);
					if (cSpan != null) {
						dayoffset = (cSpan.from - until).TotalDays;
						newfrom = from;
						newuntil = until.AddDays (dayoffset);
						if (!list.hasCollision (newfrom, newuntil,this)) {
							list.Remove (this);
							until = newuntil;
							list.Add (this);
							return dayoffset;
						}
					}
				}
			}

			return 0;
		}
		/// <summary>
		/// Returns the days the two spans share. Spans that only touch give 0; for example, 1st–5th
		/// against 3rd–8th gives 3rd–5th, which is 2 days.
		/// </summary>
		public double Overlap(TimeLineSpan span)
		{
			if (span == null)
				return 0;
			if (from >= span.until)
				return 0;
			if (until <= span.from)
				return 0;
			DateTime newfrom = from;
			DateTime newuntil = until;
			if (span.from > newfrom)
				newfrom = span.from;
			if (span.until < newuntil)
				newuntil = span.until;

			return (newuntil - newfrom).TotalDays;
		}
        /// <summary>
        /// True when both are null or both are non-null.
        /// </summary>
        bool nullfit(Object o1, Object o2)
        {
            if(o1==null && o2 == null)
            {
                return true;
            }
            else if (o1 == null || o2 == null)
            {
                return false;
            }
            else
            {
                return true;

            }
        }
		/// <summary>
		/// True when times, amount, span type instance, asset id, processing state, owner id and
		/// location id all match. Id and OrderItemID are not compared.
		/// </summary>
		public bool PerfectFit(TimeLineSpan span)
		{
			if (span == null)
				return false;
			if (span.from != from)
				return false;
			if (span.until != until)
				return false;
			if (span.amount != amount)
				return false;
			if (span.spantype != spantype)
				return false;
			if (!nullfit(span.asset, asset))
				return false;
            // Reached only when both assets are non-null, because nullfit has already ruled out a
            // single null.
            if (asset != null) //equals done, now lookup the asset itself
                if (span.asset.AssetID != asset.AssetID)
                    return false;

			if (span.ProcessingState != ProcessingState)
				return false;
			if (span.OwnerID != OwnerID)
				return false;
			if (span.LocationID != LocationID)
				return false;
			return true;
		}
		/// <summary>
		/// Finds where the asset comes from: the location of the span before this one, or else the
		/// default pickup location (null if none is configured). With ImmediatePickup, the earlier
		/// location counts only if the gap is under PickupAfter days; for example, with PickupAfter
		/// 2, a gap of 1.5 days gives the earlier location and a gap of 3 gives the default.
		/// Otherwise the earlier location counts if its EndDate is unset or not before this start.
		/// </summary>
		public Location DeliveredFrom()
		{
			if (list == null)
				return null;
			TimeLineSpan bspan = list.getBefore (from);

			Location DefaultPickupLocation = (Common.DispoHelper?.DefaultPickupLocationID == null) ? null : Common.DatabaseHelper.GetLocation (Common.DispoHelper.DefaultPickupLocationID.Value);
			if (bspan != null) {
				if (bspan.location == null)
					return DefaultPickupLocation;
				double daydiff = (from - bspan.until).TotalDays;
				if (Common.DispoHelper != null && Common.DispoHelper.ImmediatePickup) {

					if (daydiff < Common.DispoHelper.PickupAfter) { 
						return bspan.location;
					}
					return DefaultPickupLocation;
				} else {
					if(bspan.location.EndDate == null)
						return bspan.location;
					if (bspan.location.EndDate >= from)
						return bspan.location;
					return DefaultPickupLocation;
				}



			}
			return DefaultPickupLocation;
		}
		/// <summary>
		/// Mirrors DeliveredFrom for the next span. Without ImmediatePickup, though, it tests this
		/// span's own location EndDate against the next start, and it returns null when this span
		/// has no location.
		/// </summary>
		public Location DeliveredTo()
		{
			if (list == null)
				return null;
			TimeLineSpan bspan = list.getNext (until);

			Location DefaultPickupLocation = (Common.DispoHelper?.DefaultPickupLocationID == null) ? null: Common.DatabaseHelper.GetLocation (Common.DispoHelper.DefaultPickupLocationID.Value);
			if (bspan != null) {
				if (bspan.location == null)
					return DefaultPickupLocation;
				double daydiff = (bspan.from - until).TotalDays;
				if (Common.DispoHelper != null && Common.DispoHelper.ImmediatePickup) {

					if (daydiff < Common.DispoHelper.PickupAfter) {
							return bspan.location;
					}
					return DefaultPickupLocation;
				} else {
					if (location == null)
						return null;
					if (location.EndDate == null)
						return bspan.location;

					if (location.EndDate >= bspan.from) 
						return bspan.location;
					return DefaultPickupLocation;
				}


			}
			return DefaultPickupLocation;
		}

        /// <summary>
        /// Built from `id` only, matching Equals.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 1877310944;
            hashCode = hashCode + id.GetHashCode();
            return hashCode;
        }

        public override string ToString()
		{
			return "("+_from.ToString() + "-" + _until.ToString() + ")";
		}

		/// <summary>
		/// Changed only through the constructors, Copy, SetValues and AddTo.
		/// </summary>
		public TimeLineSpanList list {
			get {
				return _list;
			}
		}
	}
}
