/*
 * Holds one attribute value of an entity as a serializable record that raises change
 * notifications. It keeps the owner (EntityID, EntityType), the attribute type, and separate
 * nullable slots for text, double, integer, date-time and an entity reference made of a type and
 * an ID. Each slot setter also raises notifications for the derived views that read that slot,
 * such as ValueAsString, HasValue, HasValue2, BooleanAttribute and EntityRefAttribute, so bindings
 * and AttributeContainer can react. Views that depend on the data type resolve AttributeType
 * through Common.DatabaseHelper on every read. When no type can be resolved, they check the slots
 * in a fixed order instead.
 */
using System;
using System.Collections.Generic;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// Which slot carries the meaningful value is decided by AttributeType.DataType. The class
    /// itself does not prevent several slots from being filled at once, which is why readers such
    /// as ValueAsString, CompareValue and AttributeContainer.Value each apply their own order of
    /// checks.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute]
    public class Attribute : NotifyBase
    {
        private long _attributeID;
        private long _entityID;
        private EntityTypes _entityType;
        private long _attributeTypeID;
        private DateTime? _modifiedAt;

        /// <summary>
        /// Typed value slots. A null slot means "not set", and HasValue treats an attribute as
        /// empty only when every slot is null.
        /// </summary>
        private string _textAttribute;
        private double? _doubleAttribute;
        private DateTime? _dateTimeAttribute;
        private int? _intAttribute;

        /// <summary>
        /// The entity reference counts as a value only when both the type and the ID are set.
        /// EntityRefAttribute and EntityAttribute return null if either half is missing.
        /// </summary>
        private EntityTypes? _entityTypeAttribute;
        private long? _entityIDAttribute;

        private FileReference _fileReference;

        private string _cryptedAttribute;

        public static string TableName = "attribute";
        /// <summary>
        /// Eleven column names, one per persisted field. CryptedAttribute and FileReference are not
        /// among them.
        /// </summary>
        public static List<string> Columns = new List<string> { "AttributeID", "EntityID", "EntityType", "AttributeTypeID", "ModifiedAt", "TextAttribute", "DoubleAttribute", "DateTimeAttribute", "IntAttribute", "EntityIDAttribute", "EntityTypeAttribute" };
        public static string PrimaryKey = "AttributeID";

        public Attribute()
        {
        }

        /// <summary>
        /// Copies every field one by one. No PropertyChanged event is raised on the new object, and
        /// the entity-reference pair, FileReference and the crypted value are copied along with the
        /// typed slots.
        /// </summary>
        public Attribute(Attribute node)
        {
            this._attributeID       = node._attributeID;
            this._entityID          = node.EntityID;
            this._entityType        = node._entityType;
            this._attributeTypeID   = node._attributeTypeID;
            this._modifiedAt        = node._modifiedAt;
            this._textAttribute     = node._textAttribute;
            this._doubleAttribute   = node._doubleAttribute;
            this._dateTimeAttribute = node._dateTimeAttribute;
            this._intAttribute      = node._intAttribute;
            this._entityIDAttribute = node._entityIDAttribute;
            this._entityTypeAttribute = node._entityTypeAttribute;
            this._cryptedAttribute  = node._cryptedAttribute;
            this._fileReference     = node._fileReference;
        }

        /// <summary>
        /// The hash uses only the ID, so every unsaved attribute (ID 0) has the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return this._attributeID.GetHashCode();

        }
        public override bool Equals(object obj)
        {
            if (!(obj is Attribute)) return false;

            return this.Equals((Attribute)obj);
        }
        /// <summary>
        /// A saved attribute (ID greater than 0) matches any attribute with the same ID, whatever
        /// its values are. An unsaved one is compared with ==. Collection lookups such as
        /// Entity.Attributes.Contains in AttributeContainer depend on this.
        /// </summary>
        public bool Equals(Attribute other)
        {
            if (this.AttributeID > 0)
                return this._attributeID == other._attributeID;
            else
                return this == other;
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long AttributeID
        {
            get { return this._attributeID; }
            set
            {
                this._attributeID = value;
                this.OnPropertyChanged("AttributeID");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long EntityID
        {
            get { return this._entityID; }
            set
            {
                this._entityID = value;
                this.OnPropertyChanged("EntityID");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public EntityTypes EntityType
        {
            get { return this._entityType; }
            set
            {
                this._entityType = value;
                this.OnPropertyChanged("EntityType");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long AttributeTypeID
        {
            get { return this._attributeTypeID; }
            set
            {
                // AttributeType is also raised because it is resolved from this ID on every read.
                this._attributeTypeID = value;
                this.OnPropertyChanged("AttributeTypeID");
                this.OnPropertyChanged("AttributeType");
            }
        }

        /// <summary>
        /// With EmitDefaultValue set to false, a null ModifiedAt is left out of the serialized data
        /// entirely.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, IsRequired = false)]
        public DateTime? ModifiedAt
        {
            get { return this._modifiedAt; }
            set
            {
                this._modifiedAt = value;
                this.OnPropertyChanged("ModifiedAt");
                this.OnPropertyChanged("ModifiedAtLocal");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        [System.Runtime.Serialization.IgnoreDataMember]
        public DateTime? ModifiedAtLocal
        {
            // This view is not serialized. It converts the stored value with ToLocalTime, which
            // treats an Unspecified kind as UTC.
            get
            {
                if (this._modifiedAt.HasValue)
                {
                    return this._modifiedAt.Value.ToLocalTime();
                }
                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    // The value is converted back to UTC before it is stored. It goes through the
                    // ModifiedAt setter so that both ModifiedAt and ModifiedAtLocal notifications
                    // fire.
                    this.ModifiedAt = value.Value.ToUniversalTime();
                }
                else
                {
                    this.ModifiedAt = null;
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, IsRequired = false)]
        public string TextAttribute
        {
            get { return this._textAttribute; }
            set
            {
                // The derived views that read this slot are notified too. AttributeContainer
                // listens for "TextAttribute" to decide whether the attribute belongs in the
                // entity's list.
                this._textAttribute = value;
                this.OnPropertyChanged("TextAttribute");
                this.OnPropertyChanged("ValueAsString");
                this.OnPropertyChanged("HasValue");
                this.OnPropertyChanged("HasValue2");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, IsRequired = false)]
        public double? DoubleAttribute
        {
            get { return this._doubleAttribute; }
            set
            {
                this._doubleAttribute = value;
                this.OnPropertyChanged("DoubleAttribute");
                this.OnPropertyChanged("ValueAsString");
                this.OnPropertyChanged("HasValue");
                this.OnPropertyChanged("HasValue2");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, IsRequired = false)]
        public int? IntAttribute
        {
            get { return this._intAttribute; }
            set
            {
                this._intAttribute = value;
                this.OnPropertyChanged("IntAttribute");
                // BooleanAttribute is a view of this same integer slot, so it is notified here as
                // well.
                this.OnPropertyChanged("BooleanAttribute");
                this.OnPropertyChanged("HasValue");
                this.OnPropertyChanged("HasValue2");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, IsRequired = false)]
        public DateTime? DateTimeAttribute
        {
            get { return this._dateTimeAttribute; }
            set
            {
                this._dateTimeAttribute = value;
                this.OnPropertyChanged("DateTimeAttribute");
                // The local view, ValueAsString and both HasValue flags all read this slot, so
                // each of them is notified.
                this.OnPropertyChanged("DateTimeAttributeLocal");
                this.OnPropertyChanged("ValueAsString");
                this.OnPropertyChanged("HasValue");
                this.OnPropertyChanged("HasValue2");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        [System.Runtime.Serialization.IgnoreDataMember]
        public DateTime? DateTimeAttributeLocal
        {
            get
            {
                if (this._dateTimeAttribute.HasValue)
                {
                    return this._dateTimeAttribute.Value.ToLocalTime();
                }
                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    this.DateTimeAttribute = value.Value.ToUniversalTime();
                }
                else
                {
                    this.DateTimeAttribute = null;
                }
            }
        }


        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, IsRequired = false)]
        public EntityTypes? EntityTypeAttribute
        {
            get { return this._entityTypeAttribute; }
            set
            {
                this._entityTypeAttribute = value;
                this.OnPropertyChanged("EntityTypeAttribute");
                // EntityRefAttribute is built from this field and EntityIDAttribute.
                // AttributeContainer reacts to the "EntityRefAttribute" notification and not to
                // this property's own name.
                this.OnPropertyChanged("EntityRefAttribute");
                this.OnPropertyChanged("HasValue");
                this.OnPropertyChanged("HasValue2");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, IsRequired = false)]
        public long? EntityIDAttribute
        {
            get { return this._entityIDAttribute; }
            set
            {
                this._entityIDAttribute = value;
                this.OnPropertyChanged("EntityIDAttribute");
                this.OnPropertyChanged("EntityRefAttribute");
                this.OnPropertyChanged("HasValue");
                this.OnPropertyChanged("HasValue2");
            }
        }


        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, IsRequired = false)]
        public FileReference FileReference
        {
            get { return this._fileReference; }
            set
            {
                this._fileReference = value;
                this.OnPropertyChanged("FileReference");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, IsRequired = false)]
        public string CryptedAttribute
        {
            get { return this._cryptedAttribute; }
            set
            {
                this._cryptedAttribute = value;
                this.OnPropertyChanged("CryptedAttribute");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        [System.Runtime.Serialization.IgnoreDataMember]
        public EntityBase EntityAttribute
        {
            // Loads the referenced entity through Common.DatabaseHelper on every read, without
            // caching. The result is null if either half of the reference is missing or no helper
            // is set.
            get
            {
                if (this.EntityTypeAttribute.HasValue && this.EntityIDAttribute.HasValue)
                {
                    if (Common.DatabaseHelper != null)
                        return Common.DatabaseHelper.GetEntity(this.EntityTypeAttribute.Value, this.EntityIDAttribute.Value);
                }
                return null;
            }
            set
            {
                if (value != null)
                {
                    // The entity's InheritEntityType is stored, not its runtime class. Both
                    // setters fire, so EntityRefAttribute, HasValue and HasValue2 are notified
                    // twice.
                    this.EntityTypeAttribute = value.InheritEntityType;
                    this.EntityIDAttribute = value.EntityID;
                }
                else
                {
                    this.EntityTypeAttribute = null;
                    this.EntityIDAttribute = null;
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        [System.Runtime.Serialization.IgnoreDataMember]
        public EntityReference EntityRefAttribute
        {
            get
            {
                if (this.EntityTypeAttribute.HasValue && this.EntityIDAttribute.HasValue)
                {
                    // A new EntityReference is created on each read, so two reads return different
                    // objects that hold the same pair.
                    return new EntityReference(EntityTypeAttribute.Value, EntityIDAttribute.Value);
                }
                return null;
            }
            set
            {
                if (value != null)
                {
                    this.EntityTypeAttribute = value.EntityType;
                    this.EntityIDAttribute = value.EntityID;
                }
                else
                {
                    this.EntityTypeAttribute = null;
                    this.EntityIDAttribute = null;
                }
            }
        }


        [System.Xml.Serialization.XmlIgnore]
        [System.Runtime.Serialization.IgnoreDataMember]
        public bool? BooleanAttribute
        {
            // Maps the integer slot to a boolean: 1 gives true, any other number (for example 0 or
            // 2) gives false, and null gives null.
            get
            {
                if (this._intAttribute.HasValue)
                {
                    if (_intAttribute.Value == 1)
                    {
                        return true;
                    }
                    return false;
                }
                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    // Writes the field directly, so only IntAttribute and BooleanAttribute are
                    // notified here, not HasValue or HasValue2. AttributeContainer still re-checks
                    // membership because it listens for "IntAttribute".
                    this._intAttribute = value.Value ? 1 : 0;
                }
                else
                {
                    this._intAttribute = null;
                }
                this.OnPropertyChanged("IntAttribute");
                this.OnPropertyChanged("BooleanAttribute");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        [System.Runtime.Serialization.IgnoreDataMember]
        public AttributeType AttributeType
        {
            get
            {
                // Resolved through Common.DatabaseHelper on every read and never cached. It is
                // null when no helper is set or the lookup finds nothing.
                if (Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetAttributeType(this._attributeTypeID);
                return null;
            }
            set
            {
                // Only the ID is stored, and setting null throws. Both notifications are raised
                // directly rather than through the AttributeTypeID setter.
                if (value != null)
                {
                    this._attributeTypeID = value.AttributeTypeID;
                    this.OnPropertyChanged("AttributeTypeID");
                    this.OnPropertyChanged("AttributeType");
                }
                else
                    throw new NullReferenceException();
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        [System.Runtime.Serialization.IgnoreDataMember]
        public string ValueAsString
        {
            get
            {
                // Each read of AttributeType below triggers a new lookup.
                if (this.AttributeType != null)
                {
                    switch (this.AttributeType.DataType)
                    {
                        case AttributeDataTypes.adtDateTime:
                        case AttributeDataTypes.adtDateTimeList:
                            // The avfDate format prints only the day, month and four-digit year.
                            // Every other format uses the default DateTime.ToString, which
                            // includes the time. Both use the stored value, not the local view.
                            if (this.AttributeType.ValueFormat == AttributeValueFormats.avfDate)
                            {
                                if (!this.DateTimeAttribute.HasValue)
                                    return "";
                                return this.DateTimeAttribute.Value.ToString("dd.MM.yyyy");
                            }
                            else
                            {
                                if (!this.DateTimeAttribute.HasValue)
                                    return "";
                                return this.DateTimeAttribute.Value.ToString();
                            }
                        case AttributeDataTypes.adtDouble:
                        case AttributeDataTypes.adtDoubleList:
                            if (!this.DoubleAttribute.HasValue)
                                return "";
                            return this.DoubleAttribute.Value.ToString();
                        case AttributeDataTypes.adtText:
                        case AttributeDataTypes.adtTextList:
                            if (this.TextAttribute == null)
                                return "";
                            return this.TextAttribute;
                        case AttributeDataTypes.adtInteger:
                        case AttributeDataTypes.adtIntegerList:
                            if (!this.IntAttribute.HasValue)
                                return "";
                            return this.IntAttribute.ToString();
                        // The entity is loaded through the helper, once for the null check and
                        // again for its name.
                        case AttributeDataTypes.adtEntity:
                        case AttributeDataTypes.adtEntityList:
                            if (this.EntityAttribute == null)
                                return "";
                            // A data type not covered by these cases falls through to the empty
                            // string at the end.
                            return this.EntityAttribute.EntityName;
                    }
                }
                else
                {
                    // Without a resolvable type, the first filled slot wins, checked in the order
                    // date-time, double, text, integer, entity.
                    if (this.DateTimeAttribute.HasValue)
                        return this.DateTimeAttribute.Value.ToString();
                    if (this.DoubleAttribute.HasValue)
                        return this.DoubleAttribute.Value.ToString();
                    if (this.TextAttribute != null)
                        return this.TextAttribute;
                    if (this.IntAttribute.HasValue)
                        return this.IntAttribute.Value.ToString();
                    if (this.EntityAttribute != null)
                        return this.EntityAttribute.EntityName;
                }
                return "";
            }
        }

        /// <summary>
        /// Values are compared only for attributes of the same type. The first slot that is filled
        /// on both sides decides the result. For example, if both have text "a" but their doubles
        /// are 1 and 2, the double is checked first and the result is false. If no slot is filled
        /// on both sides, the result is false.
        /// </summary>
        public bool CompareValue(Attribute o)
        {
            if (this.AttributeTypeID == o.AttributeTypeID)
            {
                if (this.DateTimeAttribute.HasValue && o.DateTimeAttribute.HasValue)
                    return DateTimeExtender.CompareSeconds(this.DateTimeAttribute.Value, o.DateTimeAttribute.Value);
                if (this.DoubleAttribute.HasValue && o.DoubleAttribute.HasValue)
                    return this.DoubleAttribute.Value == o.DoubleAttribute.Value;
                if (this.TextAttribute != null && o.TextAttribute != null)
                    return this.TextAttribute == o.TextAttribute;
                if (this.IntAttribute.HasValue && o.IntAttribute.HasValue)
                    return this.IntAttribute.Value == o.IntAttribute.Value;
                if(this.EntityTypeAttribute.HasValue && o.EntityTypeAttribute.HasValue &&
                    this.EntityIDAttribute.HasValue && o.EntityIDAttribute.HasValue)
                    return (this.EntityTypeAttribute.Value == o.EntityTypeAttribute.Value) &&
                        (this.EntityIDAttribute.Value == o.EntityIDAttribute.Value);
            }
            return false;
        }

        /// <summary>
        /// Works the same way as CompareValue, but without requiring the same AttributeTypeID.
        /// </summary>
        public bool CompareValue2(Attribute o)
        {
            if (this.DateTimeAttribute.HasValue && o.DateTimeAttribute.HasValue)
                return DateTimeExtender.CompareSeconds(this.DateTimeAttribute.Value, o.DateTimeAttribute.Value);
            if (this.DoubleAttribute.HasValue && o.DoubleAttribute.HasValue)
                return this.DoubleAttribute.Value == o.DoubleAttribute.Value;
            if (this.TextAttribute != null && o.TextAttribute != null)
                return this.TextAttribute == o.TextAttribute;
            if (this.IntAttribute.HasValue && o.IntAttribute.HasValue)
                return this.IntAttribute.Value == o.IntAttribute.Value;
            if (this.EntityTypeAttribute.HasValue && o.EntityTypeAttribute.HasValue &&
                this.EntityIDAttribute.HasValue && o.EntityIDAttribute.HasValue)
                return (this.EntityTypeAttribute.Value == o.EntityTypeAttribute.Value) &&
                    (this.EntityIDAttribute.Value == o.EntityIDAttribute.Value);
            return false;
        }

        [System.Xml.Serialization.XmlIgnore]
        [System.Runtime.Serialization.IgnoreDataMember]
        public bool HasValue
        {
            get
            {
                // An empty string still counts as a value here. The entity reference counts only
                // when both of its halves are set.
                if (!this.IntAttribute.HasValue &&
                    !DoubleAttribute.HasValue &&
                    !DateTimeAttribute.HasValue &&
                    this.TextAttribute == null &&
                    !(EntityTypeAttribute.HasValue && EntityIDAttribute.HasValue))
                    return false;
                return true;
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        [System.Runtime.Serialization.IgnoreDataMember]
        public bool HasValue2
        {
            get
            {
                // A stricter check. With a resolvable type, only the slot matching the data type
                // counts. Without one, an empty string no longer counts as a value. For example, a
                // text attribute holding "" has HasValue true but HasValue2 false.
                if (this.HasValue)
                {
                    if (this.AttributeType != null)
                    {
                        switch (this.AttributeType.DataType)
                        {
                            case AttributeDataTypes.adtDateTime:
                            case AttributeDataTypes.adtDateTimeList:
                                return DateTimeAttribute.HasValue;
                            case AttributeDataTypes.adtDouble:
                            case AttributeDataTypes.adtDoubleList:
                                return DoubleAttribute.HasValue;
                            case AttributeDataTypes.adtEntity:
                            case AttributeDataTypes.adtEntityList:
                                return EntityTypeAttribute.HasValue && EntityIDAttribute.HasValue;
                            case AttributeDataTypes.adtInteger:
                            case AttributeDataTypes.adtIntegerList:
                                return IntAttribute.HasValue;
                            case AttributeDataTypes.adtText:
                            case AttributeDataTypes.adtTextList:
                                // For text types, an empty string is treated as no value.
                                return !String.IsNullOrEmpty(TextAttribute);
                        }
                    }
                    else
                    {
                        if (!this.IntAttribute.HasValue &&
                            !DoubleAttribute.HasValue &&
                            !DateTimeAttribute.HasValue &&
                            string.IsNullOrEmpty(this.TextAttribute) &&
                            !(EntityTypeAttribute.HasValue && EntityIDAttribute.HasValue))
                            return false;
                    }

                    // This return is also reached for a data type not listed in the switch, which
                    // then counts as having a value.
                    return true;
                }
                return false;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        [System.Runtime.Serialization.IgnoreDataMember]
        public DateTime? ValueAsDateTime
        {
            get
            {
                // This applies only to the single-value adtDateTime type. For adtDateTimeList this
                // view returns null even when the slot is filled. ValueAsInt and ValueAsDouble
                // follow the same rule.
                if (this.AttributeType != null && this.AttributeType.DataType == AttributeDataTypes.adtDateTime)
                    return this.DateTimeAttribute;
                return null;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        [System.Runtime.Serialization.IgnoreDataMember]
        public DateTime? ValueAsDateTimeLocal
        {
            get
            {
                if (this.AttributeType != null && this.AttributeType.DataType == AttributeDataTypes.adtDateTime)
                    return this.DateTimeAttributeLocal;
                return null;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        [System.Runtime.Serialization.IgnoreDataMember]
        public int? ValueAsInt
        {
            get
            {
                if (this.AttributeType != null && this.AttributeType.DataType == AttributeDataTypes.adtInteger)
                    return this.IntAttribute;
                return null;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        [System.Runtime.Serialization.IgnoreDataMember]
        public double? ValueAsDouble
        {
            get
            {
                if (this.AttributeType != null && this.AttributeType.DataType == AttributeDataTypes.adtDouble)
                    return this.DoubleAttribute;
                return null;
            }
        }

    }
}
