/*
 * Holds one named string setting as a persisted entity. The setters store the field and call
 * OnPropertyChanged with the property's name. Clone goes through the copy constructor. The Get...
 * overrides hand the table name, column list, primary key, ID, entity type and display name to
 * EntityBase. Identity follows ConfigurationID: instances with the same positive ID are equal and
 * share a hash, while an unsaved one (starting at -1) equals only itself.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// One configuration value under its name; with a UserID it belongs to that user only, without
    /// one it is global.
    /// </summary>
    [DataContract]
    public class Configuration : EntityBase
    {
        #region Key names

        // The keys of the user and global configuration entries the client reads and writes; each
        // value is the key's own name, as in ConfigurationNames.
        public const string CLEARLOCATIONONNEW = "CLEARLOCATIONONNEW";
        public const string DAYSQRSCANRED = "DAYSQRSCANRED";
        public const string DAYSQRSCANYELLOW = "DAYSQRSCANYELLOW";
        public const string DISPO_CONFIG = "DISPO_CONFIG";
        public const string DISPO_SNAPTOTYPE = "DISPO_SNAPTOTYPE";
        public const string DOCUMENTTHUMBNAILSIZE = "DOCUMENTTHUMBNAILSIZE";
        public const string EDITNEWASSET = "EDITNEWASSET";
        public const string EDITNEWASSETTYPE = "EDITNEWASSETTYPE";
        public const string EDITPICTURE_PENCOLOR = "EDITPICTURE_PENCOLOR";
        public const string EDITPICTURE_PENWIDTH = "EDITPICTURE_PENWIDTH";
        public const string FONTSIZE = "FONTSIZE";
        public const string HIDECATTREEERP = "HIDECATTREEERP";
        public const string HIDECATTREEICON = "HIDECATTREEICON";
        public const string HIDECATTREENAME = "HIDECATTREENAME";
        public const string HIDECATTREESERIAL = "HIDECATTREESERIAL";
        public const string HIDECATTREESTATE = "HIDECATTREESTATE";
        public const string HIDECATTREETYPE = "HIDECATTREETYPE";
        public const string HIDECOMPLETEDDNOTES = "HIDECOMPLETEDDNOTES";
        public const string HOURSNOGNSSRED = "HOURSNOGNSSRED";
        public const string HOURSNOGNSSYELLOW = "HOURSNOGNSSYELLOW";
        public const string OPENMAX2MENUS = "OPENMAX2MENUS";
        public const string ORDERASSETSBYNAME = "ORDERASSETSBYNAME";
        public const string QRARRANGEMENT = "QRARRANGEMENT";
        public const string SHOWMENUTEXT = "SHOWMENUTEXT";
        public const string SHOWSERVER = "SHOWSERVER";
        public const string SHOWSUBMENUICONS = "SHOWSUBMENUICONS";
        public const string SYNCDISPO = "SYNCDISPO";
        public const string TABLECONTROLSORTALL = "TABLECONTROLSORTALL";
        public const string TRACKERTIMEFRAMEEND = "TRACKERTIMEFRAMEEND";
        public const string TRACKERTIMEFRAMESIZE = "TRACKERTIMEFRAMESIZE";
        public const string TRACKERTIMEFRAMESTART = "TRACKERTIMEFRAMESTART";

        #endregion

        #region Constructors

        public Configuration()
        {
        }

        /// <summary>
        /// Copies the four own fields after the base constructor has run with c. A field added to
        /// this class must be copied here too, or Clone returns an object without it.
        /// </summary>
        public Configuration(Configuration c)
            : base(c)
        {
            this._configurationID = c._configurationID;
            this._name = c._name;
            this._value = c._value;
            this._userID = c._userID;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Starts at -1, so a new instance counts as unsaved for Equals, which tests for 0 or
        /// below, until an ID is set.
        /// </summary>
        long _configurationID = -1;
        [DataMember]
        public long ConfigurationID
        {
            get { return _configurationID; }
            set
            {
                _configurationID = value;
                OnPropertyChanged("ConfigurationID");
            }
        }

        private string _name;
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

        private string _value;
        [DataMember]
        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        private long? _userID;
        [DataMember]
        public long? UserID
        {
            get { return _userID; }
            set
            {
                _userID = value;
                OnPropertyChanged("UserID");
            }
        }
        #endregion

        #region Virtuals

        /// <summary>
        /// Creates a new object through the copy constructor. An unsaved entry (ID -1) compares by
        /// reference, so its clone does not Equal the original; a saved entry's clone does.
        /// </summary>
        public override EntityBase Clone()
        {
            return new Configuration(this);
        }
        #endregion

        #region Abstracts

        protected override long GetEntityID()
        {
            return _configurationID;
        }

        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etConfiguration;
        }
        #endregion

        #region Database

        /// <summary>
        /// These are public, static and not readonly, and the Get... overrides hand them out
        /// directly, so reassigning or editing one changes it for every Configuration.
        /// </summary>
        public static string TableName = "configuration";

        /// <summary>
        /// The bookkeeping columns from ImportKey on have no field in this class. GetColumns
        /// returns this same list instance, not a copy.
        /// </summary>
        public static List<string> Columns = new List<string>
            { "ConfigurationID",
                "Name",
                "Value",
                "UserID",
                "ImportKey",
                "Status",
                "Version",
                "CreatedAt",
                "CreatedBy",
                "DeletedAt",
                "DeletedBy",
                "ModifiedAt",
                "ModifiedBy"
            };

        public static string PrimaryKey = "ConfigurationID";
        #endregion

        #region Overrides

        /// <summary>
        /// Name may be null, and then so is the display name.
        /// </summary>
        protected override string GetName()
        {
            return Name;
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

        /// <summary>
        /// The hash follows the ID, which matches Equals for saved entries. Unsaved entries all
        /// share the hash of -1 without being equal, which a hash code allows.
        /// </summary>
        public override int GetHashCode()
        {
            return _configurationID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Configuration))
                return false;
            return Equals((Configuration)obj);
        }

        /// <summary>
        /// Example: two instances with ConfigurationID 7 are equal even if their Values differ; two
        /// new instances with ID -1 are equal only when they are the same object.
        /// </summary>
        public bool Equals(Configuration other)
        {
            if (_configurationID <= 0)
                return object.ReferenceEquals(this, other);
            return _configurationID == other._configurationID;
        }
        #endregion
    }
}
