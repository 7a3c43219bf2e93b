/*
 * Reports, as a bool for binding, whether the Asset behind a grid cell area, or passed in
 * directly, is locked. A DataRecordCellArea is unwrapped through its DataContext's DataRecord to
 * the data item. Any null or non-Asset input yields false, and converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Infragistics.Windows.DataPresenter;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// Converter for FormatCellValue
    /// Value Asset
    /// </summary>
    [ValueConversion(typeof(object), typeof(bool))]
    public class AssetIsLockedConverter
        : IValueConverter
    {
        public static readonly IValueConverter Instance = new AssetIsLockedConverter();

        public object Convert(object value, Type targetType, object parameter,
                                System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return false;

            // A cell area carries the row object only indirectly, so the row object replaces value
            // before the type check.
            if (value is DataRecordCellArea)
            {
                if ((value as DataRecordCellArea).DataContext == null)
                    return false;
                value = (((value as DataRecordCellArea).DataContext as DataRecord).DataItem);
            }

            if (!(value is Asset))
                return false;

            Asset asset = value as Asset;
            return asset.IsLocked;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                    System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
