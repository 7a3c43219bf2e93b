/*
 * Holds one attribute type definition: a name, a data type, two entity types (one of them
 * optional), an optional link to another attribute type, a value format, a key, and anonymity,
 * confidentiality and read-only flags. The class derives from EntityBase and passes it the ID,
 * name, table name, column list and primary key through the protected overrides. The static
 * TableName, Columns and PrimaryKey describe the database table. Each settable property raises
 * OnPropertyChanged for its own name and for any derived property that depends on it. The
 * unserialized properties compute type checks from DataType or look up the linked attribute type
 * through Common.DatabaseHelper.
 */
namespace ElneRel.SmartDispo.BusinessObjects
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [DataContract]    
    public class AttributeType : EntityBase
    {
        /// <summary>
        /// Shared static metadata that GetTableName, GetColumns and GetPrimaryKey return unchanged;
        /// these are public, non-readonly fields, so changing one affects every instance.
        /// </summary>
        public static string TableName = "attributetype";
        /// <summary>
        /// The list also names ImportKey, Status, Version and the created, deleted and modified
        /// columns, none of which has a field in this class. A new persisted property needs its
        /// column added here.
        /// </summary>
        public static List<string> Columns = new List<string>()
        {
            "AttributeTypeID",
            "Name",
            "DataType",
            "DataEntityType",
            "EntityType",
            "LinkedAttributeTypeID",
            "ValueFormat",
            "Key",
            "IsAnonym",
            "ConfidentialityLevel",
            "IsReadOnly",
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

        public static string PrimaryKey = "AttributeTypeID";
        private long _attributeTypeID;

        private string _name;

        private AttributeDataTypes _dataType;

        private EntityTypes? _dataEntityType;

        private EntityTypes _entityType;

        private long? _linkedAttributeTypeID;

        private AttributeValueFormats _valueFormat;

        private string _key;

        private bool _isAnonym = false;

        private int _ConfidentialityLevel;

        /// <summary>
        /// Values of a read-only attribute type are shown but never edited by hand.
        /// </summary>
        private bool _isReadOnly;

        /// <summary>
        /// Starts as a text attribute with an empty name and no key. The ID stays 0, so equality
        /// falls back to reference comparison until an ID is assigned.
        /// </summary>
        public AttributeType()
        {
            this._dataType = AttributeDataTypes.adtText;
            this._name = "";
            this._key = null;
        }

        /// <summary>
        /// Copies every field of this class after the base constructor has copied the inherited
        /// state. A field added to the class must also be copied here, or Clone loses it. The link
        /// is copied as an ID, so the copy resolves the same linked attribute type.
        /// </summary>
        public AttributeType(AttributeType at)
            : base(at)
        {
            this._attributeTypeID = at._attributeTypeID;
            this._name = at._name;
            this._dataType = at._dataType;
            this._dataEntityType = at._dataEntityType;
            this._entityType = at._entityType;
            this._linkedAttributeTypeID = at._linkedAttributeTypeID;
            this._valueFormat = at._valueFormat;
            this._key = at._key;
            this._isAnonym = at._isAnonym;
            this._ConfidentialityLevel = at._ConfidentialityLevel;
            this._isReadOnly = at._isReadOnly;
        }

        /// <summary>
        /// Returns a new instance built by the copy constructor, typed as EntityBase.
        /// </summary>
        public override EntityBase Clone()
        {
            return new AttributeType(this);
        }

        /// <summary>
        /// These overrides give EntityBase this class's ID, its fixed entity type, its name and its
        /// table metadata.
        /// </summary>
        protected override long GetEntityID()
        {
            return this._attributeTypeID;
        }

        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etAttributeType;
        }

        protected override string GetName()
        {
            return this._name;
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

        #region Properties
        [DataMember]
        public long AttributeTypeID
        {
            get
            {
                return this._attributeTypeID;
            }

            set
            {
                this._attributeTypeID = value;
                this.OnPropertyChanged("AttributeTypeID");
            }
        }

        [DataMember]
        public string Name
        {
            get
            {
                return this._name;
            }

            set
            {
                this._name = value;
                this.OnPropertyChanged("Name");
            }
        }

        [DataMember]
        public AttributeDataTypes DataType
        {
            get
            {
                return this._dataType;
            }

            set
            {
                this._dataType = value;
                this.OnPropertyChanged("DataType");
            }
        }

        [DataMember]
        public EntityTypes? DataEntityType
        {
            get
            {
                return this._dataEntityType;
            }

            set
            {
                this._dataEntityType = value;
                this.OnPropertyChanged("DataEntityType");
            }
        }

        [DataMember]
        public EntityTypes EntityType
        {
            get
            {
                return this._entityType;
            }

            set
            {
                this._entityType = value;
                this.OnPropertyChanged("EntityType");
            }
        }

        [DataMember]
        public long? LinkedAttributeTypeID
        {
            get
            {
                return this._linkedAttributeTypeID;
            }

            set
            {
                this._linkedAttributeTypeID = value;
                this.OnPropertyChanged("LinkedAttributeTypeID");
                // LinkedAttributeType is computed from this ID, so listeners of that property are
                // notified as well.
                this.OnPropertyChanged("LinkedAttributeType");
            }
        }

        [DataMember]
        public AttributeValueFormats ValueFormat
        {
            get
            {
                return this._valueFormat;
            }

            set
            {
                this._valueFormat = value;
                this.OnPropertyChanged("ValueFormat");
            }
        }

        [DataMember]
        public string Key
        {
            get
            {
                return this._key;
            }

            set
            {
                this._key = value;
                this.OnPropertyChanged("Key");
            }
        }

        [DataMember]
        public bool IsAnonym
        {
            get
            {
                return this._isAnonym;
            }

            set
            {
                this._isAnonym = value;
                this.OnPropertyChanged("IsAnonym");
            }
        }

        [DataMember]
        public int ConfidentialityLevel
        {
            get
            {
                return this._ConfidentialityLevel;
            }

            set
            {
                this._ConfidentialityLevel = value;
                this.OnPropertyChanged("ConfidentialityLevel");
                // IsConfidential is computed from the level, so it is also announced as changed.
                this.OnPropertyChanged("IsConfidential");
            }
        }

        [DataMember]
        public bool IsReadOnly
        {
            get
            {
                return this._isReadOnly;
            }

            set
            {
                this._isReadOnly = value;
                this.OnPropertyChanged("IsReadOnly");
            }
        }

        /// <summary>
        /// Derived from ConfidentialityLevel and left out of XML and data contract serialization,
        /// because the level itself is already serialized.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public bool IsConfidential
        {
            get
            {
                return ConfidentialityLevel > 0;
            }

            set
            {
                // Setting true writes level 1 and setting false writes 0, so a stored level of 3
                // becomes 1 after IsConfidential = true. The write goes through the
                // ConfidentialityLevel setter, so both change events fire.
                ConfidentialityLevel = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Not cached: every get asks Common.DatabaseHelper for the type with the linked ID. It
        /// returns null when no ID is set or no helper is available.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public AttributeType LinkedAttributeType
        {
            get
            {
                if (_linkedAttributeTypeID != null && Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetAttributeType(_linkedAttributeTypeID.Value);
                return null;
            }
            set
            {
                if (value == null)
                {
                    // Assigning through the ID property raises change events for both the ID and
                    // this property.
                    LinkedAttributeTypeID = null;
                    return;
                }
                LinkedAttributeTypeID = value.AttributeTypeID;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public bool IsListType
        {
            get
            {
                // Relies on the numeric order of AttributeDataTypes. Every value from
                // adtTextList to adtIntegerList counts as a list, plus adtBooleanList and
                // adtEntityList, so reordering the enum changes this result.
                return (_dataType >= AttributeDataTypes.adtTextList && _dataType <= AttributeDataTypes.adtIntegerList || _dataType == AttributeDataTypes.adtBooleanList || _dataType == AttributeDataTypes.adtEntityList);
            }
        }

        /// <summary>
        /// Each of these checks is true for both the single-value variant and the list variant of
        /// its data type.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public bool IsDateTime
        {
            get
            {
                return _dataType == AttributeDataTypes.adtDateTime || _dataType == AttributeDataTypes.adtDateTimeList;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public bool IsInteger
        {
            get
            {
                return _dataType == AttributeDataTypes.adtInteger || _dataType == AttributeDataTypes.adtIntegerList;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public bool IsDouble
        {
            get
            {
                return _dataType == AttributeDataTypes.adtDouble || _dataType == AttributeDataTypes.adtDoubleList;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public bool IsString
        {
            get
            {
                return _dataType == AttributeDataTypes.adtText || _dataType == AttributeDataTypes.adtTextList;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public bool IsEntity
        {
            get
            {
                return _dataType == AttributeDataTypes.adtEntity || _dataType == AttributeDataTypes.adtEntityList;
            }
        }
        #endregion

        #region Equality Comparers
        /// <summary>
        /// Hashes only the ID, so every unsaved instance with ID 0 falls into the same bucket, and
        /// the hash changes once an ID is assigned. An instance should not sit in a hash-based
        /// collection while its ID changes.
        /// </summary>
        public override int GetHashCode()
        {
            return this._attributeTypeID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is AttributeType))
                return false;

            return Equals((AttributeType)obj);
        }

        /// <summary>
        /// A positive ID makes two instances with the same ID equal even if their other fields
        /// differ. With an ID of 0 or below, only the same object counts as equal.
        /// </summary>
        public bool Equals(AttributeType other)
        {
            if (this._attributeTypeID <= 0)
                return (object)this == (object)other;
            else
                return this._attributeTypeID == other._attributeTypeID;
        }
        #endregion
        /// <summary>
        /// Returns Name unchanged, including null.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
