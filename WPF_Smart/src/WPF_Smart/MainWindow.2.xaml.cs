/*
 * Multiplies two bound doubles to show a cost total. When the user edits the total, it is split
 * back into a per-unit value and Model.Instance.Config.CostPerXHours. That split divides by the
 * configured hours and returns the hours unchanged as the second binding value.
 */
using System;
using System.Linq;

namespace WPF_Smart
{
       public class CostPerXConverter : System.Windows.Data.IMultiValueConverter
        {
            public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (values == null)
                    return null;
                // The product needs both inputs. A wrong count, a null, or any type other than
                // double makes the result null.
                if (values.Count() != 2)
                    return null;
                if (values[0]==null)
                    return null;
                if (values[1] == null)
                    return null;
                if (!(values[0] is double))
                    return null;
                if (!(values[1] is double))
                    return null;
      /* is double last so we know its value*/        return ((double)values[1] ) * ((double)values[0]);
            }
            //ConvertBack value is always a single value.
            public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value == null)
                    return null;
                // Text from an edited field arrives here as a string. Other types are only
                // accepted when they are already double.
                if(value  is string)
                {
                    double new_double;
                    // Parsed in the binding culture with decimal point and thousands separators
                    // only; an unparsable string yields null.
                    if (! double.TryParse(value as string, System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands, culture ?? System.Globalization.CultureInfo.CurrentCulture, out new_double))
                        return null;
                    // For example, "1,200" in an en-US culture with CostPerXHours 10 gives {120,
                    // 10}. Because there is no sign or whitespace style, "-5" or " 5" fails to
                    // parse.
                    return new object[]{new_double / Model.Instance.Config.CostPerXHours, Model.Instance.Config.CostPerXHours};
                }            
                if(!(value  is double))
                    return null;
                // The hours value is written back unchanged, so the multiplication in Convert
                // reproduces this value.
                return new object[]{(double)value / Model.Instance.Config.CostPerXHours,  Model.Instance.Config.CostPerXHours};
            }
        }

}
