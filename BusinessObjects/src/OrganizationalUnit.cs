/*
 * Describes an organizational unit as a stored entity: its ID and name, the table layout that the
 * EntityBase overrides return, a change notification from each setter, and equality by ID once the
 * ID is positive.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// An organizational unit that employees belong to (Employee.OrgUnit).
    /// </summary>
    [DataContract]
    public class OrganizationalUnit : EntityBase
    {
        private long _organizationalUnitID;
        private string _name;

        public OrganizationalUnit()
        {
        }

        /// <summary>
        /// Copies both own fields after base(o) has run; Clone builds its copy through this
        /// constructor.
        /// </summary>
        public OrganizationalUnit(OrganizationalUnit o) : base(o)
        {
            _organizationalUnitID = o._organizationalUnitID;
            _name = o._name;
        }

        public override EntityBase Clone()
        {
            return new OrganizationalUnit(this);
        }

        #region Database

        public static string TableName = "organizationalunit";

        /// <summary>
        /// The first two names match the fields declared here; GetColumns returns this same list
        /// instance.
        /// </summary>
        public static List<string> Columns = new List<string> {
            "OrganizationalUnitID",
            "Name",
            "ImportKey",
            "Status",
            "Version",
            "CreatedAt",
            "CreatedBy",
            "DeletedAt",
            "DeletedBy",
            "ModifiedAt",
            "ModifiedBy",
        };

        public static string PrimaryKey = "OrganizationalUnitID";

        #endregion

        #region Properties

        [DataMember]
        public long OrganizationalUnitID
        {
            get { return _organizationalUnitID; }
            set
            {
                _organizationalUnitID = value;
                OnPropertyChanged("OrganizationalUnitID");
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

        #endregion

        #region Overrides

        protected override long GetEntityID()
        {
            return _organizationalUnitID;
        }

        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etOrganizationalUnit;
        }

        protected override string GetName()
        {
            // The entity name is the unit's Name as stored, so it is null when no name was set.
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
            // The hash follows the ID, so it changes whenever OrganizationalUnitID is set.
            return _organizationalUnitID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is OrganizationalUnit)) return false;
            return Equals((OrganizationalUnit)obj);
        }

        public bool Equals(OrganizationalUnit other)
        {
            // A unit with ID 0 or below equals only itself; above that, units with the same ID are
            // equal, e.g. two loaded copies of unit 7.
            if (_organizationalUnitID <= 0)
                return ReferenceEquals(this, other);
            return _organizationalUnitID == other._organizationalUnitID;
        }

        #endregion
    }
}
