using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// A work time shift: a named week pattern of working hours, kept as spans per weekday.
    /// Colors are ARGB values for the planning timeline.
    /// </summary>
    [DataContract]
    public class WorkTimeShift : EntityBase
    {
        private long _workTimeShiftID;
        private string _name;
        private string _shortName;
        // New shifts show black on white, the colors the timeline uses when no shift is set.
        private uint _color = 0xFFFFFFFF;
        private uint _foregroundColor = 0xFF000000;
        private List<WorkTimeShift_Span> _spans;

        public WorkTimeShift()
        {
            _spans = new List<WorkTimeShift_Span>();
        }

        /// <summary>
        /// The spans are copied one by one, so editing the copy leaves the source's week unchanged.
        /// </summary>
        public WorkTimeShift(WorkTimeShift s) : base(s)
        {
            _workTimeShiftID = s._workTimeShiftID;
            _name = s._name;
            _shortName = s._shortName;
            _color = s._color;
            _foregroundColor = s._foregroundColor;
            _spans = new List<WorkTimeShift_Span>();
            if (s._spans != null)
                foreach (WorkTimeShift_Span span in s._spans)
                    _spans.Add(new WorkTimeShift_Span(span));
        }

        public override EntityBase Clone()
        {
            return new WorkTimeShift(this);
        }

        #region Database

        public static string TableName = "worktimeshift";

        public static List<string> Columns = new List<string> {
            "WorkTimeShiftID",
            "Name",
            "ShortName",
            "Color",
            "ForegroundColor",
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

        public static string PrimaryKey = "WorkTimeShiftID";

        #endregion

        #region Properties

        [DataMember]
        public long WorkTimeShiftID
        {
            get { return _workTimeShiftID; }
            set
            {
                _workTimeShiftID = value;
                OnPropertyChanged("WorkTimeShiftID");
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

        [DataMember]
        public string ShortName
        {
            get { return _shortName; }
            set
            {
                _shortName = value;
                OnPropertyChanged("ShortName");
            }
        }

        [DataMember]
        public uint Color
        {
            get { return _color; }
            set
            {
                _color = value;
                OnPropertyChanged("Color");
            }
        }

        [DataMember]
        public uint ForegroundColor
        {
            get { return _foregroundColor; }
            set
            {
                _foregroundColor = value;
                OnPropertyChanged("ForegroundColor");
            }
        }

        /// <summary>
        /// The working hours of the week; a shift's spans travel with it.
        /// </summary>
        [DataMember]
        public List<WorkTimeShift_Span> Spans
        {
            get { return _spans; }
            set
            {
                _spans = value;
                OnPropertyChanged("Spans");
            }
        }

        #endregion

        /// <summary>
        /// The spans of one weekday (Sunday is 0, as in System.DayOfWeek).
        /// </summary>
        public List<WorkTimeShift_Span> GetDaySpans(DayOfWeek day)
        {
            if (_spans == null)
                return new List<WorkTimeShift_Span>();
            return _spans.Where(s => s.DayOfWeek == (int)day).ToList();
        }

        #region Overrides

        protected override long GetEntityID()
        {
            return _workTimeShiftID;
        }

        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etWorkTimeShift;
        }

        protected override string GetName()
        {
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
            return _workTimeShiftID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is WorkTimeShift)) return false;
            return Equals((WorkTimeShift)obj);
        }

        public bool Equals(WorkTimeShift other)
        {
            if (_workTimeShiftID <= 0)
                return ReferenceEquals(this, other);
            return _workTimeShiftID == other._workTimeShiftID;
        }

        #endregion
    }

    /// <summary>
    /// Working hours of a shift on one day: DayOfWeek counts as System.DayOfWeek does (Sunday 0),
    /// and the week table also keeps a day 7; start and end are times of day.
    /// </summary>
    [DataContract]
    public class WorkTimeShift_Span
    {
        public WorkTimeShift_Span()
        {
        }

        public WorkTimeShift_Span(WorkTimeShift_Span s)
        {
            DayOfWeek = s.DayOfWeek;
            StartTimeSpan = s.StartTimeSpan;
            EndTimeSpan = s.EndTimeSpan;
        }

        [DataMember]
        public int DayOfWeek { get; set; }

        [DataMember]
        public TimeSpan StartTimeSpan { get; set; }

        [DataMember]
        public TimeSpan EndTimeSpan { get; set; }
    }
}
