/*
 * Models one entry of a value list as a bindable entity. Entities such as the planning store only
 * the entry's number, and a lookup pairs that number with a list key, as ReasonEnum does through
 * GetEnumeration. Setters store the field and announce the property, and the static table data
 * reach the shared base through the Get overrides. The caption doubles as the display name, and
 * equality follows the ID once it is positive.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// One entry of a value list: EnumTypeKey names the list (e.g. EMPLOYEE_GROUPKEY), KeyValue is
    /// the number the entities store, Caption the text shown. Colors are ARGB values.
    /// </summary>
    [DataContract]
    public class Enumerations : EntityBase
    {
        private long _enumerationID;
        private string _enumTypeKey;
        /// <summary>
        /// Entities store only this number; a lookup also passes the list key, as ReasonEnum does,
        /// because the number alone does not pick the list.
        /// </summary>
        private int _keyValue;
        private string _caption;
        // New entries show black on white, the colors the timeline uses when no entry is set.
        private uint _color = 0xFFFFFFFF;
        /// <summary>
        /// The top byte is alpha, followed by red, green and blue, so 0xFF000000 is fully opaque
        /// (alpha FF) with all color bytes zero.
        /// </summary>
        private uint _foregroundColor = 0xFF000000;

        public Enumerations()
        {
        }

        /// <summary>
        /// Copies all six fields, colors included; any field not copied here would keep its
        /// initializer value in the clone, because initializers run before this body.
        /// </summary>
        public Enumerations(Enumerations e) : base(e)
        {
            _enumerationID = e._enumerationID;
            _enumTypeKey = e._enumTypeKey;
            _keyValue = e._keyValue;
            _caption = e._caption;
            _color = e._color;
            _foregroundColor = e._foregroundColor;
        }

        public override EntityBase Clone()
        {
            return new Enumerations(this);
        }

        #region Database

        public static string TableName = "enumerations";

        /// <summary>
        /// Color and ForegroundColor are stored like the other columns; the last nine names have no
        /// field in this class.
        /// </summary>
        public static List<string> Columns = new List<string> {
            "EnumerationID",
            "EnumTypeKey",
            "KeyValue",
            "Caption",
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

        public static string PrimaryKey = "EnumerationID";

        #endregion

        #region Properties

        [DataMember]
        public long EnumerationID
        {
            get { return _enumerationID; }
            set
            {
                _enumerationID = value;
                OnPropertyChanged("EnumerationID");
            }
        }

        [DataMember]
        public string EnumTypeKey
        {
            get { return _enumTypeKey; }
            set
            {
                _enumTypeKey = value;
                OnPropertyChanged("EnumTypeKey");
            }
        }

        [DataMember]
        public int KeyValue
        {
            get { return _keyValue; }
            set
            {
                _keyValue = value;
                OnPropertyChanged("KeyValue");
            }
        }

        [DataMember]
        public string Caption
        {
            get { return _caption; }
            set
            {
                _caption = value;
                OnPropertyChanged("Caption");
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

        #endregion

        #region Overrides

        protected override long GetEntityID()
        {
            return _enumerationID;
        }

        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etEnumerations;
        }

        protected override string GetName()
        {
            // The caption serves as the name, so an entry without a caption has a null name.
            return _caption;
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
            // All unsaved entries hash alike, which stays consistent with Equals because those
            // entries compare only by reference.
            return _enumerationID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Enumerations)) return false;
            return Equals((Enumerations)obj);
        }

        public bool Equals(Enumerations other)
        {
            // New entries get the ID -1 from the client, so anything at or below 0 is unsaved.
            if (_enumerationID <= 0)
                return ReferenceEquals(this, other);
            return _enumerationID == other._enumerationID;
        }

        #endregion
    }
}
