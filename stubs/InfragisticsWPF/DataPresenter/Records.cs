// Stand-in for Infragistics.Windows.DataPresenter (records and their elements), written from the
// SmartDispo client's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Infragistics.Windows.Selection;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>
    /// One data item of the grid.
    /// </summary>
    public class DataRecord : ISelectableItem
    {
        internal DataRecord(object dataItem)
        {
            DataItem = dataItem;
        }

        public object DataItem { get; }
    }

    public class RecordManager
    {
        private readonly XamDataGrid _grid;

        internal RecordManager(XamDataGrid grid)
        {
            _grid = grid;
        }

        /// <summary>
        /// The records the grid shows, in its order: the items of the data source's view that also
        /// pass the grid's field filters.
        /// </summary>
        public IEnumerable<DataRecord> GetFilteredInDataRecords()
        {
            return _grid.Items.Cast<object>()
                        .Where(item => item != CollectionView.NewItemPlaceholder && _grid.PassesFilters(item))
                        .Select(item => new DataRecord(item))
                        .ToList();
        }
    }

    /// <summary>
    /// The row element of a record.
    /// </summary>
    public class DataRecordPresenter : DataGridRow
    {
        static DataRecordPresenter()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DataRecordPresenter), new FrameworkPropertyMetadata(typeof(DataGridRow)));
        }
    }

    /// <summary>
    /// The area around a record's cell content; its DataContext is the DataRecord, and it takes the
    /// grid's FieldLayoutSettings.DataRecordCellAreaStyle.
    /// </summary>
    public class DataRecordCellArea : Decorator
    {
        public DataRecord Record => DataContext as DataRecord;

        /// <summary>
        /// Wraps a cell's content in a cell area of the given grid.
        /// </summary>
        internal static DataRecordCellArea Wrap(FrameworkElement content, DataGridCell cell, XamDataGrid grid)
        {
            var area = new DataRecordCellArea { Child = content };
            area.SetBinding(DataContextProperty, new Binding(nameof(DataContext)) { Source = cell, Converter = RecordConverter.Instance });
            area.SetBinding(StyleProperty, new Binding("FieldLayoutSettings.DataRecordCellAreaStyle") { Source = grid });
            content.SetBinding(DataContextProperty, new Binding(nameof(DataRecord.DataItem)));
            return area;
        }

        private sealed class RecordConverter : IValueConverter
        {
            public static readonly RecordConverter Instance = new RecordConverter();

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value == null ? null : new DataRecord(value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return (value as DataRecord)?.DataItem;
            }
        }
    }
}

namespace Infragistics.Windows.DataPresenter.Events
{
    public class SelectedItemsChangedEventArgs : EventArgs
    {
        internal SelectedItemsChangedEventArgs() { }
    }

    public class FieldPositionChangedEventArgs : EventArgs
    {
        internal FieldPositionChangedEventArgs() { }
    }

    public class RecordFilterChangedEventArgs : EventArgs
    {
        internal RecordFilterChangedEventArgs() { }
    }
}
