/*
 * Keeps the form preview window's last state, screen, position and size as user-scoped settings in
 * the shared AppSettings store. Each value is nullable and has no DefaultSettingValue, so no place
 * is assumed before one is written. The setters change values in memory only; they reach
 * user.config when SaveSettings calls Save.
 */
using System.Configuration;
using System.Windows;

namespace WPF_Smart
{
    /// <summary>
    /// Forms: the place of the form preview window; the position is kept relative to the screen
    /// it was on (FormPreviewWindowMonitorIndex).
    /// </summary>
    public sealed partial class AppSettings
    {
        [UserScopedSetting]
        public WindowState? FormPreviewWindowState
        {
            // The indexer key must equal the property name, because ApplicationSettingsBase finds
            // the setting by that name; renaming one side alone breaks reading and writing.
            get { return (WindowState?)this["FormPreviewWindowState"]; }
            set { this["FormPreviewWindowState"] = value; }
        }

        [UserScopedSetting]
        public int? FormPreviewWindowMonitorIndex
        {
            get { return (int?)this["FormPreviewWindowMonitorIndex"]; }
            set { this["FormPreviewWindowMonitorIndex"] = value; }
        }

        [UserScopedSetting]
        public int? FormPreviewWindowTop
        {
            get { return (int?)this["FormPreviewWindowTop"]; }
            set { this["FormPreviewWindowTop"] = value; }
        }

        [UserScopedSetting]
        public int? FormPreviewWindowLeft
        {
            get { return (int?)this["FormPreviewWindowLeft"]; }
            set { this["FormPreviewWindowLeft"] = value; }
        }

        [UserScopedSetting]
        public int? FormPreviewWindowHeight
        {
            get { return (int?)this["FormPreviewWindowHeight"]; }
            set { this["FormPreviewWindowHeight"] = value; }
        }

        [UserScopedSetting]
        public int? FormPreviewWindowWidth
        {
            get { return (int?)this["FormPreviewWindowWidth"]; }
            set { this["FormPreviewWindowWidth"] = value; }
        }
    }
}
