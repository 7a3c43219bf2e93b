/*
 * Supplies WebView2 with a shared environment and, through its constructor, turns off several
 * browser features of a core and takes over its script dialogs and context menu.
 */
using Microsoft.Web.WebView2.Core;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System;
using System.IO.Compression;
using System.Windows;

namespace WPF_Smart.QRCreator
{
    public class WebViewLoader
    {
        public static async Task<CoreWebView2Environment> GetEnvironment()
        {
            // Each call creates an environment whose user data lives in a fixed folder under local
            // application data; the --disable-web-security argument turns off the browser's
            // same-origin checks.
            var options = new CoreWebView2EnvironmentOptions("--disable-web-security");
            return await CoreWebView2Environment.CreateAsync(null, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OBMENO", "Smart", "WebView2"), options);
        }

        public WebViewLoader(CoreWebView2 webViewCore)
        {
            webViewCore.Settings.AreDevToolsEnabled = false;
            webViewCore.Settings.AreBrowserAcceleratorKeysEnabled = false;
            webViewCore.Settings.IsPinchZoomEnabled = false;
            webViewCore.Settings.IsGeneralAutofillEnabled = false;
            // With the built-in dialogs off, scriptDialogOpening shows them as message boxes
            // instead.
            webViewCore.Settings.AreDefaultScriptDialogsEnabled = false;
            webViewCore.ScriptDialogOpening += scriptDialogOpening;
            webViewCore.ContextMenuRequested += contextMenuRequested;
        }

        private void scriptDialogOpening(object sender, CoreWebView2ScriptDialogOpeningEventArgs e)
        {
            // OK accepts an alert, confirm or beforeunload; Cancel, and any prompt, which has no
            // case here, leave the dialog unaccepted.
            switch (e.Kind)
            {
                case CoreWebView2ScriptDialogKind.Alert:
                    if (MessageBox.Show(e.Message, "", MessageBoxButton.OK, MessageBoxImage.Information) == MessageBoxResult.OK)
                        e.Accept();
                    break;
                case CoreWebView2ScriptDialogKind.Confirm:
                case CoreWebView2ScriptDialogKind.Beforeunload:
                    if (MessageBox.Show(e.Message, "", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                        e.Accept();
                    break;
            }
        }

        private void contextMenuRequested(object sender, CoreWebView2ContextMenuRequestedEventArgs e)
        {
            // Marking the request handled suppresses the default context menu.
            e.Handled = true;
        }
    }
}
