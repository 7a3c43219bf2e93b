// Stand-in for the WWS.Maps library (RestServices), written from the client's calls.
using System;
using System.Collections.Generic;
using System.Threading;
using WMGeo;

namespace WWS.Maps
{
    /// <summary>
    /// Geocoding through a web service. This stand-in has no service to ask (the machines it runs
    /// on have no network), so every request answers that nothing was found: an empty list or a
    /// null location. The answer comes asynchronously, on the caller's synchronization context
    /// (the UI thread when called from there), like a real reply.
    /// </summary>
    public static class RestServices
    {
        /// <summary>
        /// Key of the geocoding backend in use; none here.
        /// </summary>
        public static string CurrentBackendKey { get; set; }

        public static void GeocodeAsync(string backendKey, string culture, string query, object state, Action<object, List<Location>> callback)
        {
            Reply(() => callback(state, new List<Location>()));
        }

        public static void ReverseGeocodeAsync(string backendKey, string culture, Point2D point, object state, Action<object, Location> callback)
        {
            Reply(() => callback(state, null));
        }

        private static void Reply(Action answer)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            if (context != null)
                context.Post(_ => answer(), null);
            else
                ThreadPool.QueueUserWorkItem(_ => answer());
        }
    }
}
