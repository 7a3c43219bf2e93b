using System.Configuration;

namespace WPF_Smart
{
    /// <summary>
    /// Assets: the columns of the asset table.
    /// </summary>
    public sealed partial class AppSettings
    {
        /// <summary>
        /// The columns of the asset table, as XML the table writes and reads.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string TableColumns
        {
            get { return (string)this["TableColumns"]; }
            set { this["TableColumns"] = value; }
        }

        /// <summary>
        /// The columns of the asset table in its inventory form, as XML.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string InvColumns
        {
            get { return (string)this["InvColumns"]; }
            set { this["InvColumns"] = value; }
        }
    }
}
