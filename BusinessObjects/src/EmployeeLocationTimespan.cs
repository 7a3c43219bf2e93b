/*
 * Holds one employee planning as a bindable entity, plus a lighter index row for it. Each setter
 * stores its field and then names the changed property, together with any property derived from
 * it: ID setters also name the resolved object, and UTC setters name their local twin. The
 * resolved objects (employee, location, crew, shift and reason entry) are never stored; each read
 * asks Common.DatabaseHelper again and gives null while no helper is set. The static table name,
 * column list and primary key reach the shared base through the Get overrides, and identity
 * follows the database ID once it is positive.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// A planning of an employee from Start to End (UTC; no End means open-ended) at a location or
    /// with a crew, optionally in a work time shift. Reason is a key value of the list
    /// EMPLOYEELOCATIONTIMESPAN_REASON. The related objects are resolved through DatabaseHelper.
    /// </summary>
    [DataContract]
    public class EmployeeLocationTimespan : EntityBase
    {
        /// <summary>
        /// Names the value list in which Reason's number is looked up; ReasonEnum passes it to
        /// GetEnumeration together with _reason.
        /// </summary>
        private const string ReasonEnumTypeKey = "EMPLOYEELOCATIONTIMESPAN_REASON";

        /// <summary>
        /// Zero or below marks an unsaved planning, and Equals then falls back to reference
        /// identity.
        /// </summary>
        private long _employeeLocationTimespanID;
        private long _employeeID;
        /// <summary>
        /// Location, crew and shift IDs are nullable, so a planning may name any mix of them or
        /// none; each object property returns null while its ID has no value.
        /// </summary>
        private long? _locationID;
        private long? _crewID;
        private long? _workTimeShiftID;
        /// <summary>
        /// Kept in UTC, and StartLocal converts on every read and write, so a value set through
        /// StartLocal is stored as UTC.
        /// </summary>
        private DateTime _start;
        /// <summary>
        /// Null means the planning has no end; EndLocal and GetName pass the null on rather than
        /// filling in a date.
        /// </summary>
        private DateTime? _end;
        private string _comment;
        private int _reason;

        public EmployeeLocationTimespan()
        {
        }

        /// <summary>
        /// Copies every field of this class one to one; all of them are value types or strings, so
        /// at this level the copy shares no mutable state with t.
        /// </summary>
        public EmployeeLocationTimespan(EmployeeLocationTimespan t) : base(t)
        {
            _employeeLocationTimespanID = t._employeeLocationTimespanID;
            _employeeID = t._employeeID;
            _locationID = t._locationID;
            _crewID = t._crewID;
            _workTimeShiftID = t._workTimeShiftID;
            _start = t._start;
            _end = t._end;
            _comment = t._comment;
            _reason = t._reason;
        }

        /// <summary>
        /// Goes through the copy constructor, so a new field survives Clone only if that
        /// constructor copies it too.
        /// </summary>
        public override EntityBase Clone()
        {
            return new EmployeeLocationTimespan(this);
        }

        #region Database

        public static string TableName = "employeelocationtimespan";

        /// <summary>
        /// The order here is what GetColumns hands out; the last nine names have no field in this
        /// class.
        /// </summary>
        public static List<string> Columns = new List<string> {
            "EmployeeLocationTimespanID",
            "EmployeeID",
            "LocationID",
            "CrewID",
            "WorkTimeShiftID",
            "Start",
            "End",
            "Comment",
            "Reason",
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

        public static string PrimaryKey = "EmployeeLocationTimespanID";

        #endregion

        #region Properties

        [DataMember]
        public long EmployeeLocationTimespanID
        {
            get { return _employeeLocationTimespanID; }
            set
            {
                _employeeLocationTimespanID = value;
                OnPropertyChanged("EmployeeLocationTimespanID");
            }
        }

        [DataMember]
        public long EmployeeID
        {
            get { return _employeeID; }
            set
            {
                _employeeID = value;
                OnPropertyChanged("EmployeeID");
                // Employee is derived from this ID, so it is named as well for anything bound to
                // it.
                OnPropertyChanged("Employee");
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public Employee Employee
        {
            get
            {
                // Nothing is cached: a changed EmployeeID shows the new employee on the next read,
                // and without a helper the result is null even when the ID is set.
                if (Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetEntity(EntityTypes.etEmployee, _employeeID) as Employee;
                return null;
            }
        }

        [DataMember]
        public long? LocationID
        {
            get { return _locationID; }
            set
            {
                _locationID = value;
                OnPropertyChanged("LocationID");
                OnPropertyChanged("Location");
            }
        }

        /// <summary>
        /// Setting null clears LocationID.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public Location Location
        {
            get
            {
                // Unlike the other lookups this one calls GetLocation rather than GetEntity; a
                // missing ID and a missing helper both give null.
                if (_locationID.HasValue && Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetLocation(_locationID.Value);
                return null;
            }
            // Writes through LocationID rather than the field, so both LocationID and Location are
            // announced; the same pattern is used for Crew and WorkTimeShift.
            set { LocationID = value == null ? (long?)null : value.LocationID; }
        }

        [DataMember]
        public long? CrewID
        {
            get { return _crewID; }
            set
            {
                _crewID = value;
                OnPropertyChanged("CrewID");
                OnPropertyChanged("Crew");
            }
        }

        /// <summary>
        /// Setting null clears CrewID.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public Crew Crew
        {
            get
            {
                if (_crewID.HasValue && Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetEntity(EntityTypes.etCrew, _crewID.Value) as Crew;
                return null;
            }
            set { CrewID = value == null ? (long?)null : value.CrewID; }
        }

        [DataMember]
        public long? WorkTimeShiftID
        {
            get { return _workTimeShiftID; }
            set
            {
                _workTimeShiftID = value;
                OnPropertyChanged("WorkTimeShiftID");
                OnPropertyChanged("WorkTimeShift");
            }
        }

        /// <summary>
        /// Setting null clears WorkTimeShiftID.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public WorkTimeShift WorkTimeShift
        {
            get
            {
                if (_workTimeShiftID.HasValue && Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetEntity(EntityTypes.etWorkTimeShift, _workTimeShiftID.Value) as WorkTimeShift;
                return null;
            }
            set { WorkTimeShiftID = value == null ? (long?)null : value.WorkTimeShiftID; }
        }

        [DataMember]
        public DateTime Start
        {
            get { return _start; }
            set
            {
                _start = value;
                OnPropertyChanged("Start");
                OnPropertyChanged("StartLocal");
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public DateTime StartLocal
        {
            // ToLocalTime treats a DateTime of Unspecified kind as UTC, so a value read back
            // without a kind still converts; for example, 08:00 stored shows as 09:00 in a UTC+1
            // zone.
            get { return _start.ToLocalTime(); }
            // ToUniversalTime treats an Unspecified value as local, so 09:00 entered in a UTC+1
            // zone is stored as 08:00, while a value already of Utc kind passes through unchanged.
            set { Start = value.ToUniversalTime(); }
        }

        [DataMember]
        public DateTime? End
        {
            get { return _end; }
            set
            {
                _end = value;
                OnPropertyChanged("End");
                OnPropertyChanged("EndLocal");
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public DateTime? EndLocal
        {
            // Null stays null in both directions, so an open-ended planning stays open when edited
            // in local time.
            get { return _end.HasValue ? _end.Value.ToLocalTime() : (DateTime?)null; }
            set { End = value.HasValue ? value.Value.ToUniversalTime() : (DateTime?)null; }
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
        public int Reason
        {
            get { return _reason; }
            set
            {
                _reason = value;
                OnPropertyChanged("Reason");
                OnPropertyChanged("ReasonEnum");
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public Enumerations ReasonEnum
        {
            get
            {
                // Resolved from the pair of list key and stored number, the same pair that
                // Enumerations keeps in EnumTypeKey and KeyValue.
                if (Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetEnumeration(ReasonEnumTypeKey, _reason);
                return null;
            }
        }

        #endregion

        #region Overrides

        protected override long GetEntityID()
        {
            return _employeeLocationTimespanID;
        }

        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etEmployeeLocationTimespan;
        }

        protected override string GetName()
        {
            // Uses the local times formatted in the current culture; an open-ended planning gives
            // the start text followed by " - " and an empty end.
            return StartLocal.ToString() + " - " + (EndLocal.HasValue ? EndLocal.Value.ToString() : "");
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
            // Hash and equality both rest on the ID, so every unsaved planning hashes alike; an
            // object hashed before its ID is assigned moves to another bucket afterwards, so the
            // ID should be set before the object goes into a hashed set or dictionary.
            return _employeeLocationTimespanID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is EmployeeLocationTimespan)) return false;
            return Equals((EmployeeLocationTimespan)obj);
        }

        public bool Equals(EmployeeLocationTimespan other)
        {
            // Example: two distinct objects with ID 0 are unequal, an object compared with itself
            // is equal, and two distinct objects that both have ID 42 are equal.
            if (_employeeLocationTimespanID <= 0)
                return ReferenceEquals(this, other);
            return _employeeLocationTimespanID == other._employeeLocationTimespanID;
        }

        #endregion
    }

    /// <summary>
    /// Light index row of a planning (ID, employee, version, times, location and crew), loaded for
    /// the whole planning range; the full EmployeeLocationTimespan is fetched on demand.
    /// </summary>
    [DataContract]
    public class EmployeeLocationTimespanIndex
    {
        [DataMember]
        public long ID { get; set; }

        [DataMember]
        public long EmpID { get; set; }

        [DataMember]
        public long Version { get; set; }

        [DataMember]
        public DateTime Start { get; set; }

        [DataMember]
        public DateTime? End { get; set; }

        [DataMember]
        public long? LocID { get; set; }

        [DataMember]
        public long? CrewID { get; set; }

        /// <summary>
        /// Has no setter, so a local time cannot be written back through the index row.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public DateTime StartLocal
        {
            get { return Start.ToLocalTime(); }
        }

        [XmlIgnore, IgnoreDataMember]
        public DateTime? EndLocal
        {
            get { return End.HasValue ? End.Value.ToLocalTime() : (DateTime?)null; }
        }
    }
}
