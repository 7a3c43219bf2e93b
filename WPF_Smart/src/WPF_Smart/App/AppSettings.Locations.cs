/*
 * Keeps the map window's last state, screen, position and size as nullable user-scoped settings
 * without defaults, in the same store as the other windows' places. As with every AppSettings
 * value, a setter changes only memory, and the value persists when SaveSettings runs.
 */
using System.Configuration;
using System.Windows;

namespace WPF_Smart
{
    /// <summary>
    /// Maps: the place of the map window; the position is kept relative to the screen it was on
    /// (MapWindowMonitorIndex).
    /// </summary>
    public sealed partial class AppSettings
    {
        [UserScopedSetting]
        public WindowState? MapWindowState
        {
            // Each string key here must match its property name exactly, or
            // ApplicationSettingsBase cannot find the setting.
            get { return (WindowState?)this["MapWindowState"]; }
            set { this["MapWindowState"] = value; }
        }

        [UserScopedSetting]
        public int? MapWindowMonitorIndex
        {
            get { return (int?)this["MapWindowMonitorIndex"]; }
            set { this["MapWindowMonitorIndex"] = value; }
        }

        [UserScopedSetting]
        public int? MapWindowTop
        {
            get { return (int?)this["MapWindowTop"]; }
            set { this["MapWindowTop"] = value; }
        }

        [UserScopedSetting]
        public int? MapWindowLeft
        {
            get { return (int?)this["MapWindowLeft"]; }
            set { this["MapWindowLeft"] = value; }
        }

        [UserScopedSetting]
        public int? MapWindowHeight
        {
            get { return (int?)this["MapWindowHeight"]; }
            set { this["MapWindowHeight"] = value; }
        }

        [UserScopedSetting]
        public int? MapWindowWidth
        {
            get { return (int?)this["MapWindowWidth"]; }
            set { this["MapWindowWidth"] = value; }
        }
    }
}
