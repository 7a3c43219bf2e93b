/*
 * Print hands its WebView2 to a PrintModel taken from its DataContext, which then prepares a
 * print-only view of the label editor page. The model builds a dropdown from the Templates
 * singleton, with a standard entry first and a file-picker entry last. Once DataModel reports
 * loaded data, it restores the stored selection and saves later ones. Each selection becomes a
 * template path, passed escaped in the editor URL, and after each page load the model posts
 * HeaderList and DataList as JSON. The template list and the zoom follow change events from
 * Templates and the user configuration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ElneRel.SmartDispo.DBLogic;
using WWS.Common;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;

namespace WPF_Smart.QRCreator
{
    /// <summary>
    /// Interaktionslogik für Print.xaml
    /// </summary>
    public partial class Print : UserControl
    {
        /// <summary>
        /// Null unless the DataContext is a PrintModel; the constructor needs it to be one as soon
        /// as InitializeComponent returns.
        /// </summary>
        public PrintModel ViewModel
        {
            get
            {
                return this.DataContext as PrintModel;
            }
        }

        public Print()
        {
            InitializeComponent();
            this.ViewModel.WebView = webView;
        }
    }

    public class PrintModel : ViewModelBase
    {

        #region Properties

        private Microsoft.Web.WebView2.Wpf.WebView2 webView;
        /// <summary>
        /// A WebView2 without a core starts the asynchronous core setup; one that already has a
        /// core is only stored, with no loader, bridge or handlers attached.
        /// </summary>
        public Microsoft.Web.WebView2.Wpf.WebView2 WebView
        {
            get
            {
                return webView;
            }
            set
            {
                webView = value;
                if (webView != null && webView.CoreWebView2 == null)
                    initializeWebView();
                OnPropertyChanged("WebView");
            }
        }

        private List<DropdownFile> itemsSource;
        public List<DropdownFile> ItemsSource
        {
            get
            {
                return itemsSource;
            }
            set
            {
                itemsSource = value;
                OnPropertyChanged("ItemsSource");
            }
        }

        private DropdownFile selectedItem;
        public DropdownFile SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                selectedItem = value;
                // Selections made before DataModel reports loaded data are not persisted; after
                // that, every non-null selection writes its name to the SELECTEDQRTEMPLATENAME
                // user setting.
                if (dataLoaded && selectedItem != null)
                {
                    DataModel.Instance.SetUserConfiguration("SELECTEDQRTEMPLATENAME", selectedItem.Name);
                }
                OnPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// UpdateData sends nothing while HeaderList is null, and it reads DataList whenever
        /// HeaderList is set.
        /// </summary>
        public List<string> HeaderList;
        public List<List<string>> DataList;
        public string EditorIndex = "http://localhost/index.html";


        #endregion

        #region Constructor

        public PrintModel()
        {
            Model.Instance.UserConfig.PropertyChanged += configChanged;
            Templates.Instance.Changed += templatesChanged;
            DataModel.Instance.OnDataLoaded += Instance_OnDataLoaded;
            templatesChanged();
        }

        #endregion

        #region Event handling

        private void configChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FontSize")
                updateZoom();
        }

        private void templatesChanged(object sender = null, EventArgs e = null)
        {
            // The list always starts with this standard entry, which Instance_OnDataLoaded falls
            // back to, and ends with the file-picker entry.
            List<DropdownFile> newItemsSource = new List<DropdownFile>
            {
                new DropdownFile
                {
                    Name = "Standard (30x50mm)",
                    isSpecial = true
                }
            };

            List<LabelDocument> LabelTemplatesSorted = Templates.Instance.LabelTemplates.ToList( );
            // Documents are sorted by their Name with string.CompareTo but shown under
            // FileReference.Name; documents without a FileReference are skipped.
            LabelTemplatesSorted.Sort( delegate ( LabelDocument a, LabelDocument b ) { return a.Name.CompareTo( b.Name ); } );

            foreach (LabelDocument labelDocument in LabelTemplatesSorted)
            {
                if (labelDocument.FileReference != null)
                {
                    newItemsSource.Add(new DropdownFile
                    {
                        Name = labelDocument.FileReference.Name,
                        isSpecial = false
                    });
                }
            }

            newItemsSource.Add(new DropdownFile
            {
                Name = "Aus Datei...",
                isSpecial = true
            });
            ItemsSource = newItemsSource;
        }

        /// <summary>
        /// Every set of SelectedItem, even to the same value, raises the notification and so
        /// triggers a navigation.
        /// </summary>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null, bool directInvoke = false)
        {
            base.OnPropertyChanged(propertyName, directInvoke);
            if (propertyName == "SelectedItem")
                OnSelectedItemChanged();
        }

        private void OnSelectedItemChanged()
        {
            if (SelectedItem == null)
                return;

            // A folder C:\T and a name A give C:/T/A followed by Templates.FileEnd; special
            // entries replace this below.
            string filePath = Templates.FolderPath.Replace("\\", "/") + "/" + SelectedItem.Name + Templates.FileEnd;

            if (SelectedItem.isSpecial)
            {
                // The standard entry loads the built-in template; the file-picker entry asks for a
                // .qrjs file instead and returns without navigating if the dialog is cancelled.
                filePath = "internal://default.qrjs";
                if (SelectedItem.Name == "Aus Datei...")
                {
                    OpenFileDialog dlg = new OpenFileDialog()
                    {
                        Filter = "QR-Etiketten-Vorlage (*.qrjs)|*.qrjs"
                    };
                    if (dlg.ShowDialog() == true)
                        filePath = dlg.FileName.Replace("\\", "/");
                    else
                        return;
                }
            }

            // Escaping turns C:/T/A.qrjs into C%3A%2FT%2FA.qrjs inside the query. Without a core
            // nothing happens here, and initializeWebView calls this method again once the core is
            // ready.
            if (webView.CoreWebView2 != null)
                webView.CoreWebView2.Navigate(EditorIndex + "?onlyPrint=true&path=" + Uri.EscapeDataString(filePath));
        }

        #endregion

        #region Methods

        private async void initializeWebView()
        {
            await WebView.EnsureCoreWebView2Async(await WebViewLoader.GetEnvironment());
            // Constructing the loader wires settings, script dialogs, the context menu,
            // permissions and local resource serving into the core.
            WebViewResourceLoader loader = new WebViewResourceLoader(WebView.CoreWebView2);
            // Page scripts reach this JavaScriptBridge through the host object named wpf.
            WebView.CoreWebView2.AddHostObjectToScript("wpf", new JavaScriptBridge( WebView, true ));
            WebView.CoreWebView2.DOMContentLoaded += async (s, e) =>
            {
                // After every DOM load, including after Refresh or a newly chosen template, waits
                // half a second and then posts the current data.
                await System.Threading.Tasks.Task.Delay(500);
                UpdateData();
            };
            updateZoom();
            OnSelectedItemChanged();
        }

        private void updateZoom()
        {
            webView.ZoomFactor = Model.Instance.UserConfig.FontSize / 14.0;
        }

        /// <summary>
        /// Marks data as loaded before selecting, so the restored selection is written back to the
        /// setting and later selections are saved too.
        /// </summary>
        private void Instance_OnDataLoaded()
        {
            string selectionName = DataModel.Instance.GetUserConfigurationAsString("SELECTEDQRTEMPLATENAME");
            dataLoaded = true;
            if (!String.IsNullOrEmpty(selectionName))
            {
                try
                {
                    // First throws when no entry has the stored name, such as a template that is
                    // no longer listed, and the catch then picks the standard entry.
                    SelectedItem = ItemsSource.Where(f => f.Name == selectionName).First();
                }
                catch
                {
                    SelectedItem = ItemsSource[0];
                }
            }
            else
            {
                SelectedItem = ItemsSource[0];
            }
        }

        public void UpdateData()
        {
            if (HeaderList != null && WebView.CoreWebView2 != null)
            {
                // Each row becomes an enabled TileDataData: headers [A, B] and one row [1, 2] give
                // {"Headers":["A","B"],"Datas":[{"enabled":true,"values":["1","2"]}]}.
                TileDataData[] Datas = new TileDataData[DataList.Count];
                for (int i_value = 0; i_value < DataList.Count; i_value++)
                {
                    Datas[i_value] = new TileDataData();
                    Datas[i_value].values = DataList[i_value];
                }
                TileDataUpdate newMessage = new TileDataUpdate
                {
                    Headers = HeaderList,
                    Datas = Datas
                };
                WebView.CoreWebView2.PostWebMessageAsJson(Newtonsoft.Json.JsonConvert.SerializeObject(newMessage));
            }
        }

        #endregion

        #region Commands

        public ICommand RefreshCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    // Reloading fires DOMContentLoaded again, so the data is posted anew.
                    WebView.Reload();
                });
            }
        }

        #endregion

        #region Fields

        private bool dataLoaded = false;

        #endregion
    }

    public class DropdownFile
    {
        public string Name { get; set; }
        public bool isSpecial { get; set; }
    }

    public class TileDataData
    {
        public bool enabled;
        public List<string> values;
        /// <summary>
        /// values starts empty, and UpdateData replaces it with one row of DataList.
        /// </summary>
        public TileDataData(bool enabled = true)
        {
            this.values = new List<string>();
            this.enabled = enabled;
        }
    }

    public class TileDataUpdate
    {
        public List<string> Headers { get; set; }
        public TileDataData[] Datas { get; set; }
    }
}
