using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace ElneRel.SmartDispo.DBLogic
{
    /// <summary>
    /// What the cache needs of a list it keeps current, whatever its entity type.
    /// </summary>
    interface IEntityList
    {
        EntityTypes EntityType { get; }
        void Fill(IEnumerable<EntityBase> entities);
        void Upsert(EntityBase entity);
        void Remove(long id);
    }

    /// <summary>
    /// The entities of one type, kept current by the DataCache it is made with: the cache fills it
    /// with what it holds of the type and puts in every created, changed or deleted entity (an
    /// entity that changed replaces the one with its ID). For types the cache does not hold in full
    /// (service reports, inventories) the owner fills it and the cache keeps those entities current.
    /// Changes arrive on the cache's synchronization context.
    /// </summary>
    public class EntityCollection<T> : ObservableCollectionEx<T>, IEntityList where T : EntityBase
    {
        #region Fields

        readonly Func<T, bool> _member;
        readonly List<WeakReference<ObservedEntity<T>>> _observers = new List<WeakReference<ObservedEntity<T>>>();

        #endregion

        #region Constructors

        public EntityCollection(DataCache cache)
            : this(cache, null)
        {
        }

        /// <summary>
        /// member chooses the entities of the type that belong in the list (null: all).
        /// </summary>
        public EntityCollection(DataCache cache, Func<T, bool> member)
        {
            _member = member;
            EntityType = ((T)Activator.CreateInstance(typeof(T))).InheritEntityType;
            cache.Register(this);
        }

        #endregion

        public EntityTypes EntityType { get; }

        /// <summary>
        /// The entity with the ID, or null.
        /// </summary>
        public T Get(long id)
        {
            return this.FirstOrDefault(e => e.EntityID == id);
        }

        #region Observed entities

        /// <summary>
        /// A holder of one entity of the list. With followChanges, an entity that changes in the
        /// list replaces the held one (a deleted one leaves null) and the owner's PropertyChanged
        /// is raised for propertyName; without, the held entity is left as it is (an edit copy).
        /// </summary>
        public ObservedEntity<T> GetObservedEntity(INotifyPropertyChanged owner, string propertyName, bool followChanges = true)
        {
            var observed = new ObservedEntity<T>(owner, propertyName, followChanges);
            if (followChanges)
            {
                _observers.RemoveAll(w => !w.TryGetTarget(out _));
                _observers.Add(new WeakReference<ObservedEntity<T>>(observed));
            }
            return observed;
        }

        public ObservedEntity<T> GetObservedEntity(bool followChanges)
        {
            return GetObservedEntity(null, null, followChanges);
        }

        void ForObservers(Action<ObservedEntity<T>> action)
        {
            foreach (var w in _observers.ToList())
                if (w.TryGetTarget(out ObservedEntity<T> observed))
                    action(observed);
        }

        #endregion

        #region Kept current by the cache

        void IEntityList.Fill(IEnumerable<EntityBase> entities)
        {
            CheckReentrancy();
            Items.Clear();
            AddRangeFast(entities.Cast<T>().Where(e => _member == null || _member(e)));
            ForObservers(o => { if (o.Entity != null && Get(o.Entity.EntityID) is T e) o.Changed(e); });
        }

        void IEntityList.Upsert(EntityBase entity)
        {
            var e = (T)entity;
            if (_member != null && !_member(e))
            {
                ((IEntityList)this).Remove(e.EntityID);
                return;
            }
            int index = IndexOf(Get(e.EntityID));
            if (index < 0)
                Add(e);
            else if (!ReferenceEquals(this[index], e))
                this[index] = e;
            ForObservers(o => o.Changed(e));
        }

        void IEntityList.Remove(long id)
        {
            T e = Get(id);
            if (e == null)
                return;
            Remove(e);
            ForObservers(o => o.Removed(id));
        }

        #endregion
    }

    /// <summary>
    /// One entity a screen shows out of an EntityCollection (see GetObservedEntity).
    /// </summary>
    public class ObservedEntity<T> where T : EntityBase
    {
        readonly INotifyPropertyChanged _owner;
        readonly string _propertyName;
        readonly bool _followChanges;

        internal ObservedEntity(INotifyPropertyChanged owner, string propertyName, bool followChanges)
        {
            _owner = owner;
            _propertyName = propertyName;
            _followChanges = followChanges;
        }

        public T Entity { get; set; }

        internal void Changed(T entity)
        {
            if (Entity == null || ReferenceEquals(Entity, entity) || Entity.EntityID != entity.EntityID)
                return;
            Entity = entity;
            PropertyNotifier.Raise(_owner, _propertyName);
        }

        internal void Removed(long id)
        {
            if (Entity == null || Entity.EntityID != id)
                return;
            Entity = null;
            PropertyNotifier.Raise(_owner, _propertyName);
        }
    }

    /// <summary>
    /// Raises PropertyChanged of another object: the event's delegate field is read, as the event
    /// itself can only be raised from inside its class.
    /// </summary>
    static class PropertyNotifier
    {
        public static void Raise(object target, string propertyName)
        {
            if (target == null || propertyName == null)
                return;
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(nameof(INotifyPropertyChanged.PropertyChanged), BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null && typeof(PropertyChangedEventHandler).IsAssignableFrom(field.FieldType))
                {
                    ((PropertyChangedEventHandler)field.GetValue(target))?.Invoke(target, new PropertyChangedEventArgs(propertyName));
                    return;
                }
            }
        }
    }
}
