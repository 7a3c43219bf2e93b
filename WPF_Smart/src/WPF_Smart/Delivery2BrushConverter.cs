/*
 * Chooses a row background brush for a delivery. The brush is semi-transparent red when the
 * delivery is not completed and its delivery time lies more than a day in the past; otherwise it
 * is transparent. A DataRecord is first unwrapped to its DataItem. Null or other inputs give
 * transparent.
 */
using System;
using System.Windows.Data;
using Infragistics.Windows.DataPresenter;
using ElneRel.SmartDispo.BusinessObjects;
using System.Windows.Media;

namespace WPF_Smart
{
    /// <summary>
    /// Converter for Datarecordstyle
    /// Value Delivery
    /// </summary>
    [ValueConversion(typeof(Delivery), typeof(Color))]
    public class Delivery2BrushConverter
        : IValueConverter
    {
        public static readonly IValueConverter Instance = new Delivery2BrushConverter();

        public object Convert(object value, Type targetType, object parameter,
                                System.Globalization.CultureInfo culture)
        {

            if (value == null)
                return new SolidColorBrush(Colors.Transparent);

            if (value is DataRecord)
            {
                value = (value as DataRecord).DataItem;
            }

            if (!(value is Delivery))
                return new SolidColorBrush(Colors.Transparent);

            Delivery delivery = value as Delivery;
            if (delivery.CompletedOn != null)
                return new SolidColorBrush(Colors.Transparent);
            // Deliveries up to one day overdue stay unmarked. For example, at noon today, a
            // delivery time of noon yesterday is not flagged.
            if (delivery.DeliveryTime >= DateTime.Now.AddDays(-1))
                return new SolidColorBrush(Colors.Transparent);

            // Opacity 0.3 lets the row content show through the red.
            return new SolidColorBrush(Colors.Red) { Opacity = 0.3 };
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                    System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
