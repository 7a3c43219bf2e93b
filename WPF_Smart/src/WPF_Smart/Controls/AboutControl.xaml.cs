/*
 * Builds an about panel: the constructor puts the entry assembly's linker timestamp into the
 * build-date label, and one button copies a four-line summary of app version, that label, server
 * name and version, current user with admin flag, and asset count to the clipboard. A second
 * button shows a single integer user-configuration value in a message box.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaction logic for AboutControl.xaml
    /// </summary>
    public partial class AboutControl : UserControl
    {
        public AboutControl()
        {
            this.InitializeComponent();

            var linkerTimestamp = Assembly.GetEntryAssembly().GetLinkerTime();

            // The format string holds literal parentheses, so the label text already contains
            // them, and CopyAll_Click adds that text to the summary as it stands.
            this.BuildDateLabel.Text = linkerTimestamp.ToString("(d.M.yyyy)");
        }


        private void CopyAll_Click(object sender, RoutedEventArgs e)
        {

            var s = "OBMENO Smart Desktop Version " + Model.Instance.AssemblyVersion + " " + this.BuildDateLabel.Text + System.Environment.NewLine;
            s += "Server: " + Model.Instance.ServerSetting + " (Version: " + Model.Instance.ServerVersion + ")" + System.Environment.NewLine;
            s += "Benutzer: " + Model.Instance.CurrentUser.Username + (Model.Instance.CurrentUser.IsAdmin ? " (Ist Admin)" : "") + System.Environment.NewLine;
            s += "Betriebsmittel im System: " + Model.Instance.AssetList.Count;

            System.Windows.Clipboard.SetText(s);

        }

        private void DebugInfo_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(ElneRel.SmartDispo.DBLogic.DataModel.Instance.GetUserConfigurationAsInteger("DAYSQRSCANRED", -1).ToString());
        }
    }
}
