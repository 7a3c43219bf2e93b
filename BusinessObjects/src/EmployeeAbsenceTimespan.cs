/*
 * Holds one employee absence as a persisted entity, plus a light index row for it. The entity
 * stores IDs, UTC times and a reason key. ReasonEnum resolves the key through
 * Common.DatabaseHelper, and the ...Local properties convert through the UTC setters. Start and
 * End raise PropertyChanging for the time and its local form before the field is written and
 * PropertyChanged after it, so a handler reads the old value first and the new one later. Equality
 * follows the ID once it is above 0.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// An absence of an employee from Start to End (UTC, End exclusive). Reason is a key value of
    /// the list EMPLOYEEABSENCETIMESPAN_REASON. PropertyChanging is raised before the times change,
    /// so an editor can move End along with Start.
    /// </summary>
    [DataContract]
    public class EmployeeAbsenceTimespan : EntityBase, INotifyPropertyChanging
    {
        private const string ReasonEnumTypeKey = "EMPLOYEEABSENCETIMESPAN_REASON";

        private long _employeeAbsenceTimespanID;
        private long _employeeID;
        private DateTime _start;
        /// <summary>
        /// Not nullable, unlike the End of a crew planning, so every absence has an end.
        /// </summary>
        private DateTime _end;
        private int _reason;

        /// <summary>
        /// The copy constructor does not copy this event, so a Clone starts with no
        /// PropertyChanging subscribers.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        public EmployeeAbsenceTimespan()
        {
        }

        public EmployeeAbsenceTimespan(EmployeeAbsenceTimespan t) : base(t)
        {
            _employeeAbsenceTimespanID = t._employeeAbsenceTimespanID;
            _employeeID = t._employeeID;
            _start = t._start;
            _end = t._end;
            _reason = t._reason;
        }

        public override EntityBase Clone()
        {
            return new EmployeeAbsenceTimespan(this);
        }

        /// <summary>
        /// Raises nothing while no handler is attached.
        /// </summary>
        protected void OnPropertyChanging(string name)
        {
            if (PropertyChanging != null)
                PropertyChanging(this, new PropertyChangingEventArgs(name));
        }

        #region Database

        public static string TableName = "employeeabsencetimespan";

        public static List<string> Columns = new List<string> {
            "EmployeeAbsenceTimespanID",
            "EmployeeID",
            "Start",
            "End",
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

        public static string PrimaryKey = "EmployeeAbsenceTimespanID";

        #endregion

        #region Properties

        [DataMember]
        public long EmployeeAbsenceTimespanID
        {
            get { return _employeeAbsenceTimespanID; }
            set
            {
                _employeeAbsenceTimespanID = value;
                OnPropertyChanged("EmployeeAbsenceTimespanID");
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
            }
        }

        [DataMember]
        public DateTime Start
        {
            get { return _start; }
            set
            {
                // Raised while _start still holds the old time, so a handler reading Start or
                // StartLocal here sees the value before the change.
                OnPropertyChanging("Start");
                OnPropertyChanging("StartLocal");
                _start = value;
                OnPropertyChanged("Start");
                OnPropertyChanged("StartLocal");
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public DateTime StartLocal
        {
            get { return _start.ToLocalTime(); }
            // ToUniversalTime treats an Unspecified Kind as local; setting 08:00 in a UTC+2 zone
            // stores 06:00.
            set { Start = value.ToUniversalTime(); }
        }

        [DataMember]
        public DateTime End
        {
            get { return _end; }
            set
            {
                // Same order as in Start: the changing events see the old End and the changed
                // events the new one.
                OnPropertyChanging("End");
                OnPropertyChanging("EndLocal");
                _end = value;
                OnPropertyChanged("End");
                OnPropertyChanged("EndLocal");
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public DateTime EndLocal
        {
            get { return _end.ToLocalTime(); }
            set { End = value.ToUniversalTime(); }
        }

        [DataMember]
        public int Reason
        {
            get { return _reason; }
            set
            {
                _reason = value;
                OnPropertyChanged("Reason");
                // ReasonEnum is derived from the key and has no setter, so it is notified here.
                OnPropertyChanged("ReasonEnum");
            }
        }

        /// <summary>
        /// Null while no reason from the list is chosen.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public Enumerations ReasonEnum
        {
            get
            {
                if (Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetEnumeration(ReasonEnumTypeKey, _reason);
                return null;
            }
        }

        #endregion

        #region Overrides

        protected override long GetEntityID()
        {
            return _employeeAbsenceTimespanID;
        }

        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etEmployeeAbsenceTimespan;
        }

        protected override string GetName()
        {
            // Shows dates only, in local time and the current culture. Because End is exclusive,
            // an absence from the 3rd 00:00 to the 5th 00:00 shows the 5th, though the last day
            // off is the 4th.
            return StartLocal.ToShortDateString() + " - " + EndLocal.ToShortDateString();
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
            return _employeeAbsenceTimespanID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is EmployeeAbsenceTimespan)) return false;
            return Equals((EmployeeAbsenceTimespan)obj);
        }

        /// <summary>
        /// Example: entries with ID 9 are equal even if their times differ; an unsaved one (ID 0)
        /// equals only itself, not its Clone.
        /// </summary>
        public bool Equals(EmployeeAbsenceTimespan other)
        {
            if (_employeeAbsenceTimespanID <= 0)
                return ReferenceEquals(this, other);
            return _employeeAbsenceTimespanID == other._employeeAbsenceTimespanID;
        }

        #endregion
    }

    /// <summary>
    /// Light index row of an absence (ID, employee, version and times), loaded for the whole
    /// planning range; the full EmployeeAbsenceTimespan is fetched on demand.
    /// </summary>
    [DataContract]
    public class EmployeeAbsenceTimespanIndex
    {
        [DataMember]
        public long ID { get; set; }

        [DataMember]
        public long EmpID { get; set; }

        [DataMember]
        public long Version { get; set; }

        /// <summary>
        /// These are plain auto-properties without change notification, unlike the entity's.
        /// StartLocal and EndLocal are read-only conversions of them.
        /// </summary>
        [DataMember]
        public DateTime Start { get; set; }

        [DataMember]
        public DateTime End { get; set; }

        [XmlIgnore, IgnoreDataMember]
        public DateTime StartLocal
        {
            // ToLocalTime treats an Unspecified Kind as UTC, as the entity's own StartLocal does.
            get { return Start.ToLocalTime(); }
        }

        [XmlIgnore, IgnoreDataMember]
        public DateTime EndLocal
        {
            get { return End.ToLocalTime(); }
        }
    }
}
