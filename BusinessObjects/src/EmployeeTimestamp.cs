/*
 * Represents one recorded point in time for an employee as a bindable entity. Setters store the
 * field and name the changed property, and the Timestamp setter also names TimestampLocal. The
 * static table name, column list and primary key reach the shared base through the Get overrides,
 * and identity follows the ID once it is positive.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// A time record of an employee. Timestamp is kept in UTC; TimestampLocal converts for display.
    /// </summary>
    [DataContract]
    public class EmployeeTimestamp : EntityBase
    {
        private long _employeeTimestampID;
        private long _employeeID;
        /// <summary>
        /// Stored in UTC, and TimestampLocal converts on each access, so 09:00 entered in a UTC+1
        /// zone is stored as 08:00.
        /// </summary>
        private DateTime _timestamp;

        public EmployeeTimestamp()
        {
        }

        /// <summary>
        /// Copies the three fields one to one; a field added later must be copied here too, or
        /// Clone drops it.
        /// </summary>
        public EmployeeTimestamp(EmployeeTimestamp t) : base(t)
        {
            _employeeTimestampID = t._employeeTimestampID;
            _employeeID = t._employeeID;
            _timestamp = t._timestamp;
        }

        public override EntityBase Clone()
        {
            return new EmployeeTimestamp(this);
        }

        #region Database

        public static string TableName = "employeetimestamp";

        /// <summary>
        /// The order here is what GetColumns hands out; the last nine names have no field in this
        /// class.
        /// </summary>
        public static List<string> Columns = new List<string> {
            "EmployeeTimestampID",
            "EmployeeID",
            "Timestamp",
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

        public static string PrimaryKey = "EmployeeTimestampID";

        #endregion

        #region Properties

        [DataMember]
        public long EmployeeTimestampID
        {
            get { return _employeeTimestampID; }
            set
            {
                _employeeTimestampID = value;
                OnPropertyChanged("EmployeeTimestampID");
            }
        }

        [DataMember]
        public long EmployeeID
        {
            get { return _employeeID; }
            set
            {
                _employeeID = value;
                // Only EmployeeID is announced; unlike the planning class, this class has no
                // resolved Employee property to name.
                OnPropertyChanged("EmployeeID");
            }
        }

        [DataMember]
        public DateTime Timestamp
        {
            get { return _timestamp; }
            set
            {
                _timestamp = value;
                OnPropertyChanged("Timestamp");
                OnPropertyChanged("TimestampLocal");
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public DateTime TimestampLocal
        {
            get { return _timestamp.ToLocalTime(); }
            set { Timestamp = value.ToUniversalTime(); }
        }

        #endregion

        #region Overrides

        protected override long GetEntityID()
        {
            return _employeeTimestampID;
        }

        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etEmployeeTimestamp;
        }

        protected override string GetName()
        {
            // Converted to local time and formatted in the current culture, so the same record
            // gets a different name on machines in other zones.
            return TimestampLocal.ToString();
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
            return _employeeTimestampID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is EmployeeTimestamp)) return false;
            return Equals((EmployeeTimestamp)obj);
        }

        public bool Equals(EmployeeTimestamp other)
        {
            // An unsaved record (ID zero or below) equals only itself; once it is saved, any two
            // objects with the same ID are equal, for example two separate loads of record 7.
            if (_employeeTimestampID <= 0)
                return ReferenceEquals(this, other);
            return _employeeTimestampID == other._employeeTimestampID;
        }

        #endregion
    }
}
