/*
 * Points at any entity by type and ID without holding it; the Entity property looks it up through
 * Common.DatabaseHelper on every read, with no cache, and only the pair is serialized.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class EntityReference
    {
        private EntityTypes _entityType;
        private Int64       _entityID;

        public EntityReference() { }

        public EntityReference(EntityTypes type, Int64 id)
        {
            this._entityID   = id;
            this._entityType = type;
        }

        /// <summary>
        /// Captures the entity's EntityID and InheritEntityType at this moment; later changes to
        /// the entity are not followed.
        /// </summary>
        public EntityReference(EntityBase entity)
        {
            this._entityID   = entity.EntityID;
            this._entityType = entity.InheritEntityType;
        }

        [DataMember]
        public EntityTypes EntityType 
        { 
            get { return this._entityType; }
            set { this._entityType = value; }
        }

        [DataMember]
        public Int64 EntityID
        {
            get { return this._entityID; }
            set { this._entityID = value; }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public EntityBase Entity
        {
            get 
            {
                if (Common.DatabaseHelper != null)
                {
                    return Common.DatabaseHelper.GetEntity(this._entityType, this._entityID);
                }
                else
                {
                    return null;
                }
            }
            // A null value is ignored and leaves the current reference unchanged.
            set 
            {
                if (value != null)
                {
                    this._entityType = value.InheritEntityType;
                    this._entityID = value.EntityID;
                }
            }
        }
    }
}
