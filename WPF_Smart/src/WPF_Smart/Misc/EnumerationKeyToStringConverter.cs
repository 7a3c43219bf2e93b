/*
 * Turns an enumeration category key into its caption from EnumerationsViewModel.EnumerationKeys,
 * for one-way bindings. Null, non-string and unknown keys all give an empty string, and
 * ConvertBack throws.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows.Data;
using WWS.Common;

namespace WPF_Smart.Misc
{
    public class EnumerationKeyToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string key = value as string;

            if (key != null)
            {
                var item = EnumerationsViewModel.EnumerationKeys.Where(a => a.Key == key).FirstOrDefault();
                if (item != null)
                    return item.Value;
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
