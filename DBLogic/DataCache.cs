using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.Client;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Attribute = ElneRel.SmartDispo.BusinessObjects.Attribute;

namespace ElneRel.SmartDispo.DBLogic
{
    /// <summary>
    /// The client's copy of the server's data, and the lookups the business objects make through
    /// Common.DatabaseHelper. At the start of a session it loads every entity of the CachedTypes;
    /// then every SyncInterval it asks the server for the changes since its version, fetches what
    /// changed and puts it into its store, its EntityCollections and the registered entities.
    /// Writes through the CachedClient go in at once. The lists, the entities' notifications and
    /// the events are changed and raised on the SynchronizationContext the session was started on
    /// (the dispatcher of the user interface, as the sign-in runs there), inline where there is none.
    /// </summary>
    public class DataCache : IDatabaseHelper
    {
        public delegate void EntitiesChangedHandler(List<EntityBase> changedEntities);
        public delegate void CountsChangedHandler(long changedCount, long totalCount, long currentVersion);
        public delegate void CacheSyncEndedHandler();

        #region Fields

        /// <summary>
        /// The types held in full: the lists of the data model and the screens and what the
        /// business objects look up. Others (service reports, inventories) are followed only in
        /// the lists made for them.
        /// </summary>
        static readonly EntityTypes[] CachedTypes =
        {
            EntityTypes.etAsset, EntityTypes.etAssetType, EntityTypes.etCategory, EntityTypes.etLocation,
            EntityTypes.etTracker, EntityTypes.etTrackerType, EntityTypes.etUser, EntityTypes.etOrder,
            EntityTypes.etOrderItem, EntityTypes.etDelivery, EntityTypes.etAttributeGroup, EntityTypes.etAttributeType,
            EntityTypes.etConfiguration, EntityTypes.etUserGroup, EntityTypes.etServiceType, EntityTypes.etServiceTask,
            EntityTypes.etForm, EntityTypes.etAssetAvailability, EntityTypes.etOrganizationalUnit, EntityTypes.etEmployee,
            EntityTypes.etEnumerations, EntityTypes.etWorkTimeShift, EntityTypes.etCrew
        };

        public static readonly TimeSpan SyncInterval = TimeSpan.FromSeconds(2);

        /// <summary>
        /// The user configuration that keeps the IDs of the expanded categories, comma separated.
        /// </summary>
        public const string CategoryExpandedKey = "CATEGORY_EXPANDED";

        SynchronizationContext _context;
        readonly Dictionary<EntityTypes, Dictionary<long, EntityBase>> _store = CachedTypes.ToDictionary(t => t, t => new Dictionary<long, EntityBase>());
        readonly List<WeakReference<IEntityList>> _lists = new List<WeakReference<IEntityList>>();
        readonly List<EntityChangedNotifier> _notifiers = new List<EntityChangedNotifier>();
        readonly AutoResetEvent _wake = new AutoResetEvent(false);
        CachedClient _client;
        Action _initialRunDone;
        Thread _thread;
        volatile bool _stop;
        int _blocked;
        long _version;

        #endregion

        #region Properties and events

        /// <summary>
        /// The plain proxy of the session: its calls leave the cache as it is.
        /// </summary>
        public SmartDispoClientProxy InternalClient { get; private set; }

        public bool IsInitialRunDone { get; private set; }

        /// <summary>
        /// The highest version of the inventories (service reports) a screen has loaded itself;
        /// changes up to it are not fetched again.
        /// </summary>
        public long CurrentInventoryVersion { get; set; }

        public long CurrentServiceReportVersion { get; set; }

        /// <summary>
        /// The assets that changed in a sync run (a deleted one as it was last).
        /// </summary>
        public event EntitiesChangedHandler OnAssetsChanged;

        public event EntitiesChangedHandler OnAssetTimestampsChanged;

        /// <summary>
        /// Absences changed in a sync run: their count, the count of all changes of the run, and
        /// the server version after it.
        /// </summary>
        public event CountsChangedHandler OnEmployeeAbsenceTimespansChanged;

        /// <summary>
        /// After the first load and after every sync run.
        /// </summary>
        public event CacheSyncEndedHandler OnCacheSyncEnded;

        #endregion

        #region Session

        /// <summary>
        /// Begins a session: the first load on the cache's thread, then a sync every SyncInterval.
        /// client reads, cachedClient writes and raises the entity notifications; initialRunDone runs
        /// on the context once the lists are filled.
        /// </summary>
        internal void Start(SmartDispoClientProxy client, CachedClient cachedClient, Action initialRunDone)
        {
            Stop();
            _context = SynchronizationContext.Current;
            InternalClient = client;
            _client = cachedClient;
            _initialRunDone = initialRunDone;
            IsInitialRunDone = false;
            _version = CurrentInventoryVersion = CurrentServiceReportVersion = 0;
            _stop = false;
            _thread = new Thread(Run) { IsBackground = true, Name = "DataCache" };
            _thread.Start();
        }

        /// <summary>
        /// Ends the sync after the run under way.
        /// </summary>
        internal void Stop()
        {
            _stop = true;
            _wake.Set();
            _thread?.Join();
            _thread = null;
        }

        /// <summary>
        /// Holds the changes back (a bulk import through the InternalClient is under way), nested.
        /// </summary>
        public void Block()
        {
            Interlocked.Increment(ref _blocked);
        }

        /// <summary>
        /// The last Unblock syncs at once, which brings everything written meanwhile.
        /// </summary>
        public void Unblock()
        {
            if (Interlocked.Decrement(ref _blocked) == 0)
                _wake.Set();
        }

        void Run()
        {
            while (!_stop && !InitialRun())
                _wake.WaitOne(SyncInterval);
            while (!_stop)
            {
                _wake.WaitOne(SyncInterval);
                if (!_stop && _blocked == 0)
                    Sync();
            }
        }

        bool InitialRun()
        {
            ChangeSet now = InternalClient.GetChanges(long.MaxValue);
            if (now == null)
                return false;
            var loaded = new Dictionary<EntityTypes, List<EntityBase>>();
            foreach (EntityTypes type in CachedTypes)
            {
                loaded[type] = InternalClient.GetAll(type);
                if (loaded[type] == null)
                    return false;
            }
            lock (_store)
                foreach (var rows in loaded)
                {
                    _store[rows.Key].Clear();
                    foreach (EntityBase e in rows.Value)
                        _store[rows.Key][e.EntityID] = e;
                }
            _version = now.CurrentVersion;
            OnContext(() =>
            {
                foreach (IEntityList list in Lists())
                    if (loaded.TryGetValue(list.EntityType, out List<EntityBase> rows))
                        list.Fill(rows);
                IsInitialRunDone = true;
                _initialRunDone?.Invoke();
                OnCacheSyncEnded?.Invoke();
            });
            return true;
        }

        /// <summary>
        /// One change taken in: the entity now (null: deleted) and as it was before.
        /// </summary>
        class Applied
        {
            public EntityTypes Type;
            public long ID;
            public EntityBase Entity;
            public EntityBase Old;
        }

        void Sync()
        {
            ChangeSet changes = InternalClient.GetChanges(_version);
            if (changes == null)
                return;
            var last = new Dictionary<Tuple<EntityTypes, long>, ChangeRecord>();
            foreach (ChangeRecord r in changes.Changes.Where(r => r.Kind != ChangeKinds.Locked && r.Kind != ChangeKinds.Unlocked))
                last[Tuple.Create(r.EntityType, r.ID)] = r;
            var listed = new HashSet<EntityTypes>(Lists().Select(l => l.EntityType));
            var applied = new List<Applied>();
            foreach (ChangeRecord r in last.Values)
            {
                bool cached = _store.ContainsKey(r.EntityType);
                if (!cached && r.EntityType != EntityTypes.etAssetTimestamp && !listed.Contains(r.EntityType)
                    || r.EntityType == EntityTypes.etInventory && r.Version <= CurrentInventoryVersion
                    || r.EntityType == EntityTypes.etServiceReport && r.Version <= CurrentServiceReportVersion)
                    continue;
                EntityBase old = Find(r.EntityType, r.ID), e = null;
                if (r.Kind != ChangeKinds.Deleted)
                {
                    e = old != null && old.Version >= r.Version ? old : InternalClient.GetEntity(r.EntityType, r.ID);
                    // Without an answer the run ends here and the next one takes the changes again.
                    if (e == null && InternalClient.LastError_Status != ErrorCodes.NotFound)
                        return;
                }
                StoreSet(r.EntityType, r.ID, e);
                applied.Add(new Applied { Type = r.EntityType, ID = r.ID, Entity = e, Old = old });
            }
            _version = changes.CurrentVersion;
            long absences = last.Keys.Count(k => k.Item1 == EntityTypes.etEmployeeAbsenceTimespan);
            OnContext(() =>
            {
                foreach (Applied a in applied)
                    Apply(a.Type, a.ID, a.Entity);
                _client.RaiseNotifications(changes);
                List<EntityBase> assets = applied.Where(a => a.Type == EntityTypes.etAsset).Select(a => a.Entity ?? a.Old).Where(e => e != null).ToList();
                if (assets.Count > 0)
                    OnAssetsChanged?.Invoke(assets);
                List<EntityBase> stamps = applied.Where(a => a.Type == EntityTypes.etAssetTimestamp && a.Entity != null).Select(a => a.Entity).ToList();
                if (stamps.Count > 0)
                    OnAssetTimestampsChanged?.Invoke(stamps);
                if (absences > 0)
                    OnEmployeeAbsenceTimespansChanged?.Invoke(absences, last.Count, changes.CurrentVersion);
                OnCacheSyncEnded?.Invoke();
            });
        }

        /// <summary>
        /// Fetches the entity again and takes it in (or out, when the server has it no more).
        /// </summary>
        public void UpdateSingleEntity(EntityTypes type, long id)
        {
            EntityBase e = InternalClient.GetEntity(type, id);
            if (e == null && InternalClient.LastError_Status != ErrorCodes.NotFound)
                return;
            Changed(type, id, e);
        }

        /// <summary>
        /// An answer of the CachedClient: what it created, added or updated goes in, what it
        /// deleted goes out; nothing while the cache is blocked.
        /// </summary>
        internal void Written(string op, object[] args, object result)
        {
            if (_blocked > 0)
                return;
            if (op.StartsWith("Delete"))
            {
                if (Equals(result, true) && args.Length > 0 && args[0] is EntityBase deleted)
                    Changed(deleted.InheritEntityType, deleted.EntityID, null);
            }
            else if (op.StartsWith("Create") || op.StartsWith("Add") || op.StartsWith("Update"))
            {
                EntityBase e = result as EntityBase ?? (result as ServiceClient.UpdateServiceTaskResult)?.ServiceTask;
                if (e != null)
                    Changed(e.InheritEntityType, e.EntityID, e);
            }
        }

        void Changed(EntityTypes type, long id, EntityBase e)
        {
            StoreSet(type, id, e);
            OnContext(() => Apply(type, id, e));
        }

        /// <summary>
        /// Puts the change into the lists and tells the entities that refer to it. A held type
        /// takes what the store holds now, so a late answer can't bring back an older entity.
        /// </summary>
        void Apply(EntityTypes type, long id, EntityBase e)
        {
            if (_store.ContainsKey(type))
                e = Find(type, id);
            foreach (IEntityList list in Lists().Where(l => l.EntityType == type))
            {
                if (e == null)
                    list.Remove(id);
                else
                    list.Upsert(e);
            }
            List<EntityChangedNotifier> notifiers;
            lock (_notifiers)
            {
                _notifiers.RemoveAll(n => !n.IsAlive);
                notifiers = _notifiers.Where(n => n.EntityType == type).ToList();
            }
            foreach (EntityChangedNotifier n in notifiers)
                n.Changed(id);
        }

        void OnContext(Action action)
        {
            if (_context != null)
                _context.Post(_ => action(), null);
            else
                action();
        }

        #endregion

        #region Store and lists

        EntityBase Find(EntityTypes type, long id)
        {
            lock (_store)
                return _store.TryGetValue(type, out Dictionary<long, EntityBase> rows) && rows.TryGetValue(id, out EntityBase e) ? e : null;
        }

        /// <summary>
        /// The stored entities of a held type.
        /// </summary>
        internal List<T> Rows<T>(EntityTypes type)
        {
            lock (_store)
                return _store[type].Values.Cast<T>().ToList();
        }

        /// <summary>
        /// Only held types are stored, and never over a newer version.
        /// </summary>
        void StoreSet(EntityTypes type, long id, EntityBase e)
        {
            lock (_store)
            {
                if (!_store.TryGetValue(type, out Dictionary<long, EntityBase> rows))
                    return;
                if (e == null)
                    rows.Remove(id);
                else if (!rows.TryGetValue(id, out EntityBase stored) || stored.Version <= e.Version)
                    rows[id] = e;
            }
        }

        /// <summary>
        /// An EntityCollection made on this cache; once the first load is done, a list of a held
        /// type is filled at once.
        /// </summary>
        internal void Register(IEntityList list)
        {
            lock (_lists)
                _lists.Add(new WeakReference<IEntityList>(list));
            if (IsInitialRunDone && _store.ContainsKey(list.EntityType))
                list.Fill(Rows<EntityBase>(list.EntityType));
        }

        List<IEntityList> Lists()
        {
            lock (_lists)
            {
                _lists.RemoveAll(w => !w.TryGetTarget(out _));
                return _lists.Select(w => w.TryGetTarget(out IEntityList l) ? l : null).Where(l => l != null).ToList();
            }
        }

        #endregion

        #region Configuration

        /// <summary>
        /// The value of the user's own configuration (userID) or of the global one (null).
        /// </summary>
        internal string GetConfiguration(string name, long? userID)
        {
            return Rows<Configuration>(EntityTypes.etConfiguration).FirstOrDefault(c => c.UserID == userID && c.Name == name)?.Value;
        }

        /// <summary>
        /// Creates or updates the configuration through the CachedClient; false when the value is
        /// unchanged or the server refuses it.
        /// </summary>
        internal bool SetConfiguration(string name, string value, long? userID)
        {
            if (_client == null)
                return false;
            Configuration stored = Rows<Configuration>(EntityTypes.etConfiguration).FirstOrDefault(c => c.UserID == userID && c.Name == name);
            if (stored?.Value == value)
                return false;
            if (stored == null)
                return _client.CreateConfiguration(new Configuration { Name = name, Value = value, UserID = userID }) != null;
            var changed = (Configuration)stored.Clone();
            changed.Value = value;
            return _client.UpdateConfiguration(changed) != null;
        }

        #endregion

        #region IDatabaseHelper

        public void StoreCategoryIsExpanded(long catID, bool isExpanded)
        {
            long? user = _client?.CurrentUser?.UserID;
            if (user == null)
                return;
            var ids = new HashSet<string>((GetConfiguration(CategoryExpandedKey, user) ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            if (isExpanded ? ids.Add(catID.ToString()) : ids.Remove(catID.ToString()))
            {
                string value = string.Join(",", ids);
                Task.Run(() => SetConfiguration(CategoryExpandedKey, value, user));
            }
        }

        public AssetType GetAssetType(long atID) => Find(EntityTypes.etAssetType, atID) as AssetType;

        public Location GetLocation(long locID) => Find(EntityTypes.etLocation, locID) as Location;

        public AttributeType GetAttributeType(long attrTypeID) => Find(EntityTypes.etAttributeType, attrTypeID) as AttributeType;

        /// <summary>
        /// The attribute types of the entity kind; a tracker timestamp carries its tracker's readings too.
        /// </summary>
        public List<AttributeType> GetEntityAttributeTypes(EntityTypes t)
        {
            return Rows<AttributeType>(EntityTypes.etAttributeType).Where(a => a.EntityType == t
                || (t == EntityTypes.etTrackerTimestamp && a.EntityType == EntityTypes.etTracker)).ToList();
        }

        public AttributeGroup GetAttributeGroup(long attrGroupID) => Find(EntityTypes.etAttributeGroup, attrGroupID) as AttributeGroup;

        public Asset GetAsset(long assetID) => Find(EntityTypes.etAsset, assetID) as Asset;

        public Tracker GetTracker(long trackerID) => Find(EntityTypes.etTracker, trackerID) as Tracker;

        public TrackerType GetTrackerType(long trackerTypeID) => Find(EntityTypes.etTrackerType, trackerTypeID) as TrackerType;

        public User GetUser(long userID) => Find(EntityTypes.etUser, userID) as User;

        public OrderItem GetOrderItem(long orderItemID) => Find(EntityTypes.etOrderItem, orderItemID) as OrderItem;

        public Order GetOrder(long orderID) => Find(EntityTypes.etOrder, orderID) as Order;

        public Delivery GetDelivery(long deliveryID) => Find(EntityTypes.etDelivery, deliveryID) as Delivery;

        public Category GetCategory(long categoryID) => Find(EntityTypes.etCategory, categoryID) as Category;

        /// <summary>
        /// A held type from the store, any other from the server.
        /// </summary>
        public EntityBase GetEntity(EntityTypes type, long id)
        {
            return _store.ContainsKey(type) ? Find(type, id) : InternalClient?.GetEntity(type, id);
        }

        public EntityBase GetEntityFromDB(EntityTypes type, long id)
        {
            return InternalClient?.GetEntity(type, id);
        }

        /// <summary>
        /// The notifier raises PropertyChanged of idProperty and notifyProperty on the entity when
        /// the entity of propertyEntityType whose ID idProperty holds (a long, or a list of them)
        /// changes; it holds the entity weakly.
        /// </summary>
        public IEntityChangedNotifier RegisterNotification(EntityBase entity, EntityTypes propertyEntityType, string idProperty, string notifyProperty)
        {
            var notifier = new EntityChangedNotifier(this, entity, propertyEntityType, idProperty, notifyProperty);
            lock (_notifiers)
                _notifiers.Add(notifier);
            return notifier;
        }

        public IEntityChangedNotifier RegisterListNotification(EntityBase entity, EntityTypes propertyEntityType, string idProperty, string notifyProperty)
        {
            return RegisterNotification(entity, propertyEntityType, idProperty, notifyProperty);
        }

        internal void Unregister(EntityChangedNotifier notifier)
        {
            lock (_notifiers)
                _notifiers.Remove(notifier);
        }

        /// <summary>
        /// The server sends the attributes and documents with their entity, so there are none to
        /// add here.
        /// </summary>
        public List<Attribute> GetAttributes(long entityID, int entityType) => new List<Attribute>();

        public ObservableCollection<Document> GetDocuments(long entityID, int entityType) => new ObservableCollection<Document>();

        /// <summary>
        /// The global configuration value, null when there is none.
        /// </summary>
        public string GetConfigValue(string name) => GetConfiguration(name, null);

        /// <summary>
        /// The availability of the asset that covers the present moment.
        /// </summary>
        public AssetAvailability GetCurrentAvailability(long assetID)
        {
            DateTime now = DateTime.UtcNow;
            return Rows<AssetAvailability>(EntityTypes.etAssetAvailability).FirstOrDefault(a => a.AssetID == assetID && a.StartDate <= now && a.EndDate >= now);
        }

        public Enumerations GetEnumeration(string enumTypeKey, int keyValue)
        {
            return Rows<Enumerations>(EntityTypes.etEnumerations).FirstOrDefault(e => e.EnumTypeKey == enumTypeKey && e.KeyValue == keyValue);
        }

        #endregion
    }

    /// <summary>
    /// A registration of RegisterNotification / RegisterListNotification.
    /// </summary>
    sealed class EntityChangedNotifier : IEntityChangedNotifier
    {
        readonly DataCache _cache;
        readonly WeakReference<EntityBase> _entity;
        readonly string _idProperty;
        readonly string _notifyProperty;

        public EntityChangedNotifier(DataCache cache, EntityBase entity, EntityTypes type, string idProperty, string notifyProperty)
        {
            _cache = cache;
            _entity = new WeakReference<EntityBase>(entity);
            EntityType = type;
            _idProperty = idProperty;
            _notifyProperty = notifyProperty;
        }

        public EntityTypes EntityType { get; }

        public bool InCacheUpdate { get; private set; }

        public bool IsAlive => _entity.TryGetTarget(out _);

        public void Unregister()
        {
            _cache.Unregister(this);
        }

        /// <summary>
        /// The entity of EntityType with the ID changed.
        /// </summary>
        public void Changed(long id)
        {
            if (!_entity.TryGetTarget(out EntityBase entity))
                return;
            object value = entity.GetType().GetProperty(_idProperty)?.GetValue(entity);
            if (!(value is long single && single == id || value is IEnumerable<long> ids && ids.Contains(id)))
                return;
            InCacheUpdate = true;
            try
            {
                PropertyNotifier.Raise(entity, _idProperty);
                PropertyNotifier.Raise(entity, _notifyProperty);
            }
            finally
            {
                InCacheUpdate = false;
            }
        }
    }
}
