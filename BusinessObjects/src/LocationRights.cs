/*
 * Holds one user's access mask for one location, identified by its own ID. Access is a bit field
 * in which bits 0x01, 0x02, 0x04 and 0x08 back the ReadAccess, WriteAccess, CreateAccess and
 * DeleteAccess flags. Each flag setter rewrites Access, and the Access setter then notifies all
 * four flags.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
	[DataContract]
	public class LocationRights : NotifyBase
	{
		// Columns in our Structure, adjust to your table structure
		public static string TableName = "locationrights";
		public static List<string> Columns = new List<string> { "LocationRightsID",
																"LocationID",
																"Access",
																"UserID"
																};
		public static string PrimaryKey = "LocationRightsID";

		// internal variables;
		private long _locationRightsID;
		private long _locationID;
		private uint _access;
		private long _userID;

		public LocationRights() : base()
		{
		}

		/// <summary>
		/// Copies the four stored values; handlers attached to the source's PropertyChanged are not
		/// carried over.
		/// </summary>
		public LocationRights(LocationRights lr) : base ()
		{
			_locationRightsID = lr._locationRightsID;
			_locationID = lr._locationID;
			_access = lr._access;
			_userID = lr.UserID;
		}

		public override int GetHashCode()
		{
			return _locationRightsID.GetHashCode();
		}

		public override bool Equals(Object obj)
		{
			LocationRights another = obj as LocationRights;
			if (another == null)
			{
				return false;
			}

			return (Equals(another));
		}

		/// <summary>
		/// Saved rights (positive ID) compare by ID; unsaved ones fall back to ==, since their IDs
		/// do not tell them apart.
		/// </summary>
		public bool Equals(LocationRights other)
		{
			if (_locationRightsID <= 0)
			{
				return (this == other);
			}
			else
			{
				return (_locationRightsID == other._locationRightsID);
			}
		}


		#region properties
		[DataMember]
		public long LocationRightsID
		{
			get { return _locationRightsID; }
			set
			{
				_locationRightsID = value;
				OnPropertyChanged("LocationRightsID");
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
			}
		}

		[DataMember]
		public uint Access
		{
			get { return _access; }
			set 
			{ 
				// Every flag is derived from Access, so a change here notifies all four flags even
				// if only one bit moved.
				_access = value; 
				OnPropertyChanged("Access");
				OnPropertyChanged("ReadAccess");
				OnPropertyChanged("WriteAccess");
				OnPropertyChanged("CreateAccess");
				OnPropertyChanged("DeleteAccess");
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
			}
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public bool ReadAccess
		{
			// Example: Access 5 (0x01 | 0x04) reads as Read and Create, but not Write or Delete.
			get { return ((this.Access & 0x01) != 0); }
			set
			{
				// Each flag setter ORs in or masks out only its own bit; the other bits, including
				// any above 0x08, keep their values.
				if(value)
				{
					this.Access = (this.Access | 0x01);
				}
				else
				{
					this.Access = (this.Access & ~(uint)0x01);
				}
			}
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public bool WriteAccess
		{
			get { return ((this.Access & 0x02) != 0); }
			set
			{
				// For example, WriteAccess = true on 5 gives 7, and setting it back to false ANDs
				// with ~0x02 to give 5 again.
				if(value)
				{
					this.Access = (this.Access | 0x02);
				}
				else
				{
					this.Access = (this.Access & ~(uint)0x02);
				}
			}
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public bool CreateAccess
		{
			get { return ((this.Access & 0x04) != 0); }
			set
			{
				if(value)
				{
					this.Access = (this.Access | 0x04);
				}
				else
				{
					this.Access = (this.Access & ~(uint)0x04);
				}
			}
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public bool DeleteAccess
		{
			get { return ((this.Access & 0x08) != 0); }
			set
			{
				if(value)
				{
					this.Access = (this.Access | 0x08);
				}
				else
				{
					this.Access = (this.Access & ~(uint)0x08);
				}
			}
		}
		#endregion
	}
}
