using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// A lock the server holds on one entity. HasOwnership tells the asking session whether the
    /// lock is its own.
    /// </summary>
    [DataContract]
    public class EntityLock
    {
        [DataMember]
        public int EntityType { get; set; }

        [XmlIgnore, IgnoreDataMember]
        public EntityTypes EntityTypeEnum
        {
            get { return (EntityTypes)EntityType; }
            set { EntityType = (int)value; }
        }

        [DataMember]
        public long EntityID { get; set; }

        [DataMember]
        public bool HasOwnership { get; set; }
    }
}
