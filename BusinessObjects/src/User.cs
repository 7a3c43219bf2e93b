/*
 * Represents a login account with personal data, an admin flag, an optional employee link,
 * per-resource and per-location rights and the IDs of its groups. The default constructor starts
 * text fields as empty strings and lists as empty lists, and the copy constructor deep-copies both
 * rights lists so a clone can be edited without touching its source. The name properties build
 * display strings from Title, Firstname, Surname, Salutation and Username, and GetName hands
 * LegalName to the base. InitResourceRights and FillResourceRights align ResourceRights with the
 * ResourceTypes enumeration, the first only on an empty list, the second on any list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{

    [DataContractAttribute]
    public class User : EntityBase
    {
        #region Constructors
        /// <summary>
        /// Gives a new user empty strings and empty lists; InitResourceRights and
        /// FillResourceRights read ResourceRights directly and throw on a null list.
        /// </summary>
        public User()
        {
            _username = "";
            _firstname = "";
            _surname = "";
            _salutation = "";
            _email = "";
            _mobile = "";
            _title = "";
            _comments = "";
            _resourceRights = new List<ResourceRights>();
            _locationRights = new List<LocationRights>();
            _userGroups = new List<long>();
            _userGroupObjects = new List<UserGroup>();
        }

        public User(User u)
            : base(u)
        {
            this._userID = u._userID;
            this._username = u._username;
            // The password value is copied as it stands.
            this._password = u._password;

            this._firstname = u._firstname;
            this._surname = u._surname;
            this._salutation = u._salutation;
            this._email = u._email;
            this._mobile = u._mobile;
            this._title = u._title;
            this._comments = u._comments;
            this._isAdmin = u._isAdmin;
            this._employeeID = u._employeeID;
            // A new list of new ResourceRights copies, so editing an entry on the clone leaves the
            // source's entry unchanged; a null source list becomes an empty one.
            this._resourceRights = new List<ResourceRights>();
            if (u._resourceRights != null)
                foreach (ResourceRights p in u._resourceRights)
                {
                    this._resourceRights.Add(new ResourceRights(p));
                }
            this._locationRights = new List<LocationRights>();
            // Location rights get the same per-entry copy, and a null source list also becomes
            // empty.
            if (u._locationRights != null)
                foreach (LocationRights p in u._locationRights)
                {
                    this._locationRights.Add(new LocationRights(p));
                }
            // The group ID list is copied as well. UserGroupObjects is not copied at all and stays
            // null; the edit form fills it from the IDs.
            this._userGroups = u._userGroups != null ? new List<long>(u._userGroups) : new List<long>();
        }
        #endregion

        #region Properties

        /// <summary>
        /// -1 until saved; Equals treats 0 or below as having no identity.
        /// </summary>
        private long _userID = -1;

        [DataMemberAttribute()]
        public long UserID
        {
            get { return _userID; }
            set
            {
                _userID = value;
                OnPropertyChanged("UserID");
            }
        }

        private string _username;

        [DataMemberAttribute()]
        public string Username
        {
            get { return _username; }
            set
            {
                _username = value;
                OnPropertyChanged("Username");
            }
        }

        private string _password;

        [DataMemberAttribute()]
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }

        private string _firstname;

        [DataMemberAttribute()]
        public string Firstname
        {
            get { return _firstname; }
            set
            {
                _firstname = value;
                OnPropertyChanged("Firstname");
            }
        }

        private string _surname;

        [DataMemberAttribute()]
        public string Surname
        {
            get { return _surname; }
            set
            {
                _surname = value;
                OnPropertyChanged("Surname");
            }
        }

        private string _salutation;

        [DataMemberAttribute()]
        public string Salutation
        {
            get { return _salutation; }
            set
            {
                _salutation = value;
                OnPropertyChanged("Salutation");
            }
        }

        private string _email;

        [DataMemberAttribute()]
        public string EMail
        {
            get { return _email; }
            set
            {
                _email = value;
                OnPropertyChanged("EMail");
            }
        }

        private string _mobile;

        [DataMemberAttribute()]
        public string Mobile
        {
            get { return _mobile; }
            set
            {
                _mobile = value;
                OnPropertyChanged("Mobile");
            }
        }

        private string _title;

        [DataMemberAttribute()]
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        private string _comments;

        [DataMemberAttribute()]
        public string Comments
        {
            get { return _comments; }
            set
            {
                _comments = value;
                OnPropertyChanged("Comments");
            }
        }

        private bool _isAdmin = false;

        [DataMemberAttribute()]
        public bool IsAdmin
        {
            get { return _isAdmin; }
            set
            {
                _isAdmin = value;
                OnPropertyChanged("IsAdmin");
            }
        }

        private long? _employeeID;

        /// <summary>
        /// The employee this user is, if any.
        /// </summary>
        [DataMemberAttribute()]
        public long? EmployeeID
        {
            get { return _employeeID; }
            set
            {
                _employeeID = value;
                OnPropertyChanged("EmployeeID");
                // Employee is derived from this ID, so its bindings refresh too.
                OnPropertyChanged("Employee");
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public Employee Employee
        {
            get
            {
                // Nothing is cached: each read calls GetEntity again, and the as-cast yields null
                // when the result is not an Employee; it is also null with no ID or no helper.
                if (_employeeID.HasValue && Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetEntity(EntityTypes.etEmployee, _employeeID.Value) as Employee;
                return null;
            }
        }

        private List<ResourceRights> _resourceRights;

        [DataMemberAttribute()]
        public List<ResourceRights> ResourceRights
        {
            get { return _resourceRights; }
            set
            {
                _resourceRights = value;
                OnPropertyChanged("ResourceRights");
            }
        }

        private List<LocationRights> _locationRights;

        [DataMemberAttribute()]
        public List<LocationRights> LocationRights
        {
            get { return _locationRights; }
            set
            {
                _locationRights = value;
                OnPropertyChanged("LocationRights");
            }
        }

        private List<long> _userGroups;

        [DataMemberAttribute()]
        public List<long> UserGroups
        {
            get { return _userGroups; }
            set
            {
                _userGroups = value;
                OnPropertyChanged("UserGroups");
            }
        }

        /// <summary>
        /// Not serialized; a new user starts with an empty list from the default constructor.
        /// </summary>
        private List<UserGroup> _userGroupObjects = null;
        [XmlIgnore(), IgnoreDataMember()]
        public List<UserGroup> UserGroupObjects
        {
            get
            {
                return _userGroupObjects;
            }
            set 
            {
                _userGroupObjects = value;
                OnPropertyChanged("UserGroupObjects");
            }
        }

        [XmlIgnore(), IgnoreDataMember()]
        public string LegalName
        {
            // Builds "Title Surname, Firstname", skipping parts that are null or empty: Title
            // "Dr.", Surname "Doe", Firstname "Jane" give "Dr. Doe, Jane", and without the title
            // "Doe, Jane". A null Surname with Firstname "Jane" gives ", Jane", because C#
            // concatenation treats null as empty.
            get
            {
                string name = Surname;
                if ((Firstname != null) && (Firstname.Length > 0))
                    name += ", " + Firstname;
                if ((Title != null) && (Title.Length > 0))
                    name = Title + " " + name;
                return name;
            }
        }

        [XmlIgnore(), IgnoreDataMember()]
        public string PrivateName
        {
            // Puts the first name before the surname without a comma: the same values give "Dr.
            // Jane Doe".
            get
            {
                string name = Surname;
                if ((Firstname != null) && (Firstname.Length > 0))
                    name = Firstname + " " + name;
                if ((Title != null) && (Title.Length > 0))
                    name = Title + " " + name;
                return name;
            }
        }

        [XmlIgnore(), IgnoreDataMember()]
        public string LegalNameWithUsername
        {
            // LegalName followed by the username in parentheses, e.g. "Dr. Doe, Jane (jdoe)"; the
            // parentheses are always added, so an empty Username ends in " ()".
            get
            {
                string name = Surname;
                if ((Firstname != null) && (Firstname.Length > 0))
                    name += ", " + Firstname;
                if ((Title != null) && (Title.Length > 0))
                    name = Title + " " + name;
                name += " (" + Username + ")";
                return name;
            }
        }

        [XmlIgnore(), IgnoreDataMember()]
        public string LongSalutation
        {
            // PrivateName with the salutation in front when one is set: Salutation "Ms" gives "Ms
            // Dr. Jane Doe".
            get
            {
                string name = Surname;
                if ((Firstname != null) && (Firstname.Length > 0))
                    name = Firstname + " " + name;
                if ((Title != null) && (Title.Length > 0))
                    name = Title + " " + name;
                if ((Salutation != null) && (Salutation.Length > 0))
                    name = Salutation + " " + name;
                return name;
            }
        }

        #endregion

        #region Virtuals

        public override EntityBase Clone()
        {
            return new User(this);
        }

        #endregion

        #region Abstracts

        protected override long GetEntityID()
        {
            return _userID;
        }

        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etUser;
        }

        #endregion

        #region Database

        /// <summary>
        /// Der Name der korrespondierenden Datenbank Tabelle auf Serverseite.
        /// </summary>
        public static string TableName = "user";

        /// <summary>
        /// Liste der Eigenschaften die referenziert auf die Datenbank zugreifen muessen (im exakt richtigen Reihenfolge).
        /// </summary>
        public static List<string> Columns = new List<string>
            { "UserID", 
                "Username",
                "Password",
                "Firstname",
                "Surname",
                "Salutation",
                "EMail",
                "Mobile",
                "Title",
                "Comments",
                "EmployeeID",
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
        /// <summary>
        /// Name der Primary Key Spalte auf Serverseite.
        /// </summary>
        public static string PrimaryKey = "UserID"; // Primary Key

        #endregion

        #region Overrides

        protected override string GetName()
        {
            // The base class gets LegalName as this entity's display name.
            return LegalName;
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

        public override int GetHashCode()
        {
            return _userID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is User))
                return false;
            return Equals((User)obj);
        }

        public bool Equals(User other)
        {
            // Unsaved users (ID 0 or below) equal only the same reference; saved users are equal
            // when their IDs match, whatever their names or rights hold.
            if (_userID <= 0)
                return object.ReferenceEquals(this, other);
            return _userID == other._userID;
        }

        #endregion

        #region Methoden

        /// <summary>
        /// Acts only on an empty list, adding one Access 0 entry for each ResourceTypes value
        /// except rtNone in the order Enum.GetValues returns; a list with even one entry stays
        /// untouched, so use FillResourceRights to complete a partial list.
        /// </summary>
        public void InitResourceRights()
        {
            if (ResourceRights.Count == 0)
            {
                foreach (ResourceTypes resType in Enum.GetValues(typeof(ResourceTypes)))
                {
                    if (resType == ResourceTypes.rtNone)
                        continue;

                    ResourceRights rr = new ResourceRights()
                    {
                        Access = 0,
                        Resource = (int)resType
                    };
                    ResourceRights.Add(rr);
                }
            }
        }

        /// <summary>
        /// Existing entries keep their Access and are never removed; only missing types are added
        /// with Access 0. Example: a list holding Resource 2, with non-rtNone enum values 1, 2 and
        /// 3, gains entries for 1 and 3 and ends ordered 1, 2, 3.
        /// </summary>
        public void FillResourceRights()
        {
            // fehlende Ressourcen ergänzen
            foreach (ResourceTypes resType in Enum.GetValues(typeof(ResourceTypes)))
            {
                if (resType == ResourceTypes.rtNone)
                    continue;

                bool exists = false;
                // Scans the whole list for each enum value, matching by the entry's ResourceType.
                foreach (ResourceRights rr in ResourceRights)
                {
                    if (rr.ResourceType == resType)
                    {
                        exists = true;
                        break;
                    }
                }
                if (!exists)
                {
                    ResourceRights rr = new ResourceRights()
                    {
                        Access = 0,
                        Resource = (int)resType
                    };
                    ResourceRights.Add(rr);
                }
            }
            // Orders by the stored Resource number; List.Sort is not stable, so entries sharing a
            // Resource number may swap places.
            ResourceRights.Sort((ResourceRights r1, ResourceRights r2) =>
            {
                return r1.Resource.CompareTo(r2.Resource);
            });
        }

        #endregion
    }
}
