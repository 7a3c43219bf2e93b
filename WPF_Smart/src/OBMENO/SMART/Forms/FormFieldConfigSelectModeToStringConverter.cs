/*
 * Turns a FormFieldConfigSelectMode value into a display label for WPF bindings by looking up a
 * named string resource through the running application, with an empty string when no label
 * applies. Converting a label back into the enum is refused.
 */
using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace OBMENO.SMART.Forms
{
    /// <summary>
    /// Declares the source and target types the converter handles, which WPF tooling can read from
    /// metadata.
    /// </summary>
    [ValueConversion(typeof(ElneRel.SmartDispo.BusinessObjects.FormFieldConfigSelectMode), typeof(System.String))]
    public class FormFieldConfigSelectModeToStringConverter : IValueConverter
    {
        // Convert from the object stored in your data into a form presentable in the UI
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any non-enum value skips the lookup and ends at the empty-string return.
            if (value is FormFieldConfigSelectMode)
            {
                switch ((FormFieldConfigSelectMode)value)
                {
                    case FormFieldConfigSelectMode.emFile:
                        // TryFindResource returns null when the key is not found, so the label
                        // becomes null rather than an error. A resource under that key that is not
                        // a string makes the cast throw.
                        return (string)Application.Current.TryFindResource("FormSelectMode_File");
                    case FormFieldConfigSelectMode.emPhoto:
                        return (string)Application.Current.TryFindResource("FormSelectMode_Photo");
                    case FormFieldConfigSelectMode.emSignature:
                        return (string)Application.Current.TryFindResource("FormSelectMode_Signature");
                    case FormFieldConfigSelectMode.smEdit:
                        return (string)Application.Current.TryFindResource("FormSelectMode_Edit");
                    case FormFieldConfigSelectMode.smMultiSelect:
                        return (string)Application.Current.TryFindResource("FormSelectMode_MultiSelect");
                    case FormFieldConfigSelectMode.smRadio:
                        return (string)Application.Current.TryFindResource("FormSelectMode_Radio");
                    case FormFieldConfigSelectMode.smSelect:
                        return (string)Application.Current.TryFindResource("FormSelectMode_Select");
                    case FormFieldConfigSelectMode.smTristate:
                        return (string)Application.Current.TryFindResource("FormSelectMode_Tristate");
                    // Enum values not listed above also produce the empty string.
                    default:
                        break;
                }
            }
            return "";
        }
        #endregion
        #region Reverse conversion (not used)
        // Convert the user input into the object to store in your data
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter only suits one-way bindings; pushing an edited value back through it
            // raises this exception.
            throw new NotSupportedException();
        }
        #endregion
    }
}
