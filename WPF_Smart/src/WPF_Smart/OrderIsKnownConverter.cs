/*
 * Tells bindings whether an order or a delivery counts as known. An order is known once completed
 * or once its ID is in Model.Instance.KnownOrders; a delivery is known once confirmed or once its
 * ID is in Model.Instance.KnownDeliveries. The single-value converters accept the item directly,
 * or a DataRecordCellArea whose Record's DataItem holds it. The multi-value variants expect
 * exactly two values, check the first only for null, and read the item only from a
 * DataRecordCellArea in the second slot. All of them return false for anything they cannot
 * resolve, and throw on ConvertBack.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Infragistics.Windows.DataPresenter;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// Converter for Datarecordstyle
    /// Value Order
    /// </summary>
    [ValueConversion(typeof(object), typeof(bool))]
    public class OrderIsKnownConverter
        : IValueConverter
    {
        public static readonly IValueConverter Instance = new OrderIsKnownConverter();

        public object Convert(object value, Type targetType, object parameter,
                                System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return false;

            if (value is DataRecordCellArea)
            {
                // A cell area not yet bound to a record has no item to inspect, so it counts as
                // not known.
                if ((value as DataRecordCellArea).Record == null)
                    return false;
                value = ((value as DataRecordCellArea).Record.DataItem);
            }

            if (!(value is Order))
                return false;

            Order order = value as Order;
            // Completion wins over the known list, so a completed order is known even if its ID
            // was never recorded there.
            if (order.CompletedAt != null)
                return true;
            // Membership is checked by OrderID, not by object, so another Order instance with the
            // same ID also matches.
            if (Model.Instance.KnownOrders.Contains(order.OrderID))
                return true;
            
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                    System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// Converter for Datarecordstyle //MULTIVALUE// 
    /// Value Order
    /// </summary>
    [ValueConversion(typeof(object), typeof(bool))]
    public class OrderIsKnownConverterMulti
        : IMultiValueConverter
    {
        public static readonly IValueConverter Instance = new Order2BrushConverter();

        public object Convert(object[] values, Type targetType, object parameter,
                                System.Globalization.CultureInfo culture)
        {
            if (values == null)
                return false;
            // The binding must supply exactly two values; any other count, or a null in either
            // slot, yields false.
            if (values.Count() != 2)
                return false;
            if (values[0] == null)
                return false;
            if (values[1] == null)
                return false;

            // Only the second value feeds the result, and the first is just checked for null. A
            // change to either source still re-runs Convert through the MultiBinding.
            object value = null;
            // value stays null unless the second entry is a cell area, so a plain Order there
            // falls through to false at the type check.
            if (values[1] is DataRecordCellArea)
            {
                if ((values[1] as DataRecordCellArea).Record == null)
                    return false;
                value = ((values[1] as DataRecordCellArea).Record.DataItem);
            }

            if (!(value is Order))
                return false;

            Order order = value as Order;
            if (order.CompletedAt != null)
                return true;
            if (Model.Instance.KnownOrders.Contains(order.OrderID))
                return true;

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
                                    System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Converter for Datarecordstyle
    /// Value Delivery
    /// </summary>
    [ValueConversion(typeof(object), typeof(bool))]
    public class DeliveryIsKnownConverter
        : IValueConverter
    {
        public static readonly IValueConverter Instance = new DeliveryIsKnownConverter();

        public object Convert(object value, Type targetType, object parameter,
                                System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return false;

            if (value is DataRecordCellArea)
            {
                if ((value as DataRecordCellArea).Record == null)
                    return false;
                value = ((value as DataRecordCellArea).Record.DataItem);
            }

            if (!(value is Delivery))
                return false;

            Delivery delivery = value as Delivery;
            // For deliveries, confirmation rather than completion is the test, and it wins over
            // the known list.
            if (delivery.ConfirmedOn != null)
                return true;
            // The lookup is by DeliveryID in the model's collection of known deliveries.
            if (Model.Instance.KnownDeliveries.Contains(delivery.DeliveryID))
                return true;

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                    System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// Converter for Datarecordstyle //MULTIVALUE// 
    /// Value Delivery
    /// </summary>
    [ValueConversion(typeof(object), typeof(bool))]
    public class DeliveryIsKnownConverterMulti
        : IMultiValueConverter
    {
        public static readonly IValueConverter Instance = new Order2BrushConverter();

        public object Convert(object[] values, Type targetType, object parameter,
                                System.Globalization.CultureInfo culture)
        {
            if (values == null)
                return false;
            if (values.Count() != 2)
                return false;
            if (values[0] == null)
                return false;
            if (values[1] == null)
                return false;

            object value = null;
            // This follows the same two-slot contract as the order variant: the delivery is taken
            // only from a cell area in the second slot, and the first slot is only checked for
            // null.
            if (values[1] is DataRecordCellArea)
            {
                if ((values[1] as DataRecordCellArea).Record == null)
                    return false;
                value = ((values[1] as DataRecordCellArea).Record.DataItem);
            }

            if (!(value is Delivery))
                return false;

            Delivery delivery = value as Delivery;
            if (delivery.ConfirmedOn != null)
                return true;
            if (Model.Instance.KnownDeliveries.Contains(delivery.DeliveryID))
                return true;

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
                                    System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
