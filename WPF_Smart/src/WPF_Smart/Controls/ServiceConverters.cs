using System;
using System.Globalization;
using System.Windows.Data;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Shows a bool? in a check box; null shows unchecked.
    /// </summary>
    [ValueConversion(typeof(bool?), typeof(bool))]
    public class NullableBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as bool? ?? false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as bool?;
        }
    }

    [ValueConversion(typeof(bool), typeof(bool))]
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }
    }

    /// <summary>
    /// All values of the enum the given value belongs to, for the choices of a combo box.
    /// </summary>
    public class EnumToListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Enum ? Enum.GetValues(value.GetType()) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The text of an enum value from the string resources, key "EnumType_Value".
    /// </summary>
    [ValueConversion(typeof(Enum), typeof(string))]
    public class EnumToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Enum ? Model.GetSR(value.GetType().Name + "_" + value.ToString()) : "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Shows a stored (UTC) time as local time and stores the local time entered as UTC.
    /// </summary>
    [ValueConversion(typeof(DateTime?), typeof(DateTime?))]
    public class UtcToLocalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime ? (DateTime?)((DateTime)value).ToLocalTime() : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime ? (DateTime?)((DateTime)value).ToUniversalTime() : null;
        }
    }
}
