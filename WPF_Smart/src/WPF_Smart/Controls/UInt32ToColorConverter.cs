using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using WWS.Common;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Shows a colour kept as 0xAARRGGBB (uint) in a colour picker and writes the picked colour
    /// back in that form.
    /// </summary>
    public class UInt32ToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is uint color ? (Color?)Helper.UInt32ToColor(color) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Color color ? (object)Helper.ColorToUInt32(color) : Binding.DoNothing;
        }
    }
}
