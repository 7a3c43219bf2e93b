// Stand-in for the SmartDispo server, which cannot be had: a small working replacement that answers
// the calls of the client proxy (DBLogic) over HTTP on the loopback address.
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.Client;
using ElneRel.SmartDispo.DBLogic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace ElneRel.SmartDispo.StandInServer
{
    /// <summary>
    /// One call being answered: its op, arguments and the caller's session.
    /// </summary>
    class Call
    {
        public string Op;
        public object[] Args;
        public Session Session;

        public long UserID => Session.UserID;

        public T Arg<T>(int i) => i < Args.Length && Args[i] != null ? (T)Args[i] : default(T);
    }

    /// <summary>
    /// GET /version answers the version text; POST /call/&lt;op&gt; takes a CallRequest and answers
    /// a CallReply. Every op but Login needs the cookie SmartDispoSession of a live session. Calls
    /// run one at a time.
    /// </summary>
    public partial class Server : IDisposable
    {
        #region Fields

        public static readonly TimeSpan SessionLifetime = TimeSpan.FromHours(24);
        public const string StartUser = "admin";
        const string StartPassword = "admin";

        readonly HttpListener _listener = new HttpListener();
        readonly string _folder;
        readonly Store _store;
        readonly Dictionary<long, string> _passwords;
        readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        readonly Dictionary<Tuple<EntityTypes, long>, string> _locks = new Dictionary<Tuple<EntityTypes, long>, string>();
        readonly Dictionary<string, Func<Call, object>> _ops;
        static readonly Regex CrudOp = new Regex(@"^(Get|Create|Add|Update|Delete)(\w+)$");

        #endregion

        #region Start and stop

        public Server(int port, string folder)
        {
            _folder = folder;
            _store = new Store(folder);
            _passwords = _store.Load<Dictionary<long, string>>("passwords");
            if (!_store.Rows(EntityTypes.etUser).Any())
            {
                var admin = new User { Username = StartUser, Firstname = "Admin", IsAdmin = true, Password = StartPassword };
                Write(new Call { Op = "CreateUser", Session = new Session() }, admin, false);
            }
            CreateBuiltInRows();
            _store.Flush();
            _ops = Operations();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string path = context.Request.Url.AbsolutePath;
                if (path == "/version")
                {
                    byte[] text = Encoding.UTF8.GetBytes(typeof(Server).Assembly.GetName().Version.ToString());
                    response.ContentType = "text/plain; charset=utf-8";
                    response.OutputStream.Write(text, 0, text.Length);
                }
                else if (path.StartsWith("/call/") && context.Request.HttpMethod == "POST")
                {
                    CallRequest request = Wire.Read<CallRequest>(context.Request.InputStream);
                    Cookie cookie = context.Request.Cookies[Wire.SessionCookieName];
                    CallReply reply = Answer(path.Substring(6), request.Args ?? new object[0], cookie?.Value);
                    response.ContentType = "text/xml; charset=utf-8";
                    Wire.Write(response.OutputStream, reply);
                }
                else
                    response.StatusCode = (int)HttpStatusCode.NotFound;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                response.StatusCode = (int)HttpStatusCode.InternalServerError;
            }
            finally
            {
                response.Close();
            }
        }

        CallReply Answer(string op, object[] args, string sessionID)
        {
            try
            {
                lock (_store)
                    try
                    {
                        var call = new Call { Op = op, Args = args };
                        if (op == "Login")
                            return new CallReply { Result = Login(call.Arg<string>(0), call.Arg<string>(1)) };
                        call.Session = SessionOf(sessionID);
                        Func<Call, object> handler;
                        if (_ops.TryGetValue(op, out handler))
                            return new CallReply { Result = handler(call) };
                        return new CallReply { Result = Crud(call) };
                    }
                    finally
                    {
                        _store.Flush();
                    }
            }
            catch (CallException ex)
            {
                return new CallReply { Status = ex.Status, Message = ex.Message };
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(op + ": " + ex);
                return new CallReply { Status = ErrorCodes.Failed, Message = ex.Message };
            }
        }

        #endregion

        #region Sign-in

        /// <summary>
        /// The licence check stays in force: this stand-in has no licence to give. Every session
        /// gets a licence with no features whose validity has ended; no key, setting or date
        /// changes that.
        /// </summary>
        static LicenseInfo RefusedLicense()
        {
            return new LicenseInfo
            {
                Customer = "",
                ValidUntil = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc),
                Features = new List<LicenseFeatures>()
            };
        }

        SessionInfo Login(string username, string password)
        {
            User user = _store.Rows(EntityTypes.etUser).Cast<User>()
                .FirstOrDefault(u => !u.IsArchived && string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase));
            string hash;
            if (user == null || password == null || !_passwords.TryGetValue(user.UserID, out hash) || !Verify(password, hash))
                throw new CallException(ErrorCodes.Refused, "Unknown user or wrong password");
            var session = new Session
            {
                SessionID = Guid.NewGuid().ToString("N"),
                UserID = user.UserID,
                CreatedAt = DateTime.UtcNow,
                LastAccess = DateTime.UtcNow,
                ClientType = ClientType.stDesktop
            };
            _sessions[session.SessionID] = session;
            return SessionInfo(session);
        }

        SessionInfo SessionInfo(Session session)
        {
            return new SessionInfo
            {
                SessionID = session.SessionID,
                Expires = session.LastAccess + SessionLifetime,
                User = SignedInUser(session.UserID),
                License = RefusedLicense(),
                AvailableClientVersion = GlobalConfiguration(ConfigurationNames.AvailableClientVersion),
                ClientInstaller = GlobalConfiguration(ConfigurationNames.ClientInstaller)
            };
        }

        string GlobalConfiguration(string name)
        {
            return _store.Rows(EntityTypes.etConfiguration).Cast<Configuration>()
                .FirstOrDefault(c => c.UserID == null && c.Name == name)?.Value;
        }

        /// <summary>
        /// The live session of the cookie; each call keeps it alive for another SessionLifetime.
        /// </summary>
        Session SessionOf(string sessionID)
        {
            Session session;
            if (sessionID == null || !_sessions.TryGetValue(sessionID, out session))
                throw new CallException(ErrorCodes.NotSignedIn, "Not signed in");
            if (session.LastAccess + SessionLifetime < DateTime.UtcNow)
            {
                EndSession(session);
                throw new CallException(ErrorCodes.NotSignedIn, "The session has expired");
            }
            session.LastAccess = DateTime.UtcNow;
            return session;
        }

        void EndSession(Session session)
        {
            _sessions.Remove(session.SessionID);
            foreach (var held in _locks.Where(l => l.Value == session.SessionID).ToList())
                Unlock(held.Key);
        }

        static string Hash(string password)
        {
            var salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);
            using (var kdf = new Rfc2898DeriveBytes(password, salt, 10000))
                return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(kdf.GetBytes(32));
        }

        static bool Verify(string password, string hash)
        {
            string[] parts = hash.Split(':');
            using (var kdf = new Rfc2898DeriveBytes(password, Convert.FromBase64String(parts[0]), 10000))
                return Convert.ToBase64String(kdf.GetBytes(32)) == parts[1];
        }

        #endregion

        #region Locks

        static Tuple<EntityTypes, long> LockKey(EntityTypes type, long id) => Tuple.Create(type, id);

        /// <summary>
        /// Takes the lock for the caller's session; false when another session holds it.
        /// </summary>
        bool Lock(Call c, EntityReference entity)
        {
            var key = LockKey(entity.EntityType, entity.EntityID);
            string holder;
            if (_locks.TryGetValue(key, out holder))
                return holder == c.Session.SessionID;
            _store.Get(entity.EntityType, entity.EntityID);
            _locks[key] = c.Session.SessionID;
            _store.AddChange(entity.EntityType, entity.EntityID, ChangeKinds.Locked);
            return true;
        }

        void Unlock(Tuple<EntityTypes, long> key)
        {
            _locks.Remove(key);
            _store.AddChange(key.Item1, key.Item2, ChangeKinds.Unlocked);
        }

        /// <summary>
        /// Writes to an entity that another session has locked are refused.
        /// </summary>
        void CheckLock(Call c, EntityBase e)
        {
            string holder;
            if (_locks.TryGetValue(LockKey(e.InheritEntityType, e.EntityID), out holder) && holder != c.Session.SessionID)
                throw new CallException(ErrorCodes.Refused, e.InheritEntityType + " " + e.EntityID + " is locked by another user");
        }

        #endregion

        #region Entities

        /// <summary>
        /// A user's own configuration rows (UserID set) are seen by that user only.
        /// </summary>
        static bool Visible(EntityBase e, Call c)
        {
            var cfg = e as Configuration;
            return cfg == null || cfg.UserID == null || cfg.UserID == c.UserID;
        }

        EntityBase Get(Call c, EntityTypes type, long id)
        {
            EntityBase e = _store.Get(type, id);
            if (!Visible(e, c))
                throw new CallException(ErrorCodes.NotFound, type + " " + id + " does not exist");
            return e;
        }

        /// <summary>
        /// Get&lt;Name&gt;(id, ...), Create or Add&lt;Name&gt;(entity), Update&lt;Name&gt;(entity) and
        /// Delete&lt;Name&gt;(entity) for every entity type.
        /// </summary>
        object Crud(Call c)
        {
            Match m = CrudOp.Match(c.Op);
            EntityTypes? type = m.Success ? _store.TypeByName(m.Groups[2].Value) : null;
            if (type == null)
                throw new CallException(ErrorCodes.UnknownCall, "Unknown call " + c.Op);
            if (m.Groups[1].Value == "Get")
                return Get(c, type.Value, c.Arg<long>(0));

            var e = c.Arg<EntityBase>(0);
            if (e == null || e.InheritEntityType != type.Value)
                throw new CallException(ErrorCodes.Failed, c.Op + " needs a " + m.Groups[2].Value);
            switch (m.Groups[1].Value)
            {
                case "Update":
                    return Write(c, e, true);
                case "Delete":
                    Get(c, e.InheritEntityType, e.EntityID);
                    CheckLock(c, e);
                    _locks.Remove(LockKey(e.InheritEntityType, e.EntityID));
                    return _store.Delete(e.InheritEntityType, e.EntityID, c.UserID, c.Op);
                default:
                    return Write(c, e, false);
            }
        }

        /// <summary>
        /// Creates or updates after the rules of the entity's type. A Password set on a user
        /// becomes that user's password and is not stored with the user.
        /// </summary>
        EntityBase Write(Call c, EntityBase e, bool update)
        {
            if (update)
            {
                Get(c, e.InheritEntityType, e.EntityID);
                CheckLock(c, e);
            }
            if (!Visible(e, c))
                throw new CallException(ErrorCodes.Refused, "The configuration of another user can't be written");
            CheckRules(e);
            GiveNumber(e);
            var user = e as User;
            string password = user?.Password;
            if (user != null)
                user.Password = null;
            EntityBase stored = update ? _store.Update(e, c.UserID, c.Op) : _store.Create(e, c.UserID, c.Op);
            StoreItems(c, stored);
            StoreChildRows(stored, update);
            if (!string.IsNullOrEmpty(password))
            {
                _passwords[stored.EntityID] = Hash(password);
                _store.Save("passwords", _passwords);
            }
            return stored;
        }

        /// <summary>
        /// An order's, a delivery note's and an inventory's items are rows of their own too, with
        /// their own IDs: the timeline's spans and the cache look them up one by one.
        /// </summary>
        void StoreItems(Call c, EntityBase parent)
        {
            IEnumerable<EntityBase> items = (IEnumerable<EntityBase>)(parent as Order)?.OrderItems ?? (IEnumerable<EntityBase>)(parent as Delivery)?.DeliveryItems ?? (parent as Inventory)?.Items;
            if (items == null)
                return;
            foreach (EntityBase item in items.ToList())
            {
                item.SetFieldValue(parent.PrimaryKey, parent.EntityID);
                EntityBase known = item.EntityID > 0 ? _store.Find(item.InheritEntityType, item.EntityID) : null;
                if (known != null)
                {
                    item.Version = known.Version;
                    _store.Update(item, c.UserID, c.Op);
                }
                else
                    _store.Create(item, c.UserID, c.Op);
            }
            _store.Save(parent.TableName, _store.Rows(parent.InheritEntityType).ToList());
        }

        #endregion

        #region Files and mail

        string FilePath(long fileReferenceID)
        {
            string dir = Path.Combine(_folder, "files");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, fileReferenceID.ToString());
        }

        object UploadStream(Call c)
        {
            var content = c.Arg<byte[]>(0);
            var fr = (FileReference)Get(c, EntityTypes.etFileReference, c.Arg<long>(1)).Clone();
            File.WriteAllBytes(FilePath(fr.FileReferenceID), content);
            fr.FileLength = content.Length;
            _store.Update(fr, c.UserID, c.Op);
            return true;
        }

        object GetFileContent(Call c)
        {
            long id = Get(c, EntityTypes.etFileReference, c.Arg<long>(0)).EntityID;
            if (!File.Exists(FilePath(id)))
                throw new CallException(ErrorCodes.NotFound, "File " + id + " has no content yet");
            return File.ReadAllBytes(FilePath(id));
        }

        /// <summary>
        /// There is no mail server behind the stand-in: the message is written as an .eml file to
        /// the outbox folder of the data folder, with the attached entity rendered as the
        /// stand-in's PDF.
        /// </summary>
        object SendMail(Call c)
        {
            string dir = Path.Combine(_folder, "outbox");
            Directory.CreateDirectory(dir);
            var attached = c.Arg<EntityReference>(5);
            var mail = new StringBuilder();
            mail.Append("Date: ").Append(DateTime.UtcNow.ToString("r")).Append("\r\n");
            mail.Append("To: ").Append(c.Arg<string>(1)).Append(" <").Append(c.Arg<string>(0)).Append(">\r\n");
            mail.Append("Subject: ").Append(c.Arg<string>(2)).Append("\r\n");
            string text = "Content-Type: text/plain; charset=utf-8\r\n\r\n" + c.Arg<string>(3);
            if (attached != null)
            {
                string boundary = Guid.NewGuid().ToString("N");
                mail.Append("MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=").Append(boundary).Append("\r\n\r\n--").Append(boundary).Append("\r\n")
                    .Append(text).Append("\r\n--").Append(boundary).Append("\r\nContent-Type: application/pdf\r\nContent-Disposition: attachment; filename=\"")
                    .Append(c.Arg<string>(7)).Append("\"\r\nContent-Transfer-Encoding: base64\r\n\r\n")
                    .Append(Convert.ToBase64String(Render(Get(c, attached.EntityType, attached.EntityID)), Base64FormattingOptions.InsertLineBreaks))
                    .Append("\r\n--").Append(boundary).Append("--\r\n");
            }
            else
                mail.Append(text);
            File.WriteAllText(Path.Combine(dir, DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".eml"), mail.ToString());
            return true;
        }

        #endregion

        #region Operations

        /// <summary>
        /// The calls that are more than Get, Create, Update or Delete of one entity.
        /// </summary>
        Dictionary<string, Func<Call, object>> Operations()
        {
            var ops = new Dictionary<string, Func<Call, object>>
            {
                ["ResumeSession"] = c => SessionInfo(c.Session),
                ["Logout"] = c => { EndSession(c.Session); return true; },
                ["GetAll"] = c => _store.Rows(c.Arg<EntityTypes>(0)).Where(e => Visible(e, c)).ToList(),
                ["GetEntity"] = c => Get(c, c.Arg<EntityTypes>(0), c.Arg<long>(1)),
                ["GetChanges"] = c => new ChangeSet
                {
                    CurrentVersion = _store.Version,
                    Changes = _store.ChangesSince(c.Arg<long>(0)).Where(r => r.EntityType != EntityTypes.etConfiguration
                        || (_store.Find(r.EntityType, r.ID) is EntityBase e ? Visible(e, c) : true)).ToList()
                },
                ["LockEntity"] = c => Lock(c, c.Arg<EntityReference>(0)),
                ["UnlockEntity"] = c =>
                {
                    var entity = c.Arg<EntityReference>(0);
                    var key = LockKey(entity.EntityType, entity.EntityID);
                    string holder;
                    if (!_locks.TryGetValue(key, out holder) || holder != c.Session.SessionID)
                        return false;
                    Unlock(key);
                    return true;
                },
                ["GetLockEntity"] = c =>
                {
                    var entity = c.Arg<EntityReference>(0);
                    string holder;
                    if (!_locks.TryGetValue(LockKey(entity.EntityType, entity.EntityID), out holder))
                        return null;
                    return new EntityLock { EntityTypeEnum = entity.EntityType, EntityID = entity.EntityID, HasOwnership = holder == c.Session.SessionID };
                },
                ["GetLockedEntities"] = c => _locks.Select(l => new EntityLock
                {
                    EntityTypeEnum = l.Key.Item1,
                    EntityID = l.Key.Item2,
                    HasOwnership = l.Value == c.Session.SessionID
                }).ToList(),
                ["SendMail"] = SendMail,
                ["GetRenderEntityContent"] = RenderEntityContent,
                ["UpdateServiceTask"] = c => new ServiceClient.UpdateServiceTaskResult { ServiceTask = (ServiceTask)Write(c, c.Arg<ServiceTask>(0), true) },
                ["PreCreateFileReference"] = c =>
                {
                    string name = c.Arg<string>(0);
                    var fr = new FileReference
                    {
                        Name = name,
                        FileName = name,
                        FileExtension = Path.GetExtension(name),
                        FileCreationTime = c.Arg<DateTime>(1),
                        FileLastWriteTime = c.Arg<DateTime>(2)
                    };
                    return Write(c, fr, false);
                },
                ["UploadStream"] = UploadStream,
                ["GetFileContent"] = GetFileContent,
            };
            AddQueries(ops);
            AddTracking(ops);
            AddInventories(ops);
            return ops;
        }

        #endregion
    }
}
