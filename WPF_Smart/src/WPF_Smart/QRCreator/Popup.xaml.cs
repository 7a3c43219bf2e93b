/*
 * Hosts a WebView2 in a window sized from the given CoreWebView2WindowFeatures, or 800×500 when
 * they carry no size. The core is created with the shared environment from WebViewLoader, then
 * Ready is raised with the WebView2 as sender. The window title follows the document title, and a
 * close request from the page closes the window and refocuses its owner. Zoom follows the user's
 * FontSize setting, both at construction and on later changes.
 */
using System;
using Microsoft.Web.WebView2.Core;
using System.ComponentModel;
using System.Windows;
using Microsoft.Web.WebView2.Wpf;
using System.Diagnostics.CodeAnalysis;

namespace WPF_Smart.QRCreator
{
    /// <summary>
    /// Interaktionslogik für Popup.xaml
    /// </summary>
    public partial class Popup : Window
    {
        public event EventHandler Ready;
        private CoreWebView2WindowFeatures windowFeatures;

        public Popup(CoreWebView2WindowFeatures features)
        {
            InitializeComponent();
            windowFeatures = features;
            // Width and height also become the minimums, so the window can grow but not shrink
            // below the requested or default size.
            if (windowFeatures != null && windowFeatures.HasSize)
            {
                MinWidth = Width = windowFeatures.Width;
                MinHeight = Height = windowFeatures.Height;
            }
            else
            {
                MinWidth = Width = 800;
                MinHeight = Height = 500;
            }
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InitializeAsync();
            QRCreator.Model.Instance.UserConfig.PropertyChanged += configChanged;
            updateZoom();
        }

        private async void InitializeAsync()
        {
            // Show followed at once by Hide makes the window exist once before the core is
            // created; this method never shows it again.
            Show();
            Hide();
            await webView.EnsureCoreWebView2Async(await WebViewLoader.GetEnvironment());
            ShowInTaskbar = true;
            webView.CoreWebView2.DocumentTitleChanged += documentTitleChanged;
            webView.CoreWebView2.WindowCloseRequested += windowCloseRequested;
            Ready.Invoke(webView, null);
        }

        private void windowCloseRequested(object sender, object e)
        {
            if (Owner != null)
                Owner.Focus();
            Close();
        }

        private void documentTitleChanged(object sender, object e)
        {
            Title = webView.CoreWebView2.DocumentTitle;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            webView.ExecuteScriptAsync("window.close()");
        }

        private void configChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FontSize")
                updateZoom();
        }

        private void updateZoom()
        {
            // 14 is the base size: a FontSize of 14 gives zoom 1.0, and 21 gives 1.5.
            webView.ZoomFactor = QRCreator.Model.Instance.UserConfig.FontSize /14.0;
        }
    }
}
