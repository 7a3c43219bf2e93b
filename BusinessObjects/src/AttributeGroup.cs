/*
 * Stores a named attribute group with an optional parent group and an ordered list of links to
 * attribute types. It maps to the "attributegroup" table through the EntityBase overrides. The
 * copy constructor also copies every link object, and Clone uses it. The parent is resolved
 * through Common.DatabaseHelper whenever it is read, and GetParents follows that chain upward,
 * guarding against loops. Equality is by ID for saved groups.
 */
using System;
using System.Collections.Generic;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class AttributeGroup : EntityBase
    {
        private long _attributeGroupID;
        private string _name;
        private long? _parentGroupID;
        private List<AttributeGroup_AttributeType> _attributeTypes;

        public static string TableName = "attributegroup";
        /// <summary>
        /// The name, parent and ID columns belong to this class. The remaining columns are assumed
        /// to map to EntityBase members.
        /// </summary>
        public static List<string> Columns = new List<string> { "AttributeGroupID", "Name", "ParentGroupID", "ImportKey", "Status", "Version", "CreatedAt", "CreatedBy", "DeletedAt", "DeletedBy", "ModifiedAt", "ModifiedBy" };
        public static string PrimaryKey = "AttributeGroupID";

        public AttributeGroup()
            : base()
        {
            this._name = "";
            this._attributeTypes = new List<AttributeGroup_AttributeType>();
        }

        public AttributeGroup(AttributeGroup ag)
            : base(ag)
        {
            this._attributeGroupID = ag._attributeGroupID;
            this._name = ag._name;
            this._parentGroupID = ag._parentGroupID;
            // Each link is copied into a new AttributeGroup_AttributeType, so editing the clone's
            // links does not touch the source list's objects.
            this._attributeTypes = new List<AttributeGroup_AttributeType>();
            foreach (AttributeGroup_AttributeType at in ag._attributeTypes)
            {
                this._attributeTypes.Add(new AttributeGroup_AttributeType(at));
            }
        }

        public override EntityBase Clone()
        {
            return new AttributeGroup(this);
        }

        protected override long GetEntityID()
        {
            return this._attributeGroupID;
        }
        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etAttributeGroup;
        }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long AttributeGroupID
        {
            get { return this._attributeGroupID; }
            set { this._attributeGroupID = value; this.OnPropertyChanged("AttributeGroupID"); }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name
        {
            get { return this._name; }
            set { this._name = value; this.OnPropertyChanged("Name"); }
        }

        /// <summary>
        /// The group this group extends; its attribute types come before the group's own.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long? ParentGroupID
        {
            get { return this._parentGroupID; }
            set { this._parentGroupID = value; this.OnPropertyChanged("ParentGroupID"); this.OnPropertyChanged("ParentGroup"); }
        }

        /// <summary>
        /// Resolved from ParentGroupID on every read; setting null clears the ID.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore, System.Runtime.Serialization.IgnoreDataMember]
        public AttributeGroup ParentGroup
        {
            get
            {
                if (this._parentGroupID.HasValue && Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetAttributeGroup(this._parentGroupID.Value);
                return null;
            }
            // Going through ParentGroupID raises both the ParentGroupID and ParentGroup
            // notifications.
            set { this.ParentGroupID = value == null ? (long?)null : value.AttributeGroupID; }
        }

        /// <summary>
        /// The parent, its parent and so on, nearest first. A chain that leads back to a group
        /// already listed ends there.
        /// </summary>
        public List<AttributeGroup> GetParents()
        {
            List<AttributeGroup> parents = new List<AttributeGroup>();
            AttributeGroup p = this.ParentGroup;
            // Each step reads ParentGroup, which is a new database lookup. For example, if group 1
            // has parent 2, 2 has parent 3 and 3 has parent 2, the result is [2, 3]. A chain that
            // leads back to this group itself stops before adding it.
            while (p != null && p.AttributeGroupID != this._attributeGroupID && !parents.Exists(a => a.AttributeGroupID == p.AttributeGroupID))
            {
                parents.Add(p);
                p = p.ParentGroup;
            }
            return parents;
        }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public List<AttributeGroup_AttributeType> AttributeTypes
        {
            get { return this._attributeTypes; }
            set { this._attributeTypes = value; this.OnPropertyChanged("AttributeTypes"); }
        }

        /// <summary>
        /// Only this group's own links are searched, not those of its parent groups.
        /// </summary>
        public bool ContainsAttribute(long attrID)
        {
            foreach (AttributeGroup_AttributeType at in this._attributeTypes)
            {
                if (attrID == at.AttributeTypeID)
                    return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return this._attributeGroupID.GetHashCode();

        }
        public override bool Equals(object obj)
        {
            if (!(obj is AttributeGroup)) return false;

            return this.Equals((AttributeGroup)obj);
        }
        public bool Equals(AttributeGroup other)
        {
            // A saved group (ID greater than 0) matches by ID. An unsaved one is compared with ==.
            if (this._attributeGroupID > 0)
                return this._attributeGroupID == other._attributeGroupID;
            else
                return this == other;
        }

        protected override string GetName()
        {
            return this._name;
        }

        protected override string GetTableName()
        {
            return AttributeGroup.TableName;
        }

        protected override List<string> GetColumns()
        {
            return AttributeGroup.Columns;
        }

        protected override string GetPrimaryKey()
        {
            return AttributeGroup.PrimaryKey;
        }
    }
}
