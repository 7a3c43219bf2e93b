using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace ElneRel.SmartDispo.DBLogic
{
    public delegate void EntityNotificationHandler(EntityTypes type, long id, long version);

    /// <summary>
    /// The client side of every server call. Each call is a POST of its arguments to
    /// &lt;server&gt;/call/&lt;op&gt; as data contract XML; the answer is a CallReply. A failed call
    /// returns null (false, 0) and leaves its code and text in LastError_Status and
    /// LastError_Message. The session is the cookie SmartDispoSession; proxies built over one
    /// CookieContainer share it.
    /// </summary>
    public partial class SmartDispoClientProxy
    {
        #region Fields

        readonly Uri _baseUri;
        readonly CookieContainer _cookies;

        #endregion

        #region Constructors

        public SmartDispoClientProxy(string serverUrl)
            : this(serverUrl, new CookieContainer())
        {
        }

        public SmartDispoClientProxy(string serverUrl, CookieContainer cookies)
        {
            _baseUri = ServiceClient.BaseUri(serverUrl);
            _cookies = cookies;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The signed-in user, null before Login and after Logout.
        /// </summary>
        public User CurrentUser { get; protected set; }

        /// <summary>
        /// The licence the server handed out at sign-in; the server is its only source.
        /// </summary>
        public LicenseInfo License { get; protected set; }

        public int LastError_Status { get; protected set; }

        public string LastError_Message { get; protected set; }

        public string AvailableClientVersion { get; protected set; }

        /// <summary>
        /// The address the installer of AvailableClientVersion is downloaded from.
        /// </summary>
        public string ClientInstaller { get; protected set; }

        /// <summary>
        /// "SmartDispoSession=&lt;id&gt;; expires=&lt;ISO 8601 date&gt;", or null without a session.
        /// The date is written without '=' and ';', so App.Restart can split the text and parse it
        /// in any culture.
        /// </summary>
        public string SessionCookie
        {
            get
            {
                Cookie c = _cookies.GetCookies(_baseUri)[Wire.SessionCookieName];
                if (c == null)
                    return null;
                return Wire.SessionCookieName + "=" + c.Value + "; expires=" + c.Expires.ToUniversalTime().ToString("o");
            }
        }

        #endregion

        #region Events

        public event EntityNotificationHandler EntityCreatedNotification;
        public event EntityNotificationHandler EntityUpdatedNotification;
        public event EntityNotificationHandler EntityDeletedNotification;
        public event EntityNotificationHandler EntityLockedNotification;
        public event EntityNotificationHandler EntityUnlockedNotification;

        /// <summary>
        /// Raises the notification of each record of the change set, in order, on the calling
        /// thread.
        /// </summary>
        public void RaiseNotifications(ChangeSet changes)
        {
            foreach (ChangeRecord r in changes.Changes)
            {
                EntityNotificationHandler handler = null;
                switch (r.Kind)
                {
                    case ChangeKinds.Created: handler = EntityCreatedNotification; break;
                    case ChangeKinds.Updated: handler = EntityUpdatedNotification; break;
                    case ChangeKinds.Deleted: handler = EntityDeletedNotification; break;
                    case ChangeKinds.Locked: handler = EntityLockedNotification; break;
                    case ChangeKinds.Unlocked: handler = EntityUnlockedNotification; break;
                }
                handler?.Invoke(r.EntityType, r.ID, r.Version);
            }
        }

        #endregion

        #region Call

        /// <summary>
        /// The one call underneath all others. On any failure (no answer, or an error status) it
        /// sets LastError_Status and LastError_Message and returns default(T). A derived client
        /// that keeps data current overrides it to see every answer.
        /// </summary>
        protected virtual T Invoke<T>(string op, params object[] args)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(new Uri(_baseUri, "call/" + op));
                request.Method = "POST";
                request.ContentType = "text/xml; charset=utf-8";
                request.CookieContainer = _cookies;
                using (Stream body = request.GetRequestStream())
                    Wire.Write(body, new CallRequest { Args = args });

                CallReply reply;
                using (var response = (HttpWebResponse)request.GetResponse())
                using (Stream body = response.GetResponseStream())
                    reply = Wire.Read<CallReply>(body);

                LastError_Status = reply.Status;
                LastError_Message = reply.Message;
                if (reply.Status != ErrorCodes.OK || reply.Result == null)
                    return default(T);
                return (T)reply.Result;
            }
            catch (Exception ex)
            {
                LastError_Status = ErrorCodes.NoConnection;
                LastError_Message = ex.Message;
                return default(T);
            }
        }

        protected Task<T> InvokeAsync<T>(string op, params object[] args)
        {
            return Task.Run(() => Invoke<T>(op, args));
        }

        #endregion

        #region Session

        public bool Login(string user, string password)
        {
            return TakeSession(Invoke<SessionInfo>("Login", user, password));
        }

        /// <summary>
        /// Continues a session begun elsewhere (the /session= start argument).
        /// </summary>
        public bool ResumeSession(string sessionId)
        {
            _cookies.Add(_baseUri, new Cookie(Wire.SessionCookieName, sessionId));
            return TakeSession(Invoke<SessionInfo>("ResumeSession"));
        }

        bool TakeSession(SessionInfo session)
        {
            if (session == null)
                return false;
            _cookies.Add(_baseUri, new Cookie(Wire.SessionCookieName, session.SessionID) { Expires = session.Expires });
            CurrentUser = session.User;
            License = session.License;
            AvailableClientVersion = session.AvailableClientVersion;
            ClientInstaller = session.ClientInstaller;
            return true;
        }

        public void Logout()
        {
            Invoke<bool>("Logout");
            Cookie c = _cookies.GetCookies(_baseUri)[Wire.SessionCookieName];
            if (c != null)
                c.Expired = true;
            CurrentUser = null;
            License = null;
        }

        #endregion

        #region Data cache

        /// <summary>
        /// Every entity of one type, for the first load of a list.
        /// </summary>
        public List<EntityBase> GetAll(EntityTypes type) => Invoke<List<EntityBase>>("GetAll", type);

        public EntityBase GetEntity(EntityTypes type, long id) => Invoke<EntityBase>("GetEntity", type, id);

        /// <summary>
        /// The changes made after sinceVersion; pass the CurrentVersion of the last answer (0 at
        /// first) to the next call.
        /// </summary>
        public ChangeSet GetChanges(long sinceVersion) => Invoke<ChangeSet>("GetChanges", sinceVersion);

        /// <summary>
        /// Marks the entity as being edited by this session; others see it in the change feed and
        /// through GetLockEntity. False when another session holds it.
        /// </summary>
        public bool LockEntity(EntityReference entity) => Invoke<bool>("LockEntity", entity);

        public bool UnlockEntity(EntityReference entity) => Invoke<bool>("UnlockEntity", entity);

        #endregion
    }
}
