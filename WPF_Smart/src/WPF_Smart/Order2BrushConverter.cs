/*
 * Returns a light pink row brush for an Order that is still open and whose start date is more than
 * one day past. Every other case gives a transparent brush, including null input, non-Order input
 * or a missing start date. Only direct Order values are handled, without record unwrapping.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// Converter for Datarecordstyle
    /// Value Order
    /// </summary>
    [ValueConversion(typeof(Order), typeof(Color))]
    public class Order2BrushConverter
        : IValueConverter
    {
        public static readonly IValueConverter Instance = new Order2BrushConverter();

        public object Convert(object value, Type targetType, object parameter,
                                System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return new SolidColorBrush(Colors.Transparent);
            if (!(value is Order))
                return new SolidColorBrush(Colors.Transparent);

            Order order = value as Order;
            if (order.CompletedAt != null)
                return new SolidColorBrush(Colors.Transparent);
            if (order.StartDate == null)
                return new SolidColorBrush(Colors.Transparent);
            // One day of grace applies: a start exactly 24 hours before now stays transparent, and
            // anything older turns pink.
            if (order.StartDate.Value >= DateTime.Now.AddDays(-1))
                return new SolidColorBrush(Colors.Transparent);

            return new SolidColorBrush(Colors.LightPink);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                    System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
