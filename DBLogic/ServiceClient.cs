using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.Client
{
    /// <summary>
    /// The plain service connection, used to see whether a server answers at an address.
    /// </summary>
    public class ServiceClient : IDisposable
    {
        /// <summary>
        /// The answer to UpdateServiceTask: the task as the server stored it.
        /// </summary>
        [DataContract]
        public class UpdateServiceTaskResult
        {
            [DataMember]
            public ServiceTask ServiceTask { get; set; }
        }

        readonly Uri _baseUri;
        readonly int _timeout;

        /// <summary>
        /// quickCheck asks for a short timeout, for a check the user waits on.
        /// </summary>
        public ServiceClient(string url, bool quickCheck)
        {
            _baseUri = BaseUri(url);
            _timeout = quickCheck ? 5000 : 100000;
        }

        /// <summary>
        /// The server setting may come without scheme ("host:port"); http is taken then. The
        /// result always ends with a slash, so calls are relative to it.
        /// </summary>
        internal static Uri BaseUri(string url)
        {
            url = (url ?? "").Trim();
            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                url = "http://" + url;
            if (!url.EndsWith("/"))
                url += "/";
            return new Uri(url);
        }

        /// <summary>
        /// The server's version text, or null when no server answers at the address.
        /// </summary>
        public string GetVersion()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(new Uri(_baseUri, "version"));
                request.Timeout = _timeout;
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return reader.ReadToEnd();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Dispose()
        {
        }
    }
}
