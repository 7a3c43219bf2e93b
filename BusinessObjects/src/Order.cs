/*
 * Holds an order with its location, orderer, address, dates, cancellation and completion data, and
 * a list of order items. The location is cached after a lookup through Common.DatabaseHelper and
 * fetched again when LocationID no longer matches it, while the orderer and the cancelling user
 * are looked up on every read. Each nullable date has a Local twin that converts on read and write
 * and routes through the UTC setter for notifications. The constructor and the setter keep the
 * address non-null, and copies clone both the address and the items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
	[DataContract]
	public class Order : EntityBase
	{
		// Columns in our Structure, adjust to your table structure
		public static string TableName = "order";
		public static List<string> Columns = new List<string> { "OrderID",
																"Name",
																"Type",
																"IsTemplate",
																"LocationID",
																"AddressID",
																"OrdererID",
																"StartDate",
																"EndDate",
																"Comment",
																"CancelledAt",
																"CancelledBy",
																"CompletedAt",
																"Immutable",
																"ImportKey",
																"Status",
																"Version",
																"CreatedAt",
																"CreatedBy",
																"DeletedAt",
																"DeletedBy",
																"ModifiedAt",
																"ModifiedBy"
																};
		public static string PrimaryKey = "OrderID";

		// internal variables;
		private long _orderID;
		private string _name;
		private int _type;
		private bool _isTemplate;

		private long _locationID;
		/// <summary>
		/// Cache for Location. It may hold an object whose ID no longer matches _locationID, so the
		/// getter checks the IDs before reusing it.
		/// </summary>
		private Location _location;

		private Address _address;

		private long _ordererID;

		private DateTime? _startDate;
		private DateTime? _endDate;
		private string _comment;
		private DateTime? _cancelledAt;
		private long? _cancelledBy;
		private DateTime? _completedAt;
		private bool _immutable;

		private ObservableCollection<OrderItem> _orderItems;

		/// <summary>
		/// Starts with an empty address and item list; the Address setter then rejects null
		/// assignments.
		/// </summary>
		public Order() : base()
		{
			_comment = "";
			_isTemplate = false;
			_orderItems = new ObservableCollection<OrderItem>();
			_address = new Address();
		}

		/// <summary>
		/// Deep copy: the address and each item are copied; _location is left null and fetched
		/// again on the first read of Location.
		/// </summary>
		public Order(Order o) : base (o)
		{
			_orderID = o._orderID;
			_name = o._name;
			_type = o._type;
			_isTemplate = o._isTemplate;

			_locationID = o._locationID;
			_address = new Address(o._address);

			_ordererID = o._ordererID;

			_comment = o._comment;
			_cancelledAt = o._cancelledAt;
			_cancelledBy = o._cancelledBy;
			_completedAt = o._completedAt;
			_immutable = o._immutable;

			_startDate = o._startDate;
			_endDate = o._endDate;

			if(o.OrderItems != null)
			{
				// This constructor does not run Order(), so the list is still null here and is
				// created before the items are copied; a source with null OrderItems leaves the
				// copy's list null.
				if (_orderItems == null)
				{
					_orderItems = new ObservableCollection<OrderItem>();
				}

				foreach (OrderItem oi in o.OrderItems)
				{
					_orderItems.Add(new OrderItem(oi));
				}
			}
		}

		public override EntityBase Clone()
		{
			return new Order(this);
		}

		protected override long GetEntityID()
		{
			return _orderID;
		}

		protected override EntityTypes GetEntityType()
		{
			return EntityTypes.etOrder;
		}

		public override int GetHashCode()
		{
			return _orderID.GetHashCode();
		}

		public override bool Equals(Object obj)
		{
			if (obj == null)
			{
				return false;
			}

			Order another = obj as Order;
			if (another == null)
			{
				return false;
			}

			return (another._orderID == _orderID);
		}

		/// <summary>
		/// Unsaved orders (ID 0 or below) compare with ==; saved ones compare by ID.
		/// </summary>
		public bool Equals(Order other)
		{
			if (_orderID <= 0)
			{
				return (this == other);
			}
			else
			{
				return (_orderID == other._orderID);
			}
		}

		protected override string GetName()
		{
			return _name;
		}

		protected override string GetTableName()
		{
			return TableName;
		}

		protected override List<string> GetColumns()
		{
			return Columns;
		}

		protected override string GetPrimaryKey()
		{
			return PrimaryKey;
		}

		#region properties
		[DataMember]
		public long OrderID
		{
			get { return _orderID; }
			set
			{
				_orderID = value;
				OnPropertyChanged("OrderID");
			}
		}

		[DataMember]
		public string Name
		{
			get { return _name; }
			set 
			{ 
				_name = value; 
				OnPropertyChanged("Name");
			}
		}

		[DataMember]
		public int Type
		{
			get { return _type; }
			set 
			{
				_type = value;
				OnPropertyChanged("Type");
			}
		}

		[DataMember]
		public bool IsTemplate
		{
			get { return _isTemplate; }
			set 
			{ 
				_isTemplate = value; 
				OnPropertyChanged("IsTemplate");
			}
		}

		[DataMember]
		public long LocationID
		{
			get { return _locationID; }
			set 
			{ 
				// Only the ID is set here; Location notices the mismatch with the cached object on
				// its next read.
				_locationID = value;
				OnPropertyChanged("LocationID");
				OnPropertyChanged("Location");
			}
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public Location Location
		{ 
			get
			{
				if(Common.DatabaseHelper != null)
				{
					if(_locationID > 0)
					{
						// Fetches when nothing is cached or the cached location has a different
						// ID. For example, after LocationID changes from 3 to 7, the next read
						// loads location 7.
						if((_location == null) || (_location.LocationID != _locationID))
						{
							_location = Common.DatabaseHelper.GetLocation(this._locationID);
						}
					}
				}

				return _location;
			}
			set 
			{
				// Stores the object directly and takes its ID, so no lookup is needed; null sets
				// the ID to -1.
				_location = value;
				if (value != null)
				{
					_locationID = value.LocationID;
				}
				else
				{
					_locationID = -1;
				}
				OnPropertyChanged("Location");
				OnPropertyChanged("LocationID");
			}
		}

		[DataMember]
		public Address Address
		{ 
			get { return _address; }
			set 
			{
				// The constructor always creates an address, and rejecting null here keeps Address
				// non-null for later assignments.
				if (value == null)
				{
					throw new InvalidOperationException("Null is not allowed");
				}
				_address = value;
				OnPropertyChanged("Address");
			}
		}

		[DataMember]
		public long OrdererID
		{
			get { return _ordererID; }
			set 
			{ 
				_ordererID = value;
				OnPropertyChanged("OrdererID");
				OnPropertyChanged("Orderer");
			}
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public User Orderer
		{
			get
			{
				if(Common.DatabaseHelper != null)
				{
					// Not cached: each read queries Common.DatabaseHelper with the current
					// _ordererID.
					return Common.DatabaseHelper.GetUser(this._ordererID);
				}
				else
				{
					return null;
				}
			}
			set
			{
				// A null orderer stores -1 as the ID. The field is written directly, so both
				// notifications are raised explicitly below.
				if (value != null)
				{
					_ordererID = value.UserID;
				}
				else
				{
					_ordererID = -1;
				}

				OnPropertyChanged("Orderer");
				OnPropertyChanged("OrdererID");
			}
		}

		[DataMember]
		public DateTime? StartDate
		{
			get { return _startDate; }
			set
			{
				_startDate = value;
				OnPropertyChanged("StartDate");
				OnPropertyChanged("StartDateLocal");
			}
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public DateTime? StartDateLocal
		{
			get
			{
				if (_startDate.HasValue)
				{
					return _startDate.Value.ToLocalTime();
				}
				else
				{
					return null;
				}
			}
			set
			{
				// Stored as UTC through StartDate, so both date properties notify; null clears the
				// date. ToUniversalTime treats an Unspecified Kind as local time.
				if (value.HasValue)
				{
					StartDate = value.Value.ToUniversalTime();
				}
				else
				{
					StartDate = null;
				}
			}
		}

		[DataMember]
		public DateTime? EndDate
		{
			get { return _endDate; }
			set
			{
				// Unlike StartDate, notifications fire only on a real change: setting the same
				// value twice notifies once, and clearing an already empty date notifies nothing.
				// DateTime equality compares ticks only, so the same ticks with a different Kind
				// count as no change.
				if (value.HasValue)
				{
					if (_endDate.HasValue && (_endDate.Value == value.Value))
					{
						return;
					}
					_endDate = value;
					OnPropertyChanged("EndDate");
					OnPropertyChanged("EndDateLocal");
				}
				else
				{
					if (_endDate.HasValue)
					{
						_endDate = null;
						OnPropertyChanged("EndDate");
						OnPropertyChanged("EndDateLocal");
					}
				}
			}
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public DateTime? EndDateLocal
		{
			get
			{
				if (_endDate.HasValue)
				{
					return _endDate.Value.ToLocalTime();
				}
				else
				{
					return null;
				}
			}
			set
			{
				// Converts local input to UTC and goes through EndDate, so the change check there
				// applies here too.
				if (value.HasValue)
				{
					EndDate = value.Value.ToUniversalTime();
				}
				else
				{
					EndDate = null;
				}
			}
        }

        [DataMember]
		public string Comment
		{
			get { return _comment; }
			set 
			{ 
				_comment = value;
				OnPropertyChanged("Comment");
			}
		}

		[DataMember]
		public DateTime? CancelledAt
		{
			get { return _cancelledAt; }
			set 
			{ 
				_cancelledAt = value;
				OnPropertyChanged("CancelledAt");
				OnPropertyChanged("CancelledAtLocal");
			}
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public DateTime? CancelledAtLocal
		{
			get
			{
				if (_cancelledAt.HasValue)
				{
					return _cancelledAt.Value.ToLocalTime();
				}
				else
				{
					return null;
				}
			}
			set
			{
				// Stored as UTC through CancelledAt, so both properties notify; null clears it.
				if (value.HasValue)
				{
					CancelledAt = value.Value.ToUniversalTime();
				}
				else
				{
					CancelledAt = null;
				}
			}
		}

		[DataMember]
		public long? CancelledBy
		{
			get { return _cancelledBy; }
			set 
			{ 
				_cancelledBy = value; 
				OnPropertyChanged("CancelledBy");
				OnPropertyChanged("CancelledByUser");
			}
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public User CancelledByUser
		{
			get
			{
				// Null when no canceller is recorded or no database helper is set; otherwise the
				// user is looked up on each read.
				if(_cancelledBy.HasValue && Common.DatabaseHelper != null)
				{
					return Common.DatabaseHelper.GetUser(_cancelledBy.Value);
				}
				else
				{
					return null;
				}
			}
		}

		[DataMember]
		public DateTime? CompletedAt
		{
			get { return _completedAt; }
			set 
			{ 
				_completedAt = value;
				OnPropertyChanged("CompletedAt");
				OnPropertyChanged("CompletedAtLocal");
			}
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public DateTime? CompletedAtLocal
		{
			get
			{
				if (_completedAt.HasValue)
				{
					return _completedAt.Value.ToLocalTime();
				}
				else
				{
					return null;
				}
			}
			set
			{
				// Stored as UTC through CompletedAt, so both properties notify; null clears it.
				if (value.HasValue)
				{
					CompletedAt = value.Value.ToUniversalTime();
				}
				else
				{
					CompletedAt = null;
				}
			}
		}

		[DataMember]
		public bool Immutable
		{
			get { return _immutable; }
			set 
			{ 
				_immutable = value;
				OnPropertyChanged("Immutable");
			}
		}

		[DataMember]
		public ObservableCollection<OrderItem> OrderItems
		{
			get { return _orderItems; }
			set 
			{ 
				_orderItems = value;
				OnPropertyChanged("OrderItems");
			}
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public bool HasOrderItemComments
		{
			get 
			{
				// True as soon as any item has a non-empty Comment; a null or empty item list
				// gives false.
				if (_orderItems == null)
					return false;
				if (_orderItems.Count < 1)
					return false;
				foreach (OrderItem oi in _orderItems)
				{
					if (!String.IsNullOrEmpty(oi.Comment))
						return true;
				}
				return false;
			}
		}
		#endregion
	}
}
