/*
 * Holds the key strings that name configuration settings as constants, so every caller uses the
 * same spelling. Because each one is a const, its string is copied into any compiled caller.
 * Editing a value here reaches another assembly only after that assembly is rebuilt. Most keys are
 * the constant's name in upper case, but the underscores vary and a few keys differ more.
 */
namespace ElneRel.SmartDispo.BusinessObjects
{
	public static class ConfigurationNames
	{
		public const string ServiceThresholdDays       = "SERVICE_THRESHOLD_DAYS";
		public const string ServiceThresholdPercent    = "SERVICE_THRESHOLD_PERCENT";
		public const string ServiceThresholdValue      = "SERVICE_THRESHOLD_VALUE";
		public const string ServiceEmail	           = "SERVICE_EMAIL";

        /// <summary>
        /// These keys have no underscores, unlike the service keys above, so a key's spelling can't
        /// be worked out from the constant name by one rule.
        /// </summary>
        public const string AutomaticLocationModeMinAccuracy = "AUTOMATICLOCATIONMODEMINACCURACY";
        public const string AutomaticLocationMode = "AUTOMATICLOCATIONMODE";
        public const string VersionType = "VERSIONTYPE";

        public const string AvailableClientVersion = "AVAILABLE_CLIENT_VERSION";
        public const string ClientInstaller = "CLIENT_INSTALLER";

        public const string MaxUploadResolution = "MAX_UPLOAD_RESOLUTION";

        public const string EnableCountryGeofenceCheck = "ENABLE_COUNTRY_GEOFENCE_CHECK";
        public const string CountryListForGeofenceCheck = "COUNTRY_LIST_FOR_GEOFENCE_CHECK";
        public const string EmailForGeofenceWarning = "EMAIL_FOR_GEOFENCE_WARNING";

        public const string SMTPConfig = "SMTP_CONFIG";
        public const string ServerSendsDamageReport = "SERVER_SENDS_DAMAGE_REPORT";

        public const string ServiceTicketScheme = "SERVICETICKETSCHEME";
        /// <summary>
        /// The key text is DNOTENUMBERSCHEME, not an upper-case form of the constant name, so
        /// search for this string when tracing where the setting is read.
        /// </summary>
        public const string DeliveryNumberScheme = "DNOTENUMBERSCHEME";
		public const string OrderNumberScheme = "ORDERNUMBERSCHEME";

        public const string DeleteHistoryAfter = "DELETE_HISTORY_AFTER";
        public const string FinalDeleteOfEntitiesAfter = "FINAL_DELETE_OF_ENTITIES_AFTER";
        
        /// <summary>
        /// These two keys keep mixed case, unlike every other key here. A case-sensitive lookup
        /// must use exactly this spelling.
        /// </summary>
        public const string ERPMask = "ERPMask";
        public const string ERPMaskHelp = "ERPMaskHelp";

		public const string InitialLocationHasRadius = "INITIALLOCATIONHASRADIUS";
		public const string InitialLocationRadius  = "INITIALLOCATIONRADIUS";

        public const string Clip2OPH = "CLIP2OPH";

        public const string ShowTrackerTimestampAttributes = "SHOWTRACKERTIMESTAMPATTRIBUTES";

        public const string QrTemplates = "QRTEMPLATES";
        public const string BuiltInQrTemplates = "BUILTIN_QRTEMPLATES";
        
        public const string ShowMenuText = "SHOWMENUTEXT";

        public const string ShowServer = "SHOWSERVER";
        public const string FontSize = "FONTSIZE";

        public const string TrackerTimeFrameSize = "TRACKERTIMEFRAMESIZE";

        public const string TableControlSortAll = "TABLECONTROLSORTALL";
        public const string OrderAssetsByName = "ORDERASSETSBYNAME";

        /// <summary>
        /// Each measure, days since a QR scan and hours without GNSS, has one key per colour. The
        /// yellow and red thresholds are therefore read separately.
        /// </summary>
        public const string DaysQRScanYellow = "DAYSQRSCANYELLOW";
        public const string DaysQRScanRed = "DAYSQRSCANRED";
        public const string HoursNoGNSSYellow = "HOURSNOGNSSYELLOW";
        public const string HoursNoGNSSRed = "HOURSNOGNSSRED";
        public const string QRArrangement = "QRARRANGEMENT";

        public const string EditNewAsset = "EDITNEWASSET";

        public const string HideCompletedDNotes = "HIDECOMPLETEDDNOTES";

        /// <summary>
        /// There is one key per category tree column, each spelled HIDECATTREE followed by the
        /// column.
        /// </summary>
        public const string HideCatTreeIcon = "HIDECATTREEICON";
        public const string HideCatTreeState = "HIDECATTREESTATE";
        public const string HideCatTreeERP = "HIDECATTREEERP";
        public const string HideCatTreeName = "HIDECATTREENAME";
        public const string HideCatTreeType = "HIDECATTREETYPE";
        public const string HideCatTreeSerial = "HIDECATTREESERIAL";
        public const string SelectedQrTemplateName = "SELECTEDQRTEMPLATENAME";

        /// <summary>
        /// Both evaluation keys share the EVALUATIONSETTINGS_ prefix and differ only after the
        /// underscore.
        /// </summary>
        public const string EvaluationSettings_Costs = "EVALUATIONSETTINGS_COSTS";
        public const string EvaluationSettings_OperationTime = "EVALUATIONSETTINGS_OPERATIONTIME";
    }
}
