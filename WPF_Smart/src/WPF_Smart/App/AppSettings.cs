using System;
using System.Collections.Generic;
using System.Configuration;
using System.Windows;

namespace WPF_Smart
{
    /// <summary>
    /// The local settings of this computer's user (user.config): window positions, the known
    /// servers and the choices the screens remember. The settings each area of the program uses
    /// stand in the partial files beside this one.
    /// </summary>
    public sealed partial class AppSettings : ApplicationSettingsBase
    {
        public static AppSettings Default { get; } = (AppSettings)Synchronized(new AppSettings());

        public void SaveSettings()
        {
            Save();
        }

        #region main window
        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public int WindowTop
        {
            get { return (int)this["WindowTop"]; }
            set { this["WindowTop"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public int WindowLeft
        {
            get { return (int)this["WindowLeft"]; }
            set { this["WindowLeft"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("800")]
        public int WindowHeight
        {
            get { return (int)this["WindowHeight"]; }
            set { this["WindowHeight"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1400")]
        public int WindowWidth
        {
            get { return (int)this["WindowWidth"]; }
            set { this["WindowWidth"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Normal")]
        public WindowState WindowState
        {
            get { return (WindowState)this["WindowState"]; }
            set { this["WindowState"] = value; }
        }

        /// <summary>
        /// Name of the tab selected when the program was closed.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string MainTab
        {
            get { return (string)this["MainTab"]; }
            set { this["MainTab"] = value; }
        }

        /// <summary>
        /// The names of the open tabs, as XML the main window writes and reads.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string MainTabsOpen
        {
            get { return (string)this["MainTabsOpen"]; }
            set { this["MainTabsOpen"] = value; }
        }
        #endregion

        #region server and sign-in
        /// <summary>
        /// The server signed in to last; taken when the program is not handed one.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ServerSetting
        {
            get { return (string)this["ServerSetting"]; }
            set { this["ServerSetting"] = value; }
        }

        /// <summary>
        /// The servers signed in to before, to choose from in the server dialog.
        /// </summary>
        [UserScopedSetting]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public List<KnownServer> KnownServers
        {
            get
            {
                if (this["KnownServers"] == null)
                    this["KnownServers"] = new List<KnownServer>();
                return (List<KnownServer>)this["KnownServers"];
            }
            set { this["KnownServers"] = value; }
        }

        /// <summary>
        /// The remembered logins (PWDSafe's XML; the passwords in it are encrypted).
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LoginSafe
        {
            get { return (string)this["LoginSafe"]; }
            set { this["LoginSafe"] = value; }
        }

        /// <summary>
        /// Adds the server to the known servers unless it is there already (the case of the name
        /// does not count).
        /// </summary>
        public void RememberServer(string server)
        {
            if (string.IsNullOrWhiteSpace(server))
                return;
            foreach (var known in KnownServers)
            {
                if (string.Equals(known.Server, server, StringComparison.OrdinalIgnoreCase))
                    return;
            }
            KnownServers.Add(new KnownServer { Server = server });
        }
        #endregion
    }

    /// <summary>
    /// A server signed in to before.
    /// </summary>
    [Serializable]
    public class KnownServer
    {
        public string Server { get; set; }
    }
}
