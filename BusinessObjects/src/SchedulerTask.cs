/*
 * Holds one scheduled job as a change-notifying data contract: when it first runs, whether and how
 * often it repeats, which action it performs, and the outcome of its last run. Every public setter
 * stores its field and raises a property-changed notification. The date setters also notify their
 * local-time twins, so bindings to either form refresh together. Stored times are treated as UTC,
 * and the Local properties convert on each get and set. NextRun derives the next due time from
 * Active, StartTime, LastRun, Repeat and Interval.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// Only the members marked DataMember are serialized; the Local, enum and computed properties
    /// are excluded.
    /// </summary>
    [DataContract]
    public class SchedulerTask : NotifyBase
    {
        #region initializing

        /// <summary>
        /// Strings start empty rather than null, and every other field keeps its default, so a new
        /// task is inactive, has ID 0, and has null LastRun and ResultCode.
        /// </summary>
        public SchedulerTask()
        {
            _name = "";
            _command = "";
            _parameter = "";
            _resultMessage = "";
        }

        /// <summary>
        /// Copies each backing field from st directly, bypassing the setters, so no change
        /// notifications fire while the copy is built; st must not be null.
        /// </summary>
        public SchedulerTask(SchedulerTask st)
        {
            _taskID = st._taskID;
            _active = st._active;
            _name = st._name;
            _startTime = st._startTime;
            _repeat = st._repeat;
            _interval = st._interval;
            _action = st._action;
            _command = st._command;
            _parameter = st._parameter;
            _createdBy = st._createdBy;
            _createdAt = st._createdAt;
            _modifiedBy = st._modifiedBy;
            _modifiedAt = st._modifiedAt;
            _lastRun = st._lastRun;
            _resultCode = st._resultCode;
            _resultMessage = st._resultMessage;
        }

        #endregion initializing

        #region overwritten
        /// <summary>
        /// Hashes only the ID, so a task's hash changes if TaskID is assigned after the task has
        /// been put into a hash-based collection.
        /// </summary>
        public override int GetHashCode()
        {
            return _taskID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is SchedulerTask))
                return false;

            return Equals((SchedulerTask)obj);
        }

        /// <summary>
        /// Two tasks compare by ID only when this task's ID is positive; for an ID of 0 or below,
        /// the == operator on the two objects decides, so unsaved tasks are not matched by their
        /// content.
        /// </summary>
        public bool Equals(SchedulerTask other)
        {
            if (this._taskID > 0)
                return _taskID == other._taskID;
            else
                return this == other;
        }
        #endregion overwritten

        #region db access
        public static string TableName = "schedulertask";
        /// <summary>
        /// Names the database columns in the same order as the serializable properties declared
        /// below.
        /// </summary>
        public static List<string> Columns = new List<string> { "TaskID", "Active", "Name", "StartTime", "Repeat", "Interval", "Action", "Command", "Parameter", "CreatedBy", "CreatedAt", "ModifiedBy", "ModifiedAt", "LastRun", "ResultCode", "ResultMessage" };
        public static string PrimaryKey = "TaskID";
        #endregion db access

        #region properties

        #region serializablePropteries
        [DataMember]
        public Int64 TaskID { get { return _taskID; } set { _taskID = value; OnPropertyChanged(nameof(TaskID)); } }
        [DataMember]
        public Boolean Active { get { return _active; } set { _active = value; OnPropertyChanged(nameof(Active)); } }
        [DataMember]
        public String Name { get { return _name; } set { _name = value; OnPropertyChanged(nameof(Name)); } }
        [DataMember]
        public DateTime StartTime
        {
            get { return _startTime; }
            // Also notifies StartTimeLocal, because that value is computed from this one on every
            // read.
            set { _startTime = value; OnPropertyChanged(nameof(StartTime)); OnPropertyChanged(nameof(StartTimeLocal)); }
        }
        [DataMember]
        public Boolean Repeat { get { return _repeat; } set { _repeat = value; OnPropertyChanged(nameof(Repeat)); } }
        [DataMember]
        public Int32 Interval { get { return _interval; } set { _interval = value; OnPropertyChanged(nameof(Interval)); } }
        [DataMember]
        public Int32 Action
        {
            get { return _action; }
            set
            {
                _action = value;
                OnPropertyChanged(nameof(Action));
                // ActionEnum is only a cast of this integer, so it changes together with it.
                OnPropertyChanged(nameof(ActionEnum));
            }
        }
        [DataMember]
        public String Command { get { return _command; } set { _command = value; OnPropertyChanged(nameof(Command)); } }
        [DataMember]
        public String Parameter { get { return _parameter; } set { _parameter = value; OnPropertyChanged(nameof(Parameter)); } }
        [DataMember]
        public Int64 CreatedBy { get { return _createdBy; } set { _createdBy = value; OnPropertyChanged(nameof(CreatedBy)); } }
        [DataMember]
        public DateTime CreatedAt
        {
            get { return _createdAt; }
            set { _createdAt = value; OnPropertyChanged(nameof(CreatedAt)); OnPropertyChanged(nameof(CreatedAtLocal)); }
        }
        [DataMember]
        public Int64 ModifiedBy { get { return _modifiedBy; } set { _modifiedBy = value; OnPropertyChanged(nameof(ModifiedBy)); } }
        [DataMember]
        public DateTime ModifiedAt
        {
            get { return _modifiedAt; }
            set { _modifiedAt = value; OnPropertyChanged(nameof(ModifiedAt)); OnPropertyChanged(nameof(ModifiedAtLocal)); }
        }
        [DataMember]
        public DateTime? LastRun
        {
            get { return _lastRun; }
            set { _lastRun = value; OnPropertyChanged(nameof(LastRun)); OnPropertyChanged(nameof(LastRunLocal)); }
        }
        [DataMember]
        public Int32? ResultCode { get { return _resultCode; } set { _resultCode = value; OnPropertyChanged(nameof(ResultCode)); } }
        [DataMember]
        public String ResultMessage { get { return _resultMessage; } set { _resultMessage = value; OnPropertyChanged(nameof(ResultMessage)); } }
        #endregion serializablePropteries

        #region elaboratedProperties
        /// <summary>
        /// Converts on every access, and the setter goes through StartTime, so the UTC field and
        /// both notifications stay in step.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public DateTime StartTimeLocal
        {
            get
            {
                return StartTime.ToLocalTime();
            }
            set
            {
                StartTime = value.ToUniversalTime();
            }
        }
        [XmlIgnore, IgnoreDataMember]
        public DateTime CreatedAtLocal
        {
            get
            {
                return CreatedAt.ToLocalTime();
            }
            set
            {
                CreatedAt = value.ToUniversalTime();
            }
        }
        [XmlIgnore, IgnoreDataMember]
        public DateTime ModifiedAtLocal
        {
            get
            {
                return ModifiedAt.ToLocalTime();
            }
            set
            {
                ModifiedAt = value.ToUniversalTime();
            }
        }
        [XmlIgnore, IgnoreDataMember]
        public DateTime? LastRunLocal
        {
            get
            {
                return LastRun?.ToLocalTime();
            }
            set
            {
                // Keeps null as null instead of converting it.
                if (value == null)
                    LastRun = null;
                else
                    LastRun = value.Value.ToUniversalTime();
            }
        }
        /// <summary>
        /// Casts without a range check, so an Action number with no matching SchedulerActions
        /// member still comes back as that number.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public SchedulerActions ActionEnum
        {
            get
            {
                return (SchedulerActions)Action;
            }
            set
            {
                Action = (int)value;
            }
        }
        /// <summary>
        /// Computed on each read and never cached; an inactive task has no next run at all.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public DateTime? NextRun
        {
            get
            {
                DateTime? nextRun = null;

                if (!Active)
                    return null;

                // A task that has never run, or whose last run predates StartTime (for example
                // after StartTime was moved later), is due at StartTime itself.
                if (!LastRun.HasValue || LastRun.Value < StartTime)
                {
                    nextRun = StartTime;
                }
                else if (Repeat)
                {
                    // Only repeating tasks that have run at or after StartTime reach this point; a
                    // non-repeating task in that state gets null.
                    DateTime next = StartTime;
                    if (LastRun.HasValue)
                    {
                        DateTime current = StartTime;
                        // Steps forward from StartTime in Interval-second slots up to the last
                        // slot that starts at or before LastRun. Example: StartTime 10:00,
                        // Interval 3600 and LastRun 12:30 advance to 11:00 and then 12:00, stop
                        // because the remaining 30 minutes are under 3600 seconds, and give a next
                        // run of 13:00. With Interval 0 the loop is skipped and the result equals
                        // StartTime.
                        while (Interval > 0 && (LastRun.Value - current).TotalSeconds >= Interval)
                        {
                            current += TimeSpan.FromSeconds(Interval);
                        }

                        next = current + TimeSpan.FromSeconds(Interval);
                    }
                    else
                    {
                        while (next < DateTime.UtcNow)
                        {
                            next += TimeSpan.FromSeconds(Interval);
                        }
                    }

                    nextRun = next;
                }

                return nextRun;
            }
        }
        [XmlIgnore, IgnoreDataMember]
        public DateTime? NextRunLocal
        {
            get
            {
                // Reads NextRun once, then converts it, and keeps null for tasks with no next run.
                var nextRun = this.NextRun;
                if (nextRun != null)
                    return nextRun.Value.ToLocalTime();
                return null;
            }
        }
        #endregion elaboratedProperties

        #region privates

        private Int64 _taskID;
        private Boolean _active;
        private String _name;
        private DateTime _startTime;
        private Boolean _repeat;
        private Int32 _interval;
        private Int32 _action;
        private String _command;
        private String _parameter;
        private Int64 _createdBy;
        private DateTime _createdAt;
        private Int64 _modifiedBy;
        private DateTime _modifiedAt;
        private DateTime? _lastRun;
        private Int32? _resultCode;
        private String _resultMessage;

        #endregion privates

        #endregion properties
    }
}
