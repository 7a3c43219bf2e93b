/*
 * Represents a user group with a name, an admin flag and per-resource rights, as an entity that
 * supplies its ID, type, table, column list, key and name to EntityBase. The copy constructor
 * deep-copies the rights list and backs Clone. Three methods shape ResourceRights against the
 * ResourceTypes enumeration: InitResourceRights fills only an empty list with Access 0 entries,
 * InitDefaultRights replaces every entry with Access 7 entries, and FillResourceRights adds Access
 * 0 entries for missing types and then sorts by resource number.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContractAttribute]
    public class UserGroup : EntityBase
    {
        #region Constructors
        public UserGroup()
        {
            _name = "";
            _isAdmin = false;
            // The rights methods read ResourceRights directly, so it must be a list, not null.
            _resourceRights = new List<ResourceRights>();
        }
        public UserGroup(UserGroup ug) : base(ug)
        {
            this._userGroupID = ug._userGroupID;
            this._name = ug._name;
            this._isAdmin = ug._isAdmin;
            // Each entry is copied through its copy constructor, so edits on the clone's rights
            // leave the source unchanged; a null source list becomes an empty one.
            this._resourceRights = new List<ResourceRights>();
            if (ug._resourceRights != null)
                foreach (ResourceRights p in ug._resourceRights)
                {
                    this._resourceRights.Add(new ResourceRights(p));
                }
        }
        #endregion

        #region Properties

        /// <summary>
        /// -1 until saved; Equals treats 0 or below as having no identity.
        /// </summary>
        private long _userGroupID = -1;
        [DataMemberAttribute()]
        public long UserGroupID
        {
            get { return _userGroupID; }
            set
            {
                _userGroupID = value;
                OnPropertyChanged("UserGroupID");
            }
        }

        private string _name = "";
        [DataMemberAttribute()]
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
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

        #endregion

        #region Virtuals

        public override EntityBase Clone()
        {
            return new UserGroup(this);
        }

        #endregion

        #region Abstracts

        protected override long GetEntityID()
        {
            return _userGroupID;
        }

        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etUserGroup;
        }

        #endregion

        #region Database

        /// <summary>
        /// Der Name der korrespondierenden Datenbank Tabelle auf Serverseite.
        /// </summary>
        public static string TableName = "usergroup";

        /// <summary>
        /// Liste der Eigenschaften die referenziert auf die Datenbank zugreifen muessen (im exakt richtigen Reihenfolge).
        /// </summary>
        public static List<string> Columns = new List<string>
            { "UserGroupID", 
                "Name", 
                "IsAdmin",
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
        public static string PrimaryKey = "UserGroupID"; // Primary Key

        #endregion

        #region Overrides

        protected override string GetName()
        {
            // A new group has the empty string as its display name.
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

        public override int GetHashCode()
        {
            return _userGroupID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is UserGroup))
                return false;
            return Equals((UserGroup)obj);
        }

        public bool Equals(UserGroup other)
        {
            // Unsaved groups (ID 0 or below) equal only the same reference; saved groups are equal
            // when their IDs match, and GetHashCode uses the same ID.
            if (_userGroupID <= 0)
                return object.ReferenceEquals(this, other);
            return _userGroupID == other._userGroupID;
        }

        #endregion

        #region Methoden

        public void InitResourceRights()
        {
            // Acts only on an empty list; a list with any entries, even an incomplete one, is left
            // as it is.
            if (ResourceRights.Count == 0)
            {
                foreach (ResourceTypes resType in System.Enum.GetValues(typeof(ResourceTypes)))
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

        public void InitDefaultRights()
        {
            // Discards all existing entries and their Access values, regardless of how many there
            // are, then adds one Access 7 entry per type other than rtNone in Enum.GetValues
            // order, with no sort.
            ResourceRights.Clear();
            foreach (ResourceTypes resType in System.Enum.GetValues(typeof(ResourceTypes)))
            {
                if (resType == ResourceTypes.rtNone)
                    continue;

                ResourceRights rr = new ResourceRights()
                {
                    Access = 7, 
                    Resource = (int)resType
                };
                ResourceRights.Add(rr);
            }
        }

        public void FillResourceRights()
        {
            // fehlende Ressourcen ergänzen
            foreach (ResourceTypes resType in System.Enum.GetValues(typeof(ResourceTypes)))
            {
                if (resType == ResourceTypes.rtNone)
                    continue;

                bool exists = false;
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
            // Orders the merged list by the stored Resource number, so added entries do not stay
            // at the end; List.Sort is not stable for equal numbers.
            ResourceRights.Sort((ResourceRights r1, ResourceRights r2) =>
            {
                return r1.Resource.CompareTo(r2.Resource);
            });
        }

        #endregion
    }
}
