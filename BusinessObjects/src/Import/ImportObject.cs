using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Globalization;

namespace ElneRel.SmartDispo.BusinessObjects.Import
{	
	/// <summary>
	/// Links a location contact, identified by its import key, to a user with a given function.
	/// </summary>
	[DataContract]
	public class ImportLocationContact
	{
		private string _userKey;

		/// <summary>
		/// Key of the user matching this contact
		/// </summary>
		[DataMember]
		public string UserKey
		{
			get {return _userKey;}
			set {_userKey = value;}
		}
		
		private int _function;

		/// <summary>
		/// Function to set for this user
		/// </summary>
		[DataMember]
		public int Function
		{
			get {return _function;}
			set {_function = value;}
		}
		
		private string _contactKey;

		/// <summary>
		/// Import key of the location contact to modify/create.
		/// </summary>
		[DataMember]
		public string ContactKey
		{
			get {return _contactKey;}
			set {_contactKey = value;}
		}
	}
	
	/// <summary>
	/// wraps a typed value for example an attribute value.  Only one of the
	/// values should have a value, the others should be null.
	/// </summary>
	public class ImportValue 
	{
		/// <summary>
		/// Nullable so that an unset value is omitted from the serialized data instead of being
		/// sent as zero.
		/// </summary>
		private long? _intValue;
		
		/// <summary>
		/// Integer value
		/// </summary>
		[DataMember(IsRequired=false, EmitDefaultValue=false)]
		public long? IntValue 
		{
			get {return _intValue;}
			set {_intValue = value;}
		}
		
		private string _stringValue;

		/// <summary>
		/// String value
		/// </summary>
		[DataMember(IsRequired=false, EmitDefaultValue=false)]
		public string StringValue 
		{
			get {return _stringValue;}
			set {_stringValue = value;}
		}
		
		private double? _doubleValue;

		/// <summary>
		/// Double value
		/// </summary>
		[DataMember(IsRequired=false, EmitDefaultValue=false)]
		public double? DoubleValue 
		{
			get {return _doubleValue;}
			set {_doubleValue = value;}
		}
		
		private DateTime? _dateTimeValue;

		/// <summary>
		/// Date time value
		/// </summary>
		[DataMember(IsRequired=false, EmitDefaultValue=false)]
		public DateTime? DateTimeValue 
		{
			get {return _dateTimeValue;}
			set {_dateTimeValue = value;}
		}

		/// <summary>
		/// Return if the object actually has a value or not.
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public bool HasValue
		{
			get
			{
				// An empty string still counts as a value; only null in all four slots means no
				// value.
				return StringValue != null || IntValue != null || DoubleValue != null || DateTimeValue != null;
			}
		}

		/// <summary>
		/// Convert the value to a string
		/// </summary>
		/// <returns>String representation of the value</returns>
		public override string ToString ()
		{
			// Priority order int, double, date, string applies if more than one slot is set,
			// despite the one-value rule.
			if(IntValue != null)
				return IntValue.Value.ToString();
			if(DoubleValue != null)
				return DoubleValue.Value.ToString(CultureInfo.InvariantCulture);
			if(DateTimeValue != null)
				return DateTimeValue.Value.ToString("yyyy-MM-dd HH:mm:ss");

			return StringValue;
		}
	}
	
	/// <summary>
	/// A specific text value.
	/// </summary>
	public class ImportField
	{
		/// <summary>
		/// The name of the column in the mps_ tables
		/// </summary>
		[DataMember(IsRequired=true)]
		public string FieldName {get; set;}
		
		/// <summary>
		/// The value
		/// </summary>
		[DataMember(IsRequired=true)]
		public ImportValue Value {get; set;}

		/// <summary>
		/// If set to true existing values will not be overwritten.
		/// </summary>
		[DataMember]
		public bool DoNotUpdate {get; set;}
	}
	
	/// <summary>
	/// Attribute value keyed by numeric attribute type ID rather than by name.
	/// </summary>
	public class ImportAttribute
	{
		/// <summary>
		/// The type of attribute
		/// </summary>
		[DataMember(IsRequired=true)]
		public long AttributeTypeID {get; set;}
		
		/// <summary>
		/// The value
		/// </summary>
		[DataMember(IsRequired=true)]
		public ImportValue Value {get; set;}

		/// <summary>
		/// If set to true existing values will not be overwritten.
		/// </summary>
		[DataMember]
		public bool DoNotUpdate {get; set;}
    }
	
    //internal reference to an uploaded file
    [DataContract]
    public class ImportUploadKey
    {
        /// <summary>
        /// key to pass to SMART web service to download the file
        /// </summary>
        [DataMember]
        public string Key { get; set; }

        /// <summary>
        /// internal id of the file
        /// </summary>
        [DataMember]
        public long FileReferenceID { get; set; }
    }
	/// <summary>
	/// Geocoding request for an import object: query text, optional timestamp and condition
	/// attribute type, plus attributes to set.
	/// </summary>
	public class ImportGeocode
	{
		[DataMember]
		public string Query{get;set;}
		
		[DataMember]
		public DateTime? Timestamp{get;set;}
		
		[DataMember]
		public long? ConditionAttributeTypeID {get; set;}

		private List<ImportAttribute> _attributes = new List<ImportAttribute>();
        /// <summary>
        /// Getter only: the list is always present and is filled in place.
        /// </summary>
        [DataMember]
        public List<ImportAttribute> Attributes { get { return _attributes; } }

     }

    public class ImportAssetCosts
    {
        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public int CalculationMethod { get; set; }

        [DataMember]
        public double CostsPerHour { get; set; }
    }

	/// <summary>
	/// One record to create, update, archive or delete, identified by entity type and import key.
	/// </summary>
	public class ImportObject
	{
		public ImportObject()
		{}

        public ImportObject(EntityTypes entityType, string importKey)
        {
            _entityType = entityType;
            _importKey = importKey;
        }
        
        private string _importKey;		
        
		[DataMember(IsRequired = true)]
		public string ImportKey
		{
			get {return _importKey;}
			set {_importKey = value;}
		}
		
		private EntityTypes _entityType;

		[DataMember]
		public EntityTypes EntityType
		{
			get {return _entityType;}
			set {_entityType = value;}
		}

		private List<ImportField> _fields = new List<ImportField>();
		[DataMember]
        public List<ImportField> Fields { get { return _fields; } }

		private List<ImportAttribute> _attributes = new List<ImportAttribute>();
		[DataMember]
        public List<ImportAttribute> Attributes { get { return _attributes; } }
        
        private List<ImportTracker> _tracker = new List<ImportTracker>();
        [DataMember]
        public List<ImportTracker> Tracker { get { return _tracker; } }
        
		/// <summary>
		/// if set will geocode this object
		/// </summary>
        private ImportGeocode _geocode;
        /// <summary>
        /// Null means no geocoding; EmitDefaultValue false omits it from the serialized data.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ImportGeocode Geocode
        {
            get { return _geocode; }
            set { _geocode = value; }
        }

		/// <summary>
		/// If set will calculate the asset cost for the object.
		/// Only works on Asset and AssetTimestamp!
		/// </summary>
        private ImportAssetCosts _assetCosts;
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ImportAssetCosts AssetCosts
        {
            get { return _assetCosts; }
            set { _assetCosts = value; }
        }

        private List<ImportDocument> _documents = new List<ImportDocument>();
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ImportDocument> Documents { get { return _documents; } }

        private List<ImportLocationContact> _contacts = new List<ImportLocationContact>();
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ImportLocationContact> LocationContacts { get { return _contacts; } }

        private bool _archiveObject;
		[DataMember]
		public bool ArchiveObject
		{
			get {return _archiveObject;}
			set {_archiveObject = value;}
		}

        private bool _deleteObject;
        [DataMember]
        public bool DeleteObject
        {
            get { return _deleteObject; }
            set { _deleteObject = value; }
        }
    }
    //info that needs to be passed back to the smart server to allow 
    //import of external data
    [DataContract]
    public class ImportResult
    {
        /// <summary>
        /// Parameterless constructor kept for serialization.
        /// </summary>
        public ImportResult()
        {
        }

        public ImportResult(string importKey, EntityTypes type)
        {
            _importKey = importKey;
            _entityType = type;      
        }
        
        private string _importKey;

        /// <summary>
        /// Import key as passed in the import object
        /// </summary>
        [DataMember]
        public string ImportKey
        {
            get { return _importKey; }
            set { _importKey = value; }
        }

        private EntityTypes _entityType;

        /// <summary>
        /// The entity type this imported entity represents
        /// </summary>
        [DataMember]
        public EntityTypes EntityType
        {
            get { return _entityType; }
            set { _entityType = value; }
        }
        
        /// <summary>
        /// Stays null unless assigned; callers must check before iterating.
        /// </summary>
        private List<ImportUploadKey> _uploadKeys;

        /// <summary>
        /// List of keys to any files referenced in the import set
        /// </summary>
        [DataMember(IsRequired=false, EmitDefaultValue=false)]
        public List<ImportUploadKey> UploadKeys
        {
            get { return _uploadKeys; }
            set { _uploadKeys = value; }
        }

        
        private int _status;

        [DataMember]
        public int Status
        {
            get { return _status; }
            set { _status = value; }
        }
        
        private string _errorMessage;

        /// <summary>
        /// Error message if any of the required data cannot be
        /// placed into smartDispo.
        /// </summary>
        [DataMember(IsRequired=false, EmitDefaultValue=false)]
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }
        
        private string _stackTrace;

        /// <summary>
        /// Stack trace of any error that happened trying to import
        /// data
        /// </summary>
        [DataMember(IsRequired=false, EmitDefaultValue=false)]
        public string StackTrace
        {
            get { return _stackTrace; }
            set { _stackTrace = value; }
        }

    }

    [DataContract]
    public class ImportTracker
    {
        public ImportTracker()
        {
        }
        
        /// <summary>
        /// Copy constructor: copies identifier and type fields from another tracker.
        /// </summary>
        public ImportTracker(ImportTracker it)
        {
            _identifier = it._identifier;
            _type = it._type;
        }
        
        private string _identifier;

        [DataMember]
        public string Identifier
        {
            get { return _identifier; }
            set { _identifier = value; }
        }

        private string _type;

        [DataMember]
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }
    }
}
