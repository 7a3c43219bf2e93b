/*
 * Turns a stored number into a pixel GridLength so a bound GridSplitter row or column can restore
 * its size. ConvertBack turns the GridLength back into its plain number so the position can be
 * saved.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Data;

using ElneRel.SmartDispo.BusinessObjects;

#endregion // Using Directives

namespace WPF_Smart
{
    /// <summary>
    /// Converter for the GridSplitter, to save/restore the position
    /// </summary>
    [ValueConversion(typeof(double), typeof(GridLength))]
    public class DoubleToGridLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Starts at 1.0, so a null value or an unlisted type such as decimal or short yields a
            // one-pixel length.
            double v = 1.0d;

            if (value is double)
                v = (double)value;
            else if (value is float)
                v = (float)value;
            else if (value is int)
                v = (int)value;
            else if (value is Int64)
                v = (Int64)value;
            else if (value is uint)
                v = (uint)value;
            else if (value is String)
                Double.TryParse((string)value, out v);

            return new GridLength(v);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the boxed double Value for a GridLength but a boxed int 1 for anything else,
            // so whoever stores the result sees two different types.
            if (value is GridLength)
                return ((GridLength)value).Value;
            else
                return 1;
        }
    }
}
