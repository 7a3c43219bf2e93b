// Stand-in for the SmartDispo server (its database): the real server is SQL-backed and cannot be
// had. This keeps every entity type in one XML file per table in the data folder.
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ElneRel.SmartDispo.StandInServer
{
    /// <summary>
    /// An answer other than success, carried back to the client as Status and Message.
    /// </summary>
    public class CallException : Exception
    {
        public int Status { get; }

        public CallException(int status, string message)
            : base(message)
        {
            Status = status;
        }
    }

    /// <summary>
    /// One table: the rows of one entity type under their primary key.
    /// </summary>
    class Table
    {
        public EntityTypes Type;
        public string Name;
        public string PrimaryKey;
        public SortedDictionary<long, EntityBase> Rows = new SortedDictionary<long, EntityBase>();
        public long NextID = 1;
    }

    /// <summary>
    /// The entities of every EntityTypes member that EntityBase.CreateEntity knows, found by their
    /// static TableName and PrimaryKey. Every write gets the next server version, which becomes the
    /// entity's Version, a record in the change feed and a History row. Stored rows are never
    /// changed in place, a write puts a new instance in, so answers can be written out while the
    /// next call runs. Callers hold the store's lock.
    /// </summary>
    public class Store
    {
        #region Fields

        readonly string _folder;
        readonly Dictionary<EntityTypes, Table> _tables = new Dictionary<EntityTypes, Table>();
        readonly Dictionary<string, EntityTypes> _typeNames = new Dictionary<string, EntityTypes>();
        readonly List<ChangeRecord> _changes;
        readonly List<History> _history;
        readonly Dictionary<string, Action> _unsaved = new Dictionary<string, Action>();

        #endregion

        public long Version { get; private set; }

        #region Constructor

        public Store(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
            foreach (EntityTypes t in Enum.GetValues(typeof(EntityTypes)))
            {
                EntityBase sample = EntityBase.CreateEntity(t);
                if (sample == null || _tables.ContainsKey(t))
                    continue;
                Type type = sample.GetType();
                var table = new Table
                {
                    Type = t,
                    Name = (string)type.GetField("TableName", BindingFlags.Public | BindingFlags.Static).GetValue(null),
                    PrimaryKey = (string)type.GetField("PrimaryKey", BindingFlags.Public | BindingFlags.Static).GetValue(null)
                };
                foreach (EntityBase e in Load<List<EntityBase>>(table.Name))
                {
                    table.Rows[e.EntityID] = e;
                    table.NextID = Math.Max(table.NextID, e.EntityID + 1);
                    Version = Math.Max(Version, e.Version);
                }
                _tables[t] = table;
                _typeNames[type.Name] = t;
            }
            _changes = Load<List<ChangeRecord>>("changes");
            _history = Load<List<History>>("history");
            if (_changes.Count > 0)
                Version = Math.Max(Version, _changes[_changes.Count - 1].Version);
        }

        /// <summary>
        /// &lt;name&gt;.xml of the data folder; the default of T when there is none yet.
        /// </summary>
        internal T Load<T>(string name) where T : new()
        {
            string path = Path.Combine(_folder, name + ".xml");
            if (!File.Exists(path))
                return new T();
            using (FileStream fs = File.OpenRead(path))
                return Wire.Read<T>(fs);
        }

        /// <summary>
        /// Keeps the file's new content until Flush, so a call that writes many rows stores each
        /// file once.
        /// </summary>
        internal void Save<T>(string name, T value)
        {
            string path = Path.Combine(_folder, name + ".xml");
            _unsaved[name] = () =>
            {
                using (FileStream fs = File.Create(path + ".new"))
                    Wire.Write(fs, value);
                File.Copy(path + ".new", path, true);
                File.Delete(path + ".new");
            };
        }

        /// <summary>
        /// Writes the files saved since the last flush, at the end of each call.
        /// </summary>
        public void Flush()
        {
            foreach (Action save in _unsaved.Values)
                save();
            _unsaved.Clear();
        }

        #endregion

        #region Reading

        /// <summary>
        /// The type of a class name as the calls spell it: "Asset", and also "Enumeration" for
        /// the class Enumerations.
        /// </summary>
        public EntityTypes? TypeByName(string name)
        {
            EntityTypes t;
            if (_typeNames.TryGetValue(name, out t) || _typeNames.TryGetValue(name + "s", out t))
                return t;
            return null;
        }

        Table TableOf(EntityTypes type)
        {
            Table table;
            if (!_tables.TryGetValue(type, out table))
                throw new CallException(ErrorCodes.NotFound, "No table for " + type);
            return table;
        }

        public IEnumerable<EntityBase> Rows(EntityTypes type) => TableOf(type).Rows.Values;

        public IEnumerable<History> History => _history;

        public EntityBase Find(EntityTypes type, long id)
        {
            EntityBase e;
            TableOf(type).Rows.TryGetValue(id, out e);
            return e;
        }

        public EntityBase Get(EntityTypes type, long id)
        {
            EntityBase e = Find(type, id);
            if (e == null)
                throw new CallException(ErrorCodes.NotFound, type + " " + id + " does not exist");
            return e;
        }

        /// <summary>
        /// The change records after the given version, oldest first.
        /// </summary>
        public List<ChangeRecord> ChangesSince(long version) => _changes.Where(c => c.Version > version).ToList();

        #endregion

        #region Writing

        /// <summary>
        /// Stores a new entity under the next ID of its table; the ID it came with is ignored.
        /// </summary>
        public EntityBase Create(EntityBase e, long userID, string operation)
        {
            Table table = TableOf(e.InheritEntityType);
            DateTime now = DateTime.UtcNow;
            e.SetFieldValue(table.PrimaryKey, table.NextID++);
            e.CreatedAt = now;
            e.CreatedBy = userID;
            return Write(table, e, now, userID, ChangeKinds.Created, operation);
        }

        /// <summary>
        /// Replaces the stored entity. The entity must carry the Version it was read with; an older
        /// one means someone else wrote in between, and the write is refused.
        /// </summary>
        public EntityBase Update(EntityBase e, long userID, string operation)
        {
            Table table = TableOf(e.InheritEntityType);
            EntityBase stored = Get(table.Type, e.EntityID);
            if (stored.Version != e.Version)
                throw new CallException(ErrorCodes.VersionConflict, table.Type + " " + e.EntityID + " was changed in the meantime (version " + stored.Version + ", yours " + e.Version + ")");
            e.CreatedAt = stored.CreatedAt;
            e.CreatedBy = stored.CreatedBy;
            return Write(table, e, DateTime.UtcNow, userID, ChangeKinds.Updated, operation);
        }

        EntityBase Write(Table table, EntityBase e, DateTime now, long userID, ChangeKinds kind, string operation)
        {
            e.ModifiedAt = now;
            e.ModifiedBy = userID;
            e.Version = Version + 1;
            table.Rows[e.EntityID] = e;
            Save(table.Name, table.Rows.Values.ToList());
            AddChange(table.Type, e.EntityID, kind);
            AddHistory(table.Type, e.EntityID, userID, operation, e.EntityName);
            return e;
        }

        /// <summary>
        /// Puts in a new instance of a stored entity whose columns only the server keeps have
        /// changed: no edit, so it keeps its Version and no History row is written; the change
        /// feed still tells the caches to fetch it again.
        /// </summary>
        public void Refresh(EntityBase e)
        {
            Table table = TableOf(e.InheritEntityType);
            Get(table.Type, e.EntityID);
            table.Rows[e.EntityID] = e;
            Save(table.Name, table.Rows.Values.ToList());
            AddChange(table.Type, e.EntityID, ChangeKinds.Updated);
        }

        public bool Delete(EntityTypes type, long id, long userID, string operation)
        {
            Table table = TableOf(type);
            if (!table.Rows.Remove(id))
                throw new CallException(ErrorCodes.NotFound, type + " " + id + " does not exist");
            Save(table.Name, table.Rows.Values.ToList());
            AddChange(type, id, ChangeKinds.Deleted);
            AddHistory(type, id, userID, operation, null);
            return true;
        }

        /// <summary>
        /// Puts one record in the change feed, under the next version.
        /// </summary>
        public void AddChange(EntityTypes type, long id, ChangeKinds kind)
        {
            Version++;
            _changes.Add(new ChangeRecord { Version = Version, EntityType = type, ID = id, Kind = kind });
            Save("changes", _changes);
        }

        void AddHistory(EntityTypes type, long id, long userID, string operation, string message)
        {
            ResourceTypes rt;
            _history.Add(new History
            {
                HistoryID = _history.Count == 0 ? 1 : _history[_history.Count - 1].HistoryID + 1,
                CreatedAt = DateTime.UtcNow,
                CreatedBy = userID,
                MessageType = HistoryMessageTypes.hmtInformation,
                ResourceType = Enum.TryParse("rt" + type.ToString().Substring(2), out rt) ? rt : (ResourceTypes?)null,
                ResourceID = id,
                Operation = operation,
                Message = message
            });
            Save("history", _history);
        }

        #endregion
    }
}
