using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace WPF_Smart
{
    /// <summary>
    /// Converter for a time shown in a date or time input, usable as markup extension
    /// ({local:LocalToUniversalTimeConverter}). A local time goes to the input as universal time
    /// and comes back as local time; with the parameter "d" only the date counts, which is the same
    /// in both, so the local date is shown and a chosen date comes back as local midnight.
    /// </summary>
    [ValueConversion(typeof(DateTime), typeof(DateTime?))]
    public class LocalToUniversalTimeConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter,
                                System.Globalization.CultureInfo culture)
        {
            if (!(value is DateTime))
                return null;
            DateTime time = (DateTime)value;
            return "d".Equals(parameter) ? time.Date : time.ToUniversalTime();
        }

        /// <summary>
        /// An emptied input leaves the time as it was.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
                                    System.Globalization.CultureInfo culture)
        {
            if (!(value is DateTime))
                return Binding.DoNothing;
            DateTime time = (DateTime)value;
            return "d".Equals(parameter) ? DateTime.SpecifyKind(time.Date, DateTimeKind.Local) : time.ToLocalTime();
        }
    }
}
