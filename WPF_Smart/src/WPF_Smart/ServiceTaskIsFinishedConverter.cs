/*
 * Multi-value converter that returns true exactly when the ServiceTask shown in a grid row has a
 * null Result. It needs exactly two non-null values and checks the first only for null. The task
 * is taken only from a DataRecordCellArea's Record.DataItem in the second slot. Anything else
 * yields false, and ConvertBack throws.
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
    /// Converter for Datarecordstyle //MULTIVALUE// 
    /// Value Servicetask
    /// </summary>
    [ValueConversion(typeof(object), typeof(bool))]
    public class ServiceTaskIsFinishedConverter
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
            // A plain ServiceTask in the second slot is not unwrapped, so value stays null and the
            // type check returns false.
            if (values[1] is DataRecordCellArea)
            {
                if ((values[1] as DataRecordCellArea).Record == null)
                    return false;
                value = ((values[1] as DataRecordCellArea).Record.DataItem);
            }

            if (!(value is ServiceTask))
                return false;

            ServiceTask servicetask = value as ServiceTask;
            // A task without a Result gives true; any Result, whatever its value, gives false.
            if (servicetask.Result == null)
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
