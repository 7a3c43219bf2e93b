/*
 * Serves the form preview's WebView2 content from memory instead of the network: requests whose
 * URI starts with rootAddr are intercepted and answered by the handler. A "render" request returns
 * the HTML for the parent window's current entity and form. The renderer is given URL templates
 * that point back to this loader, so the page's "file" and "editpic" requests also come back here
 * and are answered from file records fetched through DBLogic.DataModel. The constructor registers
 * the filter and handler on the CoreWebView2 it receives. Requests for any other name, or whose
 * lookups fail, get no response from this handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using ElneRel.SmartDispo.BusinessObjects;
using Microsoft.Web.WebView2.Core;
using WPF_Smart.QRCreator;
using WWS.Trace;
using DBLogic = ElneRel.SmartDispo.DBLogic;

namespace OBMENO.SMART.Forms
{
   public class FormPreviewResourceLoader : WebViewLoader
   {
        /// <summary>
        /// The same CoreWebView2 the base class receives; requests are read from it and responses
        /// are created through its Environment.
        /// </summary>
        private CoreWebView2 _webViewCore;
        /// <summary>
        /// Window whose Entity and Form are read at each "render" request, so the preview shows
        /// whatever they hold when the page is loaded.
        /// </summary>
        private FormPreviewWindow _parent;

        public const string rootAddr = "http://localhost/";

        /// <summary>
        /// Maps a lowercased file extension, with its leading dot, to the Content-Type sent for
        /// "file" responses; an extension not listed here is sent as application/octet-stream.
        /// </summary>
        private Dictionary<string, string> contentTypes = new Dictionary<string, string>()
        {
            { ".html", "text/html" },
            { ".htm", "text/html" },
            { ".js", "application/javascript" },
            { ".css", "text/css" },
            { ".png", "image/png" },
            { ".svg", "image/svg+xml" },
            { ".md", "text/plain" },
            { ".jpg", "image/jpeg" }
        };

        public FormPreviewResourceLoader(CoreWebView2 webViewCore, FormPreviewWindow parent) : base(webViewCore)
        {
            _webViewCore = webViewCore;
            _parent = parent;
            // The "*" filter with context All makes WebView2 raise WebResourceRequested for every
            // request; the handler then picks out those under rootAddr.
            _webViewCore.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
            _webViewCore.WebResourceRequested += _webViewCore_WebResourceRequested;
        }


        /// <summary>
        /// Answers one intercepted request: it splits the path name from the query, builds a
        /// response for "render", "file" or "editpic", and assigns it to e.Response. When no case
        /// sets e.Response, WebView2 loads the request as it would without this handler.
        /// </summary>
        private void _webViewCore_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            if (e.Request.Uri.StartsWith(rootAddr))
            {
                // The deferral is completed in the finally block, so WebView2 is released even
                // when building the response throws.
                var deferral = e.GetDeferral();
                MemoryStream ms = new MemoryStream();
                try
                {
                    var tmp = e.Request.Uri.Substring(rootAddr.Length).Split(new char[] { '?' });

                    var reqFilename = tmp[0];
                    Dictionary<string, string> qs = new Dictionary<string, string>();
                    if (tmp.Length > 1)
                    {
                        tmp = tmp[1].Split(new char[] { '&' });
                        foreach (var qspar in tmp)
                        {
                            // Pairs without '=' are skipped and a repeated key keeps its last
                            // value. Only the text between the first and second '=' is kept, and
                            // nothing is URL-decoded.
                            var par = qspar.Split(new char[] { '=' });

                            if (par.Length > 1)
                            {
                                qs[par[0]] = par[1];
                            }
                        }

                    }

                    switch(reqFilename)
                    {
                        case "render":                            
                            // Both an entity and a form are needed; otherwise a fixed placeholder
                            // page is returned, also with status 200.
                            if (_parent.Entity != null && _parent.Form != null)
                            {
                                var renderer = new ServerFunctions.EntityRenderer(_parent.Entity, _parent.Form);
                                // These templates make the rendered HTML reference resources by
                                // URLs under rootAddr, so the browser's follow-up requests come
                                // back to this handler. {0} and {1} in the editpic template become
                                // the base and overlay values that the editpic case parses as file
                                // ids.
                                renderer.PathToStyles = $"{rootAddr}css?css=";
                                renderer.PathToFileReference = $"{rootAddr}file?id=";
                                renderer.PathToEditPictureGenerator = $"{rootAddr}editpic?base={{0}}&overlay={{1}}";
                                var html = renderer.Render("html");
                                ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(html));
                                string contentType = "text/html";
                                // Headers are passed as one string with lines separated by "\n".
                                // Content-Length is the byte length of the UTF-8 encoding, not the
                                // character count of html.
                                e.Response = _webViewCore.Environment.CreateWebResourceResponse(ms, 200, "OK",
                                $"Content-Length: {ms.Length}" +
                                                        $"\nContent-Type: {contentType}");

                                break;
                            }
                            else
                            {                                
                                // Placeholder page for when the parent has no entity or no form;
                                // it is sent the same way as rendered HTML.
                                var html = "<!DOCTYPE html>\n<html lang=\"en\" xmlns=\"http://www.w3.org/1999/xhtml\">\n<head>\n    <meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />\n    <meta charset=\"utf-8\" />\n    <title>Kein Formular</title>\n    <style type=\"text/css\">\nbody\n{\n    font-family: Verdana;\n    font-size: 11pt;\n    margin: 0px;\n    padding: 0px;\n}\n        p \n{\n    padding: 2pt;\n    margin: 0px;\n    margin-bottom: 2pt;\n}\ndiv.outerborder\n{\n    position: relative;\n    margin-left: auto;\n    margin-right: auto;\n    padding: 10pt;\n    margin-top: 5px;\n    margin-bottom: 5px;\n    border-style: solid;\n    border-color: black;\n    border-top-width: 2px;\n    border-left-width: 2px;\n    border-right-width: 4px;\n    border-bottom-width: 4px;\n    width: 530pt;\n}\n    </style>\n</head>\n<body>\n    <div class=\"outerborder\">\n        <p>Kein Formular ausgewählt</p>\n    </div>\n</body>\n</html>";
                                ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(html));
                                string contentType = "text/html";
                                e.Response = _webViewCore.Environment.CreateWebResourceResponse(ms, 200, "OK",
                                        $"Content-Length: {ms.Length}" +
                                                                $"\nContent-Type: {contentType}");

                            }
                            break;
                        case "file":
                            // A numeric id is needed. A missing or non-numeric id, an unknown file
                            // record or null content each leave the request without a response.
                            if (qs.ContainsKey("id"))
                            {
                                long id = -1;
                                if (long.TryParse(qs["id"], out id))
                                {
                                    // The reference supplies the extension used for Content-Type;
                                    // the content is fetched by the same id in a separate call.
                                    var file = DBLogic.DataModel.Instance.Client.GetFileReference(id);
                                    if (file != null)
                                    {
                                        var data = DBLogic.DataModel.Instance.Client.GetFileContent(id);
                                        if (data != null)
                                        {                                            
                                            ms = new MemoryStream(data);
                                            string contentType = "application/octet-stream";
                                            // ToLower makes ".PNG" match the ".png" key.
                                            if (contentTypes.ContainsKey(file.FileExtension.ToLower()))
                                            {
                                                contentType = contentTypes[file.FileExtension.ToLower()];
                                            }
                                            e.Response = _webViewCore.Environment.CreateWebResourceResponse(ms, 200, "OK",
                                $"Content-Length: {ms.Length}" +
                                                        $"\nContent-Type: {contentType}");
                                            break;
                                        }                                        
                                    }
                                }
                            }
                            break;
                        case "editpic":
                            // Combines the base image and an optional overlay into one PNG. A
                            // missing or unparsable overlay id, or an overlay id with no file
                            // record, gives the base image alone.
                            if(qs.ContainsKey("base"))
                            {
                                long id = -1;
                                if (long.TryParse(qs["base"], out id))
                                {                                    
                                    try
                                    {
                                        var file = DBLogic.DataModel.Instance.Client.GetFileReference(id);
                                        if (file != null)
                                        {
                                            FileReference overlayFile = null;
                                            if(qs.ContainsKey("overlay"))
                                            {
                                                long overlayId;
                                                if(long.TryParse(qs["overlay"], out overlayId))
                                                {
                                                    overlayFile = DBLogic.DataModel.Instance.Client.GetFileReference(overlayId);
                                                }
                                            }

                                            // Both images are decoded with System.Drawing from the
                                            // stored bytes. Content that cannot be read or decoded
                                            // throws, and the catch below then leaves the request
                                            // without a response.
                                            using (var imgBase = System.Drawing.Image.FromStream(new MemoryStream(DBLogic.DataModel.Instance.Client.GetFileContent(id))))
                                            {
                                                using (var imgOverlay = overlayFile != null ? System.Drawing.Image.FromStream(new MemoryStream(DBLogic.DataModel.Instance.Client.GetFileContent(overlayFile.FileReferenceID))) : null)
                                                {
                                                    // The output canvas takes the base image's size, and
                                                    // the overlay is stretched to that size: a 400x300
                                                    // overlay on an 800x600 base is drawn at 800x600
                                                    // from the top-left corner.
                                                    using (var img = new System.Drawing.Bitmap(imgBase.Width, imgBase.Height))
                                                    {
                                                        using (var gfx = System.Drawing.Graphics.FromImage(img))
                                                        {
                                                            gfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                                            gfx.DrawImage(imgBase, 0, 0, imgBase.Width, imgBase.Height);
                                                            if (imgOverlay != null)
                                                            {
                                                                gfx.DrawImage(imgOverlay, 0, 0, imgBase.Width, imgBase.Height);
                                                            }
                                                            gfx.Save();
                                                        }

                                                        // Saving leaves the stream position at its end;
                                                        // resetting it to 0 lets WebView2 read the PNG from
                                                        // the start. The other cases build a fresh
                                                        // MemoryStream from bytes, which already starts at
                                                        // 0.
                                                        img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                                                        ms.Position = 0;

                                                        string contentType = "image/png" ;
                                                        e.Response = _webViewCore.Environment.CreateWebResourceResponse(ms, 200, "OK",
                        $"Content-Length: {ms.Length}" +
                                                $"\nContent-Type: {contentType}");
                                                    }
                                               }
                                            }
                                            
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Errors are only traced, and the request then gets no
                                        // response from this handler.
                                        Tracer.Error(ex.Message);
                                    }                                    
                                    break;
                                }
                            }
                            break;
                    }
                }
                finally
                {

                    deferral.Complete();
                }
            }
        }
    }
}
