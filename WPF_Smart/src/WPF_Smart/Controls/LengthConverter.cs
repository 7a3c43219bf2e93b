/*
 * Multiplies the first bound double by the second, which is used as a timeline width, after
 * dividing the first by 36. A missing or non-double input yields 0, and converting back is
 * unsupported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace WPF_Smart.Controls
{
    public class LengthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(values[0] is double)) { return 0d; }
            if (!(values[1] is double)) { return 0d; }

            double value = (double)values[0];
            double timelineWidth = (double)values[1];

            // Example: value 9 and width 720 give 9 / 36 * 720 = 180.
            return (double)((value / 36) * timelineWidth);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
