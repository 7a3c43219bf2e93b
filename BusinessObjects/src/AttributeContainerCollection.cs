/*
 * Presents the parent entity's attribute containers as a count and an indexer by ID. It holds no
 * data of its own, and every call goes to the parent EntityBase.
 */
namespace ElneRel.SmartDispo.BusinessObjects
{
    public class AttributeContainerCollection
    {
        private EntityBase _parent;
        public AttributeContainerCollection(EntityBase parent)
        {
            this._parent = parent;
        }
        public int Count
        {
            get
            {
                return this._parent.GetAttributeContainerCount();
            }
        }

        public AttributeContainer this[long id]
        {
            get
            {
                return this._parent.GetAttributeContainer(id);
            }
        }
    }
}
