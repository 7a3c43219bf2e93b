using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Windows;
using Microsoft.Web.WebView2.Core;

namespace WPF_Smart.QRCreator
{
    public class WebViewResourceLoader : WebViewLoader
    {
        private CoreWebView2 _webViewCore;
        /// <summary>
        /// Keys are lower-case extensions without a dot, and the lookup is case-sensitive, so
        /// unknown extensions, and PNG for example, are served as text/plain.
        /// </summary>
        private Dictionary<string, string> contentTypes = new Dictionary<string, string>
        {
            { "html", "text/html" },
            { "htm", "text/html" },
            { "js", "application/javascript" },
            { "mjs", "application/javascript" },
            { "css", "text/css" },
            { "png", "image/png" },
            { "svg", "image/svg+xml" },
            { "md", "text/plain" },
            { "jpg", "image/jpeg" },
        };
        /// <summary>
        /// Pack URI of the zip stored as an application resource; each loader opens its own
        /// read-only archive from it.
        /// </summary>
        private static string zipPath = "pack://application:,,,/Smart;component/Assets/qr-creator.zip";
        private ZipArchive zipFile;

        public WebViewResourceLoader(CoreWebView2 webViewCore) : base(webViewCore)
        {
            _webViewCore = webViewCore;
            // The filter * with All makes every request of every kind raise WebResourceRequested.
            _webViewCore.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
            _webViewCore.WebResourceRequested += _webViewCore_WebResourceRequested;
            _webViewCore.PermissionRequested += permissionRequested;
            if (zipFile == null)
                zipFile = new ZipArchive(Application.GetResourceStream(new Uri(zipPath, UriKind.Absolute)).Stream, ZipArchiveMode.Read);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void _webViewCore_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            if (e.Request.Uri.StartsWith("http://localhost"))
            {
                CoreWebView2Deferral deferral = e.GetDeferral();
                Stream fileStream = null;
                try
                {
                    string path = e.Request.Uri.Replace("http://localhost/", "").Split('?')[0];
                    string ext = path.Substring(path.LastIndexOf(".") + 1);
                    var entry = zipFile.GetEntry(path);
                    if (entry != null)
                    {
                        fileStream = entry.Open();
                        // Copying into memory lets the entry stream close in finally while
                        // WebView2 still reads the response.
                        MemoryStream memoryStream = new MemoryStream();
                        fileStream.CopyTo(memoryStream);
                        memoryStream.Position = 0;
                        string contentType = contentTypes.ContainsKey(ext) ? contentTypes[ext] : "text/plain";
                        e.Response = _webViewCore.Environment.CreateWebResourceResponse(memoryStream, 200, "OK", "Content-Length: " + memoryStream.Length + "\nContent-Type: " + contentType);
                    }
                    return;
                }
                catch (Exception)
                {
                    return;
                }
                finally
                {
                    if (fileStream != null)
                        fileStream.Close();
                    deferral.Complete();
                }
            }
            if (e.Request.Uri.StartsWith("file://"))
            {
                CoreWebView2Deferral deferral = e.GetDeferral();
                FileStream fileStream = null;
                try
                {
                    var path = Uri.UnescapeDataString(Regex.Replace(e.Request.Uri, "file:///?", ""));
                    if (!Regex.IsMatch(path, "^[A-Z]:"))
                        path = @"//" + path;
                    if (File.Exists(path))
                    {
                        FileInfo pathFile = new FileInfo(path);
                        MemoryStream memoryStream = new MemoryStream();
                        fileStream = File.OpenRead(path);
                        fileStream.CopyTo(memoryStream);
                        memoryStream.Position = 0;
                        // Extension carries the leading dot, which Substring(1) drops; a file
                        // without an extension makes Substring throw, the empty catch absorbs it,
                        // and no response is set.
                        string contentType = contentTypes.ContainsKey(pathFile.Extension.Substring(1)) ? contentTypes[pathFile.Extension.Substring(1)] : "text/plain";
                        e.Response = _webViewCore.Environment.CreateWebResourceResponse(memoryStream, 200, "OK", "Content-Length: " + memoryStream.Length + "\nContent-Type: " + contentType);
                    }
                }
                catch (Exception) { }
                finally
                {
                    if (fileStream != null)
                        fileStream.Close();
                    deferral.Complete();
                }
            }
        }

        private void permissionRequested(object sender, CoreWebView2PermissionRequestedEventArgs e)
        {
            // Every permission any page asks for in views using this loader is granted without
            // asking the user.
            e.State = CoreWebView2PermissionState.Allow;
        }
    }
}
