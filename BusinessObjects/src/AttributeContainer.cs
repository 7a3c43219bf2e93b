/*
 * Groups all attributes of one attribute type for one entity and keeps the entity's own attribute
 * list in step with them. Adding attributes to the observable Attributes list, or changing one of
 * their value slots, adds the attribute to Entity.Attributes when it has a value or a crypted
 * value, and removes it otherwise. Removed or reset items are unhooked using a list of the
 * attributes it has subscribed to. Read helpers (HasValue, ValueAsString, Value and the typed
 * views) mostly look at the first attribute only. The exception is ValueAsString for list types,
 * which joins all the attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;

namespace ElneRel.SmartDispo.BusinessObjects
{
    public class AttributeContainer : NotifyBase
    {
        internal bool CollectionUpdates { get; set; } = true;

        private AttributeType _attributeType;
        private ObservableCollection<Attribute> _attributes;
        /// <summary>
        /// Tracks every attribute whose PropertyChanged this container is hooked to. It is needed
        /// because a Reset (for example Clear) supplies no OldItems.
        /// </summary>
        private readonly List<Attribute> _subscribed = new List<Attribute>();

        private EntityBase _entity;

        public AttributeContainer(EntityBase entity, AttributeType attrType)
        {
            this._entity = entity;
            this._attributeType = attrType;
            this._attributes = new ObservableCollection<Attribute>();
            this._attributes.CollectionChanged += _attributes_CollectionChanged;
        }

        private void _attributes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // On Reset, a copy of the subscribed list is taken, because the loop below removes
            // entries from _subscribed while iterating.
            System.Collections.IList oldItems = e.Action == NotifyCollectionChangedAction.Reset
                ? (System.Collections.IList)_subscribed.ToList() : e.OldItems;
            if (oldItems != null)
            {
                foreach (Attribute o in oldItems)
                {
                    if (this.Entity.Attributes.Contains(o))
                        this.Entity.Attributes.Remove(o);
                    o.PropertyChanged -= new PropertyChangedEventHandler(Attr_PropertyChanged);
                    _subscribed.Remove(o);
                }
            }
            if (e.NewItems != null)
            {
                foreach (Attribute o in e.NewItems)
                {
                    // New items without a type ID (0 or less) are given this container's type ID
                    // before the value check.
                    if (o.AttributeTypeID <= 0)
                        o.AttributeTypeID = _attributeType.AttributeTypeID;

                    // Only attributes with some value, or a crypted value, are mirrored into the
                    // entity's list, and never twice. An empty attribute stays only in this
                    // container until one of its slots is filled.
                    if(o.HasValue || o.CryptedAttribute != null)
                    {
                        if (!Entity.Attributes.Contains(o))
                            this.Entity.Attributes.Add(o);
                    }

                    o.PropertyChanged += new PropertyChangedEventHandler(Attr_PropertyChanged);
                    _subscribed.Add(o);
                }
            }
        }

        private void Attr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these property names trigger a membership re-check. The entity-reference
            // setters and the BooleanAttribute setter reach it through "EntityRefAttribute" and
            // "IntAttribute".
            if(e.PropertyName == "TextAttribute" || e.PropertyName == "DoubleAttribute" ||
                e.PropertyName == "IntAttribute" || e.PropertyName == "DateTimeAttribute" ||
                e.PropertyName == "EntityRefAttribute")
            {
                Attribute a;
                if ((a = (sender as Attribute)) != null)
                {
                    if(a.HasValue || a.CryptedAttribute != null)
                    {
                        if (!Entity.Attributes.Contains(a))
                            this.Entity.Attributes.Add(a);
                    }
                    else
                    {
                        // Clearing every slot takes the attribute out of the entity's list, but it
                        // stays in this container.
                        if (this.Entity.Attributes.Contains(a))
                            this.Entity.Attributes.Remove(a);
                    }
                }
            }
        }

        public EntityBase Entity
        {
            get 
            { 
                return this._entity; 
            }
        }
        public AttributeType AttributeType
        {
            get 
            {
                return this._attributeType;
            }
        }
        public ObservableCollection<Attribute> Attributes
        {
            get 
            {
                return this._attributes;
            }
        }
        public Attribute SingleAttribute
        {
            get
            {
                if (this._attributes.Count > 0)
                    return this._attributes[0];
                else
                    return null;
            }
        }
        /// <summary>
        /// Stamps the type, the entity ID and the entity's InheritEntityType before adding, so the
        /// CollectionChanged handler sees a fully owned attribute.
        /// </summary>
        public void AddAttribute(Attribute attr)
        {
            attr.AttributeTypeID = AttributeType.AttributeTypeID;
            attr.EntityID = this.Entity.EntityID;
            attr.EntityType = this.Entity.InheritEntityType;
            this._attributes.Add(attr);
        }
        internal void SingleAttributeChanged()
        {
            this.OnPropertyChanged("SingleAttribute");
        }
        internal void AttributesChanged()
        {
            this.OnPropertyChanged("Attributes");
        }
        public bool HasValue
        {
            get
            {
                // Only the first attribute is checked, and HasValue2 is used, so an empty string
                // does not count for text types.
                if (this._attributes.Count > 0 && this._attributes[0].HasValue2)
                    return true;
                return false;
            }
        }
        public string ValueAsString
        {
            get
            {
                if (this.AttributeType.IsListType)
                {
                    // Joins the values with ", ". A separator is added only once text is
                    // non-empty, so values "", "b" give "b", while "a", "", "c" give "a, , c".
                    string text = "";
                    foreach (Attribute o in this.Attributes)
                    {
                        text += (text == "" ? "" : ", ") + o.ValueAsString;
                    }
                    return text;
                }
                else
                {
                    return this.SingleAttribute.ValueAsString;
                }
            }
        }
        public double? ValueAsDouble
        {
            get
            {
                return this.SingleAttribute.ValueAsDouble;
            }
        }
        public int? ValueAsInt
        {
            get
            {
                return this.SingleAttribute.ValueAsInt;
            }
        }
        public DateTime? ValueAsDateTime
        {
            get
            {
                return this.SingleAttribute.ValueAsDateTime;
            }
        }
        public DateTime? ValueAsDateTimeLocal
        {
            get
            {
                return this.SingleAttribute.ValueAsDateTimeLocal;
            }
        }
        /// <summary>
        /// Returns the first attribute's value boxed, picking the first filled slot in the order
        /// text, integer, double, date-time, entity reference. This order differs from the one used
        /// by ValueAsString.
        /// </summary>
        public object Value
        {
            get
            {
                if (this.SingleAttribute != null && this.SingleAttribute.HasValue)
                {
                    if(this.SingleAttribute.TextAttribute != null)
                        return this.SingleAttribute.TextAttribute;
                    if(this.SingleAttribute.IntAttribute.HasValue)
                        return this.SingleAttribute.IntAttribute.Value;
                    if (this.SingleAttribute.DoubleAttribute.HasValue)
                        return this.SingleAttribute.DoubleAttribute.Value;
                    if (this.SingleAttribute.DateTimeAttribute.HasValue)
                        return this.SingleAttribute.DateTimeAttribute.Value;
                    if (this.SingleAttribute.EntityRefAttribute != null)
                        return this.SingleAttribute.EntityRefAttribute;
                }
                return null;
            }
        }
    }
}
