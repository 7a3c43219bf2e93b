using System;
using System.Globalization;
using System.Windows.Data;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// The display name of a service kind (ServiceKinds); empty for anything else.
    /// </summary>
    public class ServiceKindToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is ServiceKinds))
                return "";
            return Model.GetSR("ServiceKinds_" + value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
