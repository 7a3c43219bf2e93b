/*
 * Represents a site record whose fields are bound through property-change notifications and whose
 * static table, column and key names reach the base class through the protected overrides.
 * Coordinates are kept as two doubles, and a Coordinate object is built lazily from them and
 * dropped whenever either value changes, so DisplayCoords and CoordOK follow the current values.
 * Each nullable date has a Local twin that converts on the way in and out. Contact persons are
 * held as Location_Contact rows, whose users are resolved through Common.DatabaseHelper to build
 * the name summaries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
	[DataContract]
	public class Location : EntityBase
	{
		// Columns in our Structure, adjust to your table structure
		public static string TableName = "location";
		/// <summary>
		/// Column names the base class receives from GetColumns; they must match the database
		/// table. The list is static and mutable, so every Location shares the same instance.
		/// </summary>
		public static List<string> Columns = new List<string> { "LocationID",
																"Name",
																"Description",
																"Longitude",
																"Latitude",
																"Geofence",
																"GeofenceRadius",
																"Address",
																"AddressID",
																"StartDate",
																"EndDate",
																"LocationType",
																"ContactPerson",
																"CostCenter",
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
		public static string PrimaryKey = "LocationID";

		// internal variables;
		private long _locationID;
		private string _name;
		private string _description;
		private double _longitude;
		private double _latitude;
		/// <summary>
		/// Cache that Coordinate builds on its first read from Longitude and Latitude; null means
		/// not yet built or dropped by a coordinate change.
		/// </summary>
		private Coordinate _coord;
		private double? _geofenceRadius;
		private string _geofence;
		private string _address;
		private Address _addressObject;
		private DateTime? _startDate;
		private DateTime? _endDate;
		private int _locationType;
		private String _contactPerson;
		private String _costCenter;
		private ObservableCollection<Location_Contact> _contactPersons;

		/// <summary>
		/// Strings start empty, and the address and contact list start as empty objects rather than
		/// null, so bindings can read them at once.
		/// </summary>
		public Location() : base()
		{
			_name = "";
			_description = "";
			_address = "";
			_contactPerson = "";
			_costCenter = "";
			_addressObject = new Address();
			_contactPersons = new ObservableCollection<Location_Contact>();
		}

		/// <summary>
		/// Deep copy: the address and each contact are copied, so edits on the clone leave the
		/// source untouched; _coord is not copied and is rebuilt from the coordinates on first use.
		/// </summary>
		public Location(Location l) : base (l)
		{
			_locationID = l._locationID;
			_name = l._name;
			_description = l._description;
			_longitude = l._longitude;
			_latitude = l._latitude;
			_geofence = l._geofence;
			_geofenceRadius = l._geofenceRadius;
			_address = l._address;
			_startDate = l._startDate;
			_addressObject = new Address(l._addressObject);
			_endDate = l._endDate;
			_locationType = l._locationType;
			_contactPerson = l._contactPerson;
			_costCenter = l._costCenter;
			_contactPersons = new ObservableCollection<Location_Contact>();
			foreach (Location_Contact lc in l._contactPersons)
			{
				_contactPersons.Add(new Location_Contact(lc));
			}
		}

		public override EntityBase Clone()
		{
			return new Location(this);
		}

		protected override long GetEntityID()
		{
			return _locationID;
		}

		protected override EntityTypes GetEntityType()
		{
			return EntityTypes.etLocation;
		}

		/// <summary>
		/// The hash uses the ID alone, matching the ID comparison Equals makes for saved records.
		/// </summary>
		public override int GetHashCode()
		{
			return _locationID.GetHashCode();
		}

		public override bool Equals(Object obj)
		{
			if (obj == null)
			{
				return false;
			}

			Location another = obj as Location;
			if (another == null)
			{
				return false;
			}

			return (Equals(another));
		}

		/// <summary>
		/// A saved location (positive ID) equals any Location with the same ID; an unsaved one (ID
		/// zero or below) is compared with == instead, since unsaved records would otherwise match
		/// each other on their shared placeholder ID.
		/// </summary>
		public bool Equals(Location other)
		{
			if (other == null)
			{
				return false;
			}

			if (_locationID <= 0)
			{
				return (this == other);
			}
			else
			{
				return (_locationID == other._locationID);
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
		public long LocationID
		{
			get { return _locationID; }
			set
			{
				_locationID = value;
				OnPropertyChanged("LocationID");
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
		public string Description
		{
			get { return _description; }
			set 
			{ 
				_description = value; 
				OnPropertyChanged("Description");
			}
		}

		[DataMember]
		public double Longitude
		{
			get { return _longitude; }
			set 
			{ 
				// Only a real change clears the coordinate cache and notifies the dependent
				// Coordinate, DisplayCoords and CoordOK bindings; assigning the same value does
				// nothing.
				if(_longitude != value)
				{
					_longitude = value;
					OnPropertyChanged("Longitude");
					// force recalculation of Coordinate object
					_coord = null;
					OnPropertyChanged("Coordinate");
					OnPropertyChanged("DisplayCoords");
					OnPropertyChanged("CoordOK");
				}
			}
		}

		[DataMember]
		public double Latitude
		{
			get { return _latitude; }
			set 
			{ 
				// Same invalidation as Longitude: only a changed value drops _coord and notifies
				// its dependents.
				if(_latitude != value)
				{
					_latitude = value;
					OnPropertyChanged("Latitude");
					// force recalculation of Coordinate object
					_coord = null;
					OnPropertyChanged("Coordinate");
					OnPropertyChanged("DisplayCoords");
					OnPropertyChanged("CoordOK");
				}
			}
		}

		public Coordinate Coordinate
		{
			get
			{
				// Built with Longitude as X and Latitude as Y; the DisplayCoords setter relies on
				// that order when it reads the parsed values back.
				if (_coord == null)
				{
					_coord = new Coordinate(this.Longitude, this.Latitude);
				}
				return _coord;
			}
		}

		public string DisplayCoords
		{
			get
			{
				return Coordinate.DisplayCoord;
			}
			set
			{
				// Kept in a local: setting Latitude clears _coord when the value changes.
				Coordinate parsed = Coordinate;
				// The text goes into the cached Coordinate's DisplayCoord; the resulting Y and X
				// are then written back through Latitude and Longitude, so their notifications
				// fire and the cache is dropped on a change.
				parsed.DisplayCoord = value;
				this.Latitude = parsed.Y;
				this.Longitude = parsed.X;
			}
		}

		[DataMember]
		public double? GeofenceRadius
		{
			get { return _geofenceRadius; }
			set 
			{ 
				_geofenceRadius = value; 
				OnPropertyChanged("GeofenceRadius");
			}
		}

		[DataMember]
		public string Geofence
		{
			get { return _geofence; }
			set 
			{ 
				_geofence = value; 
				OnPropertyChanged("Geofence");
			}
		}

		[DataMember]
		public string Address
		{
			get { return _address; }
			set 
			{ 
				_address = value; 
				OnPropertyChanged("Address");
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
				// ToLocalTime treats a stored value whose Kind is Unspecified as UTC.
				if(_startDate.HasValue)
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
				// Converts to UTC and stores through StartDate, so both StartDate and
				// StartDateLocal notify; null clears the date. ToUniversalTime treats an
				// Unspecified Kind as local time.
				if(value.HasValue)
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
				_endDate = value; 
				OnPropertyChanged("EndDate");
				OnPropertyChanged("EndDateLocal");
			}
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public DateTime? EndDateLocal
		{
			get
			{
				// Same UTC/local conversion as StartDateLocal, routed through EndDate.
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
		public int LocationType
		{
			get { return _locationType; }
			set 
			{
				_locationType = value;
				OnPropertyChanged("LocationType");
				OnPropertyChanged("LocationTypeEnum");
			}
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public LocationTypes LocationTypeEnum
		{
			// A plain cast with no range check, so an int with no matching LocationTypes member
			// comes back as an unnamed enum value.
			get { return (LocationTypes)this.LocationType; }
			// Goes through LocationType, so both LocationType and LocationTypeEnum notify.
			set { this.LocationType = (int)value; }
		}

		[DataMember]
		public string ContactPerson
		{
			get { return _contactPerson; }
			set
			{
				_contactPerson = value;
				OnPropertyChanged("ContactPerson");
			}
		}

		[DataMember]
		public string CostCenter
		{
			get { return _costCenter; }
			set
			{
				_costCenter = value;
				OnPropertyChanged("CostCenter");
			}
		}

		[DataMember]
		public Address AddressObject
		{ 
			get { return _addressObject; }
			set 
			{ 
				_addressObject = value;
				OnPropertyChanged("AddressObject");
			}
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public bool CoordOK
		{
			get {
				// Treats exactly (0, 0) as unset. For example, Longitude 0 with Latitude 48.1
				// gives true, while both at 0 gives false.
				return (this.Longitude != 0 || this.Latitude != 0);
			}
		}

		[DataMember]
		public ObservableCollection<Location_Contact> ContactPersons
		{
			get { return _contactPersons; }
			set
			{
				_contactPersons = value;
				OnPropertyChanged("ContactPersons");
			}
		}

		/// <summary>
		/// The main responsibles among the contact persons, e.g. "Muster, Anna; Berg, Tom".
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public string MainResponsibles
		{
			get { return ContactNames(LocationContactFunctions.MainResponsible, false); }
		}

		/// <summary>
		/// The main responsibles by surname only, e.g. "Muster, Berg".
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public string MainResponsiblesShort
		{
			get { return ContactNames(LocationContactFunctions.MainResponsible, true); }
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public string Deputies
		{
			get { return ContactNames(LocationContactFunctions.Deputy, false); }
		}

		/// <summary>
		/// Contacts of the given function in list order; contacts whose user cannot be found are
		/// left out.
		/// </summary>
		private string ContactNames(LocationContactFunctions function, bool surnameOnly)
		{
			List<string> names = new List<string>();
			if (_contactPersons != null)
			{
				foreach (Location_Contact c in _contactPersons)
				{
					// UserObject queries Common.DatabaseHelper on every read, so it is fetched
					// only for contacts with the requested function; a null user (unknown ID or no
					// helper) is skipped.
					User u = c.UserFunctionEnum == function ? c.UserObject : null;
					if (u != null)
						names.Add(surnameOnly ? u.Surname : u.LegalName);
				}
			}
			// Full legal names are joined with "; " because, as in the example above, a name may
			// itself contain a comma; surnames use ", ". No matches give an empty string.
			return string.Join(surnameOnly ? ", " : "; ", names);
		}
		#endregion properties
	}
}
