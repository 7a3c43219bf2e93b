/*
 * Provides the abstract base for entities that are looked up through Common.DatabaseHelper.
 * Subclasses supply type, id, name, table, columns and primary key through abstract methods. The
 * base adds status, version and created, modified and deleted stamps, plus attribute and document
 * collections that are loaded once on first read. Attribute access goes through a dictionary of
 * AttributeContainer objects keyed by attribute type id, built from the helper's type list for
 * this entity kind and filled from the cached attribute list; the typed getters and setters find a
 * container and read or rewrite its attributes. Reflection helpers read and write properties by
 * name, converting values and moving DateTime values to UTC, and CreateEntity turns an EntityTypes
 * value into a new concrete instance.
 */
using ElneRel.SmartDispo.BusinessObjects.EntityCollection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// Serialized through data contracts, so only DataMember properties travel; derived and lookup
    /// properties carry IgnoreDataMember and XmlIgnore and are left out by both serializers.
    /// </summary>
    [DataContract()]
    public abstract class EntityBase : NotifyBase
    {
        /// <summary>
        /// A clone built on the copy constructor below shares that constructor's attribute list and
        /// document collection references, so both instances see the same Attribute and Document
        /// objects.
        /// </summary>
        public abstract EntityBase Clone();

        #region Internal fields

        /// <summary>
        /// Null means not loaded yet; loadAttributes replaces null with the helper's list or an
        /// empty list, so after a read it is only null again if the setter assigns null.
        /// </summary>
        List<Attribute> _attributes;
        /// <summary>
        /// Same lazy rule as the attribute cache: null until the first read of Documents, then the
        /// helper's collection or an empty one.
        /// </summary>
        ObservableCollection<Document> _documents;
        string _importKey;
        int _status;
        long _version;
        DateTime _createdAt;
        long _createdBy;
        DateTime? _deletedAt;
        long? _deletedBy;
        DateTime _modifiedAt;
        long _modifiedBy;
        /// <summary>
        /// Created in both constructors with this instance as owner, so a copy never shares it with
        /// its source.
        /// </summary>
        protected AttributeCollection _attributeCollection;
        /// <summary>
        /// Containers keyed by attribute type id; null until first built, and afterwards entries
        /// are only added, never removed or rebuilt.
        /// </summary>
        Dictionary<long, AttributeContainer> _attributeContainers;
        AttributeContainerCollection _attributeContainerCollection;

        #endregion Internal fields

        #region abstract members
        /// <summary>
        /// These six getters back the read-only properties below, which call them again on every
        /// access without caching the result.
        /// </summary>
        protected abstract EntityTypes GetEntityType();
        protected abstract long GetEntityID();
        protected abstract string GetName();
        protected abstract string GetTableName();
        protected abstract List<string> GetColumns();
        protected abstract string GetPrimaryKey();
        #endregion

        #region Constructor
        /// <summary>
        /// Starts with both caches null, so the first read of Attributes or Documents loads them;
        /// Version and Status go through their setters, so change notifications fire during
        /// construction.
        /// </summary>
        public EntityBase()
        {
            _attributes = null;
            _documents = null;
            _importKey = "";
            Version = 1;
            Status = (int)StatusValues.svNormal;
            _attributeCollection = new AttributeCollection(this);
            _attributeContainerCollection = new AttributeContainerCollection(this);
        }

        /// <summary>
        /// Copies the fields directly and raises no change notifications. The attribute list and
        /// document collection are assigned by reference and shared with the source, while the
        /// container dictionary is not copied and stays null, so this copy builds its own
        /// containers around the same Attribute objects on first use.
        /// </summary>
        public EntityBase(EntityBase eb)
        {
            _attributes = eb._attributes;
            _documents = eb._documents;
            _importKey = eb._importKey;
            _status = eb._status;
            _version = eb._version;
            _createdAt = eb._createdAt;
            _createdBy = eb._createdBy;
            _deletedAt = eb._deletedAt;
            _deletedBy = eb._deletedBy;
            _modifiedAt = eb._modifiedAt;
            _modifiedBy = eb._modifiedBy;
            _attributeCollection = new AttributeCollection(this);
            _attributeContainerCollection = new AttributeContainerCollection(this);
        }
        #endregion Constructor

        #region Inheritence members

        /// <summary>
        /// Each of these reads calls into the subclass every time; none is serialized.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public EntityTypes InheritEntityType { get { return GetEntityType(); } }
        [XmlIgnore, IgnoreDataMember]
        public long EntityID { get { return GetEntityID(); } }
        [XmlIgnore, IgnoreDataMember]
        public string EntityName { get { return GetName(); } }
        [XmlIgnore, IgnoreDataMember]
        public string TableName { get { return GetTableName(); } }
        [XmlIgnore, IgnoreDataMember]
        public List<string> Columns { get { return GetColumns(); } }
        [XmlIgnore, IgnoreDataMember]
        public string PrimaryKey { get { return GetPrimaryKey(); } }

        #endregion Inheritence members

        #region Public  methods

        /// <summary>
        /// Finds a public property by exact, case-sensitive name and returns its declared type, or
        /// null when no property matches; a nullable property reports the Nullable type itself,
        /// e.g. Nullable&lt;DateTime&gt; for DeletedAt.
        /// </summary>
        public static Type GetFieldType(Type type, string field)
        {
            PropertyInfo piField = type.GetProperty(field);
            if (piField != null) return piField.PropertyType;
            else return null;
        }

        /// <summary>
        /// Same lookup as the static overload, but on the runtime type of this instance, so
        /// properties declared only on the subclass are found too.
        /// </summary>
        public Type GetFieldType(string field)
        {
            PropertyInfo piField = this.GetType().GetProperty(field);
            if (piField != null) return piField.PropertyType;
            else return null;
        }
        /// <summary>
        /// Returns null both for an unknown name and for a property whose value is null, so a null
        /// result does not tell the two apart; value-type results come back boxed.
        /// </summary>
        public object GetFieldValue(string field)
        {
            PropertyInfo piField = this.GetType().GetProperty(field);
            if (piField != null) return piField.GetValue(this);
            else return null;
        }
        /// <summary>
        /// Generiert einen passenden Konverter f?r den ?bergebenen Wert und setzt ihn in dem entsprechenden Feld dieser Instanz
        /// Die WertQuelle kann aus einer Datenbank, aus einer textuellen Quelle (z.B. Textbox-Eingaben) oder von irgendwo anders her kommen
        /// Der entsprechende Konverter konvertiert den ?bergebenen Wert in den f?r das vorhandene Feld geeigneten Wert und setzt diesen in das
        /// ?bergebene Feld ein. Konnte keine Konvertierung durchgef?hrt werden wird eine Exception geworfen
        /// </summary>
        public void SetFieldValue(string field, object value)
        {
            // Branches on whether the value's exact runtime type equals the declared property
            // type; a DateTime given for a DateTime? property does not match and takes the
            // converting branch, which ends with the same UTC handling.
            PropertyInfo piField = this.GetType().GetProperty(field);
            if (piField.PropertyType == value.GetType())
            {
                if (value is DateTime)
                {
                    DateTime dt = (DateTime)value;
                    // A matching Local DateTime is shifted to UTC, as in the converting branch
                    // below. Other kinds keep their ticks and are only relabelled as UTC.
                    DateTime ur = dt.Kind == DateTimeKind.Local ? dt.ToUniversalTime() : new DateTime(dt.Ticks, DateTimeKind.Utc);
                    piField.SetValue(this, ur);
                }
                else
                    piField.SetValue(this, value);
            }
            else
            {
                // Only non-nullable enum properties land here. The value's text is parsed, so both
                // a member name and a number are accepted: an int 2 becomes the text 2 and parses
                // to the member whose value is 2.
                if (piField.PropertyType.IsEnum)
                {
                    object converted = Enum.Parse(piField.PropertyType, value.ToString());
                    piField.SetValue(this, converted);
                }
                else
                {
                    // Behandlung der &quot;normalen&quot; Wertetypen
                    Type fieldType = Nullable.GetUnderlyingType(piField.PropertyType) ?? piField.PropertyType;
                    // Since a Nullable property type was unwrapped above, a long 5 for an int?
                    // property converts to int 5, and reflection stores that boxed int into the
                    // int? property.
                    Type valueType = value.GetType();
                    object converted = null;

                    // A nullable enum property arrives here with fieldType being the enum and is
                    // parsed from text; DBNull skips parsing and yields null. Other values go
                    // through Convert.ChangeType, which parses text with the current culture and
                    // throws when no conversion exists, e.g. text that is not a number for a
                    // numeric property.
                    if (fieldType.IsEnum && valueType != typeof(DBNull))
                        converted = Enum.Parse(fieldType, value.ToString());
                    else
                        converted = (value == null || valueType == typeof(DBNull)) ? null : Convert.ChangeType(value, fieldType);

                    // In this branch an Utc value is stored unchanged; only Local and Unspecified
                    // values are altered before the store.
                    if (converted is DateTime)
                    {
                        DateTime dt = (DateTime)converted;
                        if (dt.Kind == DateTimeKind.Local)
                            dt = dt.ToUniversalTime();
                        else
                        {
                            if (dt.Kind == DateTimeKind.Unspecified)
                                dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                        }
                        piField.SetValue(this, dt);
                    }
                    else
                        piField.SetValue(this, converted);
                }
            }
        }

        #endregion Public methods

        #region Common properties

        /// <summary>
        /// The getter never returns null: a null cache, including one assigned through the setter,
        /// is reloaded on the next read, and serializing this member reads the getter and so
        /// triggers the load too. Assigning a new list leaves containers already built untouched;
        /// only containers built afterwards are filled from it.
        /// </summary>
        [DataMember]
        public List<Attribute> Attributes
        {
            get
            {
                loadAttributes();
                return _attributes;
            }
            set
            {
                _attributes = value;
                OnPropertyChanged("Attributes");
            }
        }

        /// <summary>
        /// Searches the cached list by AttributeID without loading it, so it returns false until
        /// Attributes has been read or set.
        /// </summary>
        public bool HasAttribute(long id)
        {
            if (_attributes != null)
            {
                foreach (Attribute a in _attributes)
                {
                    if (a.AttributeID == id)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Both constructors create this collection; the null check covers instances made by a data
        /// contract deserializer, which does not run constructors.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public AttributeContainerCollection AttributeContainers
        {
            get
            {
                if (_attributeContainerCollection == null)
                    _attributeContainerCollection = new AttributeContainerCollection(this);
                return _attributeContainerCollection;
            }
        }

        /// <summary>
        /// Same lazy pattern as Attributes: the getter loads once, and a null assigned through the
        /// setter is reloaded on the next read.
        /// </summary>
        [DataMember]
        public ObservableCollection<Document> Documents
        {
            get
            {
                loadDocuments();
                return _documents;
            }
            set
            {
                _documents = value;
                OnPropertyChanged("Documents");
            }
        }

        /// <summary>
        /// Like HasAttribute, this checks only the cached collection and returns false before
        /// Documents has been read or set.
        /// </summary>
        public bool HasDocument(long id)
        {
            if (_documents != null)
            {
                foreach (Document a in _documents)
                {
                    if (a.DocumentID == id)
                        return true;
                }
            }
            return false;
        }

        [DataMember]
        public string ImportKey
        {
            get { return _importKey; }
            set { _importKey = value; OnPropertyChanged("ImportKey"); }
        }

        /// <summary>
        /// Also notifies StatusEnum, IsReadonly, IsLocked and IsArchived, because all four are
        /// computed from _status and would otherwise show stale values in bindings.
        /// </summary>
        [DataMember]
        public int Status
        {
            get { return _status; }
            set
            {
                _status = value;
                OnPropertyChanged("Status");
                OnPropertyChanged("StatusEnum");
                OnPropertyChanged("IsReadonly");
                OnPropertyChanged("IsLocked");
                OnPropertyChanged("IsArchived");
            }
        }

        /// <summary>
        /// The cast is unchecked, so an int that matches no StatusValues member is kept as it is
        /// and compares unequal to every state tested below.
        /// </summary>
        [IgnoreDataMember, XmlIgnore]
        public StatusValues StatusEnum
        {
            get { return (StatusValues)_status; }
            set { Status = (int)value; }
        }

        [IgnoreDataMember, XmlIgnore]
        public bool IsReadonly
        {
            get { return StatusEnum == StatusValues.svReadOnly; }
        }

        [IgnoreDataMember, XmlIgnore]
        public bool IsLocked
        {
            get { return StatusEnum == StatusValues.svLocked; }
        }

        [IgnoreDataMember, XmlIgnore]
        public bool IsArchived
        {
            get { return StatusEnum == StatusValues.svArchive; }
        }

        [DataMember]
        public long Version
        {
            get { return _version; }
            set { _version = value; OnPropertyChanged("Version"); }
        }

        /// <summary>
        /// Stored as given with no kind check; CreatedAtLocal is derived from it, so its
        /// notification is raised here too.
        /// </summary>
        [DataMember]
        public DateTime CreatedAt
        {
            get { return _createdAt; }
            set { _createdAt = value; OnPropertyChanged("CreatedAt"); OnPropertyChanged("CreatedAtLocal"); }
        }

        /// <summary>
        /// ToLocalTime leaves a Local value alone and treats Utc and Unspecified values as UTC; the
        /// setter converts back with ToUniversalTime, which takes an Unspecified input as local
        /// time.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public DateTime CreatedAtLocal
        {
            get { return _createdAt.ToLocalTime(); }
            set { CreatedAt = value.ToUniversalTime(); }
        }

        [DataMember]
        public long CreatedBy
        {
            get { return _createdBy; }
            set { _createdBy = value; OnPropertyChanged("CreatedBy"); }
        }

        /// <summary>
        /// EmitDefaultValue false leaves the member out when it is null, and IsRequired false lets
        /// it be absent on read, which keeps the field null.
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public System.Nullable<DateTime> DeletedAt
        {
            get { return _deletedAt; }
            set { _deletedAt = value; OnPropertyChanged("DeletedAt"); OnPropertyChanged("DeletedAtLocal"); }
        }

        /// <summary>
        /// Null maps to null in both directions; a present value is converted like CreatedAtLocal.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public System.Nullable<DateTime> DeletedAtLocal
        {
            get
            {
                return _deletedAt.HasValue ? _deletedAt.Value.ToLocalTime() : (DateTime?)null;
            }
            set
            {
                if (value != null && value.HasValue)
                    DeletedAt = value.Value.ToUniversalTime();
                else
                    DeletedAt = null;
            }
        }

        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public System.Nullable<long> DeletedBy
        {
            get { return _deletedBy; }
            set { _deletedBy = value; OnPropertyChanged("DeletedBy"); }
        }

        [DataMember]
        public DateTime ModifiedAt
        {
            get { return _modifiedAt; }
            set { _modifiedAt = value; OnPropertyChanged("ModifiedAt"); OnPropertyChanged("ModifiedAtLocal"); }
        }

        /// <summary>
        /// Same conversion pair as CreatedAtLocal, applied to ModifiedAt.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public DateTime ModifiedAtLocal
        {
            get { return _modifiedAt.ToLocalTime(); }
            set { ModifiedAt = value.ToUniversalTime(); }
        }

        [DataMember]
        public long ModifiedBy
        {
            get { return _modifiedBy; }
            set { _modifiedBy = value; OnPropertyChanged("ModifiedBy"); }
        }

        /// <summary>
        /// Asks the helper on every read with no caching, so repeated reads repeat the lookup; null
        /// when no helper is set. DeletedByUser also returns null while DeletedBy has no value.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public User CreatedByUser
        {
            get { if (Common.DatabaseHelper != null) return Common.DatabaseHelper.GetUser(_createdBy); else return null; }
        }

        [XmlIgnore, IgnoreDataMember]
        public User DeletedByUser
        {
            get { if (_deletedBy.HasValue && (Common.DatabaseHelper != null)) return Common.DatabaseHelper.GetUser(_deletedBy.Value); else return null; }
        }

        [XmlIgnore, IgnoreDataMember]
        public User ModifiedByUser
        {
            get { if (Common.DatabaseHelper != null) return Common.DatabaseHelper.GetUser(_modifiedBy); else return null; }
        }
        #endregion Common properties

        #region Logic helper functions
        /// <summary>
        /// Loads at most once per null cache: when no helper is set or it returns null, an empty
        /// list is cached, so a helper set later is not asked again for this instance unless the
        /// cache is reset to null through the setter.
        /// </summary>
        void loadAttributes()
        {
            if (_attributes == null)
            {
                if (Common.DatabaseHelper != null)
                    _attributes = Common.DatabaseHelper.GetAttributes(EntityID, (int)InheritEntityType);
                if (_attributes == null)
                    _attributes = new List<Attribute>();
            }
        }

        /// <summary>
        /// Same once-only rule as loadAttributes, with an empty ObservableCollection as the
        /// fallback.
        /// </summary>
        void loadDocuments()
        {
            if (_documents == null)
            {
                if (Common.DatabaseHelper != null)
                    _documents = Common.DatabaseHelper.GetDocuments(EntityID, (int)InheritEntityType);
                if (_documents == null)
                    _documents = new ObservableCollection<Document>();
            }
        }

        /// <summary>
        /// Returns true on the first container of an anonymous type that holds a value.
        /// GetAttributeContainers builds only when the dictionary is null, so attribute types the
        /// helper reports after the first build are not scanned here.
        /// </summary>
        public bool HasAnonymAttributeValues()
        {
            // Make sure Attributes are loaded from the database
            loadAttributes();
            foreach (AttributeContainer anonc in GetAttributeContainers().Values)
            {
                if (anonc.AttributeType.IsAnonym && anonc.HasValue)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Empties every container of an anonymous type; for a non-list type it then adds one blank
        /// attribute carrying the type id and entity type, the same placeholder a fresh build puts
        /// into an empty container. Unlike the build, CollectionUpdates is not switched off while
        /// these changes are made.
        /// </summary>
        public void ClearAnonymAttributeValues()
        {
            // Make sure Attributes are loaded from the database
            loadAttributes();
            foreach (AttributeContainer anonc in GetAttributeContainers().Values)
            {
                if (anonc.AttributeType.IsAnonym)
                {
                    anonc.Attributes.Clear();
                    if (!anonc.AttributeType.IsListType)
                    {
                        Attribute a = new Attribute();
                        a.AttributeTypeID = anonc.AttributeType.AttributeTypeID;
                        a.EntityType = InheritEntityType;
                        anonc.Attributes.Add(a);
                    }
                }
            }
        }

        /// <summary>
        /// attrType must not be null; this and the other AttributeType overloads only pass on its
        /// AttributeTypeID.
        /// </summary>
        public Attribute GetAttribute(AttributeType attrType)
        {
            return GetAttribute(attrType.AttributeTypeID);
        }

        /// <summary>
        /// Returns the container's SingleAttribute, or null when this entity kind has no attribute
        /// type with that id.
        /// </summary>
        public Attribute GetAttribute(long attrTypeID)
        {
            loadAttributes();
            AttributeContainer ac = GetAttributeContainer(attrTypeID);
            if (ac != null)
                return ac.SingleAttribute;
            return null;
        }

        public List<Attribute> GetAttributes(AttributeType attrType)
        {
            return GetAttributes(attrType.AttributeTypeID);
        }

        /// <summary>
        /// Returns a new list holding the container's Attribute objects, so adding to or removing
        /// from the result leaves the container as it is, while edits to the items reach it; null
        /// for an unknown type id.
        /// </summary>
        public List<Attribute> GetAttributes(long attrTypeID)
        {
            loadAttributes();
            AttributeContainer ac = GetAttributeContainer(attrTypeID);
            if (ac != null)
                return ac.Attributes.ToList();
            return null;
        }

        /// <summary>
        /// Filters the cached list by type id, bypassing both the lazy load and the containers:
        /// null while nothing is cached, otherwise a new list that may be empty.
        /// </summary>
        public List<Attribute> GetAttributesLow(long attrTypeID)
        {
            if (_attributes != null)
            {
                List<Attribute> result = new List<Attribute>();
                foreach (Attribute a in _attributes)
                {
                    if (a.AttributeTypeID == attrTypeID)
                        result.Add(a);
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Returns the first cached attribute of that type without loading; null when nothing is
        /// cached or nothing matches.
        /// </summary>
        public Attribute GetAttributeLow(long attrTypeID)
        {
            if (_attributes != null)
            {
                foreach (Attribute a in _attributes)
                {
                    if (a.AttributeTypeID == attrTypeID)
                        return a;
                }
            }
            return null;
        }

        public double? GetAttributeDoubleValue(AttributeType attrType)
        {
            return GetAttributeDoubleValue(attrType.AttributeTypeID);
        }

        /// <summary>
        /// Null both for an unknown type id and for an attribute that holds no double value.
        /// </summary>
        public double? GetAttributeDoubleValue(long attrTypeID)
        {
            Attribute attr = GetAttribute(attrTypeID);
            if (attr != null)
                return attr.DoubleAttribute;
            return null;
        }

        public List<double> GetAttributeDoubleValues(AttributeType attrType)
        {
            return GetAttributeDoubleValues(attrType.AttributeTypeID);
        }

        /// <summary>
        /// An unknown type id gives an empty list rather than null, and attributes without a value
        /// are skipped: doubles 1.5, none and 2.0 give the list 1.5, 2.0, so positions need not
        /// match those from GetAttributes.
        /// </summary>
        public List<double> GetAttributeDoubleValues(long attrTypeID)
        {
            List<Attribute> attr = GetAttributes(attrTypeID);
            if (attr != null)
            {
                List<double> result = new List<double>();
                foreach (Attribute a in attr)
                {
                    if (a.DoubleAttribute.HasValue)
                        result.Add(a.DoubleAttribute.Value);
                }
                return result;
            }
            return new List<double>();
        }

        public string GetAttributeStringValue(AttributeType attrType)
        {
            return GetAttributeStringValue(attrType.AttributeTypeID);
        }

        public string GetAttributeStringValue(long attrTypeID)
        {
            Attribute attr = GetAttribute(attrTypeID);
            if (attr != null)
                return attr.TextAttribute;
            return null;
        }

        public List<string> GetAttributeStringValues(AttributeType attrType)
        {
            return GetAttributeStringValues(attrType.AttributeTypeID);
        }

        /// <summary>
        /// Null texts are skipped and every other text is kept in container order; an unknown type
        /// id yields an empty list.
        /// </summary>
        public List<string> GetAttributeStringValues(long attrTypeID)
        {
            List<Attribute> attr = GetAttributes(attrTypeID);
            if (attr != null)
            {
                List<string> result = new List<string>();
                foreach (Attribute a in attr)
                {
                    if (a.TextAttribute != null)
                        result.Add(a.TextAttribute);
                }
                return result;
            }
            return new List<string>();
        }

        public DateTime? GetAttributeDateTimeValue(AttributeType attrType)
        {
            return GetAttributeDateTimeValue(attrType.AttributeTypeID);
        }

        public DateTime? GetAttributeDateTimeValue(long attrTypeID)
        {
            Attribute attr = GetAttribute(attrTypeID);
            if (attr != null)
                return attr.DateTimeAttribute;
            return null;
        }

        public List<DateTime> GetAttributeDateTimeValues(AttributeType attrType)
        {
            return GetAttributeDateTimeValues(attrType.AttributeTypeID);
        }

        /// <summary>
        /// Same shape as the double version: attributes without a DateTime are skipped, and an
        /// unknown type id gives an empty list.
        /// </summary>
        public List<DateTime> GetAttributeDateTimeValues(long attrTypeID)
        {
            List<Attribute> attr = GetAttributes(attrTypeID);
            if (attr != null)
            {
                List<DateTime> result = new List<DateTime>();
                foreach (Attribute a in attr)
                {
                    if (a.DateTimeAttribute.HasValue)
                        result.Add(a.DateTimeAttribute.Value);
                }
                return result;
            }
            return new List<DateTime>();
        }

        public int? GetAttributeIntValue(AttributeType attrType)
        {
            return GetAttributeIntValue(attrType.AttributeTypeID);
        }

        public int? GetAttributeIntValue(long attrTypeID)
        {
            Attribute attr = GetAttribute(attrTypeID);
            if (attr != null)
                return attr.IntAttribute;
            return null;
        }

        public List<int> GetAttributeIntValues(AttributeType attrType)
        {
            return GetAttributeIntValues(attrType.AttributeTypeID);
        }

        /// <summary>
        /// Same shape again for int values, with the same empty-list result for an unknown type id.
        /// </summary>
        public List<int> GetAttributeIntValues(long attrTypeID)
        {
            List<Attribute> attr = GetAttributes(attrTypeID);
            if (attr != null)
            {
                List<int> result = new List<int>();
                foreach (Attribute a in attr)
                {
                    if (a.IntAttribute.HasValue)
                        result.Add(a.IntAttribute.Value);
                }
                return result;
            }
            return new List<int>();
        }

        public EntityReference GetAttributeEntityValue(AttributeType attrType)
        {
            return GetAttributeEntityValue(attrType.AttributeTypeID);
        }

        /// <summary>
        /// Needs both the entity id and the entity type; an attribute holding only one of them
        /// yields null, the same result as an unknown type id.
        /// </summary>
        public EntityReference GetAttributeEntityValue(long attrTypeID)
        {
            Attribute attr = GetAttribute(attrTypeID);
            if ((attr != null) && (attr.EntityIDAttribute.HasValue && attr.EntityTypeAttribute.HasValue))
            {
                return new EntityReference(attr.EntityTypeAttribute.Value, attr.EntityIDAttribute.Value);
            }
            return null;
        }

        public List<EntityReference> GetAttributeEntityValues(AttributeType attrType)
        {
            return GetAttributeEntityValues(attrType.AttributeTypeID);
        }

        /// <summary>
        /// Builds one EntityReference for each attribute that has both parts and skips incomplete
        /// ones, so the result can be shorter than the container.
        /// </summary>
        public List<EntityReference> GetAttributeEntityValues(long attrTypeID)
        {
            List<Attribute> attr = GetAttributes(attrTypeID);
            if (attr != null)
            {
                List<EntityReference> result = new List<EntityReference>();
                foreach (Attribute a in attr)
                {
                    if (a.EntityIDAttribute.HasValue && a.EntityTypeAttribute.HasValue)
                        result.Add(new EntityReference(a.EntityTypeAttribute.Value, a.EntityIDAttribute.Value));
                }
                return result;
            }
            return new List<EntityReference>();
        }



        public void RemoveAttribute(AttributeType attrType)
        {
            RemoveAttribute(attrType.AttributeTypeID);
        }

        /// <summary>
        /// Empties the container completely, including the blank placeholder a non-list type starts
        /// with; an unknown type id does nothing.
        /// </summary>
        public void RemoveAttribute(long attrTypeID)
        {
            loadAttributes();
            AttributeContainer ac = GetAttributeContainer(attrTypeID);
            if (ac != null)
                ac.Attributes.Clear();
        }

        public void SetAttributeValue(AttributeType attrType, double value)
        {
            SetAttributeValue(attrType.AttributeTypeID, value);
        }

        /// <summary>
        /// Does nothing for an unknown type id. Otherwise it updates SingleAttribute in place or,
        /// when that is null, hands a new attribute to AddAttribute; either way ModifiedAt gets the
        /// current UTC time. The string, DateTime, int and EntityReference overloads follow the
        /// same pattern.
        /// </summary>
        public void SetAttributeValue(long attrTypeID, double value)
        {
            AttributeContainer ac = GetAttributeContainer(attrTypeID);
            if (ac != null)
            {
                if (ac.SingleAttribute == null)
                    ac.AddAttribute(new Attribute() { DoubleAttribute = value, ModifiedAt = DateTime.UtcNow });
                else
                {
                    ac.SingleAttribute.DoubleAttribute = value;
                    ac.SingleAttribute.ModifiedAt = DateTime.UtcNow;
                }
            }
        }

        public void SetAttributeValues(AttributeType attrType, List<double> values)
        {
            SetAttributeValues(attrType.AttributeTypeID, values);
        }

        /// <summary>
        /// Aligns the container with the list in order: the first loop overwrites overlapping
        /// positions, the second passes each extra value to AddAttribute, and the third removes
        /// trailing entries. With 4 attributes and 2 values it overwrites 0 and 1, adds nothing,
        /// then removes index 3 and then 2; with 2 attributes and 5 values it overwrites 0 and 1
        /// and adds values 2 to 4.
        /// </summary>
        public void SetAttributeValues(long attrTypeID, List<double> values)
        {
            AttributeContainer ac = GetAttributeContainer(attrTypeID);
            if (ac != null)
            {
                for (int i = 0; (i < ac.Attributes.Count) && (i < values.Count); i++)
                {
                    ac.Attributes[i].DoubleAttribute = values[i];
                    ac.Attributes[i].ModifiedAt = DateTime.UtcNow;
                }
                // Starts at the count taken before any adds and stops at values.Count, so it runs
                // once per extra value whatever AddAttribute does to Attributes.
                for (int i = ac.Attributes.Count; i < values.Count; i++)
                {
                    Attribute a = new Attribute();
                    a.DoubleAttribute = values[i];
                    a.ModifiedAt = DateTime.UtcNow;
                    ac.AddAttribute(a);
                }
                // Counts down from the last index, so each removal leaves the lower indices that
                // are still to be visited in place; an empty values list removes every attribute.
                for (int i = ac.Attributes.Count - 1; i >= values.Count; i--)
                    ac.Attributes.Remove(ac.Attributes[i]);
            }
        }

        public void SetAttributeValue(AttributeType attrType, string value)
        {
            SetAttributeValue(attrType.AttributeTypeID, value);
        }

        public void SetAttributeValue(long attrTypeID, string value)
        {
            AttributeContainer ac = GetAttributeContainer(attrTypeID);
            if (ac != null)
            {
                if (ac.SingleAttribute == null)
                    ac.AddAttribute(new Attribute() { TextAttribute = value, ModifiedAt = DateTime.UtcNow });
                else
                {
                    ac.SingleAttribute.TextAttribute = value;
                    ac.SingleAttribute.ModifiedAt = DateTime.UtcNow;
                }
            }
        }

        public void SetAttributeValues(AttributeType attrType, List<string> values)
        {
            SetAttributeValues(attrType.AttributeTypeID, values);
        }

        /// <summary>
        /// Same three-step alignment as the double overload, applied to TextAttribute.
        /// </summary>
        public void SetAttributeValues(long attrTypeID, List<string> values)
        {
            AttributeContainer ac = GetAttributeContainer(attrTypeID);
            if (ac != null)
            {
                for (int i = 0; (i < ac.Attributes.Count) && (i < values.Count); i++)
                {
                    ac.Attributes[i].TextAttribute = values[i];
                    ac.Attributes[i].ModifiedAt = DateTime.UtcNow;
                }
                for (int i = ac.Attributes.Count; i < values.Count; i++)
                {
                    Attribute a = new Attribute();
                    a.TextAttribute = values[i];
                    a.ModifiedAt = DateTime.UtcNow;
                    ac.AddAttribute(a);
                }
                for (int i = ac.Attributes.Count - 1; i >= values.Count; i--)
                    ac.Attributes.Remove(ac.Attributes[i]);
            }
        }

        public void SetAttributeValue(AttributeType attrType, DateTime value)
        {
            SetAttributeValue(attrType.AttributeTypeID, value);
        }

        /// <summary>
        /// The DateTime is stored with its kind as given; unlike SetFieldValue, nothing here
        /// converts it to UTC.
        /// </summary>
        public void SetAttributeValue(long attrTypeID, DateTime value)
        {
            AttributeContainer ac = GetAttributeContainer(attrTypeID);
            if (ac != null)
            {
                if (ac.SingleAttribute == null)
                    ac.AddAttribute(new Attribute() { DateTimeAttribute = value, ModifiedAt = DateTime.UtcNow });
                else
                {
                    ac.SingleAttribute.DateTimeAttribute = value;
                    ac.SingleAttribute.ModifiedAt = DateTime.UtcNow;
                }
            }
        }

        public void SetAttributeValues(AttributeType attrType, List<DateTime> values)
        {
            SetAttributeValues(attrType.AttributeTypeID, values);
        }

        /// <summary>
        /// Same alignment as the double overload; each stored DateTime keeps its kind unchanged.
        /// </summary>
        public void SetAttributeValues(long attrTypeID, List<DateTime> values)
        {
            AttributeContainer ac = GetAttributeContainer(attrTypeID);
            if (ac != null)
            {
                for (int i = 0; (i < ac.Attributes.Count) && (i < values.Count); i++)
                {
                    ac.Attributes[i].DateTimeAttribute = values[i];
                    ac.Attributes[i].ModifiedAt = DateTime.UtcNow;
                }
                for (int i = ac.Attributes.Count; i < values.Count; i++)
                {
                    Attribute a = new Attribute();
                    a.DateTimeAttribute = values[i];
                    a.ModifiedAt = DateTime.UtcNow;
                    ac.AddAttribute(a);
                }
                for (int i = ac.Attributes.Count - 1; i >= values.Count; i--)
                    ac.Attributes.Remove(ac.Attributes[i]);
            }
        }

        public void SetAttributeValue(AttributeType attrType, int value)
        {
            SetAttributeValue(attrType.AttributeTypeID, value);
        }

        public void SetAttributeValue(long attrTypeID, int value)
        {
            AttributeContainer ac = GetAttributeContainer(attrTypeID);
            if (ac != null)
            {
                if (ac.SingleAttribute == null)
                    ac.AddAttribute(new Attribute() { IntAttribute = value, ModifiedAt = DateTime.UtcNow });
                else
                {
                    ac.SingleAttribute.IntAttribute = value;
                    ac.SingleAttribute.ModifiedAt = DateTime.UtcNow;
                }
            }
        }

        public void SetAttributeValues(AttributeType attrType, List<int> values)
        {
            SetAttributeValues(attrType.AttributeTypeID, values);
        }

        /// <summary>
        /// Same alignment as the double overload, applied to IntAttribute.
        /// </summary>
        public void SetAttributeValues(long attrTypeID, List<int> values)
        {
            AttributeContainer ac = GetAttributeContainer(attrTypeID);
            if (ac != null)
            {
                for (int i = 0; (i < ac.Attributes.Count) && (i < values.Count); i++)
                {
                    ac.Attributes[i].IntAttribute = values[i];
                    ac.Attributes[i].ModifiedAt = DateTime.UtcNow;
                }
                for (int i = ac.Attributes.Count; i < values.Count; i++)
                {
                    Attribute a = new Attribute();
                    a.IntAttribute = values[i];
                    a.ModifiedAt = DateTime.UtcNow;
                    ac.AddAttribute(a);
                }
                for (int i = ac.Attributes.Count - 1; i >= values.Count; i--)
                    ac.Attributes.Remove(ac.Attributes[i]);
            }
        }

        public void SetAttributeValue(AttributeType attrType, EntityReference value)
        {
            SetAttributeValue(attrType.AttributeTypeID, value);
        }

        /// <summary>
        /// Stores the reference whole through EntityRefAttribute, while the getters above rebuild
        /// references from EntityIDAttribute and EntityTypeAttribute.
        /// </summary>
        public void SetAttributeValue(long attrTypeID, EntityReference value)
        {
            AttributeContainer ac = GetAttributeContainer(attrTypeID);
            if (ac != null)
            {
                if (ac.SingleAttribute == null)
                    ac.AddAttribute(new Attribute() { EntityRefAttribute = value, ModifiedAt = DateTime.UtcNow });
                else
                {
                    ac.SingleAttribute.EntityRefAttribute = value;
                    ac.SingleAttribute.ModifiedAt = DateTime.UtcNow;
                }
            }
        }

        public void SetAttributeValues(AttributeType attrType, List<EntityReference> values)
        {
            SetAttributeValues(attrType.AttributeTypeID, values);
        }

        /// <summary>
        /// Same alignment as the double overload, writing each reference through
        /// EntityRefAttribute.
        /// </summary>
        public void SetAttributeValues(long attrTypeID, List<EntityReference> values)
        {
            AttributeContainer ac = GetAttributeContainer(attrTypeID);
            if (ac != null)
            {
                for (int i = 0; (i < ac.Attributes.Count) && (i < values.Count); i++)
                {
                    ac.Attributes[i].EntityRefAttribute = values[i];
                    ac.Attributes[i].ModifiedAt = DateTime.UtcNow;
                }
                for (int i = ac.Attributes.Count; i < values.Count; i++)
                {
                    Attribute a = new Attribute();
                    a.EntityRefAttribute = values[i];
                    a.ModifiedAt = DateTime.UtcNow;
                    ac.AddAttribute(a);
                }
                for (int i = ac.Attributes.Count - 1; i >= values.Count; i--)
                    ac.Attributes.Remove(ac.Attributes[i]);
            }
        }

        /// <summary>
        /// Builds a container for each attribute type the database helper reports for this entity
        /// kind that has none yet; containers already built, and possibly handed out, are kept. It
        /// reads Attributes, which triggers the lazy load. Without a database helper the dictionary
        /// stays empty, so every lookup returns null.
        /// </summary>
        private void GenerateAttributeContainer()
        {
            if (_attributeContainers == null)
                _attributeContainers = new Dictionary<long, AttributeContainer>();
            if (Common.DatabaseHelper != null)
            {
                // The helper's list for this entity kind decides which containers exist; a cached
                // attribute whose type is not in that list lands in no container.
                List<AttributeType> atl = Common.DatabaseHelper.GetEntityAttributeTypes(InheritEntityType);
                foreach (AttributeType at in atl)
                {
                    if (_attributeContainers.ContainsKey(at.AttributeTypeID))
                        continue;
                    AttributeContainer ac = new AttributeContainer(this, at);
                    // CollectionUpdates stays false while the container is filled from the cached
                    // list and the placeholder, and is set back to true before the container is
                    // stored.
                    ac.CollectionUpdates = false;
                    foreach (Attribute a in Attributes)
                    {
                        if (a.AttributeTypeID == at.AttributeTypeID)
                            ac.Attributes.Add(a);
                    }
                    // A non-list type whose container got no attribute receives one blank
                    // attribute carrying the type id and entity type, so it is never empty right
                    // after a build; a list type may stay empty.
                    if (ac.Attributes.Count == 0)
                    {
                        if (!at.IsListType)
                        {
                            Attribute a = new Attribute();
                            a.AttributeTypeID = at.AttributeTypeID;
                            a.EntityType = InheritEntityType;
                            ac.Attributes.Add(a);
                        }
                    }
                    ac.CollectionUpdates = true;
                    // A duplicate type id from the helper keeps the first container.
                    _attributeContainers[at.AttributeTypeID] = ac;
                }
            }
        }

        /// <summary>
        /// Builds only when the dictionary is null and returns the live dictionary itself, so
        /// callers see later additions and can change it directly.
        /// </summary>
        public Dictionary<long, AttributeContainer> GetAttributeContainers()
        {
            if (_attributeContainers == null)
                GenerateAttributeContainer();
            return _attributeContainers;
        }

        public AttributeContainer GetAttributeContainer(long attributeTypeID)
        {
            // An unknown id adds containers for the types added since the last build; an id
            // that is still unknown yields null.
            if ((_attributeContainers == null) || (!_attributeContainers.ContainsKey(attributeTypeID)))
                GenerateAttributeContainer();
            if (_attributeContainers.ContainsKey(attributeTypeID))
                return _attributeContainers[attributeTypeID];
            return null;
        }

        /// <summary>
        /// Like GetAttributeContainers, this builds only when nothing is built yet, so the count
        /// covers the types known at the first build plus any added by later lookups of unknown
        /// ids.
        /// </summary>
        internal int GetAttributeContainerCount()
        {
            if (_attributeContainers == null)
                GenerateAttributeContainer();
            return _attributeContainers.Count;
        }

        /// <summary>
        /// Maps each listed EntityTypes value to a new instance made by its parameterless
        /// constructor; any value without a case returns null.
        /// </summary>
        public static EntityBase CreateEntity(EntityTypes t)
        {
            EntityBase result = null;

            switch (t)
            {
                case EntityTypes.etAsset:
                    result = new Asset();
                    break;

                case EntityTypes.etAssetType:
                    result = new AssetType();
                    break;

                case EntityTypes.etAssetTimestamp:
                    result = new AssetTimestamp();
                    break;

                case EntityTypes.etAttributeGroup:
                    result = new AttributeGroup();
                    break;

                case EntityTypes.etAttributeType:
                    result = new AttributeType();
                    break;

                case EntityTypes.etCategory:
                    result = new Category();
                    break;

                case EntityTypes.etConfiguration:
                    result = new Configuration();
                    break;

                case EntityTypes.etDelivery:
                    result = new Delivery();
                    break;

                case EntityTypes.etDeliveryItem:
                    result = new DeliveryItem();
                    break;

                case EntityTypes.etFileReference:
                    result = new FileReference();
                    break;

                case EntityTypes.etForm:
                    result = new Form();
                    break;

                case EntityTypes.etLocation:
                    result = new Location();
                    break;

                case EntityTypes.etOrder:
                    result = new Order();
                    break;

                case EntityTypes.etOrderItem:
                    result = new OrderItem();
                    break;

                case EntityTypes.etServiceTask:
                    result = new ServiceTask();
                    break;

                case EntityTypes.etServiceType:
                    result = new ServiceType();
                    break;

                case EntityTypes.etTracker:
                    result = new Tracker();
                    break;

                case EntityTypes.etTrackerTimestamp:
                    result = new TrackerTimestamp();
                    break;

                case EntityTypes.etTrackerType:
                    result = new TrackerType();
                    break;

                case EntityTypes.etUser:
                    result = new User();
                    break;

                case EntityTypes.etUserGroup:
                    result = new UserGroup();
                    break;

                case EntityTypes.etAssetAvailability:
                    result = new AssetAvailability();
                    break;

                case EntityTypes.etOrganizationalUnit:
                    result = new OrganizationalUnit();
                    break;

                case EntityTypes.etEmployee:
                    result = new Employee();
                    break;

                case EntityTypes.etEmployeeTimestamp:
                    result = new EmployeeTimestamp();
                    break;

                case EntityTypes.etEmployeeAbsenceTimespan:
                    result = new EmployeeAbsenceTimespan();
                    break;

                case EntityTypes.etEmployeeLocationTimespan:
                    result = new EmployeeLocationTimespan();
                    break;

                case EntityTypes.etEnumerations:
                    result = new Enumerations();
                    break;

                case EntityTypes.etWorkTimeShift:
                    result = new WorkTimeShift();
                    break;

                case EntityTypes.etCrew:
                    result = new Crew();
                    break;

                case EntityTypes.etCrewLocationTimespan:
                    result = new CrewLocationTimespan();
                    break;

                case EntityTypes.etServiceReport:
                    result = new ServiceReport();
                    break;

                case EntityTypes.etInventory:
                    result = new Inventory();
                    break;

                case EntityTypes.etInventoryItem:
                    result = new InventoryItem();
                    break;
            }
            return result;
        }

        #endregion Logic helper functions
    }
}
