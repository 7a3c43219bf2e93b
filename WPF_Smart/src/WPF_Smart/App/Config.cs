using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using WWS.Common;

namespace WPF_Smart
{
    /// <summary>
    /// The global configuration, Model.Instance.Config: typed values over the configuration rows
    /// that the server keeps for all users. The values each area of the program reads stand in the
    /// partial files beside this one; they read and write through GetValue/SetValue and the typed
    /// helpers below.
    /// </summary>
    public partial class Config : PropertyNotifyBase
    {
        #region keys without a name in ConfigurationNames
        public const string COSTPERXHOURS = "COSTPERXHOURS";
        public const string LOWPOWERLEVEL = "LOWPOWERLEVEL";
        public const string DEFAULTLOCATIONID = "DEFAULTLOCATIONID";
        public const string DEFAULTPICKUPLOCATIONID = "DEFAULTPICKUPLOCATIONID";
        public const string IMMEDIATEPICKUP = "IMMEDIATEPICKUP";
        public const string PICKUPAFTER = "PICKUPAFTER";
        public const string CUSTOMERREPORTLOGO = "CUSTOMERREPORTLOGO";
        #endregion

        /// <summary>
        /// The property of this file that shows each key, so a changed configuration row (from
        /// this client or another) is announced under that property.
        /// </summary>
        readonly Dictionary<string, string> propertyOfKey = new Dictionary<string, string>();

        public Config()
        {
            Announce(COSTPERXHOURS, nameof(CostPerXHours));
            Announce(LOWPOWERLEVEL, nameof(LowPowerLevel));
            Announce(ConfigurationNames.ERPMask, nameof(ERPMask));
            Announce(ConfigurationNames.ERPMaskHelp, nameof(ERPHelp));
            Announce(ConfigurationNames.OrderNumberScheme, nameof(OrderNumberScheme));
            Announce(ConfigurationNames.DeliveryNumberScheme, nameof(DNoteNumberScheme));
            Announce(ConfigurationNames.ServiceTicketScheme, nameof(ServiceTicketScheme));
            Announce(ConfigurationNames.CountryListForGeofenceCheck, nameof(CountryListForGeofenceCheck));
            Announce(CUSTOMERREPORTLOGO, nameof(CustomerReportLogo));
            Announce(DEFAULTLOCATIONID, nameof(DefaultLocation));
            Announce(DEFAULTPICKUPLOCATIONID, nameof(DefaultPickupLocation));
            Announce(IMMEDIATEPICKUP, nameof(ImmediatePickup));
            Announce(PICKUPAFTER, nameof(PickupAfter));
            Announce(ConfigurationNames.Clip2OPH, nameof(Clip2OPH));
            Announce(ConfigurationNames.InitialLocationHasRadius, nameof(InitialLocationHasRadius));
            Announce(ConfigurationNames.InitialLocationRadius, nameof(InitialLocationRadius));
            Announce(ConfigurationNames.AutomaticLocationMode, nameof(AutomaticLocationMode));
            Announce(ConfigurationNames.AutomaticLocationModeMinAccuracy, nameof(AutomaticLocationModeMinAccuracy));
            DataModel.Instance.Configurations.CollectionChanged += Configurations_CollectionChanged;
        }

        #region reading and writing
        private void Announce(string key, string propertyName)
        {
            propertyOfKey[key] = propertyName;
        }

        private void Configurations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A reset (sign-in, reload) may change every value.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                _smtp = null;
                OnPropertyChanged(string.Empty, false);
                return;
            }
            if (e.NewItems == null)
                return;
            foreach (Configuration configuration in e.NewItems)
            {
                if (configuration.Name == ConfigurationNames.SMTPConfig)
                    _smtp = null;
                string propertyName;
                // The mail server values and the keys of other areas' values are announced as a
                // change of all values.
                if (configuration.Name == null || !propertyOfKey.TryGetValue(configuration.Name, out propertyName))
                    propertyName = string.Empty;
                OnPropertyChanged(propertyName, false);
            }
        }

        /// <summary>
        /// The stored text of a key, or null when the key has no value.
        /// </summary>
        private string GetValue(string key)
        {
            return DataModel.Instance.GetConfiguration(key);
        }

        /// <summary>
        /// Stores the text of a key on the server and announces the property that shows it.
        /// </summary>
        private void SetValue(string key, string value, string propertyName)
        {
            DataModel.Instance.SetConfiguration(key, value);
            OnPropertyChanged(propertyName, false);
        }

        private bool GetBool(string key, bool defaultValue)
        {
            string value = GetValue(key);
            if (string.IsNullOrEmpty(value))
                return defaultValue;
            return value == "1" || value.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
        }

        private void SetBool(string key, bool value, string propertyName)
        {
            SetValue(key, value ? "1" : "0", propertyName);
        }

        private long GetLong(string key, long defaultValue)
        {
            long result;
            return long.TryParse(GetValue(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        private long? GetNullableLong(string key)
        {
            long result;
            return long.TryParse(GetValue(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? (long?)result : null;
        }

        private void SetNullableLong(string key, long? value, string propertyName)
        {
            SetValue(key, value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : null, propertyName);
        }

        private double GetDouble(string key, double defaultValue)
        {
            double result;
            return double.TryParse(GetValue(key), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        private void SetDouble(string key, double value, string propertyName)
        {
            SetValue(key, value.ToString(CultureInfo.InvariantCulture), propertyName);
        }
        #endregion

        #region costs and trackers
        /// <summary>
        /// The number of hours the costs of an asset are shown for (costs per X hours).
        /// </summary>
        public double CostPerXHours
        {
            get { return GetDouble(COSTPERXHOURS, 1d); }
            set { SetDouble(COSTPERXHOURS, value, nameof(CostPerXHours)); }
        }

        /// <summary>
        /// A tracker whose battery level is at or below this value is shown as low.
        /// </summary>
        public double LowPowerLevel
        {
            get { return GetDouble(LOWPOWERLEVEL, 20d); }
            set { SetDouble(LOWPOWERLEVEL, value, nameof(LowPowerLevel)); }
        }

        /// <summary>
        /// Whether the times of operating hours at locations are rounded to half days.
        /// </summary>
        public bool Clip2OPH
        {
            get { return GetBool(ConfigurationNames.Clip2OPH, true); }
            set { SetBool(ConfigurationNames.Clip2OPH, value, nameof(Clip2OPH)); }
        }

        /// <summary>
        /// Whether the server places assets at a location on its own from their positions.
        /// </summary>
        public bool AutomaticLocationMode
        {
            get { return GetBool(ConfigurationNames.AutomaticLocationMode, false); }
            set { SetBool(ConfigurationNames.AutomaticLocationMode, value, nameof(AutomaticLocationMode)); }
        }

        /// <summary>
        /// The accuracy in metres a position needs for the automatic placing.
        /// </summary>
        public double AutomaticLocationModeMinAccuracy
        {
            get { return GetDouble(ConfigurationNames.AutomaticLocationModeMinAccuracy, 100d); }
            set { SetDouble(ConfigurationNames.AutomaticLocationModeMinAccuracy, value, nameof(AutomaticLocationModeMinAccuracy)); }
        }
        #endregion

        #region locations
        /// <summary>
        /// Whether a new location starts as a circle of InitialLocationRadius metres.
        /// </summary>
        public bool InitialLocationHasRadius
        {
            get { return GetBool(ConfigurationNames.InitialLocationHasRadius, false); }
            set { SetBool(ConfigurationNames.InitialLocationHasRadius, value, nameof(InitialLocationHasRadius)); }
        }

        public double InitialLocationRadius
        {
            get { return GetDouble(ConfigurationNames.InitialLocationRadius, 100d); }
            set { SetDouble(ConfigurationNames.InitialLocationRadius, value, nameof(InitialLocationRadius)); }
        }

        /// <summary>
        /// The location assets go to when no other is given; null for none.
        /// </summary>
        public long? DefaultLocationID
        {
            get { return GetNullableLong(DEFAULTLOCATIONID); }
            set
            {
                SetNullableLong(DEFAULTLOCATIONID, value, nameof(DefaultLocationID));
                OnPropertyChanged(nameof(DefaultLocation), false);
            }
        }

        /// <summary>
        /// The location of DefaultLocationID, for the settings page's location choice.
        /// </summary>
        public Location DefaultLocation
        {
            get { return LocationOf(DefaultLocationID); }
            set { DefaultLocationID = value == null ? (long?)null : value.LocationID; }
        }

        /// <summary>
        /// The location assets are picked up to after their use; null for none.
        /// </summary>
        public long? DefaultPickupLocationID
        {
            get { return GetNullableLong(DEFAULTPICKUPLOCATIONID); }
            set
            {
                SetNullableLong(DEFAULTPICKUPLOCATIONID, value, nameof(DefaultPickupLocationID));
                OnPropertyChanged(nameof(DefaultPickupLocation), false);
            }
        }

        /// <summary>
        /// The location of DefaultPickupLocationID, for the settings page's location choice.
        /// </summary>
        public Location DefaultPickupLocation
        {
            get { return LocationOf(DefaultPickupLocationID); }
            set { DefaultPickupLocationID = value == null ? (long?)null : value.LocationID; }
        }

        private static Location LocationOf(long? locationID)
        {
            return locationID.HasValue ? DataModel.Instance.LocationList.Get(locationID.Value) : null;
        }

        /// <summary>
        /// Whether assets are picked up right after their use, or PickupAfter days later.
        /// </summary>
        public bool ImmediatePickup
        {
            get { return GetBool(IMMEDIATEPICKUP, true); }
            set { SetBool(IMMEDIATEPICKUP, value, nameof(ImmediatePickup)); }
        }

        /// <summary>
        /// The days after their use assets are picked up, when not at once.
        /// </summary>
        public int PickupAfter
        {
            get { return (int)GetLong(PICKUPAFTER, 1); }
            set { SetValue(PICKUPAFTER, value.ToString(CultureInfo.InvariantCulture), nameof(PickupAfter)); }
        }

        /// <summary>
        /// The ISO codes (three letters) of the countries assets may be in; stored separated by
        /// semicolons. Never null; a new list is made on each read.
        /// </summary>
        public List<string> CountryListForGeofenceCheck
        {
            get
            {
                string value = GetValue(ConfigurationNames.CountryListForGeofenceCheck);
                if (string.IsNullOrEmpty(value))
                    return new List<string>();
                return value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            set { SetValue(ConfigurationNames.CountryListForGeofenceCheck, value == null ? "" : string.Join(";", value), nameof(CountryListForGeofenceCheck)); }
        }
        #endregion

        #region number schemes and ERP numbers
        /// <summary>
        /// The mask an ERP number has to fit; null when none is set.
        /// </summary>
        public string ERPMask
        {
            get { return GetValue(ConfigurationNames.ERPMask); }
            set { SetValue(ConfigurationNames.ERPMask, value, nameof(ERPMask)); }
        }

        /// <summary>
        /// The text that explains the ERP mask to the user.
        /// </summary>
        public string ERPHelp
        {
            get { return GetValue(ConfigurationNames.ERPMaskHelp); }
            set { SetValue(ConfigurationNames.ERPMaskHelp, value, nameof(ERPHelp)); }
        }

        public string OrderNumberScheme
        {
            get { return GetValue(ConfigurationNames.OrderNumberScheme); }
            set { SetValue(ConfigurationNames.OrderNumberScheme, value, nameof(OrderNumberScheme)); }
        }

        public string DNoteNumberScheme
        {
            get { return GetValue(ConfigurationNames.DeliveryNumberScheme); }
            set { SetValue(ConfigurationNames.DeliveryNumberScheme, value, nameof(DNoteNumberScheme)); }
        }

        public string ServiceTicketScheme
        {
            get { return GetValue(ConfigurationNames.ServiceTicketScheme); }
            set { SetValue(ConfigurationNames.ServiceTicketScheme, value, nameof(ServiceTicketScheme)); }
        }
        #endregion

        #region mail and reports
        /// <summary>
        /// The mail server the server sends its mails through, as stored (XML).
        /// </summary>
        public class SMTPSettings
        {
            public string Host { get; set; }
            public int Port { get; set; } = 25;
            public bool UseSSL { get; set; }
            public string User { get; set; }
            public string Password { get; set; }
            public string Sender { get; set; }
        }

        SMTPSettings _smtp;

        /// <summary>
        /// The stored mail server settings, read once and again after a change on the server. The
        /// settings page edits this copy through the SMTP... properties; SaveSMTPConfig stores it.
        /// </summary>
        SMTPSettings SMTP
        {
            get
            {
                if (_smtp == null)
                {
                    string value = GetValue(ConfigurationNames.SMTPConfig);
                    _smtp = string.IsNullOrEmpty(value) ? new SMTPSettings() : (SMTPSettings)new XmlSerializer(typeof(SMTPSettings)).Deserialize(new StringReader(value));
                }
                return _smtp;
            }
        }

        public string SMTPHost
        {
            get { return SMTP.Host; }
            set { SMTP.Host = value; SMTPChanged = true; }
        }

        public int SMTPPort
        {
            get { return SMTP.Port; }
            set { SMTP.Port = value; SMTPChanged = true; }
        }

        public bool SMTPUseSSL
        {
            get { return SMTP.UseSSL; }
            set { SMTP.UseSSL = value; SMTPChanged = true; }
        }

        public string SMTPUser
        {
            get { return SMTP.User; }
            set { SMTP.User = value; SMTPChanged = true; }
        }

        public string SMTPSender
        {
            get { return SMTP.Sender; }
            set { SMTP.Sender = value; SMTPChanged = true; }
        }

        bool _smtpChanged;

        /// <summary>
        /// Whether the mail server settings on the settings page differ from the stored ones.
        /// </summary>
        public bool SMTPChanged
        {
            get { return _smtpChanged; }
            set
            {
                _smtpChanged = value;
                OnPropertyChanged(nameof(SMTPChanged), false);
            }
        }

        /// <summary>
        /// What the settings page puts into its password box after saving, so the box never
        /// holds the password.
        /// </summary>
        const string NoSMTPPassword = "DIES IST KEIN PASSWORT!";

        /// <summary>
        /// Stores the mail server settings with the password given. The settings page never shows
        /// the stored password: an empty box, or one still holding NoSMTPPassword, keeps it.
        /// </summary>
        public void SaveSMTPConfig(string password)
        {
            if (!string.IsNullOrEmpty(password) && password != NoSMTPPassword)
                SMTP.Password = password;
            var writer = new StringWriter();
            new XmlSerializer(typeof(SMTPSettings)).Serialize(writer, SMTP);
            SetValue(ConfigurationNames.SMTPConfig, writer.ToString(), nameof(SMTPHost));
        }

        /// <summary>
        /// The customer's logo printed on reports; stored as the ID of the uploaded file. Null
        /// for none.
        /// </summary>
        public FileReference CustomerReportLogo
        {
            get
            {
                long? id = GetNullableLong(CUSTOMERREPORTLOGO);
                return id.HasValue ? DataModel.Instance.Client.GetFileReference(id.Value) : null;
            }
            set { SetNullableLong(CUSTOMERREPORTLOGO, value == null ? (long?)null : value.FileReferenceID, nameof(CustomerReportLogo)); }
        }
        #endregion
    }
}
