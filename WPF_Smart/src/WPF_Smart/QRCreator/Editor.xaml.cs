/*
 * Hosts the label editor page in a WebView2 control and connects it to the desktop side. The
 * constructor starts the browser setup without waiting for it, subscribes to the user's font-size
 * setting and applies the zoom once. When setup finishes, the page gets the JavaScriptBridge host
 * object under the name "wpf" and then the editor start page loads. Pop-up windows the page opens
 * are routed into Popup windows that own their own WebView2.
 */
using ElneRel.SmartDispo.BusinessObjects;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using WPF_Smart.Controls;
using WPF_Smart.Evaluation;

namespace WPF_Smart.QRCreator
{
    /// <summary>
    /// Interaktionslogik für Editor.xaml
    /// </summary>
    public partial class Editor : UserControl
    {
        private string EditorIndex = "http://localhost/index.html";
        public Editor()
        {
            InitializeComponent();
            // Runs asynchronously without being awaited, so the constructor continues before the
            // browser core exists.
            InitializeAsync();
            Model.Instance.UserConfig.PropertyChanged += configChanged;            
            // Sets the zoom now as well as on later FontSize changes.
            updateZoom();
        }

        private void configChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "FontSize")
            {
                updateZoom();
            }
        }

        private async void InitializeAsync()
        {
            // The core must exist before events, host objects or Source can be used, which fixes
            // the order of the following steps.
            await webView.EnsureCoreWebView2Async(await WebViewLoader.GetEnvironment());
            WebViewResourceLoader sc = new WebViewResourceLoader(webView.CoreWebView2);
            webView.CoreWebView2.NewWindowRequested += newWindowRequested;
            // Page script then reaches the bridge's fs and system members through the name "wpf".
            webView.CoreWebView2.AddHostObjectToScript("wpf", new JavaScriptBridge(webView, false));            
            webView.Source = new Uri(EditorIndex);
        }

        private void updateZoom()
        {
            // Font size 14 is treated as 100 % zoom. For example, a FontSize of 21 gives a zoom
            // factor of 1.5.
            webView.ZoomFactor = Model.Instance.UserConfig.FontSize / 14.0;
        }

        private void newWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            
            // Marks the request as handled so WebView2 does not open its own default window.
            e.Handled = true;
            
            // The deferral keeps the request open until the popup's browser is ready, because
            // NewWindow can only be assigned to an initialized core.
            var def = e.GetDeferral();
            var win = new Popup(e.WindowFeatures);
            
            win.Ready += (sen,ev) =>
            {
                // Assigning the popup's core makes WebView2 load the requested page inside that
                // popup.
                e.NewWindow = win.webView.CoreWebView2;



                var sc = new WebViewResourceLoader(win.webView.CoreWebView2);
                win.Owner = Application.Current.MainWindow;              
                
                win.Show();
                win.Focus();
                win.webView.UpdateWindowPos();                
                // Completing only after the popup is shown ends the deferral taken above.
                def.Complete();
                
                
            };
            
            
        }
    }
    
}
