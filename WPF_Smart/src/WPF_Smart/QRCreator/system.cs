/*
 * Gives a script host in a WebView2 page access to folder paths, label templates, installed fonts
 * and Windows file dialogs. All paths handed back use forward slashes. Template and font lists are
 * returned as JSON strings. The file dialogs run later on the dispatcher, so their results do not
 * come back as return values. They are pushed into the page by calling platfrom.system.return with
 * the caller's id and a JSON result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace WPF_Smart.QRCreator
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class system
    {
        /// <summary>
        /// Used only by the dialog methods, to send their results back to the page.
        /// </summary>
        private WebView2 webView;

        public system(WebView2 webView)
        {
            this.webView = webView;
        }

        public string GetPath(string type)
        {
            var path = "";
            // Any type other than the three listed gives an empty string.
            switch (type)
            {
                case "documents":
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    break;
                case "temp":
                    path = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
                    break;
                case "templates":
                    path = Templates.FolderPath;
                    break;
            }

            path = path.Replace("\\", "/");
            return path;
        }

        public string[] GetTemplates()
        {
            var templates = new List<string>();
            foreach (LabelDocument template in Templates.Instance.LabelTemplates)
            {
                // A template whose path cannot be built is left out; Path.Combine throws on a null
                // file name, which happens when FileReference or FileName is null.
                try
                {
                    templates.Add(Path.Combine(Templates.FolderPath, template.FileReference?.FileName).Replace("\\", "/"));
                }
                catch
                {
                }
            }

            return templates.ToArray();
        }

        public string GetTemplateInfos()
        {
            var templates = new List<CustomTemplateInfo>();
            foreach (LabelDocument template in Templates.Instance.LabelTemplates)
            {
                // Templates without a FileReference are left out. Times are sent as Unix
                // milliseconds, and user names may be null.
                if (template.FileReference != null)
                {
                    var fileReference = template.FileReference;
                    templates.Add(new CustomTemplateInfo
                    {
                        Name = fileReference.Name,
                        CreatedAt = new DateTimeOffset(fileReference.CreatedAt).ToUnixTimeMilliseconds(),
                        CreatedBy = fileReference.CreatedByUser?.Username,
                        ChangedAt = new DateTimeOffset(fileReference.ModifiedAt).ToUnixTimeMilliseconds(),
                        ChangedBy = fileReference.ModifiedByUser?.Username,
                        BuildIn = template.isBuildIn,
                        Path = Path.Combine(Templates.FolderPath, fileReference.FileName).Replace("\\", "/")
                    });
                }
            }

            return JsonConvert.SerializeObject(templates);
        }

        public void WriteTemplate(string name, string data)
        {
            Templates.Instance.Write(name, data);
        }

        public bool DeleteTemplate(string name)
        {
            return Templates.Instance.Delete(name, true);
        }

        public bool RenameTemplate(string from, string to)
        {
            var template = Templates.Instance.Get(from);
            // Returns false and changes nothing when the template has no readable data. Otherwise
            // it deletes the old name and writes the data under the new name, keeping the original
            // creation time.
            var data = Templates.Instance.Read(template.FileReference);
            if (data != null)
            {
                Templates.Instance.Delete(from, false);
                Templates.Instance.Write(to, data, template.FileReference.CreatedAt, true);
                return true;
            }

            return false;
        }

        public string GetFonts()
        {
            var fonts = new List<string>();
            // Collects the per-user font folder and the system font folder. When either cannot be
            // listed, for example because it does not exist, its fonts are simply left out.
            try
            {
                var localAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft/Windows/Fonts");
                var localFonts = Directory.GetFiles(localAppData);
                fonts.AddRange(localFonts);
            }
            catch (Exception)
            {
            }

            try
            {
                var globalFonts = Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.Fonts));
                fonts.AddRange(globalFonts);
            }
            catch (Exception)
            {
            }

            var fontinfos = new List<CustomFontInfo>();
            foreach (var font in fonts)
            {
                // Only .ttf and .otf files are kept, in any letter case. Weight is the OpenType
                // number, e.g. 400 for normal and 700 for bold.
                if (font.ToLower().EndsWith(".ttf") || font.ToLower().EndsWith(".otf"))
                {
                    var typeface = new GlyphTypeface(new Uri(font));
                    fontinfos.Add(new CustomFontInfo
                    {
                        Family = typeface.Win32FamilyNames.First().Value,
                        Path = font,
                        Type = "NULL",
                        Weight = typeface.Weight.ToOpenTypeWeight(),
                        Style = typeface.Style.ToString()
                    });
                }
            }

            return JsonConvert.SerializeObject(fontinfos);
        }

        public void ShowOpenDialog(string filters = "", bool customPlaces = false, string id = "")
        {
            // Queued on the current thread's dispatcher, so the method returns at once and the
            // dialog opens later.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                new Action(() =>
                {
                    var fd = new OpenFileDialog();
                    fd.Filter = filters;
                    var ret = new ElectronDialogReturn();
                    if (fd.ShowDialog() == true)
                    {
                        ret.Canceled = false;
                        ret.FilePath = fd.FileName.Replace("\\", "/");
                    }
                    else
                    {
                        ret.Canceled = true;
                    }

#pragma warning disable 4014
                    webView.ExecuteScriptAsync($"platfrom.system.return({JsonConvert.SerializeObject(id ?? "")},{JsonConvert.SerializeObject(ret)})");
#pragma warning restore 4014
                }));
        }

        public void ShowSaveDialog(string filters = "", string defaultPath = "", bool customPlaces = false, string id = "")
        {
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
               new Action(() =>
               {
                   var fd = new SaveFileDialog();
                   fd.Filter = filters;
                   // Only the file name part of defaultPath is suggested, e.g. "C:/labels/a.json"
                   // becomes "a.json".
                   fd.FileName = Path.GetFileName(defaultPath.Replace("/", "\\"));
                   var ret = new ElectronDialogReturn();
                   if (fd.ShowDialog() == true)
                   {
                       ret.Canceled = false;
                       ret.FilePath = fd.FileName.Replace("\\", "/");
                   }
                   else
                   {
                       ret.Canceled = true;
                   }

#pragma warning disable 4014
                   // Same callback as the open dialog, with the chosen path in forward slashes or
                   // Canceled set when the dialog was dismissed.
                   webView.ExecuteScriptAsync($"platfrom.system.return({JsonConvert.SerializeObject(id ?? "")},{JsonConvert.SerializeObject(ret)})");
#pragma warning restore 4014
               }));
        }
    }
}
