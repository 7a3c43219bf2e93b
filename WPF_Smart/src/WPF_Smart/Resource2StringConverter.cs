/*
 * Turns a value into display text by looking up an application resource keyed by it. Enum values
 * get keys of the form TypeName_MemberName. When the bound value is a raw long, a Type passed as
 * the parameter names the enum, and the number is mapped to a member name. Null gives an empty
 * string, and a missing or unusable resource falls back to the value's ToString().
 */
using System;
using System.Windows;
using System.Windows.Data;
using Infragistics.Controls.Editors;
using Infragistics.Controls.Schedules;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// Converter to use Resourcekeys in bindings
    /// </summary>
    [ValueConversion(typeof(String), typeof(String))]
    public class Resource2StringConverter
        : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                                System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return "";
            
            string key = "";

            // A Type parameter overrides the runtime type: a long 2 with an enum type as the
            // parameter is resolved against that enum's members.
            var yy = parameter is Type ? (Type)parameter : value.GetType();

            if (yy.IsEnum)
                key = yy.Name + "_";

            if (value is long && yy.IsEnum)
            {
                var enumValues = yy.GetEnumValues();
		        var enumNames = yy.GetEnumNames();
                // If no member has the number, the key stays as just the type name plus an
                // underscore.
                for (int i = 0; i < enumValues.Length; i++)
                {
                    if ((int)enumValues.GetValue(i) == (long)value)
                    {
                        key += enumNames[i];
                        break;
                    }
                }
            }
            else
                key += value.ToString();

            if (key.Length == 0)
                return "";

            string val = "";
            try
            {
                // TryFindResource returns null when no resource has the key. A resource that is
                // not a string fails the cast and lands in the catch.
                val = (string)Application.Current.TryFindResource(key);
            }
            catch (Exception)
            {
                val = value.ToString();
            }
            return val != null ? val : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                    System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
