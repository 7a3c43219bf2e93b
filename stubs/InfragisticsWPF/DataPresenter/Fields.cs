// Stand-in for Infragistics.Windows.DataPresenter (fields, layouts, settings, summaries), written from
// the SmartDispo client's calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Infragistics.Windows.Controls;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>
    /// One column of a field layout. The value comes from AlternateBinding, or else from the item's
    /// property called Name.
    /// </summary>
    public class Field : INotifyPropertyChanged
    {
        private string _name;
        private object _label;
        private Visibility _visibility = Visibility.Visible;
        private BindingBase _alternateBinding;
        private string _format;
        private FieldSettings _settings;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get { return _name; } set { Set(ref _name, value); } }
        public object Label { get { return _label; } set { Set(ref _label, value); } }
        public Visibility Visibility { get { return _visibility; } set { Set(ref _visibility, value); } }
        public BindingBase AlternateBinding { get { return _alternateBinding; } set { Set(ref _alternateBinding, value); } }
        public string Format { get { return _format; } set { Set(ref _format, value); } }
        public FieldSettings Settings { get { return _settings; } set { Set(ref _settings, value); } }
        public Type DataType { get; set; }
        public object Tag { get; set; }

        /// <summary>
        /// The field's column index in the grid.
        /// </summary>
        public FieldPosition ActualPosition => new FieldPosition(Position);

        internal int Position { get; set; }
        internal DataGridLength? Width { get; set; }
        internal string FilterText { get; set; }

        /// <summary>
        /// The property path the field reads; sorting and grouping use it.
        /// </summary>
        internal string Path => (AlternateBinding as Binding)?.Path?.Path ?? Name;

        /// <summary>
        /// The one-way binding the field's cells show, with Format applied.
        /// </summary>
        internal BindingBase CreateBinding()
        {
            var source = AlternateBinding as Binding;
            if (source == null && AlternateBinding != null)
            {
                return AlternateBinding;
            }
            var binding = new Binding { Path = source?.Path ?? new PropertyPath(Name ?? ""), Mode = BindingMode.OneWay };
            if (source != null)
            {
                binding.Converter = source.Converter;
                binding.ConverterParameter = source.ConverterParameter;
                binding.StringFormat = source.StringFormat;
            }
            if (!string.IsNullOrEmpty(Format))
            {
                binding.StringFormat = "{0:" + Format + "}";
            }
            return binding;
        }

        /// <summary>
        /// The value the field reads from an item, before Format.
        /// </summary>
        internal object GetValue(object item)
        {
            var source = AlternateBinding as Binding;
            if (source?.Path == null && Name == null)
            {
                return null;
            }
            return ValueReader.Read(new Binding
            {
                Path = source?.Path ?? new PropertyPath(Name),
                Converter = source?.Converter,
                ConverterParameter = source?.ConverterParameter,
                Source = item,
                Mode = BindingMode.OneTime
            });
        }

        /// <summary>
        /// The text the field's cell shows for a value; null shows as empty text.
        /// </summary>
        internal string GetText(object value)
        {
            if (value is IFormattable formattable && !string.IsNullOrEmpty(Format))
            {
                return formattable.ToString(Format, CultureInfo.CurrentCulture);
            }
            return Convert.ToString(value, CultureInfo.CurrentCulture) ?? "";
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Evaluates a binding with its own Source, outside any element.
        /// </summary>
        private sealed class ValueReader : DependencyObject
        {
            private static readonly DependencyProperty ValueProperty =
                DependencyProperty.Register("Value", typeof(object), typeof(ValueReader));

            public static object Read(Binding binding)
            {
                var reader = new ValueReader();
                BindingOperations.SetBinding(reader, ValueProperty, binding);
                return reader.GetValue(ValueProperty);
            }
        }
    }

    public class FieldPosition
    {
        internal FieldPosition(int column)
        {
            Column = column;
        }

        public int Column { get; }
    }

    /// <summary>
    /// The fields of a grid, their sort and group order and their summaries.
    /// </summary>
    [ContentProperty(nameof(Fields))]
    public class FieldLayout : DependencyObject
    {
        public FieldLayout()
        {
            Fields.CollectionChanged += (s, e) =>
            {
                foreach (Field f in e.OldItems ?? new Field[0])
                {
                    f.PropertyChanged -= OnFieldChanged;
                }
                foreach (Field f in e.NewItems ?? new Field[0])
                {
                    // A new field goes after the others.
                    f.Position = Fields.Where(x => x != f).Select(x => x.Position + 1).DefaultIfEmpty(0).Max();
                    f.PropertyChanged += OnFieldChanged;
                }
                FieldsChanged?.Invoke(this, EventArgs.Empty);
            };
        }

        public ObservableCollection<Field> Fields { get; } = new ObservableCollection<Field>();
        public ObservableCollection<FieldSortDescription> SortedFields { get; } = new ObservableCollection<FieldSortDescription>();
        public ObservableCollection<SummaryDefinition> SummaryDefinitions { get; } = new ObservableCollection<SummaryDefinition>();

        /// <summary>
        /// Raised when a field is added or removed or one of its shown properties changes.
        /// </summary>
        internal event EventHandler FieldsChanged;

        private void OnFieldChanged(object sender, PropertyChangedEventArgs e)
        {
            FieldsChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class FieldSortDescription
    {
        public FieldSortDescription(string fieldName, ListSortDirection direction, bool isGroupBy)
        {
            FieldName = fieldName;
            Direction = direction;
            IsGroupBy = isGroupBy;
        }

        public string FieldName { get; }
        public ListSortDirection Direction { get; }
        public bool IsGroupBy { get; }
    }

    /// <summary>
    /// Settings for fields; a field's own Settings come before the grid's.
    /// </summary>
    public class FieldSettings : INotifyPropertyChanged
    {
        private ComparisonOperator? _filterOperatorDefaultValue;
        private SummaryDisplayAreas? _summaryDisplayArea;

        public event PropertyChangedEventHandler PropertyChanged;

        public ComparisonOperator? FilterOperatorDefaultValue
        {
            get { return _filterOperatorDefaultValue; }
            set { _filterOperatorDefaultValue = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FilterOperatorDefaultValue))); }
        }

        /// <summary>
        /// Where summaries show; with no value, or None, they are not shown.
        /// </summary>
        public SummaryDisplayAreas? SummaryDisplayArea
        {
            get { return _summaryDisplayArea; }
            set { _summaryDisplayArea = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SummaryDisplayArea))); }
        }
    }

    public class FieldLayoutSettings : INotifyPropertyChanged
    {
        private bool _autoGenerateFields = true;
        private SelectionType _selectionTypeCell;
        private Style _dataRecordCellAreaStyle;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When on, the layout gets one field per property of the items that no field is named after.
        /// </summary>
        public bool AutoGenerateFields
        {
            get { return _autoGenerateFields; }
            set { _autoGenerateFields = value; Changed(nameof(AutoGenerateFields)); }
        }

        public SelectionType SelectionTypeCell
        {
            get { return _selectionTypeCell; }
            set { _selectionTypeCell = value; Changed(nameof(SelectionTypeCell)); }
        }

        /// <summary>
        /// Style for the area holding a record's cells; its DataContext is the DataRecord.
        /// </summary>
        public Style DataRecordCellAreaStyle
        {
            get { return _dataRecordCellAreaStyle; }
            set { _dataRecordCellAreaStyle = value; Changed(nameof(DataRecordCellAreaStyle)); }
        }

        private void Changed(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    [Flags]
    public enum SummaryDisplayAreas
    {
        None = 0,
        BottomFixed = 1
    }

    public enum SummaryPosition
    {
        /// <summary>Under the summed field.</summary>
        Default,
        /// <summary>Under the field named by PositionFieldName.</summary>
        UseSummaryPositionField
    }

    /// <summary>
    /// A total over the filtered-in records of the field SourceFieldName.
    /// </summary>
    public class SummaryDefinition
    {
        public string SourceFieldName { get; set; }
        public SummaryCalculator Calculator { get; set; }
        public SummaryPosition Position { get; set; }
        public string PositionFieldName { get; set; }
        public string StringFormat { get; set; }
    }

    public abstract class SummaryCalculator
    {
        public static SummaryCalculator Sum { get; } = new SumCalculator();

        internal abstract object Calculate(IEnumerable<object> values);

        /// <summary>
        /// Adds the numeric values; empty and non-numeric values are left out.
        /// </summary>
        private sealed class SumCalculator : SummaryCalculator
        {
            internal override object Calculate(IEnumerable<object> values)
            {
                return values.Where(v => v is IConvertible && !(v is string) && !(v is DateTime) && !(v is bool))
                             .Sum(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture));
            }
        }
    }

    public enum CustomizationType
    {
        RecordFilters
    }
}
