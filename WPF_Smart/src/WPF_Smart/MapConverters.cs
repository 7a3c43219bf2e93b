/*
 * Value converters that turn trackers, assets, category ids and timestamps into the icons and
 * texts shown through WPF bindings. Each Convert reads the shared Model.Instance singleton (user
 * thresholds, categories, fixed attribute types) or string resources looked up with
 * App.Current.FindResource. Each ConvertBack throws, so bindings using these converters must not
 * write back. The icon and tooltip converters choose by tracker kind (QR or GNSS) and by report
 * age, and the two path converters climb the category parent chain. Tracker2TypeConverter maps a
 * timestamp's status and attributes to a message resource and can also be called directly through
 * GetTypeFromStamp.
 */
#region Using Directives

using System;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Globalization;

using Microsoft.Win32;
using ElneRel.SmartDispo.BusinessObjects;
using WWS.Common;

using Tracker = ElneRel.SmartDispo.BusinessObjects.Tracker;
using Asset = ElneRel.SmartDispo.BusinessObjects.Asset;
using TrackerTimestamp = ElneRel.SmartDispo.BusinessObjects.TrackerTimestamp;
using AttributeType = ElneRel.SmartDispo.BusinessObjects.AttributeType;
using Attribute = ElneRel.SmartDispo.BusinessObjects.Attribute;
using WPF_Smart;

#endregion // Using Directives


namespace WPF_Smart
{
    #region Tracker2IconConverter

    /// <summary>
    /// Converts a Tracker into an icon that shows how long ago it last reported.
    /// </summary>
    public class Tracker2IconConverter : IValueConverter
    {
        #region Member Functions

        /// <summary>
        /// Converts the Tracker to an Icon based on the age of its last timestamp
        /// </summary>
        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything that is not a Tracker, null included, gets null rather than an exception.
            if (!(value is Tracker))
                return null;

            Tracker tracker = value as Tracker;

            if (tracker == null)
                return null;

            // A tracker that has never reported gets the grey QR icon or GPS_00, chosen by tracker
            // kind, before any age is computed, because the cast below needs a timestamp.
            if (tracker.LastTimestamp == null)
            {
                if (tracker.IsQRTracker())
                    return new BitmapImage(new Uri("/Smart;component/Bilder/qr_grau-01.png", UriKind.Relative));
                else
                    return new BitmapImage(new Uri("/Smart;component/Bilder/GPS_00.png", UriKind.Relative));
            }

            DateTime lastStamp = (DateTime)tracker.LastTimestamp;
                        
            // Age is measured against local DateTime.Now. A timestamp in the future gives a
            // negative span, which falls below any non-negative threshold and shows the freshest
            // icon.
            TimeSpan span = DateTime.Now - lastStamp;

            // QR trackers are graded in days and GNSS trackers in hours, and red is tested before
            // yellow. For example, with red at 7 and yellow at 3 days, a 4.5-day-old scan gets the
            // yellow icon and an 8-day-old scan the red one.
            if (tracker.IsQRTracker())
            {
                // Differenzierung zu QR 
                if (span.TotalDays >= Model.Instance.UserConfig.DaysQRnotScannedRed)
                    return new BitmapImage(new Uri("/Smart;component/Bilder/qr_rot-01.png", UriKind.Relative));
                else if (span.TotalDays >= Model.Instance.UserConfig.DaysQRnotScannedYellow)
                    return new BitmapImage(new Uri("/Smart;component/Bilder/qr_gelb-01.png", UriKind.Relative));
                else
                    return new BitmapImage(new Uri("/Smart;component/Bilder/qr_gruen-01.png", UriKind.Relative));
            }
            else
            {
                // GNSS uses the same order: GPS_01 is the oldest grade, GPS_02 the middle one and
                // GPS_03 the most recent report.
                if (span.TotalHours >= Model.Instance.UserConfig.HoursNoGNSSRed)
                    return new BitmapImage(new Uri("/Smart;component/Bilder/GPS_01.png", UriKind.Relative));
                else if (span.TotalHours >= Model.Instance.UserConfig.HoursNoGNSSYellow)
                    return new BitmapImage(new Uri("/Smart;component/Bilder/GPS_02.png", UriKind.Relative));
                else
                    return new BitmapImage(new Uri("/Smart;component/Bilder/GPS_03.png", UriKind.Relative));
            }
        }


        /// <summary>
        /// Conversion back is not supported
        /// </summary>
        public object ConvertBack(Object value, Type targetTypes, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Throws whenever a binding tries to push a value back, so the icon binding has to
            // stay one-way.
            throw new NotImplementedException();
        }

        #endregion
    }

    #endregion // Tracker2IconConverter
            
    #region Tracker2TooltipConverter

    /// <summary>
    /// Converts a Tracker into a tooltip text that describes its last report.
    /// </summary>
    public class Tracker2TooltipConverter : IValueConverter
    {
        #region Member Functions

        /// <summary>
        /// Converts the Tracker to a tooltip text based on its last timestamp
        /// </summary>
        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is Tracker))
                return null;

            Tracker tracker = value as Tracker;

            if (tracker == null)
                return null;

            // The identifier is format argument {0} in every resource string used below.
            string trackerID = tracker.TrackerIdentifier;

            // A tracker without any report uses the NoQRScan or NoGPS text, and that text receives
            // only the identifier.
            if (tracker.LastTimestamp == null)
            {
                if (tracker.IsQRTracker())
                    return string.Format((String)App.Current.FindResource("NoQRScan"), trackerID);
                else
                    return string.Format((String)App.Current.FindResource("NoGPS"), trackerID);
            }

            DateTime lastStamp = (DateTime)tracker.LastTimestamp;

            TimeSpan span = DateTime.Now - lastStamp;

            if (tracker.IsQRTracker())
            {
                // The cast truncates, so a scan 2.9 days old reads as 2 days. The resource gets
                // that count as {1} and the long date, formatted in the current culture, as {2}.
                int days = (int)span.TotalDays;
                return string.Format((String)App.Current.FindResource("LastQR"), trackerID, days, lastStamp.ToLongDateString());
            }
            else
            {
                // Hours are truncated the same way, so 47.6 hours reads as 47.
                int hours = (int)span.TotalHours;
                return string.Format((String)App.Current.FindResource("LastGPS"), trackerID, hours, lastStamp.ToLongDateString());
            }
        }


        /// <summary>
        /// Conversion back is not supported
        /// </summary>
        public object ConvertBack(Object value, Type targetTypes, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    #endregion // Tracker2TooltipConverter

    #region Asset2PathConverter

    /// <summary>
    /// Converts an Asset into its Category/Category Path entry in the UserInterface
    /// </summary>
    [ValueConversion(typeof(Asset), typeof(String))]
    public class Asset2CatPathConverter : IValueConverter
    {
        #region Member Functions

        /// <summary>
        /// Converts a Asset into its Category/Category Path
        /// </summary>
        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // A missing asset, or one without a CategoryID or with an unknown category, yields
            // null rather than an empty path.
            if (value == null) return null;

            if (value is Asset)
            {
                Asset asset = value as Asset;                

                if (asset == null)
                    return null;

                if (asset.CategoryID == null)
                    return null;

                Object cat = Model.Instance.getCat(asset.CategoryID);

                if (cat == null)
                    return null;

                // Starts from the asset's own category and prepends each ancestor, joined by " /
                // ". For a chain Tools, Drills, Cordless looked up from Cordless, the result is
                // "Tools / Drills / Cordless". The loop ends when getCat finds no category for a
                // ParentID.
                String result = (cat as Category).Name;
                cat = Model.Instance.getCat((cat as Category).ParentID);

                while (cat != null)
                {
                    result = (cat as Category).Name + " / " + result;

                    cat = Model.Instance.getCat((cat as Category).ParentID);
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Conversion back is not supported
        /// </summary>
        public object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    #endregion // Asset2PathConverter

    #region CategoryConverter

    /// <summary>
    /// Converts a category ID into its Category Path
    /// </summary>
    [ValueConversion(typeof(Nullable<long>), typeof(String))]
    public class CatID2CatPathConverter : IValueConverter
    {
        #region Member Functions

        /// <summary>
        /// Converts a category ID into its Category/Category Path
        /// </summary>
        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Unlike Asset2CatPathConverter, a missing id or category returns the root marker "/",
            // so the UI still shows path text. A value of another type falls through to null at
            // the end.
            if (value == null) return "/";

            // A boxed long also passes this test, because boxing a Nullable<long> that has a value
            // produces a boxed long. A boxed int does not pass and falls to the final null.
            if (value is Nullable<long>)
            {
                Nullable<long> catid = value as Nullable<long>;

                if (catid == null)
                    return "/";

                if (catid.HasValue == false)
                    return "/";

                Object cat = Model.Instance.getCat(catid);

                if (cat == null)
                    return "/";

                // Builds the same ancestor-first chain as Asset2CatPathConverter.
                String result = (cat as Category).Name;
                cat = Model.Instance.getCat((cat as Category).ParentID);

                while (cat != null)
                {
                    result = (cat as Category).Name + " / " + result;

                    cat = Model.Instance.getCat((cat as Category).ParentID);
                }

                // Prefixes the root marker, so the chain above becomes "/ Tools / Drills /
                // Cordless".
                return "/ " + result;
            }

            return null;
        }

        /// <summary>
        /// Conversion back is not supported
        /// </summary>
        public object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    #endregion // CategoryConverter

    #region AccuracyFromTimestampConverter

    /// <summary>
    /// Converts a TrackerTimestamp into its position accuracy text.
    /// </summary>
    [ValueConversion(typeof(TrackerTimestamp), typeof(String))]
    public class AccuracyFromTimestampConverter : IValueConverter
    {
        #region Member Functions

        /// <summary>
        /// Converts a TrackerTimestamp into its position accuracy
        /// </summary>
        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return null;

            if (!(value is TrackerTimestamp))
                return null;

            TrackerTimestamp trackerStamp = (TrackerTimestamp)value;

            // The accuracy is stored under the fixed attribute type keyed POSITIONACCURACY for
            // tracker timestamps. If that type, the stamp's attribute or its numeric value is
            // missing, the converter returns null and the field stays empty.
            AttributeType accuracyAttType = Model.Instance.GetFixAttributeType("POSITIONACCURACY", EntityTypes.etTrackerTimestamp);

            if (accuracyAttType == null)
                return null;

            Attribute accuracyAtt = trackerStamp.GetAttribute(accuracyAttType.AttributeTypeID);

            if (accuracyAtt == null)
                return null;

            double? accuracy = accuracyAtt.ValueAsDouble;

            if (!accuracy.HasValue)
                return null;

            // Formats with two decimals in the current culture rather than the culture argument,
            // so 3.14159 becomes "3.14" or "3,14" depending on that culture.
            return String.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:F2}", accuracy.Value);
        }

        /// <summary>
        /// Conversion back is not supported
        /// </summary>
        public object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    #endregion // AccuracyFromTimestampConverter

    #region DocumentTitleConverter

    /// <summary>
    /// Converts the document counts into a title text.
    /// </summary>
    public class DocumentTitleConverter : IMultiValueConverter
    {
        #region Member Functions

        /// <summary>
        /// Converts the item count and the optional selection count into a title text
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[0] is the item count and values[1] the selection count. An entry that is not
            // a boxed int, such as DependencyProperty.UnsetValue while a binding is unresolved,
            // reads as null.
            int? itemCount = new int?();
            if (values.Length > 0)
                itemCount = values[0] as int?;

            int? selectCount = new int?();
            if (values.Length > 1)
                selectCount = values[1] as int?;

            // With both counts present the item count comes first, so 12 and 3 give "12 / 3
            // Dokumente", with no singular form.
            if (itemCount != null && selectCount != null)
                return itemCount.ToString() + " / " + selectCount.ToString() + " Dokumente";

            // With only the item count, the plural "e" is dropped for exactly one: 1 gives "1
            // Dokument", while 0 and 5 give "0 Dokumente" and "5 Dokumente".
            if (itemCount != null)
                return itemCount.ToString() + " Dokument" + (itemCount.Value != 1 ? "e" : "");


            // Without a usable item count the bare label is returned, even when a selection count
            // is present.
            return "Dokumente";
        }

        /// <summary>
        /// Conversion back is not supported
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    #endregion

    #region Tracker2TypeConverter

    /// <summary>
    /// Converts a TrackerTimestamp into the appropriate message
    /// </summary>
    [ValueConversion(typeof(TrackerTimestamp), typeof(String))]
    public class Tracker2TypeConverter : IValueConverter
    {
        #region Member Functions

        /// <summary>
        /// Converts a TrackerTimestamp into its message
        /// </summary>
        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a TrackerTimestamp, null included, yields null at the end.
            TrackerTimestamp trackerStamp = value as TrackerTimestamp;

            if (trackerStamp != null)
            {
                // Status values are compared as uint against the enum, except in the lock and
                // unlock cases, which use TrackerStatusEnum. Any branch that returns nothing falls
                // through to the TTS_Unknown text below.
                if (trackerStamp.TrackerStatus == (uint)ElneRel.SmartDispo.BusinessObjects.TrackerStatus.tsPosition)
                    return (String)App.Current.FindResource("TTS_Position");
                else if (trackerStamp.TrackerStatus == (uint)ElneRel.SmartDispo.BusinessObjects.TrackerStatus.ExtendedPos)
                {
                    // An extended position without a Position object is not reported as a
                    // position. It falls through to TTS_Unknown with the raw status number.
                    if (trackerStamp.Position != null)
                        return (String)App.Current.FindResource("TTS_Position");
                }
                else if (trackerStamp.TrackerStatusEnum == ElneRel.SmartDispo.BusinessObjects.TrackerStatus.tsLockAsset)
                {
                    return (String)App.Current.FindResource("TTS_Lock");
                }
                else if (trackerStamp.TrackerStatusEnum == ElneRel.SmartDispo.BusinessObjects.TrackerStatus.tsUnlockAsset)
                {
                    return (String)App.Current.FindResource("TTS_Unlock");
                }
                else if (trackerStamp.TrackerStatus == (uint)ElneRel.SmartDispo.BusinessObjects.TrackerStatus.tsExtendedData)
                {
                    // Extended data is classified by the EXTENDEDTYPE attribute. A missing
                    // attribute type or a missing value gives the generic TTS_Extended text.
                    AttributeType extendedType = Model.Instance.GetFixAttributeType("EXTENDEDTYPE", EntityTypes.etTrackerTimestamp);

                    if (extendedType == null)
                        return (String)App.Current.FindResource("TTS_Extended");

                    int? intValue = trackerStamp.GetAttributeIntValue(extendedType);

                    if (intValue == null)
                        return (String)App.Current.FindResource("TTS_Extended");


                    // EXTENDEDTYPE 1 is a report, refined below by REPORTTYPE. Values 2, 3 and 4
                    // map to the transfer, activity and AEMP texts, and any other value maps to
                    // TTS_Extended.
                    switch ((uint)intValue)
                    {
                        case 1:
                            AttributeType reportType = Model.Instance.GetFixAttributeType("REPORTTYPE", EntityTypes.etTrackerTimestamp);

                            if (reportType == null)
                                return (String)App.Current.FindResource("TTS_Report");

                            int? intReportValue = trackerStamp.GetAttributeIntValue(reportType);

                            if (intReportValue == null)
                                return (String)App.Current.FindResource("TTS_Report");

                            // Only report types 1 and 2 have their own text, TTS_Defekt and
                            // TTS_Wartung. A missing or out-of-range REPORTTYPE returns the
                            // generic TTS_Report.
                            if (intReportValue < 1 || intReportValue > 2)
                                return (String)App.Current.FindResource("TTS_Report");

                            switch (intReportValue.Value)
                            {
                                case 1:
                                    return (String)App.Current.FindResource("TTS_Defekt");
                                case 2:
                                    return (String)App.Current.FindResource("TTS_Wartung");
                                default:
                                    return (String)App.Current.FindResource("TTS_Report");
                            }
                        case 2:
                            return (String)App.Current.FindResource("TTS_Transfer");
                        case 3:
                            return (String)App.Current.FindResource("TTS_Activity");
                        case 4:
                            return (String)App.Current.FindResource("TTS_AEMP");
                        default:
                            return (String)App.Current.FindResource("TTS_Extended");
                    }
                }

                // TTS_Unknown receives the raw TrackerStatus number as {0}. This covers a status
                // no branch handles and an extended position without a Position.
                return String.Format((String)App.Current.FindResource("TTS_Unknown"), trackerStamp.TrackerStatus);
            }

            return null;
        }

        /// <summary>
        /// Conversion back is not supported
        /// </summary>
        public object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Lets code outside a binding get the same message text. Target type, parameter and
        /// culture are passed as null, which Convert never reads, and a null stamp returns null.
        /// </summary>
        public string GetTypeFromStamp(TrackerTimestamp stamp)
        {
            return (string)this.Convert(stamp, null, null, null);
        }

        #endregion
    }

    #endregion // Tracker2TypeConverter
}
