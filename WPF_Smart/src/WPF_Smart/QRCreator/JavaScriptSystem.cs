/*
 * Gives the editor page access to system data. It resolves special folders, lists and manages
 * label templates through Templates.Instance, and exports the visible rows of the current
 * evaluation table as JSON. It also shows native file dialogs. Those dialog methods return at once
 * and later post an ElectronDialogReturn, tagged with the caller's promise id, to the page.
 * JavaScriptBridge groups this class with JavaScriptFs, so script sees both as the "wpf" host
 * object's fs and system.
 */
using ElneRel.SmartDispo.BusinessObjects;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using WPF_Smart.Evaluation;

namespace WPF_Smart.QRCreator
{
    public class CustomFontInfo
    {
        public string Family { get; set; }
        public string Path { get; set; }
        public string Type { get; set; }
        public int Weight { get; set; }
        public string Style { get; set; }
    }
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class JavaScriptSystem
    {        
        Microsoft.Web.WebView2.Wpf.WebView2 webView;

        public JavaScriptSystem(Microsoft.Web.WebView2.Wpf.WebView2 webView)
        {
            this.webView = webView;
        }


        //Get Sys/Usr Paths
        
        public string GetPath(string type)
        {
            string path = "";
            switch (type)
            {
                case "documents":
                    path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                    break;
                case "temp":
                    path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.InternetCache);
                    break;
                case "templates":
                    path = Templates.FolderPath;
                    break;
            }
            path = path.Replace("\\", "/");
            return path;
        }

        /// <summary>
        /// When a template has no FileReference, Path.Combine receives null and throws. The empty
        /// catch then skips that template instead of failing the whole list.
        /// </summary>
        public string[] GetTemplates()
        {
            List<string> templates = new List<string>();
            foreach (var t in Templates.Instance.LabelTemplates)
            {
                try
                {
                    templates.Add(Path.Combine(Templates.FolderPath, t.FileReference?.FileName).Replace("\\", "/"));
                }
                catch
                {

                }
            }
            return templates.ToArray();
        }
        /// <summary>
        /// Only templates with a FileReference are included. Creation and change times are sent as
        /// Unix milliseconds, and the result is a JSON array.
        /// </summary>
        public string GetTemplateInfos()
        {
            List<CustomTemplateInfo> templates = new List<CustomTemplateInfo>();
            foreach (var t in Templates.Instance.LabelTemplates)
            {
                if(t.FileReference != null)
                {
                    var f = t.FileReference;
                    templates.Add(new CustomTemplateInfo
                    {
                        Name = f.Name,
                        CreatedAt = new DateTimeOffset(f.CreatedAt).ToUnixTimeMilliseconds(),
                        CreatedBy = f.CreatedByUser?.Username,
                        ChangedAt = new DateTimeOffset(f.ModifiedAt).ToUnixTimeMilliseconds(),
                        ChangedBy = f.ModifiedByUser?.Username,
                        BuildIn = t.isBuildIn,
                        Path = Path.Combine(Templates.FolderPath, f.FileName).Replace("\\", "/")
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
        /// <summary>
        /// The content is read before the old entry is deleted, so a failed read leaves the
        /// template untouched and returns false. The new entry keeps the original creation time.
        /// </summary>
        public bool RenameTemplate(string from, string to)
        {
            var template = Templates.Instance.Get(from);
            var oldData = Templates.Instance.Read(template.FileReference);
            if(oldData != null)
            {
                Templates.Instance.Delete(from, false);
                Templates.Instance.Write(to, oldData, template.FileReference.CreatedAt, true);
                return true;
            }
            
            return false;
            
        }


        /// <summary>
        /// Uses the first field layout in on-screen column order and keeps only visible, named
        /// fields. getColumns applies the same filter and order, so values line up with these
        /// headers.
        /// </summary>
        List<string> getColumnNames(Controls.SmartDataGrid dataGrid)
        {
            List<string> header = new List<string>();

            foreach (var c in dataGrid.FieldLayouts?[0].Fields.OrderBy(a => a.ActualPosition.Column))
            {
                if (c.Visibility == Visibility.Visible && c.Name != null)
                {
                    header.Add(c.Label.ToString());
                }

            }
            return header;
        }
        /// <summary>
        /// Returns one string per visible column for one row item, in the same order as
        /// getColumnNames.
        /// </summary>
        List<string> getColumns(Controls.SmartDataGrid dataGrid, object tracker)
        {
            List<string> data = new List<string>();


            

            foreach (var c in dataGrid.FieldLayouts?[0].Fields.OrderBy(a => a.ActualPosition.Column))
            {
                if (c.Visibility == Visibility.Visible && c.Name != null)
                {
                    var b = (c.AlternateBinding as Binding);
                    var path = b.Path.Path;


                    string cellValue = "";
                    // A binding path with brackets refers to an attribute container by index
                    // rather than a plain property. The regex takes the bracket content, so "X[5]"
                    // gives 5. If parsing fails, TryParse sets attrID to 0.
                    if (path.Contains("["))
                    {
                        try
                        {
                            var assettracker = tracker as Asset;
                            int attrID = -1;
                            int.TryParse(Regex.Match(path, @"\[(.+)\]").Groups[1].Value, out attrID);
                            // Paths mentioning the asset type read from the asset type's attribute
                            // containers, while other paths read from the asset's own containers.
                            if (path.ToLower().Contains("assettype"))
                            {                                

                                cellValue = assettracker.AssetType?.AttributeContainers[attrID].Value + "";
                            }
                            else
                            {
                                cellValue = assettracker.AttributeContainers[attrID].Value + "";
                            }
                        }
                        catch
                        {

                        }

                    }
                    else
                    {
                        cellValue = dataGrid.GetCellValue(tracker, c);
                    }
                    data.Add(cellValue);
                }


            }

            return data;
        }

        /// <summary>
        /// Produces a JSON array of string arrays: the header row first, then one row per record
        /// that passes the grid's filters. With no current table the result is "[]".
        /// </summary>
        public string GetAnalysesData()
        {
            


            List<List<string>> dataList = new List<List<string>>();

            var dataGrid = TableEvalPageModel.Current?.Table;
            if (dataGrid != null)
            {
                
                dataList.Add(getColumnNames(dataGrid));
                foreach (var tracker in dataGrid.RecordManager.GetFilteredInDataRecords().ToList())
                {
                    dataList.Add(getColumns(dataGrid, tracker.DataItem));
                }
            }
            return JsonConvert.SerializeObject(dataList);
        }

        public void ShowOpenDialog(string filters = "", bool customPlaces = false, string id = "")
        {
            // Queued on the dispatcher so the call returns to script right away. The result
            // arrives later as a web message.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => {

                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    Filter = filters
                };
                ElectronDialogReturn ret = new ElectronDialogReturn();
                if (openFileDialog.ShowDialog() == true)
                {
                    ret.Canceled = false;
                    ret.FilePath = openFileDialog.FileName.Replace("\\", "/");
                }
                else
                {
                    ret.Canceled = true;
                }
                // The id lets the page match this message to the promise it is waiting on.
                ret.PromiseID = id;
                webView.CoreWebView2.PostWebMessageAsJson(JsonConvert.SerializeObject(ret));

            }));
        }

        public void ShowSaveDialog(string filters = "", string defaultPath = "", bool customPlaces = false, string id = "")
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => {

                SaveFileDialog openFileDialog = new SaveFileDialog
                {
                    Filter = filters
                };
                // Only the file name of the suggested path is preset. Slashes are first converted
                // back to backslashes so GetFileName can split the path.
                openFileDialog.FileName = Path.GetFileName(defaultPath.Replace("/", "\\"));
                ElectronDialogReturn ret = new ElectronDialogReturn();
                if (openFileDialog.ShowDialog() == true)
                {
                    ret.Canceled = false;
                    ret.FilePath = openFileDialog.FileName.Replace("\\", "/");
                }
                else
                {
                    ret.Canceled = true;
                }
                ret.PromiseID = id;
                webView.CoreWebView2.PostWebMessageAsJson(JsonConvert.SerializeObject(ret));

            }));
        }

    }

    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class JavaScriptBridge
    {
        public JavaScriptBridge(Microsoft.Web.WebView2.Wpf.WebView2 webView = null, bool onlyPrint = false)
        {
            system = new JavaScriptSystem(webView);
            fs = new JavaScriptFs(webView);           
        }
        public JavaScriptFs fs { get; set; }
        public JavaScriptSystem system { get; set; }
       
       

    }
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class ElectronDialogReturn
    {
        public bool Canceled { get; set; }
        public string FilePath { get; set; }
        
        public string PromiseID { get; set; }
    }
}
