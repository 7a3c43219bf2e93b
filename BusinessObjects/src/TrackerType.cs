/*
 * Describes a kind of tracker by name, a type string and a passive flag, as an entity whose
 * setters raise change notifications. The overridden hooks supply its ID, entity type, table name,
 * ordered column list, key name and display name to the EntityBase base. Clone duplicates it
 * through the copy constructor, and equality and hashing follow the ID once it is positive.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContractAttribute]
    public class TrackerType : EntityBase
    {
        #region Constructors

        public TrackerType()
        {

        }

        /// <summary>
        /// The base constructor copies the shared entity state, then the four own fields are
        /// copied, giving a separate object with the same identity.
        /// </summary>
        public TrackerType(TrackerType tt)
            : base(tt)
        {
            this._trackerTypeID = tt._trackerTypeID;
            this._name = tt._name;
            this._type = tt._type;
            this._IsPassive = tt._IsPassive;
        }
        #endregion

        #region Properties

        /// <summary>
        /// -1 until saved; Equals treats 0 or below as having no identity.
        /// </summary>
        long _trackerTypeID = -1;
        [DataMemberAttribute()]
        public long TrackerTypeID
        {
            get { return _trackerTypeID; }
            set
            {
                _trackerTypeID = value;
                OnPropertyChanged("TrackerTypeID");
            }
        }

        private string _name;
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

        private string _type = null;
        [DataMemberAttribute()]
        public string Type
        {
            get { return _type; }
            set
            {
                _type = value;
                OnPropertyChanged("Type");
            }
        }

        private bool _IsPassive = false;
        [DataMemberAttribute()]
        public bool IsPassive
        {
            get { return _IsPassive; }
            set
            {
                _IsPassive = value;
                OnPropertyChanged("IsPassive");
            }
        }
        #endregion

        #region Virtuals

        /// <summary>
        /// Returns the copy typed as EntityBase; cast it back to TrackerType to reach its own
        /// properties.
        /// </summary>
        public override EntityBase Clone()
        {
            return new TrackerType(this);
        }
        #endregion

        #region Abstracts

        protected override long GetEntityID()
        {
            return _trackerTypeID;
        }

        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etTrackerType;
        }

        #endregion

        #region Database
        /// <summary>
        /// Der Name der korrespondierenden Datenbank Tabelle auf Serverseite.
        /// </summary>
        public static string TableName = "trackertype";

        /// <summary>
        /// Liste der Eigenschaften die referenziert auf die Datenbank zugreifen muessen (im exakt richtigen Reihenfolge).
        /// </summary>
        public static List<string> Columns = new List<string>
            { "TrackerTypeID", 
                "Name", 
                "Type", 
                "IsPassive", 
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
        public static string PrimaryKey = "TrackerTypeID"; // Primary Key

        #endregion

        #region Overrides

        protected override string GetName()
        {
            // The default constructor leaves Name null, so a new type has a null display name
            // until Name is set.
            return Name;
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
            return _trackerTypeID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is TrackerType))
                return false;
            return Equals((TrackerType)obj);
        }

        /// <summary>
        /// Unsaved types (ID 0 or below) equal only the same reference; saved ones equal any
        /// instance with the same ID, e.g. two loads of ID 3 compare equal and share a hash code,
        /// since GetHashCode also uses the ID alone.
        /// </summary>
        public bool Equals(TrackerType other)
        {
            if (_trackerTypeID <= 0)
                return object.ReferenceEquals(this, other);
            return _trackerTypeID == other._trackerTypeID;
        }
        #endregion
    }
}
