using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects.Import
{
    /// <summary>
    /// Mapping between a field and a foreign name at import.
    /// </summary>
    public class ImportFieldMapping : NotifyBase
    {
        private string _fieldName;
        /// <summary>
        /// Field name t use thereafter.
        /// </summary>
        [XmlAttribute]
        public string FieldName
        {
            get { return _fieldName; }
            set
            {
                _fieldName = value;
                // The first field name also becomes the foreign name, so a mapping works when the
                // source column has the same name. Later changes to the field name leave a foreign
                // name that is already set unchanged.
                if (string.IsNullOrEmpty(ForeignName))
                    ForeignName = value;
                OnPropertyChanged("FieldName");
            }
        }

        private string _foreignName;
        /// <summary>
        /// Column name in data source.
        /// </summary>
        [XmlAttribute]
        public string ForeignName
        {
            get { return _foreignName; }
            set { _foreignName = value; OnPropertyChanged("ForeignName"); }
        }

        /// <summary>
        /// A mapping flagged here identifies the imported object by its source value, so that value
        /// is not written back as an update.
        /// </summary>
        private bool _doNotUpdate;
        /// <summary>
        /// Identifier column. The value of this column in the data source identifies the object to import.
        /// </summary>
        [XmlAttribute]
        public bool DoNotUpdate
        {
            get { return _doNotUpdate; }
            set { _doNotUpdate = value; OnPropertyChanged("DoNotUpdate"); }
        }
    }

    /// <summary>
    /// Mapping between an attribute and a foreign name at import.
    /// </summary>
    public class ImportAttributeMapping : NotifyBase
    {
        private long _attributeTypeID;
        /// <summary>
        /// ID of attribute type to update.
        /// </summary>
        [XmlAttribute]
        public long AttributeTypeID
        {
            get { return _attributeTypeID; }
            set { _attributeTypeID = value; OnPropertyChanged("AttributeTypeID"); }
        }

        private string _foreignName;
        /// <summary>
        /// Column name in data source.
        /// </summary>
        [XmlAttribute]
        public string ForeignName
        {
            get { return _foreignName; }
            set { _foreignName = value; OnPropertyChanged("ForeignName"); }
        }

        private bool _doNotUpdate;
        /// <summary>
        /// Identifier column. The value of this column in the data source identifies the object to import.
        /// </summary>
        [XmlAttribute]
        public bool DoNotUpdate
        {
            get { return _doNotUpdate; }
            set { _doNotUpdate = value; OnPropertyChanged("DoNotUpdate"); }
        }
    }

    /// <summary>
    /// Mapping between an attribute and a foreign name at sync.
    /// </summary>
    public class SyncAttributeMapping : NotifyBase
    {
        private long _attributeTypeID;
        /// <summary>
        /// ID of attribute type to update.
        /// </summary>
        [XmlAttribute]
        public long AttributeTypeID
        {
            get { return _attributeTypeID; }
            set
            {
                _attributeTypeID = value;
                OnPropertyChanged(nameof(AttributeTypeID));
            }
        }

        private long _foreignAttributeTypeID;
        /// <summary>
        /// foreign attribute type ID to use thereafter.
        /// </summary>
        [XmlAttribute]
        public long ForeignAttributeTypeID
        {
            get { return _foreignAttributeTypeID; }
            set { _foreignAttributeTypeID = value; OnPropertyChanged("ForeignAttributeTypeID"); }
        }

        private bool _doNotUpdate;
        /// <summary>
        /// Identifier column. The value of this column in the data source identifies the object to import.
        /// </summary>
        [XmlAttribute]
        public bool DoNotUpdate
        {
            get { return _doNotUpdate; }
            set { _doNotUpdate = value; OnPropertyChanged("DoNotUpdate"); }
        }
    }

    /// <summary>
    /// Defines how to assign asset trackers with tracker CSI during import.
    /// </summary>
    public class ImportTrackerMapping : NotifyBase
    {
        private string _trackerType;
        /// <summary>
        /// Tracker typ accessed by key (#gps, #ibeacon, #label)
        /// </summary>
        [XmlAttribute]
        public string TrackerType
        {
            get { return _trackerType; }
            set
            {
                _trackerType = value;
                OnPropertyChanged(nameof(TrackerType));
            }
        }

        private string _identifierForeignName;
        /// <summary>
        /// Column containing the tracker id that identifies the tracker
        /// </summary>
        [XmlAttribute]
        public string IdentifierForeignName
        {
            get { return _identifierForeignName; }
            set { _identifierForeignName = value; OnPropertyChanged(nameof(IdentifierForeignName)); }
        }
    }

    /// <summary>
    /// Config for geocode import for existing location objects or addresses.
    /// </summary>
    public class ImportGeocodeConfig : NotifyBase
    {
        private string _queryName;
        /// <summary>
        /// Name of the geocode import query
        /// </summary>
        [XmlAttribute]
        public string QueryName
        {
            get { return _queryName; }
            set { _queryName = value; OnPropertyChanged(nameof(QueryName)); }
        }

        private string _dateName;
        /// <summary>
        /// Name of the timestamp column
        /// </summary>
        [XmlAttribute]
        public string DateName
        {
            get { return _dateName; }
            set { _dateName = value; OnPropertyChanged(nameof(DateName)); }
        }

        /// <summary>
        /// Has no XmlAttribute, so XmlSerializer writes it as a child element, and the element is
        /// left out when the value is null.
        /// </summary>
        private long? _conditionAttributeTypeID;
        /// <summary>
        /// Attribute that has to be set for import.
        /// </summary>
        public long? ConditionAttributeTypeID
        {
            get { return _conditionAttributeTypeID; }
            set { _conditionAttributeTypeID = value; OnPropertyChanged(nameof(ConditionAttributeTypeID)); }
        }

        /// <summary>
        /// Read-only collection property. XmlSerializer fills the existing instance on load instead
        /// of replacing it, so the field must stay initialized.
        /// </summary>
        internal ObservableCollection<ImportAttributeMapping> _AttributeMappings = new ObservableCollection<ImportAttributeMapping>();
        /// <summary>
        /// Mapping of attribute types and external names for attributes
        /// </summary>
        [XmlArrayItem(ElementName = "Attribute")]
        public ObservableCollection<ImportAttributeMapping> AttributeMappings { get { return _AttributeMappings; } }
    }

    /// <summary>
    /// Getting attachments from external source.
    /// </summary>
    public class ImportDocumentConfig : NotifyBase
    {
        public ImportDocumentConfig()
        {
            // Document import stays off until it is switched on explicitly, including when the
            // setting is missing from loaded XML.
            _activateDocumentImport = false;
        }
        private bool _activateDocumentImport;
        /// <summary>
        /// If true, document import will be activated.
        /// </summary>
        [XmlAttribute]
        public bool ActivateDocumentImport
        {
            get { return _activateDocumentImport; }
            set { _activateDocumentImport = value; OnPropertyChanged("ActivateDocumentImport"); }
        }

        private string _query;
        /// <summary>
        /// Query to retrieve document references.
        /// </summary>
        [XmlText]
        public string Query
        {
            get { return _query; }
            set { _query = value; OnPropertyChanged("Query"); }
        }

        private string _ObjectKeyColumn;
        /// <summary>
        /// Column name that contains the object key.
        /// </summary>
        [XmlAttribute]
        public string ObjectKeyColumn
        {
            get { return _ObjectKeyColumn; }
            set { _ObjectKeyColumn = value; OnPropertyChanged("ObjectKeyColumn"); }
        }

        private string _documentKeyColumn;
        /// <summary>
        /// Column name that contains the document reference.
        /// </summary>
        [XmlAttribute]
        public string DocumentKeyColumn
        {
            get { return _documentKeyColumn; }
            set { _documentKeyColumn = value; OnPropertyChanged("DocumentKeyColumn"); }
        }
        private string _documentTypeColumn;
        /// <summary>
        /// Column name that contains the document type.
        /// </summary>
        [XmlAttribute]
        public string DocumentTypeColumn
        {
            get { return _documentTypeColumn; }
            set { _documentTypeColumn = value; OnPropertyChanged("DocumentTypeColumn"); }
        }
        private string _filenameColumn;
        /// <summary>
        /// Column name thtat contains the original document name.
        /// </summary>
        [XmlAttribute]
        public string FilenameColumn
        {
            get { return _filenameColumn; }
            set { _filenameColumn = value; OnPropertyChanged("FilenameColumn"); }
        }

        private string _storageRoot;
        /// <summary>
        /// Storage root. Separate multiple storage roots by semicolon. Each import mandator copies documents and creates cache files in a subdirectory.
        /// </summary>
        [XmlAttribute]
        public string StorageRoot
        {
            get { return _storageRoot; }
            set { _storageRoot = value; OnPropertyChanged("StorageRoot"); }
        }

        /// <summary>
        /// When true, StorageRoot holds a column name and not a path, so the semicolon list of
        /// roots does not apply.
        /// </summary>
        private bool _storageFromColumn;
        /// <summary>
        /// If true, the storage root is taken from the column defined by StorageRoot.
        /// </summary>
        [XmlAttribute]
        public bool StorageFromColumn
        {
            get { return _storageFromColumn; }
            set { _storageFromColumn = value; OnPropertyChanged("StorageFromColumn"); }
        }
    }

    /// <summary>
    /// Getting contacts from external source.
    /// </summary>
    public class ImportContactsConfig : NotifyBase
    {
        // this key identifies contacts managed by the importer; contacts not managed by an import have a different key
        public const string DefaultContactKey = "IMPORT"; 

        private string _locationKeyColumn;
        /// <summary>
        /// Column name that contains the object key.
        /// </summary>
        [XmlAttribute]
        public string LocationKeyColumn
        {
            get { return _locationKeyColumn; }
            set
            {
                _locationKeyColumn = value;
                OnPropertyChanged(nameof(LocationKeyColumn));
                // Every input to Active raises a change for Active too, so bound views update the
                // derived flag. New inputs to Active must do the same.
                OnPropertyChanged(nameof(Active));
            }
        }

        private string _userColumn;
        /// <summary>
        /// Column name that contains the user name (login). This value is searched in user.loginname (if not found user.name is checked)
        /// </summary>
        [XmlAttribute]
        public string UserColumn
        {
            get { return _userColumn; }
            set
            {
                _userColumn = value;
                OnPropertyChanged(nameof(UserColumn));
                OnPropertyChanged(nameof(Active));
            }
        }

        private string _functionColumn;
        /// <summary>
        /// Column name that contains the contact function.
        /// </summary>
        [XmlAttribute]
        public string FunctionColumn
        {
            get { return _functionColumn; }
            set
            {
                _functionColumn = value;
                OnPropertyChanged(nameof(FunctionColumn));
                OnPropertyChanged(nameof(Active));
            }
        }

        private string _contactKey = DefaultContactKey;
        /// <summary>
        /// Value of contact.extKey for contacts managed by an import.
        /// </summary>
        [XmlAttribute]
        public string ContactKey
        {
            get { return _contactKey; }
            set { _contactKey = value; OnPropertyChanged(nameof(ContactKey)); }
        }

        private string _query;
        /// <summary>
        /// Query to retrieve contact values.
        /// </summary>
        [XmlText]
        public string Query
        {
            get { return _query; }
            set
            {
                _query = value;
                OnPropertyChanged(nameof(Query));
                // Query is one of the inputs to Active, so its change is raised along with
                // Query's.
                OnPropertyChanged(nameof(Active));
            }
        }

        /// <summary>
        /// True only when all four settings are filled in. The location key column is checked for
        /// empty only, so whitespace alone counts as set for it.
        /// </summary>
        [XmlIgnore]
        public bool Active { get { return !string.IsNullOrWhiteSpace(_userColumn) && !string.IsNullOrWhiteSpace(_functionColumn) && !string.IsNullOrWhiteSpace(_query) && !String.IsNullOrEmpty(_locationKeyColumn); } }

    }

    /// <summary>
    /// Getting asset costs from external source.
    /// </summary>
    public class ImportAssetCostsConfig : NotifyBase
    {
        private string _methodField;
        /// <summary>
        /// Depreciation method field name
        /// </summary>
        [XmlAttribute]
        public string MethodField
        {
            get { return _methodField; }
            set { _methodField = value; OnPropertyChanged(nameof(MethodField)); }
        }

        /// <summary>
        /// When MethodField is empty the default is used; a null default here leaves nothing to
        /// fall back on.
        /// </summary>
        private int? _methodDefault;
        /// <summary>
        /// Default for depreciation method(in case MethodField is empty)
        /// </summary>
        public int? MethodDefault
        {
            get { return _methodDefault; }
            set { _methodDefault = value; OnPropertyChanged(nameof(MethodDefault)); }
        }

        private string _dateField;
        /// <summary>
        /// Date of balanace field name
        /// </summary>
        [XmlAttribute]
        public string DateField
        {
            get { return _dateField; }
            set { _dateField = value; OnPropertyChanged(nameof(DateField)); }
        }

        private DateTime? _dateDefault;
        /// <summary>
        /// Default for the Date of balance (in case DateField is empty)
        /// </summary>
        public DateTime? DateDefault
        {
            get { return _dateDefault; }
            set { _dateDefault = value; OnPropertyChanged(nameof(DateDefault)); }
        }

        private string _costField;
        /// <summary>
        /// Acquisition costs field name
        /// </summary>
        [XmlAttribute]
        public string CostField
        {
            get { return _costField; }
            set { _costField = value; OnPropertyChanged(nameof(CostField)); }
        }
        private double? _costDefault;
        /// <summary>
        /// Default for acquisition costs (in case CostField is empty)
        /// </summary>
        public double? CostDefault
        {
            get { return _costDefault; }
            set { _costDefault = value; OnPropertyChanged(nameof(CostDefault)); }
        }

    }

    /// <summary>
    /// Define mapping and reference ID for a single ADO query.
    /// </summary>
    public class ImportConfigItem : NotifyBase
    {
        private EntityTypes _entityType;
        /// <summary>
        /// Entity type to import.
        /// </summary>
        [XmlAttribute]
        public EntityTypes EntityType
        {
            get { return _entityType; }
            // FieldNames depends on the entity type, so listeners are told that it changed as
            // well.
            set { _entityType = value; OnPropertyChanged("EntityType"); OnPropertyChanged("FieldNames"); }
        }

        /// <summary>
        /// Indicates if this entity type should be synced in current sync process. In default config editor not used.
        /// </summary>
        private bool _selectedForImport;

        /// <summary>
        /// All three mapping collections are get-only, so XmlSerializer adds items to these
        /// instances on load; they must not be null.
        /// </summary>
        private ObservableCollection<ImportFieldMapping> _fieldMappings = new ObservableCollection<ImportFieldMapping>();
        /// <summary>
        /// Set of import field/name mappings.
        /// </summary>
        [XmlArrayItem(ElementName = "Field")]
        public ObservableCollection<ImportFieldMapping> FieldMappings
        {
            get { return _fieldMappings; }
        }
        private ObservableCollection<ImportAttributeMapping> _attributeMappings = new ObservableCollection<ImportAttributeMapping>();
        /// <summary>
        /// Set of attribute mappings.
        /// </summary>
        [XmlArrayItem(ElementName = "Attribute")]
        public ObservableCollection<ImportAttributeMapping> AttributeMappings
        {
            get { return _attributeMappings; }
        }
        private ObservableCollection<ImportTrackerMapping> _trackerMapping = new ObservableCollection<ImportTrackerMapping>();
        /// <summary>
        /// Set of tracker mappings.
        /// </summary>
        [XmlArrayItem(ElementName = "Tracker")]
        public ObservableCollection<ImportTrackerMapping> TrackerMapping
        {
            get { return _trackerMapping; }
        }

        List<AttributeType> _attributeTypes = null;
        /// Attribute types compatible to entity type, used by import definition editor
        [XmlIgnore]
        public List<AttributeType> AttributeTypes
        {
            get { return _attributeTypes; }
            set { _attributeTypes = value; OnPropertyChanged(nameof(AttributeTypes)); }
        }

        List<AttributeType> _attributeTypesTS = null;
        /// Attribute types for sync source, used by import definition editor
        [XmlIgnore]
        public List<AttributeType> AttributeTypesTS
        {
            get { return _attributeTypesTS; }
            set { _attributeTypesTS = value; OnPropertyChanged(nameof(AttributeTypesTS)); }
        }

        private string _foreignKeyName;
        /// <summary>
        /// Unique column in query, will be used as extKey in the objects.
        /// </summary>
        [XmlAttribute]
        public string ForeignKeyName
        {
            get { return _foreignKeyName; }
            set { _foreignKeyName = value; OnPropertyChanged("ForeignKeyName"); }
        }
        private string _dataSourceName;
        /// <summary>
        /// Custom name to clarity the query results source.
        /// </summary>
        [XmlAttribute]
        public string DataSourceName
        {
            get { return _dataSourceName; }
            set { _dataSourceName = value; OnPropertyChanged("DataSourceName"); }
        }
        /// <summary>
        /// Without XmlAttribute the query is written as a child element, which keeps multi-line
        /// statements readable.
        /// </summary>
        private string _query;
        /// <summary>
        /// Query statement or stored procedure.
        /// </summary>
        public string Query
        {
            get { return _query; }
            set { _query = value; OnPropertyChanged("Query"); }
        }

        private string _locationForeignKey;
        /// <summary>
        /// Unique foreign key that identifies the asset's location.
        /// </summary>
        [XmlAttribute]
        public string LocationForeignKey
        {
            get { return _locationForeignKey; }
            set { _locationForeignKey = value; OnPropertyChanged("LocationForeignKey"); }
        }

        /// <summary>
        /// Sub-configs start as empty instances so that a missing XML element still leaves them
        /// non-null. A null assigned through the setter is kept, and these setters raise no change
        /// notification.
        /// </summary>
        ImportGeocodeConfig _geocode = new ImportGeocodeConfig();
        /// <summary>
        /// Geocode import.
        /// </summary>        
        public ImportGeocodeConfig Geocode
        {
            get { return _geocode; }
            set { _geocode = value; }
        }

        ImportAssetCostsConfig _costs = new ImportAssetCostsConfig();
        public ImportAssetCostsConfig AssetCosts
        {
            get { return _costs ; }
            set { _costs = value; }
        }

        ImportDocumentConfig _documents = new ImportDocumentConfig();
        /// <summary>
        /// Document import definition.
        /// </summary>
        public ImportDocumentConfig Documents
        {
            get { return _documents; }
            set { _documents = value; }
        }

        ImportContactsConfig _contacts = new ImportContactsConfig();
        /// <summary>
        /// Contact import definition.
        /// </summary>
        public ImportContactsConfig Contacts
        {
            get { return _contacts; }
            set { _contacts = value; }
        }

        private bool _doNotUpdateObjects;
        /// <summary>
        /// If true, objects will never update.
        /// </summary>
        [XmlAttribute]
        public bool DoNotUpdateObjects
        {
            get { return _doNotUpdateObjects; }
            set { _doNotUpdateObjects = value; OnPropertyChanged("DoNotUpdateObjects"); }
        }
        private bool _doNotDeleteTracker;
        /// <summary>
        /// If true, tracker will never be deleted during import.
        /// </summary>
        [XmlAttribute]
        public bool DoNotDeleteTracker
        {
            get { return _doNotDeleteTracker; }
            set { _doNotDeleteTracker = value; OnPropertyChanged("DoNotDeleteTracker"); }
        }
        private string _deleteColumn;
        /// <summary>
        /// Column name to identify objects that will be deleted.
        /// </summary>
        [XmlAttribute]
        public string DeleteColumn
        {
            get { return _deleteColumn; }
            set { _deleteColumn = value; OnPropertyChanged("DeleteColumn"); }
        }
        private string _archiveColumn;
        /// <summary>
        /// Column name to identify objects that will be archived.
        /// </summary>
        [XmlAttribute]
        public string ArchiveColumn
        {
            get { return _archiveColumn; }
            set { _archiveColumn = value; OnPropertyChanged("ArchiveColumn"); }
        }
        private bool _updateArchivedObjects;
        /// <summary>
        /// If true, archived objects will also be updated.
        /// </summary>
        [XmlAttribute]
        public bool UpdateArchivedObjects
        {
            get { return _updateArchivedObjects; }
            set { _updateArchivedObjects = value; OnPropertyChanged("UpdateArchivedObjects"); }
        }

        private ImportPaginationMode _paginationMode;
        /// <summary>
        /// Pagination mode for paginated query
        /// </summary>

        [XmlAttribute]

        public ImportPaginationMode PaginationMode { get { return _paginationMode; } set { _paginationMode = value; OnPropertyChanged(nameof(PaginationMode)); } }

        /// <summary>
        /// Items take part in the current sync by default; this flag is never serialized, so it
        /// resets on every load.
        /// </summary>
        public ImportConfigItem()
        {
            _selectedForImport = true;
        }

        [XmlIgnore]
        public bool SelectedForImport
        {
            get { return _selectedForImport; }
            set { _selectedForImport = value; OnPropertyChanged("SelectedForImport"); }
        }

        [XmlIgnore]
        public List<string> FieldNames
        {
            get
            {                
                // A new list on every call, so callers may change it without touching the static
                // column arrays.
                List<string> fieldnames = new List<string>();

                switch (_entityType)
                {
                    case EntityTypes.etAsset:
                        fieldnames.AddRange(Asset.Columns);
                        break;
                    case EntityTypes.etAssetTimestamp:
                        fieldnames.AddRange(AssetTimestamp.Columns);
                        break;
                    case EntityTypes.etAssetType:
                        fieldnames.AddRange(AssetType.Columns);
                        break;
                    case EntityTypes.etAttributeGroup:
                        fieldnames.AddRange(AttributeGroup.Columns);
                        break;
                    case EntityTypes.etAttributeType:
                        fieldnames.AddRange(AttributeType.Columns);
                        break;
                    case EntityTypes.etCategory:
                        fieldnames.AddRange(Category.Columns);
                        break;
                    case EntityTypes.etConfiguration:
                        fieldnames.AddRange(Configuration.Columns);
                        break;
                    case EntityTypes.etDelivery:
                        fieldnames.AddRange(Delivery.Columns);
                        break;
                    case EntityTypes.etDeliveryItem:
                        fieldnames.AddRange(DeliveryItem.Columns);
                        break;
                    case EntityTypes.etForm:
                        fieldnames.AddRange(Form.Columns);
                        break;
                    case EntityTypes.etLocation:
                        fieldnames.AddRange(Location.Columns);
                        break;
                    case EntityTypes.etOrder:
                        fieldnames.AddRange(Order.Columns);
                        break;
                    case EntityTypes.etOrderItem:
                        fieldnames.AddRange(OrderItem.Columns);
                        break;
                    case EntityTypes.etServiceTask:
                        fieldnames.AddRange(ServiceTask.Columns);
                        break;
                    case EntityTypes.etServiceType:
                        fieldnames.AddRange(ServiceType.Columns);
                        break;
                    case EntityTypes.etTracker:
                        fieldnames.AddRange(Tracker.Columns);
                        break;
                    case EntityTypes.etTrackerTimestamp:
                        fieldnames.AddRange(TrackerTimestamp.Columns);
                        break;
                    case EntityTypes.etTrackerType:
                        fieldnames.AddRange(TrackerType.Columns);
                        break;
                    case EntityTypes.etUser:
                        fieldnames.AddRange(User.Columns);
                        // The user's column list gets UserGroupID inserted directly after its
                        // first column. That is the ID column, so once it is removed below,
                        // UserGroupID is the first field offered.
                        fieldnames.Insert(1, "UserGroupID");
                        break;
                    case EntityTypes.etUserGroup:
                        fieldnames.AddRange(UserGroup.Columns);
                        break;
                    case EntityTypes.etAssetAvailability:
                        fieldnames.AddRange(AssetAvailability.Columns);
                        break;
                }

                // Don't offer ID field as import source
                if (fieldnames.Count > 0)
                {
                    fieldnames.RemoveAt(0);

                    // From ImportKey on, the columns can af affected by a synchronaization and should not be set by a data source
                    for (int i = 0; i < fieldnames.Count; i++)
                    {
                        if (fieldnames[i] == "ImportKey")
                        {
                            fieldnames = fieldnames.GetRange(0, i);
                            break;
                        }
                    }

                    // Locations also offer their address columns with an "Address." prefix.
                    // AddressID is left out, and these entries come after the ImportKey cut, so
                    // they are never trimmed by it.
                    if (_entityType == EntityTypes.etLocation)
                        foreach (string col in Address.Columns)
                        {
                            if (col != "AddressID")
                                fieldnames.Add("Address." + col);
                        }
                }

                // An entity type with no case gives an empty list.
                return fieldnames;
            }
        }
    }
}
