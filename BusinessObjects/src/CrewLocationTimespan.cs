/*
 * Holds one planning of a crew at a location as a persisted entity. The stored fields are IDs and
 * UTC times. Crew and Location resolve the IDs through Common.DatabaseHelper on each read, and the
 * ...Local properties convert to and from local time by writing through the UTC setters. Each
 * setter also raises the change of the property derived from it, so bindings to Crew, Location,
 * StartLocal or EndLocal refresh. Equality follows the ID once it is above 0.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// A planning of a crew at a location from Start to End (UTC; no End means open-ended).
    /// </summary>
    [DataContract]
    public class CrewLocationTimespan : EntityBase
    {
        private long _crewLocationTimespanID;
        private long _crewID;
        private long? _locationID;
        private DateTime _start;
        /// <summary>
        /// Null is kept as null by EndLocal in both directions and by GetName.
        /// </summary>
        private DateTime? _end;

        public CrewLocationTimespan()
        {
        }

        public CrewLocationTimespan(CrewLocationTimespan t) : base(t)
        {
            _crewLocationTimespanID = t._crewLocationTimespanID;
            _crewID = t._crewID;
            _locationID = t._locationID;
            _start = t._start;
            _end = t._end;
        }

        public override EntityBase Clone()
        {
            return new CrewLocationTimespan(this);
        }

        #region Database

        public static string TableName = "crewlocationtimespan";

        public static List<string> Columns = new List<string> {
            "CrewLocationTimespanID",
            "CrewID",
            "LocationID",
            "Start",
            "End",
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

        public static string PrimaryKey = "CrewLocationTimespanID";

        #endregion

        #region Properties

        [DataMember]
        public long CrewLocationTimespanID
        {
            get { return _crewLocationTimespanID; }
            set
            {
                _crewLocationTimespanID = value;
                OnPropertyChanged("CrewLocationTimespanID");
            }
        }

        [DataMember]
        public long CrewID
        {
            get { return _crewID; }
            set
            {
                _crewID = value;
                OnPropertyChanged("CrewID");
                // Crew is computed from CrewID and has no setter, so this is its only change
                // notification.
                OnPropertyChanged("Crew");
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public Crew Crew
        {
            // Fetched on every read, not cached. It is null when no DatabaseHelper is set or when
            // the entity returned is not a Crew.
            get
            {
                if (Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetEntity(EntityTypes.etCrew, _crewID) as Crew;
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
                if (_locationID.HasValue && Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetLocation(_locationID.Value);
                return null;
            }
            // Goes through the LocationID setter, so both the LocationID and the Location
            // notifications fire.
            set { LocationID = value == null ? (long?)null : value.LocationID; }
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
            // DateTime.ToLocalTime treats an Unspecified Kind as UTC; in a UTC+1 zone, a Start of
            // 09:00 reads as 10:00.
            get { return _start.ToLocalTime(); }
            // ToUniversalTime treats an Unspecified Kind as local time: setting 10:00 in UTC+1
            // stores 09:00 in Start.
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
            // Only a present value is converted; null passes through unchanged.
            get { return _end.HasValue ? _end.Value.ToLocalTime() : (DateTime?)null; }
            set { End = value.HasValue ? value.Value.ToUniversalTime() : (DateTime?)null; }
        }

        #endregion

        #region Overrides

        protected override long GetEntityID()
        {
            return _crewLocationTimespanID;
        }

        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etCrewLocationTimespan;
        }

        protected override string GetName()
        {
            // Uses the current culture's date and time format. An open-ended planning gives the
            // start followed by " - " and nothing after it.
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
            return _crewLocationTimespanID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is CrewLocationTimespan)) return false;
            return Equals((CrewLocationTimespan)obj);
        }

        /// <summary>
        /// Example: two objects with ID 12 are equal even with different times; an unsaved one (ID
        /// 0) equals only itself.
        /// </summary>
        public bool Equals(CrewLocationTimespan other)
        {
            if (_crewLocationTimespanID <= 0)
                return ReferenceEquals(this, other);
            return _crewLocationTimespanID == other._crewLocationTimespanID;
        }

        #endregion
    }
}
