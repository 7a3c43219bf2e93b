// Stand-in for Infragistics' XamDataGrid (Infragistics.Windows.DataPresenter), written from the
// SmartDispo client's calls: a WPF DataGrid whose columns come from its first field layout.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using System.Xml.Linq;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>
    /// Shows DataSource with one column per field of the first field layout. Each column header
    /// holds the label, a filter box and the summaries placed on that field. Sorting and grouping
    /// follow the layout's SortedFields; filters hide the records that do not match.
    /// </summary>
    public class XamDataGrid : DataGrid
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(
            nameof(DataSource), typeof(IEnumerable), typeof(XamDataGrid),
            new PropertyMetadata(null, (o, e) => ((XamDataGrid)o).ItemsSource = (IEnumerable)e.NewValue));

        public static readonly DependencyProperty ActiveDataItemProperty = DependencyProperty.Register(
            nameof(ActiveDataItem), typeof(object), typeof(XamDataGrid),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (o, e) => ((XamDataGrid)o).OnActiveDataItemChanged(e.NewValue)));

        public static readonly DependencyProperty SelectedDataItemsProperty = DependencyProperty.Register(
            nameof(SelectedDataItems), typeof(object[]), typeof(XamDataGrid),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (o, e) => ((XamDataGrid)o).OnSelectedDataItemsChanged((object[])e.NewValue)));

        public static readonly DependencyProperty FieldLayoutSettingsProperty = DependencyProperty.Register(
            nameof(FieldLayoutSettings), typeof(FieldLayoutSettings), typeof(XamDataGrid),
            new PropertyMetadata(null, (o, e) => ((XamDataGrid)o).OnFieldLayoutSettingsChanged(e.OldValue as FieldLayoutSettings, e.NewValue as FieldLayoutSettings)));

        private FieldLayout _layout;
        private bool _refitQueued;
        private bool _summariesQueued;
        private bool _applyingActive;
        private bool _applyingSelection;
        private bool _clearingFilters;
        private XElement _customizations;

        public XamDataGrid()
        {
            AutoGenerateColumns = false;
            IsReadOnly = true;
            CanUserAddRows = false;
            CanUserDeleteRows = false;
            HeadersVisibility = DataGridHeadersVisibility.Column;
            IsSynchronizedWithCurrentItem = false;
            GroupStyle.Add(new GroupStyle { HeaderTemplate = CreateGroupHeaderTemplate() });

            FieldLayouts.CollectionChanged += (s, e) => QueueRefit();
            FieldSettings.PropertyChanged += (s, e) => QueueRefit();
            FieldLayoutSettings = new FieldLayoutSettings();
            RecordManager = new RecordManager(this);
            ColumnReordered += (s, e) => OnColumnsReordered();
        }

        #region Properties

        public IEnumerable DataSource
        {
            get { return (IEnumerable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        /// <summary>
        /// The item of the selected record (of the current cell when cells are selected).
        /// </summary>
        public object ActiveDataItem
        {
            get { return GetValue(ActiveDataItemProperty); }
            set { SetValue(ActiveDataItemProperty, value); }
        }

        public DataRecord ActiveRecord
        {
            get { return ActiveDataItem == null ? null : new DataRecord(ActiveDataItem); }
            set { SetCurrentValue(ActiveDataItemProperty, value?.DataItem); }
        }

        /// <summary>
        /// The items of the selected records; null or empty clears the selection.
        /// </summary>
        public object[] SelectedDataItems
        {
            get { return (object[])GetValue(SelectedDataItemsProperty); }
            set { SetValue(SelectedDataItemsProperty, value); }
        }

        public ObservableCollection<FieldLayout> FieldLayouts { get; } = new ObservableCollection<FieldLayout>();

        public FieldLayoutSettings FieldLayoutSettings
        {
            get { return (FieldLayoutSettings)GetValue(FieldLayoutSettingsProperty); }
            set { SetValue(FieldLayoutSettingsProperty, value); }
        }

        public FieldSettings FieldSettings { get; } = new FieldSettings();

        public RecordManager RecordManager { get; }

        #endregion

        #region Events

        public event EventHandler<SelectedItemsChangedEventArgs> SelectedItemsChanged;

        /// <summary>
        /// Raised when the user moves a column, or shows or hides a field in the field chooser.
        /// </summary>
        public event EventHandler<FieldPositionChangedEventArgs> FieldPositionChanged;

        /// <summary>
        /// Raised when the user changes a field's filter text.
        /// </summary>
        public event EventHandler<RecordFilterChangedEventArgs> RecordFilterChanged;

        #endregion

        #region Methods

        /// <summary>
        /// The expandAncestors argument is ignored in this stub, which only scrolls the item into
        /// view. The Infragistics grid expands the item's collapsed ancestor records first when
        /// that argument is true.
        /// </summary>
        public void BringDataItemIntoView(object dataItem, bool expandAncestors)
        {
            if (dataItem != null)
            {
                ScrollIntoView(dataItem);
            }
        }

        /// <summary>
        /// Clears the given customizations; for RecordFilters, every field's filter text.
        /// </summary>
        public void ClearCustomizations(CustomizationType type)
        {
            if (type != CustomizationType.RecordFilters)
            {
                return;
            }
            _clearingFilters = true;
            try
            {
                foreach (Field f in Fields)
                {
                    f.FilterText = null;
                }
                foreach (FieldColumn c in Columns.OfType<FieldColumn>())
                {
                    c.FilterBox.Text = "";
                }
            }
            finally
            {
                _clearingFilters = false;
            }
            ApplyFilters();
        }

        /// <summary>
        /// The layout the user made, as XML: per field its position, visibility and width (and filter
        /// text with includeFiltering), and the sort and group order.
        /// </summary>
        public string SaveCustomizations(bool includeFiltering = false)
        {
            StoreColumnWidths();
            var root = new XElement("customizations");
            foreach (Field f in Fields)
            {
                var field = new XElement("field",
                    new XAttribute("name", f.Name ?? ""),
                    new XAttribute("position", f.Position),
                    new XAttribute("visibility", f.Visibility));
                if (f.Width.HasValue)
                {
                    field.Add(new XAttribute("width", new DataGridLengthConverter().ConvertToInvariantString(f.Width.Value)));
                }
                if (includeFiltering && !string.IsNullOrEmpty(f.FilterText))
                {
                    field.Add(new XAttribute("filter", f.FilterText));
                }
                root.Add(field);
            }
            foreach (FieldSortDescription s in _layout?.SortedFields ?? Enumerable.Empty<FieldSortDescription>())
            {
                root.Add(new XElement("sort",
                    new XAttribute("field", s.FieldName),
                    new XAttribute("direction", s.Direction),
                    new XAttribute("groupBy", s.IsGroupBy)));
            }
            return root.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Applies customizations made by SaveCustomizations. Fields not there yet (generated later
        /// from the data) get theirs when they come.
        /// </summary>
        public void LoadCustomizations(string customizations)
        {
            if (string.IsNullOrEmpty(customizations))
            {
                return;
            }
            _customizations = XElement.Parse(customizations);
            ApplyCustomizations();
        }

        /// <summary>
        /// Shows a window listing the fields, where the user checks the ones shown.
        /// </summary>
        public void ShowFieldChooser()
        {
            var list = new StackPanel { Margin = new Thickness(8) };
            foreach (Field f in Fields)
            {
                var box = new CheckBox { Content = Convert.ToString(f.Label ?? f.Name), IsChecked = f.Visibility == Visibility.Visible, Margin = new Thickness(2) };
                box.Click += (s, e) =>
                {
                    f.Visibility = box.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
                    FieldPositionChanged?.Invoke(this, new FieldPositionChangedEventArgs());
                };
                list.Children.Add(box);
            }
            new Window
            {
                Owner = Window.GetWindow(this),
                Content = new ScrollViewer { Content = list },
                SizeToContent = SizeToContent.WidthAndHeight,
                MaxHeight = 600,
                WindowStyle = WindowStyle.ToolWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            }.Show();
        }

        #endregion

        #region Internal

        private ObservableCollection<Field> Fields => _layout?.Fields ?? new ObservableCollection<Field>();

        /// <summary>
        /// Whether an item matches every field's filter text, by the field's filter operator.
        /// </summary>
        internal bool PassesFilters(object item)
        {
            foreach (Field f in Fields)
            {
                if (string.IsNullOrEmpty(f.FilterText))
                {
                    continue;
                }
                string text = f.GetText(f.GetValue(item));
                var op = f.Settings?.FilterOperatorDefaultValue ?? FieldSettings.FilterOperatorDefaultValue ?? ComparisonOperator.StartsWith;
                bool match = op == ComparisonOperator.Contains
                    ? text.IndexOf(f.FilterText, StringComparison.CurrentCultureIgnoreCase) >= 0
                    : text.StartsWith(f.FilterText, StringComparison.CurrentCultureIgnoreCase);
                if (!match)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A table of all filtered-in records with the shown fields in column order, laid out for
        /// printing.
        /// </summary>
        internal FrameworkElement CreatePrintTable()
        {
            var fields = Fields.Where(f => f.Visibility == Visibility.Visible).OrderBy(f => f.Position).ToList();
            var records = RecordManager.GetFilteredInDataRecords().ToList();
            var table = new Grid { Background = System.Windows.Media.Brushes.White };
            for (int c = 0; c < fields.Count; c++)
            {
                table.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }
            for (int r = 0; r <= records.Count; r++)
            {
                table.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                for (int c = 0; c < fields.Count; c++)
                {
                    var cell = new TextBlock
                    {
                        Margin = new Thickness(4, 1, 4, 1),
                        Text = r == 0 ? Convert.ToString(fields[c].Label ?? fields[c].Name) : fields[c].GetText(fields[c].GetValue(records[r - 1].DataItem)),
                        FontWeight = r == 0 ? FontWeights.Bold : FontWeights.Normal
                    };
                    Grid.SetRow(cell, r);
                    Grid.SetColumn(cell, c);
                    table.Children.Add(cell);
                }
            }
            table.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            table.Arrange(new Rect(table.DesiredSize));
            return table;
        }

        #endregion

        #region Columns

        private void QueueRefit()
        {
            if (_refitQueued)
            {
                return;
            }
            _refitQueued = true;
            Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(Refit));
        }

        /// <summary>
        /// Rebuilds the columns from the first field layout, first generating the fields it lacks when
        /// AutoGenerateFields is on.
        /// </summary>
        private void Refit()
        {
            _refitQueued = false;
            HookLayout(FieldLayouts.FirstOrDefault());
            GenerateFields();
            StoreColumnWidths();
            Columns.Clear();
            if (_layout == null)
            {
                return;
            }
            int index = 0;
            foreach (Field f in Fields.OrderBy(f => f.Position).ToList())
            {
                f.Position = index++;
                Columns.Add(new FieldColumn(this, f));
            }
            ShowSortDirections();
            ApplyFilters();
        }

        private void HookLayout(FieldLayout layout)
        {
            if (_layout == layout)
            {
                return;
            }
            if (_layout != null)
            {
                _layout.FieldsChanged -= OnFieldsChanged;
                _layout.SortedFields.CollectionChanged -= OnSortedFieldsChanged;
                _layout.SummaryDefinitions.CollectionChanged -= OnSummaryDefinitionsChanged;
            }
            _layout = layout;
            if (_layout != null)
            {
                _layout.FieldsChanged += OnFieldsChanged;
                _layout.SortedFields.CollectionChanged += OnSortedFieldsChanged;
                _layout.SummaryDefinitions.CollectionChanged += OnSummaryDefinitionsChanged;
            }
        }

        private void OnFieldsChanged(object sender, EventArgs e)
        {
            QueueRefit();
        }

        private void OnSortedFieldsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ApplySorting();
        }

        private void OnSummaryDefinitionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            QueueSummaries();
        }

        private void GenerateFields()
        {
            if (FieldLayoutSettings?.AutoGenerateFields != true || ItemsSource == null)
            {
                return;
            }
            // The declared fields stay; the properties no field is named after are added beside them.
            var properties = ((IItemProperties)Items).ItemProperties?.Where(p => !Fields.Any(f => f.Name == p.Name)).ToList();
            if (properties == null || properties.Count == 0)
            {
                return;
            }
            if (_layout == null)
            {
                FieldLayouts.Add(new FieldLayout());
                HookLayout(FieldLayouts[0]);
            }
            foreach (var p in properties)
            {
                _layout.Fields.Add(new Field { Name = p.Name, DataType = p.PropertyType });
            }
            ApplyCustomizations();
        }

        private void StoreColumnWidths()
        {
            foreach (FieldColumn c in Columns.OfType<FieldColumn>())
            {
                c.Field.Width = c.Width;
            }
        }

        private void OnColumnsReordered()
        {
            foreach (FieldColumn c in Columns.OfType<FieldColumn>())
            {
                c.Field.Position = c.DisplayIndex;
            }
            FieldPositionChanged?.Invoke(this, new FieldPositionChangedEventArgs());
        }

        private void OnFilterTextChanged(Field field, string text)
        {
            if (_clearingFilters)
            {
                return;
            }
            field.FilterText = text;
            ApplyFilters();
            RecordFilterChanged?.Invoke(this, new RecordFilterChangedEventArgs());
        }

        /// <summary>
        /// Hides the rows whose items fail the filters and recounts the summaries.
        /// </summary>
        private void ApplyFilters()
        {
            foreach (object item in Items)
            {
                if (ItemContainerGenerator.ContainerFromItem(item) is DataGridRow row)
                {
                    row.Visibility = PassesFilters(item) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            UpdateSummaries();
        }

        private void QueueSummaries()
        {
            if (_summariesQueued)
            {
                return;
            }
            _summariesQueued = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(UpdateSummaries));
        }

        /// <summary>
        /// Computes each summary over the filtered-in records and shows it in the header of its
        /// position field.
        /// </summary>
        private void UpdateSummaries()
        {
            _summariesQueued = false;
            var columns = Columns.OfType<FieldColumn>().ToList();
            foreach (FieldColumn c in columns)
            {
                c.SummaryText.Text = "";
                c.SummaryText.Visibility = Visibility.Collapsed;
            }
            // Summaries are shown inside the column header in this stub, and any area other than
            // None is treated alike. The Infragistics grid shows them in a separate summary
            // record, placed at the area SummaryDisplayArea names (a fixed bottom row for
            // BottomFixed).
            if (_layout == null || _layout.SummaryDefinitions.Count == 0 || (FieldSettings.SummaryDisplayArea ?? SummaryDisplayAreas.None) == SummaryDisplayAreas.None)
            {
                return;
            }
            var items = RecordManager.GetFilteredInDataRecords().Select(r => r.DataItem).ToList();
            foreach (SummaryDefinition sd in _layout.SummaryDefinitions)
            {
                Field source = Fields.FirstOrDefault(f => f.Name == sd.SourceFieldName);
                string at = sd.Position == SummaryPosition.UseSummaryPositionField ? sd.PositionFieldName : sd.SourceFieldName;
                FieldColumn column = columns.FirstOrDefault(c => c.Field.Name == at);
                if (source == null || column == null || sd.Calculator == null)
                {
                    continue;
                }
                object result = sd.Calculator.Calculate(items.Select(source.GetValue));
                column.SummaryText.Text = string.Format(CultureInfo.CurrentCulture, sd.StringFormat ?? "{0}", result);
                column.SummaryText.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// A click on a header sorts by that field alone, ascending, then descending; grouped fields
        /// stay grouped.
        /// </summary>
        protected override void OnSorting(DataGridSortingEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            var field = (eventArgs.Column as FieldColumn)?.Field;
            if (field == null || _layout == null)
            {
                return;
            }
            var sorted = _layout.SortedFields;
            var old = sorted.FirstOrDefault(s => s.FieldName == field.Name && !s.IsGroupBy);
            var direction = old != null && old.Direction == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            foreach (var s in sorted.Where(s => !s.IsGroupBy).ToList())
            {
                sorted.Remove(s);
            }
            sorted.Add(new FieldSortDescription(field.Name, direction, false));
        }

        /// <summary>
        /// Puts the layout's SortedFields on the items' view: group-by fields first as groups, then
        /// the sort order.
        /// </summary>
        private void ApplySorting()
        {
            if (_layout == null || ItemsSource == null || !Items.CanSort)
            {
                return;
            }
            using (Items.DeferRefresh())
            {
                Items.SortDescriptions.Clear();
                if (Items.CanGroup)
                {
                    Items.GroupDescriptions.Clear();
                }
                foreach (var s in _layout.SortedFields.OrderByDescending(s => s.IsGroupBy))
                {
                    string path = Fields.FirstOrDefault(f => f.Name == s.FieldName)?.Path ?? s.FieldName;
                    if (s.IsGroupBy && Items.CanGroup)
                    {
                        Items.GroupDescriptions.Add(new PropertyGroupDescription(path));
                    }
                    Items.SortDescriptions.Add(new SortDescription(path, s.Direction));
                }
            }
            ShowSortDirections();
            ApplyFilters();
        }

        private void ShowSortDirections()
        {
            foreach (FieldColumn c in Columns.OfType<FieldColumn>())
            {
                c.SortDirection = _layout?.SortedFields.FirstOrDefault(s => s.FieldName == c.Field.Name)?.Direction;
            }
        }

        private void ApplyCustomizations()
        {
            if (_customizations == null || _layout == null)
            {
                return;
            }
            foreach (XElement e in _customizations.Elements("field"))
            {
                Field f = Fields.FirstOrDefault(x => (x.Name ?? "") == (string)e.Attribute("name"));
                if (f == null)
                {
                    continue;
                }
                f.Position = (int)e.Attribute("position");
                f.Width = e.Attribute("width") == null ? (DataGridLength?)null : (DataGridLength)new DataGridLengthConverter().ConvertFromInvariantString((string)e.Attribute("width"));
                f.FilterText = (string)e.Attribute("filter");
                f.Visibility = (Visibility)Enum.Parse(typeof(Visibility), (string)e.Attribute("visibility"));
            }
            var sorts = _customizations.Elements("sort").ToList();
            _layout.SortedFields.Clear();
            foreach (XElement e in sorts)
            {
                _layout.SortedFields.Add(new FieldSortDescription((string)e.Attribute("field"),
                    (ListSortDirection)Enum.Parse(typeof(ListSortDirection), (string)e.Attribute("direction")),
                    (bool)e.Attribute("groupBy")));
            }
            QueueRefit();
        }

        private static DataTemplate CreateGroupHeaderTemplate()
        {
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding(nameof(CollectionViewGroup.Name)));
            text.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            text.SetValue(TextBlock.MarginProperty, new Thickness(2));
            var template = new DataTemplate { VisualTree = text };
            template.Seal();
            return template;
        }

        #endregion

        #region Selection and items

        /// <summary>
        /// Records are WPF DataGrid rows here because this grid derives from DataGrid.
        /// Infragistics' XamDataGrid is not a DataGrid and lays out its records with its own
        /// presenters.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataRecordPresenter();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DataRecordPresenter;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ((UIElement)element).Visibility = PassesFilters(item) ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            QueueRefit();
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (Fields.Count == 0)
            {
                QueueRefit();
            }
            QueueSummaries();
        }

        private void OnActiveDataItemChanged(object item)
        {
            if (_applyingActive)
            {
                return;
            }
            _applyingActive = true;
            try
            {
                if (SelectionUnit == DataGridSelectionUnit.FullRow)
                {
                    SelectedItem = item;
                }
                else if (item != null && Columns.Count > 0)
                {
                    CurrentCell = new DataGridCellInfo(item, Columns[0]);
                }
                if (item != null)
                {
                    ScrollIntoView(item);
                }
            }
            finally
            {
                _applyingActive = false;
            }
        }

        private void OnSelectedDataItemsChanged(object[] items)
        {
            if (_applyingSelection)
            {
                return;
            }
            _applyingSelection = true;
            try
            {
                if (items == null || items.Length == 0)
                {
                    UnselectAll();
                }
                else if (SelectionMode == DataGridSelectionMode.Single || SelectionUnit != DataGridSelectionUnit.FullRow)
                {
                    SelectedItem = items[0];
                }
                else
                {
                    SelectedItems.Clear();
                    foreach (object item in items)
                    {
                        SelectedItems.Add(item);
                    }
                }
            }
            finally
            {
                _applyingSelection = false;
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectionUnit == DataGridSelectionUnit.FullRow)
            {
                PushSelection(SelectedItem, SelectedItems.Cast<object>());
            }
            SelectedItemsChanged?.Invoke(this, new SelectedItemsChangedEventArgs());
        }

        protected override void OnSelectedCellsChanged(SelectedCellsChangedEventArgs e)
        {
            base.OnSelectedCellsChanged(e);
            if (SelectionUnit != DataGridSelectionUnit.FullRow)
            {
                PushSelection(CurrentItem, SelectedCells.Select(c => c.Item));
                SelectedItemsChanged?.Invoke(this, new SelectedItemsChangedEventArgs());
            }
        }

        /// <summary>
        /// Writes the user's selection to ActiveDataItem and SelectedDataItems, keeping their bindings.
        /// </summary>
        private void PushSelection(object active, System.Collections.Generic.IEnumerable<object> selected)
        {
            if (!_applyingActive)
            {
                _applyingActive = true;
                try
                {
                    SetCurrentValue(ActiveDataItemProperty, active);
                }
                finally
                {
                    _applyingActive = false;
                }
            }
            if (!_applyingSelection)
            {
                _applyingSelection = true;
                try
                {
                    SetCurrentValue(SelectedDataItemsProperty, selected.Distinct().ToArray());
                }
                finally
                {
                    _applyingSelection = false;
                }
            }
        }

        /// <summary>
        /// With SelectionTypeCell Extended the user selects cells, and whole records by their row
        /// headers.
        /// </summary>
        private void OnFieldLayoutSettingsChanged(FieldLayoutSettings oldValue, FieldLayoutSettings newValue)
        {
            if (oldValue != null)
            {
                oldValue.PropertyChanged -= OnLayoutSettingChanged;
            }
            if (newValue != null)
            {
                newValue.PropertyChanged += OnLayoutSettingChanged;
            }
            OnLayoutSettingChanged(newValue, null);
        }

        private void OnLayoutSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            bool cells = FieldLayoutSettings?.SelectionTypeCell == SelectionType.Extended;
            SelectionUnit = cells ? DataGridSelectionUnit.CellOrRowHeader : DataGridSelectionUnit.FullRow;
            HeadersVisibility = cells ? DataGridHeadersVisibility.All : DataGridHeadersVisibility.Column;
            QueueRefit();
        }

        #endregion

        /// <summary>
        /// The column of one field: its header holds the label, the summary line and the filter box,
        /// and its cells sit in a DataRecordCellArea.
        /// </summary>
        private sealed class FieldColumn : DataGridTextColumn
        {
            private readonly XamDataGrid _grid;

            public FieldColumn(XamDataGrid grid, Field field)
            {
                _grid = grid;
                Field = field;
                Binding = field.CreateBinding();
                SortMemberPath = field.Path;
                Visibility = field.Visibility;
                if (field.Width.HasValue)
                {
                    Width = field.Width.Value;
                }
                FilterBox.Text = field.FilterText ?? "";
                FilterBox.TextChanged += (s, e) => grid.OnFilterTextChanged(field, FilterBox.Text);
                var header = new StackPanel();
                header.Children.Add(new TextBlock { Text = Convert.ToString(field.Label ?? field.Name) });
                header.Children.Add(SummaryText);
                // Filter text is typed into a text box in the column header in this stub. The
                // Infragistics grid takes filter conditions through its own filter record or its
                // field label icons.
                header.Children.Add(FilterBox);
                Header = header;
            }

            public Field Field { get; }
            public TextBox FilterBox { get; } = new TextBox { MinWidth = 30 };
            public TextBlock SummaryText { get; } = new TextBlock { FontWeight = FontWeights.Bold, Visibility = Visibility.Collapsed };

            protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
            {
                return DataRecordCellArea.Wrap(base.GenerateElement(cell, dataItem), cell, _grid);
            }
        }
    }
}
