using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.IO;

namespace WPF_Smart.QRCreator
{
    /// <summary>
    /// COM-visible with a dual interface so WebView2 can expose the instance to page script.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class JavaScriptFs
    {
        /// <summary>
        /// Used to send messages back to the page from Write.
        /// </summary>
        Microsoft.Web.WebView2.Wpf.WebView2 webView;

        public JavaScriptFs(Microsoft.Web.WebView2.Wpf.WebView2 webView)
        {
            this.webView = webView;
        }
        
        /// <summary>
        /// Any path whose directory is the template folder, and the internal default path, count as
        /// existing without checking the disk. All other paths count if a file or a directory
        /// exists there.
        /// </summary>
        public bool Exists(string path)
        {
            if (!(string.IsNullOrEmpty(path) || string.IsNullOrWhiteSpace(path)) && (Path.GetDirectoryName(path) == Templates.FolderPath || path == "internal://default.qrjs")){
                return true;
            }
            return File.Exists(path) || Directory.Exists(path);
        }

        /// <summary>
        /// Returns null for empty or whitespace paths, for paths that are not an existing file, and
        /// after a read error.
        /// </summary>
        public string Read(string path)
        {
            if (!(string.IsNullOrEmpty(path) || string.IsNullOrWhiteSpace(path))) { 
                // The template folder is checked first, so template names are read through
                // Templates.Instance rather than from the file system.
                if(Path.GetDirectoryName(path) == Templates.FolderPath)
                {
                    return Templates.Instance.Read(path);
                }else if(path == "internal://default.qrjs")
                {
                    // Built-in layout: a 30 by 50 page holding one QR element and three text
                    // elements, each positioned below the one before through its TopOf reference.
                    return "{\"syntaxVersion\":2,\"page\":{\"width\":30,\"height\":50,\"marginLeft\":0,\"marginTop\":0,\"marginRight\":0,\"marginBottom\":0,\"gapX\":0,\"gapY\":0,\"border\":false},\"vars\":[],\"tile\":{\"width\":30,\"height\":50},\"elements\":[{\"id\":\"a\",\"name\":\"qr0\",\"visibleAttributes\":[],\"marginTop\":3,\"marginLeft\":0,\"marginRight\":0,\"marginBottom\":0,\"rotate\":0,\"exporting\":true,\"TopOf\":\"canvas\",\"TopAt\":0,\"LeftOf\":\"canvas\",\"LeftAt\":1,\"RightOf\":\"canvas\",\"RightAt\":2,\"itemType\":\"qr\",\"content\":\"$1$\",\"width\":25,\"height\":25},{\"id\":\"b\",\"name\":\"txt1\",\"visibleAttributes\":[],\"marginTop\":5,\"marginLeft\":0,\"marginRight\":0,\"marginBottom\":0,\"rotate\":0,\"exporting\":true,\"TopOf\":\"a\",\"TopAt\":3,\"LeftOf\":\"canvas\",\"LeftAt\":1,\"RightOf\":\"canvas\",\"RightAt\":2,\"itemType\":\"txt\",\"content\":\"$3$\",\"fontSize\":2.5,\"fontFamily\":\"liberation sans\",\"fontStyle\":\"regular\",\"width\":25,\"maxLines\":1,\"maxLengthAction\":\"cut\"},{\"id\":\"c\",\"name\":\"txt2\",\"visibleAttributes\":[],\"marginTop\":1,\"marginLeft\":0,\"marginRight\":0,\"marginBottom\":0,\"rotate\":0,\"exporting\":true,\"TopOf\":\"b\",\"TopAt\":3,\"LeftOf\":\"canvas\",\"LeftAt\":1,\"RightOf\":\"canvas\",\"RightAt\":2,\"itemType\":\"txt\",\"content\":\"$5$, $4$\",\"fontSize\":2.5,\"fontFamily\":\"liberation sans\",\"fontStyle\":\"regular\",\"width\":25,\"maxLines\":2,\"maxLengthAction\":\"return\"},{\"id\":\"d\",\"name\":\"txt3\",\"visibleAttributes\":[],\"marginTop\":1,\"marginLeft\":7,\"marginRight\":7,\"marginBottom\":0,\"rotate\":0,\"exporting\":true,\"TopOf\":\"c\",\"TopAt\":3,\"LeftOf\":\"canvas\",\"LeftAt\":1,\"RightOf\":\"canvas\",\"RightAt\":2,\"itemType\":\"txt\",\"content\":\";$1$\",\"fontSize\":2.5,\"fontFamily\":\"liberation sans\",\"fontStyle\":\"regular\",\"width\":25,\"maxLines\":1,\"maxLengthAction\":\"cut\"}]}";
                }
                if (File.Exists(path)){                   
                    try
                    {
                        return File.ReadAllText(path);
                    }
                    catch (Exception e)
                    {
                        // The error goes to the user, and the script only receives null.
                        MessageBox.Show(e.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                        return null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null in every case. The outcome reaches the user through dialogs, or through a
        /// "saveAs" message posted to the page.
        /// </summary>
        public string Write(string path, object data)
        {
            if (!string.IsNullOrEmpty(path))
            {
                if(Path.GetDirectoryName(path) == Templates.FolderPath)
                {
                    // The question is asked only when Templates.Instance.Write returns false. The
                    // German text says the standard template cannot be overwritten but can be
                    // saved as a copy on this PC.
                    if(!Templates.Instance.Write(path, data.ToString()) && MessageBox.Show("Die Standard Vorlage \"" + Templates.NormalizeName(path) + "\" darf nicht überschieben werden!\nKann aber auf diesem PC als Kopie gespeichert werden. Auf dem PC Speichern?", "Standard Vorlage!", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // The page receives the plain string "saveAs" and handles the follow-up
                        // save itself.
                        webView.CoreWebView2.PostWebMessageAsString("saveAs");
                    }
                }
                else { 
                    try
                    {
                        // An array coming from script is written as raw bytes, one per element.
                        // For example, [72, 105] produces a two-byte file.
                        if (data.GetType().IsArray)
                        {
                            object[] arr = (object[])data;
                            byte[] bytes = new byte[arr.Length];
                            for(int i = 0; i < arr.Length; i++)
                            {
                                // Convert.ToByte throws for values outside 0–255, and the catch
                                // below reports that.
                                bytes[i] = Convert.ToByte(arr[i]);
                            }
                            File.WriteAllBytes(path, bytes);
                        }
                        else
                        {
                            // Any non-array value is written as its ToString text.
                            File.WriteAllText(path, data.ToString());
                        }                        
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return null;
        }

        
    }
    
}
