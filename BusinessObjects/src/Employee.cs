/*
 * Holds one employee record as a persisted entity. The setters store the field and call
 * OnPropertyChanged for the property and for each computed property built from it: FullName and
 * FullNameReverse from the names, the Enum properties from the key values, and OrgUnit from
 * OrgUnitID. These computed lookups go to Common.DatabaseHelper on every read and give null when
 * it is not set. Clone copies the fields through the copy constructor, and the Get... overrides
 * give EntityBase the table, columns, key, ID, type and display name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// An employee for the personnel planning. Function and group are key values of the value
    /// lists EMPLOYEE_FUNCTIONKEY and EMPLOYEE_GROUPKEY; the Enum properties resolve them, and
    /// OrgUnit resolves OrgUnitID, through DatabaseHelper.
    /// </summary>
    [DataContract]
    public class Employee : EntityBase
    {
        /// <summary>
        /// These list names are passed to GetEnumeration together with the stored key. Changing
        /// them points the lookups at another list.
        /// </summary>
        private const string FunctionEnumTypeKey = "EMPLOYEE_FUNCTIONKEY";
        private const string GroupEnumTypeKey = "EMPLOYEE_GROUPKEY";

        private long _employeeID;
        private string _firstName;
        private string _lastName;
        private string _costCenter;
        private string _eMail;
        private string _phone;
        private string _role;
        private int _employeeFunction;
        private int _group;
        private long? _orgUnitID;
        private bool _multipleLocations;

        public Employee()
        {
        }

        /// <summary>
        /// Copies all eleven own fields after the base constructor has run with e. A field left out
        /// here would be lost by Clone.
        /// </summary>
        public Employee(Employee e) : base(e)
        {
            _employeeID = e._employeeID;
            _firstName = e._firstName;
            _lastName = e._lastName;
            _costCenter = e._costCenter;
            _eMail = e._eMail;
            _phone = e._phone;
            _role = e._role;
            _employeeFunction = e._employeeFunction;
            _group = e._group;
            _orgUnitID = e._orgUnitID;
            _multipleLocations = e._multipleLocations;
        }

        /// <summary>
        /// For a saved employee the copy Equals the original; for an unsaved one it does not.
        /// </summary>
        public override EntityBase Clone()
        {
            return new Employee(this);
        }

        #region Database

        public static string TableName = "employee";

        /// <summary>
        /// Column names follow the property names, plus bookkeeping columns from ImportKey on that
        /// have no field here. GetColumns returns this shared list itself.
        /// </summary>
        public static List<string> Columns = new List<string> {
            "EmployeeID",
            "FirstName",
            "LastName",
            "CostCenter",
            "EMail",
            "Phone",
            "Role",
            "EmployeeFunction",
            "Group",
            "OrgUnitID",
            "MultipleLocations",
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

        public static string PrimaryKey = "EmployeeID";

        #endregion

        #region Properties

        [DataMember]
        public long EmployeeID
        {
            get { return _employeeID; }
            set
            {
                _employeeID = value;
                OnPropertyChanged("EmployeeID");
            }
        }

        [DataMember]
        public string FirstName
        {
            get { return _firstName; }
            set
            {
                _firstName = value;
                OnPropertyChanged("FirstName");
                // Both full-name forms are computed from the two name fields, so they must be
                // notified on every change of either.
                OnPropertyChanged("FullName");
                OnPropertyChanged("FullNameReverse");
            }
        }

        [DataMember]
        public string LastName
        {
            get { return _lastName; }
            set
            {
                _lastName = value;
                OnPropertyChanged("LastName");
                OnPropertyChanged("FullName");
                OnPropertyChanged("FullNameReverse");
            }
        }

        /// <summary>
        /// "Anna Berg"; a missing part leaves no stray blank.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public string FullName
        {
            // Example: a null first name with last name "Berg" gives " Berg", which Trim turns
            // into "Berg". Two null names give an empty string, never null.
            get { return ((_firstName ?? "") + " " + (_lastName ?? "")).Trim(); }
        }

        /// <summary>
        /// "Berg, Anna", the form the planning rows sort and show; without a first name only the
        /// last name.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public string FullNameReverse
        {
            get
            {
                // A null or empty first name drops the comma. The first name "Anna" with no last
                // name gives ", Anna".
                if (string.IsNullOrEmpty(_firstName))
                    return _lastName ?? "";
                return (_lastName ?? "") + ", " + _firstName;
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
        public string EMail
        {
            get { return _eMail; }
            set
            {
                _eMail = value;
                OnPropertyChanged("EMail");
            }
        }

        [DataMember]
        public string Phone
        {
            get { return _phone; }
            set
            {
                _phone = value;
                OnPropertyChanged("Phone");
            }
        }

        [DataMember]
        public string Role
        {
            get { return _role; }
            set
            {
                _role = value;
                OnPropertyChanged("Role");
            }
        }

        /// <summary>
        /// Key value in the list EMPLOYEE_FUNCTIONKEY; 0 means none.
        /// </summary>
        [DataMember]
        public int EmployeeFunction
        {
            get { return _employeeFunction; }
            set
            {
                _employeeFunction = value;
                OnPropertyChanged("EmployeeFunction");
                OnPropertyChanged("EmployeeFunctionEnum");
            }
        }

        /// <summary>
        /// Looked up on every read; null without a database helper or for a key not in the list.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public Enumerations EmployeeFunctionEnum
        {
            get
            {
                if (Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetEnumeration(FunctionEnumTypeKey, _employeeFunction);
                return null;
            }
        }

        /// <summary>
        /// Key value in the list EMPLOYEE_GROUPKEY; 0 means none.
        /// </summary>
        [DataMember]
        public int Group
        {
            get { return _group; }
            set
            {
                _group = value;
                OnPropertyChanged("Group");
                // GroupEnum is derived from this key and has no setter of its own.
                OnPropertyChanged("GroupEnum");
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public Enumerations GroupEnum
        {
            // Looked up in EMPLOYEE_GROUPKEY on every read; null without a DatabaseHelper.
            get
            {
                if (Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetEnumeration(GroupEnumTypeKey, _group);
                return null;
            }
        }

        [DataMember]
        public long? OrgUnitID
        {
            get { return _orgUnitID; }
            set
            {
                _orgUnitID = value;
                OnPropertyChanged("OrgUnitID");
                OnPropertyChanged("OrgUnit");
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public OrganizationalUnit OrgUnit
        {
            get
            {
                // Null when no org unit is set or no DatabaseHelper exists. The as-cast also gives
                // null if the entity returned is not an OrganizationalUnit.
                if (_orgUnitID.HasValue && Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetEntity(EntityTypes.etOrganizationalUnit, _orgUnitID.Value) as OrganizationalUnit;
                return null;
            }
        }

        /// <summary>
        /// Whether the employee may be planned at several locations at the same time.
        /// </summary>
        [DataMember]
        public bool MultipleLocations
        {
            get { return _multipleLocations; }
            set
            {
                _multipleLocations = value;
                OnPropertyChanged("MultipleLocations");
            }
        }

        #endregion

        #region Overrides

        protected override long GetEntityID()
        {
            return _employeeID;
        }

        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etEmployee;
        }

        protected override string GetName()
        {
            // The display name is FullName, so it is never null but may be empty.
            return FullName;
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
            // Hashing the ID matches the ID-based Equals for saved employees.
            return _employeeID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Employee)) return false;
            return Equals((Employee)obj);
        }

        public bool Equals(Employee other)
        {
            // Unsaved employees (ID 0 or below) only equal themselves.
            if (_employeeID <= 0)
                return ReferenceEquals(this, other);
            // Saved employees match on ID alone, so a Clone with edited names still equals the
            // original.
            return _employeeID == other._employeeID;
        }

        #endregion
    }
}
