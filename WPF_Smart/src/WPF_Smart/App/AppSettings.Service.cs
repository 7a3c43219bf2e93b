using System.Configuration;
using System.Windows;

namespace WPF_Smart
{
    /// <summary>
    /// Service: the separate service window and the service type editor.
    /// </summary>
    public sealed partial class AppSettings
    {
        #region service window
        /// <summary>
        /// Null until the service window was closed once; then its place is taken again.
        /// </summary>
        [UserScopedSetting]
        public WindowState? ServiceWindowState
        {
            get { return (WindowState?)this["ServiceWindowState"]; }
            set { this["ServiceWindowState"] = value; }
        }

        [UserScopedSetting]
        public int? ServiceWindowTop
        {
            get { return (int?)this["ServiceWindowTop"]; }
            set { this["ServiceWindowTop"] = value; }
        }

        [UserScopedSetting]
        public int? ServiceWindowLeft
        {
            get { return (int?)this["ServiceWindowLeft"]; }
            set { this["ServiceWindowLeft"] = value; }
        }

        [UserScopedSetting]
        public int? ServiceWindowHeight
        {
            get { return (int?)this["ServiceWindowHeight"]; }
            set { this["ServiceWindowHeight"] = value; }
        }

        [UserScopedSetting]
        public int? ServiceWindowWidth
        {
            get { return (int?)this["ServiceWindowWidth"]; }
            set { this["ServiceWindowWidth"] = value; }
        }
        #endregion

        /// <summary>
        /// Shows the editing of the service types' triggers.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool MasterUserModeEnabled
        {
            get { return (bool)this["MasterUserModeEnabled"]; }
            set { this["MasterUserModeEnabled"] = value; }
        }
    }
}
