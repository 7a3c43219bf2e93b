/*
 * Keeps an observable list of attributes of one attribute type for an entity and mirrors additions
 * and removals into the entity's own Attributes collection. The constructor hooks the list's
 * CollectionChanged event, so each Add or Remove on Attributes updates the entity at once while
 * CollectionUpdates is true. Replace, Move and Reset changes are not mirrored, so clearing the
 * list leaves the entity's attributes untouched.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using ElneRel.SmartDispo.BusinessObjects;
using Xceed.Wpf.Toolkit;
using Attribute = ElneRel.SmartDispo.BusinessObjects.Attribute;

namespace WPF_Smart.Controls
{
    public class AttributeContainer
    {
        #region Member Variables
        private AttributeType _attributeType;
        private ObservableCollection<Attribute> _attributes;
        private EntityBase _entity;
        #endregion

        #region Public Properties
        /// <summary>
        /// Set to false to fill or empty Attributes without touching the entity; changes made
        /// meanwhile are not replayed when it is set back to true.
        /// </summary>
        public bool CollectionUpdates { get; set; } = true;	// Immediately link collection items to entity attributes
        #endregion

        #region Construction
        public AttributeContainer(EntityBase entity, AttributeType attrType)
        {
            _entity = entity;
            _attributeType = attrType;
            _attributes = new ObservableCollection<Attribute>();
            _attributes.CollectionChanged += _attributes_CollectionChanged;
        }

        private void _attributes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (!CollectionUpdates)
                return;

            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    // Re-syncs every item, not just the new ones: each attribute is removed from
                    // the entity if present and added again, so the container's items end up after
                    // the entity's other attributes, in container order.
                    foreach (Attribute attr in _attributes)
                    {
                        if (Entity.Attributes.Contains(attr))
                            Entity.Attributes.Remove(attr);

                        Entity.Attributes.Add(attr);
                    }
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    // Only the removed items are taken out of the entity.
                    foreach (Attribute attr in e.OldItems)
                    {
                        Entity.Attributes.Remove(attr);
                    }
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                default:
                    break;
            }
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets the entity that manages this collection
        /// </summary>
        public EntityBase Entity
        {
            get { return _entity; }
        }

        /// <summary>
        /// Gets the control for this attribute type
        /// </summary>
        public AttributeType AttributeType
        {
            get { return _attributeType; }
        }

        /// <summary>
        /// Gets the attributes for this entity type
        /// </summary>
        public ObservableCollection<Attribute> Attributes
        {
            get { return _attributes; }
        }

        /// <summary>
        /// Gets if single-valued
        /// </summary>
        public Attribute SingleAttribute
        {
            // The first attribute, or null when the list is empty, for attribute types that hold
            // one value.
            get
            {
                if (_attributes.Count <= 0)
                    return null;

                return _attributes[0];
            }
        }
        #endregion
	}
}
