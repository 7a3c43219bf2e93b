using System;
using System.Globalization;
using System.Windows.Data;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Binds a radio button to the value it stands for (ConverterParameter): checked while the
    /// bound value equals it; checking the button sets the value, unchecking sets nothing (the
    /// checked button of the group does).
    /// </summary>
    public class RadioValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && parameter != null
                && string.Equals(System.Convert.ToString(value, CultureInfo.InvariantCulture), parameter.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool) || !(bool)value || parameter == null)
                return Binding.DoNothing;
            Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            return System.Convert.ChangeType(parameter.ToString(), type, CultureInfo.InvariantCulture);
        }
    }
}
