using System.Net;

namespace ElneRel.SmartDispo.DBLogic
{
    /// <summary>
    /// The proxy the screens use (DataModel.Instance.Client): every call of SmartDispoClientProxy,
    /// and what a call creates, updates or deletes goes into the DataCache at once, so the lists
    /// show it without waiting for the next sync. The cache raises the entity notifications of
    /// the server's change feed on this client.
    /// </summary>
    public class CachedClient : SmartDispoClientProxy
    {
        readonly DataCache _cache;

        public CachedClient(string serverUrl, CookieContainer cookies, DataCache cache)
            : base(serverUrl, cookies)
        {
            _cache = cache;
        }

        protected override T Invoke<T>(string op, params object[] args)
        {
            T result = base.Invoke<T>(op, args);
            if (result != null)
                _cache.Written(op, args, result);
            return result;
        }
    }
}
