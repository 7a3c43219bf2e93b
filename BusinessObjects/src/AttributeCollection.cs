/*
 * Offers read-only indexed access to an entity's attributes by ID, delegating every lookup to the
 * parent's GetAttribute.
 */
using System;

namespace ElneRel.SmartDispo.BusinessObjects
{
    public class AttributeCollection
    {
        private EntityBase _parent;
        public AttributeCollection(EntityBase parent)
        {
            this._parent = parent;
        }

        public Attribute this[long id]
        {
            get
            {
                return this._parent.GetAttribute(id);
            }
        }
    }
}
