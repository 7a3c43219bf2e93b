/*
 * Links a user to a location with a function code, a position and a free-text role. Location and
 * UserObject are not stored: each read looks the record up through Common.DatabaseHelper by the
 * stored ID and returns null when no helper is set. Their setters only copy the ID of a saved
 * object, going through LocationID or UserID so that both the ID and the derived property notify.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
	[DataContract]
	public class Location_Contact : NotifyBase
	{
		// Columns in our Structure, adjust to your table structure
		public static string TableName = "Location_Contact";
		public static List<string> Columns = new List<string> { "Location_ContactID",
																"LocationID",
																"Position",
																"UserID",
																"UserFunction",
																"UserRole",
																"ImportKey"
																};
		public static string PrimaryKey = "Location_ContactID";

		// internal variables;
		private long _Location_ContactID;
		private long _locationID;
		private int _position;
		private long _userID;
		private int _UserFunction;
		private string _userRole;
		private string _ImportKey;

		/// <summary>
		/// IDs start at -1 to mark the link, its location and its user as not yet set; Equals
		/// compares such an unsaved link with == rather than by ID.
		/// </summary>
		public Location_Contact()
			: base()
		{
			_userID = -1;
			_locationID = -1;
			_Location_ContactID = -1;
			_ImportKey = "";
		}

		/// <summary>
		/// Copies all stored fields; Location and UserObject are looked up from the copied IDs, so
		/// no referenced objects need cloning.
		/// </summary>
		public Location_Contact(Location_Contact f)
			: base()
		{
			_Location_ContactID = f._Location_ContactID;
			_locationID = f._locationID;
			_position = f._position;
			_userID = f._userID;
			_UserFunction = f._UserFunction;
			_userRole = f._userRole;
			_ImportKey = f._ImportKey;
		}
		public override int GetHashCode()
		{
			return _Location_ContactID.GetHashCode();
		}

		public override bool Equals(Object obj)
		{
			Location_Contact another = obj as Location_Contact;
			if (another == null)
			{
				return false;
			}

			return (Equals(another));
		}

		/// <summary>
		/// A saved link (positive ID) equals any link with that ID; unsaved links, which all start
		/// at -1, fall back to ==.
		/// </summary>
		public bool Equals(Location_Contact other)
		{
			if (_Location_ContactID <= 0)
			{
				return (this == other);
			}
			else
			{
				return (_Location_ContactID == other._Location_ContactID);
			}
		}

		#region properties
		[DataMember]
		public long Location_ContactID
		{
			get { return _Location_ContactID; }
			set
			{
				_Location_ContactID = value;
				OnPropertyChanged("Location_ContactID");
			}
		}

		[DataMember]
		public long LocationID
		{
			get { return _locationID; }
			set
			{
				_locationID = value;
				OnPropertyChanged("LocationID");
                OnPropertyChanged("Location");
            }
        }

		[DataMember]
		public int Position
		{
			get { return _position; }
			set
			{
				_position = value;
				OnPropertyChanged("Position");
			}
		}

		[DataMember]
		public long UserID
		{
			get { return _userID; }
			set
			{
				_userID = value;
				OnPropertyChanged("UserID");
                OnPropertyChanged("UserObject");
            }
        }

		[DataMember]
		public int UserFunction
		{
			get { return _UserFunction; }
			set
			{
				_UserFunction = value;
				OnPropertyChanged("UserFunction");
                OnPropertyChanged("UserFunctionEnum");
            }
        }

		/// <summary>
		/// The contact's role at the location, as free text.
		/// </summary>
		[DataMember]
		public string UserRole
		{
			get { return _userRole; }
			set
			{
				_userRole = value;
				OnPropertyChanged("UserRole");
			}
		}

		[DataMember]
		public string ImportKey
		{
			get { return _ImportKey; }
			set
			{
				_ImportKey = value;
				OnPropertyChanged("ImportKey");
			}
		}

		[IgnoreDataMember]
		[XmlIgnore]
		public LocationContactFunctions UserFunctionEnum
		{
			// A plain cast with no range check; Location's ContactNames compares this value
			// against the requested function.
			get { return (LocationContactFunctions)this.UserFunction; }
			set { this.UserFunction = (int)value; }
		}

		[IgnoreDataMember]
		[XmlIgnore]
		public Location Location
		{
			get
			{
				// No caching: each read asks Common.DatabaseHelper again, so the result follows a
				// change to LocationID at once.
				if (Common.DatabaseHelper != null)
				{
					return Common.DatabaseHelper.GetLocation(this._locationID);
				}
				else
				{
					return null;
				}
			}
			set
			{
				// Ignores null, unsaved (ID 0 or below) and same-ID locations, so null never
				// clears the link. Otherwise the ID goes through LocationID, so Location and
				// LocationID both notify.
				if (value != null && value.LocationID > 0 && this._locationID != value.LocationID)
				{
					LocationID = value.LocationID;
				}
			}
		}

		[IgnoreDataMember]
		[XmlIgnore]
		public User UserObject
		{
			get
			{
				if (Common.DatabaseHelper != null)
				{
					return Common.DatabaseHelper.GetUser(this._userID);
				}
				else
				{
					return null;
				}
			}
			set
			{
				// Same rule as Location: only a saved user with a different ID replaces UserID.
				if (value != null && value.UserID > 0 && this._userID != value.UserID)
				{
					UserID = value.UserID;
				}
			}
		}
		#endregion
	}
}
