/*
 * Holds one crew record as a persisted entity. The setters store the field and call
 * OnPropertyChanged with the property name, and Clone goes through the copy constructor. The
 * Get... overrides give EntityBase the table name, column list, primary key, ID, type and display
 * name. Equality follows CrewID for saved crews and reference identity for unsaved ones (ID 0 or
 * below).
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// A crew (Dispoplangruppe): a group that is planned as one row, and that employees can be
    /// assigned to for a time span.
    /// </summary>
    [DataContract]
    public class Crew : EntityBase
    {
        /// <summary>
        /// Defaults to 0, which Equals treats as unsaved.
        /// </summary>
        private long _crewID;
        private string _name;
        private bool _multipleLocations;

        public Crew()
        {
        }

        /// <summary>
        /// Copies the three own fields after the base constructor has run with c. A new field must
        /// be added here for Clone to carry it.
        /// </summary>
        public Crew(Crew c) : base(c)
        {
            _crewID = c._crewID;
            _name = c._name;
            _multipleLocations = c._multipleLocations;
        }

        public override EntityBase Clone()
        {
            return new Crew(this);
        }

        #region Database

        public static string TableName = "crew";

        /// <summary>
        /// The columns from ImportKey on have no field in this class. GetColumns hands out this
        /// same shared list.
        /// </summary>
        public static List<string> Columns = new List<string> {
            "CrewID",
            "Name",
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

        public static string PrimaryKey = "CrewID";

        #endregion

        #region Properties

        [DataMember]
        public long CrewID
        {
            get { return _crewID; }
            set
            {
                _crewID = value;
                OnPropertyChanged("CrewID");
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

        /// <summary>
        /// Whether the crew may be planned at several locations at the same time.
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
            return _crewID;
        }

        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etCrew;
        }

        /// <summary>
        /// Returns the raw field, so a crew without a name has a null display name.
        /// </summary>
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
            return _crewID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Crew)) return false;
            return Equals((Crew)obj);
        }

        /// <summary>
        /// Example: crews with CrewID 3 are equal whatever their names; a new crew (ID 0) equals
        /// only itself, not even its own Clone.
        /// </summary>
        public bool Equals(Crew other)
        {
            if (_crewID <= 0)
                return ReferenceEquals(this, other);
            return _crewID == other._crewID;
        }

        #endregion
    }
}
