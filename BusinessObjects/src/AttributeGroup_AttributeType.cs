/*
 * Links one attribute type into an attribute group, with a position and a ShouldBeSet flag, and
 * maps to the "attributegroup_attributetype" table. The AttributeType object is loaded lazily
 * through Common.DatabaseHelper and cached. Changing AttributeTypeID drops the cache, and the
 * AttributeType setter updates both at once. Equality compares only the attribute type ID.
 */
using System;
using System.Collections.Generic;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class AttributeGroup_AttributeType : NotifyBase
    {
        private long _attributeGroup_AttributeTypeID;
        private long _attributeGroupID;
        private long _attributeTypeID;
        private AttributeType _attributeType;
        private bool _shouldBeSet;
        private int _position;

        public static string TableName = "attributegroup_attributetype";
        public static List<string> Columns = new List<string> { "AttributeGroup_AttributeTypeID", "AttributeGroupID", "AttributeTypeID", "ShouldBeSet", "Position" };
        public static string PrimaryKey = "AttributeGroup_AttributeTypeID";

        public AttributeGroup_AttributeType()
        {
        }
        /// <summary>
        /// Leaves the link ID and group ID at 0, so the link is unsaved until those are assigned.
        /// </summary>
        public AttributeGroup_AttributeType(long attributeTypeID, int pos, bool shouldBeSet)
        {
            this._attributeTypeID = attributeTypeID;
            this._position = pos;
            this._shouldBeSet = shouldBeSet;
        }
        /// <summary>
        /// The cached AttributeType is not copied. The copy looks it up again on first read.
        /// </summary>
        public AttributeGroup_AttributeType(AttributeGroup_AttributeType at)
        {
            this._attributeGroup_AttributeTypeID = at._attributeGroup_AttributeTypeID;
            this._attributeGroupID = at._attributeGroupID;
            this._attributeTypeID = at._attributeTypeID;
            this._shouldBeSet = at._shouldBeSet;
            this._position = at._position;
        }

        public override int GetHashCode()
        {
            return this._attributeGroup_AttributeTypeID.GetHashCode();

        }
        public override bool Equals(object obj)
        {
            if (!(obj is AttributeGroup_AttributeType)) return false;

            return this.Equals((AttributeGroup_AttributeType)obj);
        }
        /// <summary>
        /// Two links are equal when they point to the same attribute type, even if they belong to
        /// different groups or have different link IDs. List lookups such as Contains and Remove on
        /// link lists use this.
        /// </summary>
        public bool Equals(AttributeGroup_AttributeType other)
        {
            return this._attributeTypeID == other._attributeTypeID;
        }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long AttributeGroup_AttributeTypeID
        {
            get { return this._attributeGroup_AttributeTypeID; }
            set { this._attributeGroup_AttributeTypeID = value; this.OnPropertyChanged("AttributeGroup_AttributeTypeID"); }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long AttributeGroupID
        {
            get { return this._attributeGroupID; }
            set { this._attributeGroupID = value; this.OnPropertyChanged("AttributeGroupID"); }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long AttributeTypeID
        {
            get { return this._attributeTypeID; }
            set 
            { 
                this._attributeTypeID = value;
                // Dropping the cache makes the next read of AttributeType load the type for the
                // new ID.
                this._attributeType = null;
                this.OnPropertyChanged("AttributeTypeID");
                this.OnPropertyChanged("AttributeType");
            }
        }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ShouldBeSet
        {
            get { return this._shouldBeSet; }
            set { this._shouldBeSet = value; this.OnPropertyChanged("ShouldBeSet"); }
        }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Position
        {
            get { return this._position; }
            set { this._position = value; this.OnPropertyChanged("Position"); }
        }

        [System.Xml.Serialization.XmlIgnore]
        [System.Runtime.Serialization.IgnoreDataMember]
        public AttributeType AttributeType
        {
            get
            {
                // The type is loaded only for a positive ID with a helper present. A null result
                // is not cached, so later reads try the lookup again.
                if (this._attributeType == null && this._attributeTypeID > 0 && Common.DatabaseHelper != null)
                    this._attributeType = Common.DatabaseHelper.GetAttributeType(this._attributeTypeID);
                return this._attributeType;
            }
            set
            {
                if (value != null)
                {
                    // The ID and the cache are set together, so no lookup follows. Assigning null
                    // throws.
                    this._attributeTypeID = value.AttributeTypeID;
                    this._attributeType = value;
                    this.OnPropertyChanged("AttributeType");
                    this.OnPropertyChanged("AttributeTypeID");
                }
                else
                {
                    throw new Exception("AttributeTypeID needs an value!");
                }
            }
        }
    }
}
