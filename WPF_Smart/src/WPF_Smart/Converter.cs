/*
 * Turns business enums and objects into display values for WPF bindings. It produces localized
 * names for entity types, attribute data types and value formats, a colour name for a tracker's
 * battery state, a lock flag for edit mode, and icon images for forms and delivery types. The
 * converters keep no state and do not depend on each other. The name converters read strings from
 * the application's resource dictionaries or from Model.GetSR, and the battery converter reads its
 * threshold from Model.Instance.Config. Every ConvertBack throws, so these converters only work in
 * one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Media.TextFormatting;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// Maps an EntityTypes value to a display label. Most members are looked up with
    /// Application.Current.TryFindResource, and the later members go through Model.GetSR.
    /// </summary>
    public class AttributObjectTypesToNamesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value or a value of another type fails this test and yields null, so the
            // bound target shows nothing.
            if (value != null && value is EntityTypes)
            {
                switch ((EntityTypes)value)
                {
                    case EntityTypes.etInvalid:
                        // etInvalid gets an empty label instead of a resource lookup.
                        return "";
                    case EntityTypes.etAsset:
                        // TryFindResource returns null instead of throwing when the key is
                        // missing, so a missing key shows as an empty label. The string cast fails
                        // only if the resource exists but is not a string.
                        return (string)Application.Current.TryFindResource("ConverterAsset");
                    case EntityTypes.etAssetType:
                        return (string)Application.Current.TryFindResource("ConverterAssetType");
                    case EntityTypes.etCategory:
                        return (string)Application.Current.TryFindResource("ConverterAssetCat");
                    case EntityTypes.etLocation:
                        return (string)Application.Current.TryFindResource("ConverterLocation");
                    case EntityTypes.etTracker:
                        return (string)Application.Current.TryFindResource("ConverterTracker");
                    case EntityTypes.etTrackerType:
                        return (string)Application.Current.TryFindResource("ConverterTrackerType");
                    case EntityTypes.etUser:
                        return (string)Application.Current.TryFindResource("ConverterUser");
                    case EntityTypes.etTrackerTimestamp:
                        return (string)Application.Current.TryFindResource("ConverterTrackerTime");
                    case EntityTypes.etAssetTimestamp:
                        return (string)Application.Current.TryFindResource("ConverterAssetTimestamp");
                    case EntityTypes.etFileReference:
                        return (string)Application.Current.TryFindResource("ConverterFileReference");
                    case EntityTypes.etUserGroup:
                        return (string)Application.Current.TryFindResource("ConverterUserGroup");
                    case EntityTypes.etServiceTask:
                        return (string)Application.Current.TryFindResource("ConverterServiceTask");
                    case EntityTypes.etServiceType:
                        return (string)Application.Current.TryFindResource("ConverterServiceType");
                    case EntityTypes.etForm:
                        return (string)Application.Current.TryFindResource("ConverterForm");
                    case EntityTypes.etOrder:
                        return (string)Application.Current.TryFindResource("ConverterOrder");
                    case EntityTypes.etOrderItem:
                        return (string)Application.Current.TryFindResource("ConverterOrderItem");
                    case EntityTypes.etDelivery:
                        return (string)Application.Current.TryFindResource("ConverterDelivery");
                    case EntityTypes.etDeliveryItem:
                        return (string)Application.Current.TryFindResource("ConverterDeliveryItem");
                    case EntityTypes.etAttributeGroup:
                        return (string)Application.Current.TryFindResource("ConverterAttributeGroup");
                    case EntityTypes.etAttributeType:
                        return (string)Application.Current.TryFindResource("ConverterAttributeType");
                    case EntityTypes.etConfiguration:
                        return (string)Application.Current.TryFindResource("ConverterConfiguration");
                    case EntityTypes.etAssetAvailability:
                        return (string)Application.Current.TryFindResource("ConverterAssetAvailability");
                    case EntityTypes.etOrganizationalUnit:
                        // From here the labels come from Model.GetSR, not from the WPF resource
                        // dictionaries. The keys are "EntityTypes_" followed by the member name.
                        return Model.GetSR("EntityTypes_etOrganizationalUnit");
                    case EntityTypes.etEmployee:
                        return Model.GetSR("EntityTypes_etEmployee");
                    case EntityTypes.etEmployeeTimestamp:
                        return Model.GetSR("EntityTypes_etEmployeeTimestamp");
                    case EntityTypes.etEmployeeAbsenceTimespan:
                        return Model.GetSR("EntityTypes_etEmployeeAbsenceTimespan");
                    case EntityTypes.etEmployeeLocationTimespan:
                        return Model.GetSR("EntityTypes_etEmployeeLocationTimespan");
                    case EntityTypes.etEnumerations:
                        return Model.GetSR("EntityTypes_etEnumerations");
                    case EntityTypes.etWorkTimeShift:
                        return Model.GetSR("EntityTypes_etWorkTimeShift");
                    case EntityTypes.etCrew:
                        return Model.GetSR("EntityTypes_etCrew");
                    case EntityTypes.etCrewLocationTimespan:
                        return Model.GetSR("EntityTypes_etCrewLocationTimespan");
                }

                // Members without a case fall through to the enum's ToString, which gives the
                // member's identifier text. A numeric value that matches no member gives its
                // number as text.
                return ((EntityTypes)value).ToString();
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // There is no reverse mapping from label to enum, so a binding that writes back
            // through this converter throws.
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Maps AttributeDataTypes to a label. Unlike the entity converter, it uses FindResource, which
    /// throws ResourceNotFoundException when a key is missing. Members without a case return null
    /// rather than the enum name.
    /// </summary>
    public class AttributDataTypesToNamesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, a value of another type, or an AttributeDataTypes member without a case all
            // reach the final return and give null.
            if (value != null && value is AttributeDataTypes)
            {
                switch ((AttributeDataTypes)value)
                {
                    case AttributeDataTypes.adtDateTime:
                        return (string)Application.Current.FindResource("ConverterTime");
                    case AttributeDataTypes.adtDouble:
                        return (string)Application.Current.FindResource("ConverterDouble");
                    case AttributeDataTypes.adtText:
                        return (string)Application.Current.FindResource("ConverterText");
                    case AttributeDataTypes.adtInteger:
                        return (string)Application.Current.FindResource("ConverterInt");
                    case AttributeDataTypes.adtEntity:
                        return (string)Application.Current.FindResource("ConverterEntity");
                    case AttributeDataTypes.adtDateTimeList:
                        return (string)Application.Current.FindResource("ConverterTimeList");
                    case AttributeDataTypes.adtDoubleList:
                        return (string)Application.Current.FindResource("ConverterDoubleList");
                    case AttributeDataTypes.adtTextList:
                        return (string)Application.Current.FindResource("ConverterTextList");
                    case AttributeDataTypes.adtIntegerList:
                        return (string)Application.Current.FindResource("ConverterIntList");
                    case AttributeDataTypes.adtEntityList:
                        return (string)Application.Current.FindResource("ConverterEntityList");
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Maps AttributeValueFormats to a label. The resource keys are "AttributeValueFormats_"
    /// followed by the member name. FindResource throws on a missing key.
    /// </summary>
    public class AttributeValueFormatsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, another type, or a member without a case gives null, as in the data type
            // converter.
            if (value != null && value is AttributeValueFormats)
            {

                switch ((AttributeValueFormats)value)
                {
                    case AttributeValueFormats.avfBoolean:
                        return (string)Application.Current.FindResource("AttributeValueFormats_avfBoolean");
                    case AttributeValueFormats.avfDate:
                        return (string)Application.Current.FindResource("AttributeValueFormats_avfDate");
                    case AttributeValueFormats.avfDateTime:
                        return (string)Application.Current.FindResource("AttributeValueFormats_avfDateTime");
                    case AttributeValueFormats.avfFloat:
                        return (string)Application.Current.FindResource("AttributeValueFormats_avfFloat");
                    case AttributeValueFormats.avfInteger:
                        return (string)Application.Current.FindResource("AttributeValueFormats_avfInteger");
                    case AttributeValueFormats.avfNotSet:
                        return (string)Application.Current.FindResource("AttributeValueFormats_avfNotSet");
                    case AttributeValueFormats.avfText:
                        return (string)Application.Current.FindResource("AttributeValueFormats_avfText");
                    case AttributeValueFormats.avfURL:
                        return (string)Application.Current.FindResource("AttributeValueFormats_avfURL");
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Combines two or more values from a MultiBinding into a single bool.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class EditModeLockConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // With fewer than two values the logic is skipped and the final return gives true.
            if (values.Length >= 2)
            {
                try
                {
                    // These casts throw when a bound value is not a bool, for example
                    // DependencyProperty.UnsetValue while a source is unresolved. The catch below
                    // turns that into the default true.
                    bool isInEditModeActive = (bool)values[0];
                    bool elementIsInEditMode = (bool)values[1];

                    // True when edit mode is not active at all, or when this element is the one
                    // being edited. Example: {true,false} gives false, {false,false} gives true
                    // and {true,true} gives true.
                    bool convResult = (!isInEditModeActive) || elementIsInEditMode;
                    // Values after the first two act as extra AND conditions, and non-bool extras
                    // are ignored. Example: {true,true,false} gives false, while {false,false,"x"}
                    // gives true because the string is skipped.
                    for (int i = 2; i < values.Length; i++)
                    {
                        object nextValue = values[i];
                        if (nextValue is bool)
                        {
                            bool flag = (bool)nextValue;
                            convResult = flag && convResult;
                        }
                    }

                    // This return is reached only if both casts succeeded. A failed cast leaves
                    // the try block and falls through to the final return.
                    return convResult;
                }
                catch (Exception)
                {
                }
            }

            // Reached with fewer than two values or after a failed cast, so any unusable input
            // leaves the element unlocked.
            return true;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }



    /// <summary>
    /// Returns a colour name as a string rather than a brush. Only "Red" and "Black" occur.
    /// </summary>
    [ValueConversion(typeof(Tracker), typeof(string))]
    public class TrackerBatteryWarningColorConverter : IValueConverter
    {
        /// <summary>
        /// Setzt einen Tracker auf "Red" wenn der Ladestatus zu gering ist
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or non-Tracker input gives the default Black.
            if (value == null)
                return "Black";
            if (!(value is Tracker))
                return "Black";

            Tracker tracker = (Tracker)value;


            if (tracker == null)
                return "Black";

            // A missing reading and a reading of exactly zero both give Black, so only a nonzero
            // level at or below the threshold turns red.
            if (!tracker.BatteryLevel.HasValue)
                return "Black";
            if (tracker.BatteryLevel == 0d)
                return "Black";
            // The threshold is read from Model.Instance.Config on every call, so a changed
            // threshold applies the next time the binding converts. Example with LowPowerLevel 20:
            // level 15 gives Red, 20 gives Red, 21 gives Black and 0 gives Black.
            if (tracker.BatteryLevel <= Model.Instance.Config.LowPowerLevel)
                return "Red";

            return "Black";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Picks an icon image for a Form or Form_Config object.
    /// </summary>
    [ValueConversion(typeof(object), typeof(BitmapImage))]
    public class Form2IconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Form is tested before Form_Config, so an object that matches both types gets a Form
            // icon.
            if (value is Form)
            {
                // The image depends on AllMandatoryFieldsSet, with one icon when all mandatory
                // fields are set and another otherwise. The result is computed only when the
                // binding re-evaluates.
                if (((Form)value).AllMandatoryFieldsSet)
                    return new BitmapImage(new Uri("/Smart;component/FormsIcons/Klemmbrett_ok_24px.png",UriKind.Relative));

                else
                    return new BitmapImage(new Uri("/Smart;component/FormsIcons/Klemmbrett_daten_24px.png", UriKind.Relative));
            }

            // Form_Config always gets one fixed icon. Null and every other type give null.
            if (value is Form_Config)
                return new BitmapImage(new Uri("/Smart;component/FormsIcons/Klemmbrett_24px.png", UriKind.Relative));
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Maps a DeliveryType to an icon. dtDelivery and dtPicking each have their own image.
    /// </summary>
    [ValueConversion(typeof(DeliveryType), typeof(BitmapImage))]
    public class DeliveryType2IconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null returns early. Other types and DeliveryType members without a case also end in
            // null, which leaves the image empty.
            if (value == null)
                return null;

            if (value is DeliveryType)
            {
                switch ((DeliveryType)value)
                {
                    case DeliveryType.dtDelivery:
                        return new BitmapImage(new Uri("/Smart;component/Bilder/lieferscheine-g-01.png", UriKind.Relative));

                    case DeliveryType.dtPicking:
                        return new BitmapImage(new Uri("/Smart;component/Bilder/kommissionierung_g-01.png", UriKind.Relative));

                }
                return null;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The icon cannot be turned back into a delivery type, so this converter only supports
            // one-way bindings.
            throw new NotImplementedException();
        }
    }
}
