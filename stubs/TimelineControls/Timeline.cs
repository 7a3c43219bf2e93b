// Stand-in for the TimelineControls library (Timeline), written from the client's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace OBMENO.Controls.TimelineControls
{
    /// <summary>
    /// Where a double click on the timeline hit: the row, the bar (null on the empty area) and
    /// the time under the mouse.
    /// </summary>
    public class TimelineClickEventArgs : EventArgs
    {
        public TimelineClickEventArgs(IDataRow row, IDataItem item, DateTime time)
        {
            Row = row;
            Item = item;
            Time = time;
        }

        public IDataRow Row { get; private set; }

        public IDataItem Item { get; private set; }

        public DateTime Time { get; private set; }
    }

    public delegate void TimelineClickEventHandler(object sender, TimelineClickEventArgs e);

    /// <summary>
    /// Draws the rows of its DataSource against time: a header column on the left (RowHeaderTemplate,
    /// a pin box), a time axis on top, and per row its ranges as tinted blocks and its items as bars
    /// (content by ItemTemplateSelector, inner spans as darker blocks). The visible window is
    /// Minimum..Maximum: drag the empty area to move it, Ctrl+wheel to zoom, wheel to scroll rows.
    /// The header column's width is the "columns state". A double click on a row raises
    /// TimelineDoubleClick.
    /// </summary>
    public class Timeline : UserControl
    {
        private const double LineHeight = 24;
        private const double AxisHeight = 22;

        private static readonly Brush ItemBrush = new SolidColorBrush(Color.FromRgb(0xB0, 0xC8, 0xE8));
        private static readonly Brush InnerSpanBrush = new SolidColorBrush(Color.FromRgb(0x70, 0x98, 0xC8));
        private static readonly Brush RangeBrush = new SolidColorBrush(Color.FromArgb(0x50, 0xE0, 0x60, 0x40));
        private static readonly Brush InvalidBrush = new SolidColorBrush(Color.FromArgb(0x40, 0x80, 0x80, 0x80));
        private static readonly TimeSpan[] TickSteps =
        {
            TimeSpan.FromHours(1), TimeSpan.FromHours(3), TimeSpan.FromHours(6), TimeSpan.FromHours(12),
            TimeSpan.FromDays(1), TimeSpan.FromDays(2), TimeSpan.FromDays(7), TimeSpan.FromDays(14), TimeSpan.FromDays(28),
        };

        private readonly ColumnDefinition _headerColumn = new ColumnDefinition { Width = new GridLength(150), MinWidth = 20 };
        private readonly Canvas _axis = new Canvas { ClipToBounds = true, Background = Brushes.WhiteSmoke };
        private readonly Canvas _headers = new Canvas { ClipToBounds = true, Background = Brushes.WhiteSmoke };
        private readonly Canvas _body = new Canvas { ClipToBounds = true, Background = Brushes.White };
        private readonly ScrollBar _scroll = new ScrollBar { Orientation = Orientation.Vertical, SmallChange = 1, LargeChange = 5 };
        private List<IDataRow> _rows = new List<IDataRow>();
        // The rows as last drawn: row, top and height in the body.
        private readonly List<Tuple<IDataRow, double, double>> _drawnRows = new List<Tuple<IDataRow, double, double>>();
        private bool _redrawQueued;
        private Point? _panStart;
        private DateTime _panMinimum;
        private DateTime _panMaximum;

        public Timeline()
        {
            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(AxisHeight) });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.ColumnDefinitions.Add(_headerColumn);
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            GridSplitter splitter = new GridSplitter { HorizontalAlignment = HorizontalAlignment.Stretch, Background = Brushes.LightGray };
            Place(grid, splitter, 0, 1);
            Grid.SetRowSpan(splitter, 2);
            Place(grid, _axis, 0, 2);
            Place(grid, _headers, 1, 0);
            Place(grid, _body, 1, 2);
            Place(grid, _scroll, 1, 3);
            Content = grid;

            _body.SizeChanged += (s, e) => ScheduleRedraw();
            _scroll.ValueChanged += (s, e) => ScheduleRedraw();
            _body.MouseWheel += Body_MouseWheel;
            _headers.MouseWheel += Body_MouseWheel;
            _body.MouseLeftButtonDown += Body_MouseLeftButtonDown;
            _body.MouseMove += Body_MouseMove;
            _body.MouseLeftButtonUp += (s, e) => { _panStart = null; _body.ReleaseMouseCapture(); };
        }

        #region properties
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(IDataSource), typeof(Timeline), new PropertyMetadata(null, OnDataSourceChanged));

        public IDataSource DataSource
        {
            get { return (IDataSource)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(DateTime), typeof(Timeline), new PropertyMetadata(DateTime.Today, OnWindowChanged));

        /// <summary>
        /// Start of the visible window.
        /// </summary>
        public DateTime Minimum
        {
            get { return (DateTime)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(DateTime), typeof(Timeline), new PropertyMetadata(DateTime.Today.AddDays(14), OnWindowChanged));

        /// <summary>
        /// End of the visible window.
        /// </summary>
        public DateTime Maximum
        {
            get { return (DateTime)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static readonly DependencyProperty ItemTemplateSelectorProperty =
            DependencyProperty.Register("ItemTemplateSelector", typeof(DataTemplateSelector), typeof(Timeline), new PropertyMetadata(null, OnWindowChanged));

        /// <summary>
        /// Chooses the template of a bar's content from the item's Data.
        /// </summary>
        public DataTemplateSelector ItemTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(ItemTemplateSelectorProperty); }
            set { SetValue(ItemTemplateSelectorProperty, value); }
        }

        public static readonly DependencyProperty RowHeaderTemplateProperty =
            DependencyProperty.Register("RowHeaderTemplate", typeof(DataTemplate), typeof(Timeline), new PropertyMetadata(null, OnWindowChanged));

        /// <summary>
        /// Template of a row's header cell; its data is the row.
        /// </summary>
        public DataTemplate RowHeaderTemplate
        {
            get { return (DataTemplate)GetValue(RowHeaderTemplateProperty); }
            set { SetValue(RowHeaderTemplateProperty, value); }
        }
        #endregion

        public event TimelineClickEventHandler TimelineDoubleClick;

        #region public methods
        /// <summary>
        /// Shows the window start..end. A window that does not run forward is ignored.
        /// </summary>
        public void MoveGrid(DateTime start, DateTime end)
        {
            if (end <= start)
                return;
            Minimum = start;
            Maximum = end;
        }

        /// <summary>
        /// The header column's width, for LoadColumnsState.
        /// </summary>
        public string SaveColumnsState()
        {
            return _headerColumn.ActualWidth.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Restores what SaveColumnsState gave; any other text leaves the columns as they are.
        /// </summary>
        public void LoadColumnsState(string state)
        {
            double width;
            if (double.TryParse(state, NumberStyles.Float, CultureInfo.InvariantCulture, out width) && width > 0)
                _headerColumn.Width = new GridLength(width);
        }
        #endregion

        #region data
        private static void OnDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Timeline timeline = (Timeline)d;
            if (e.OldValue != null)
                ((IDataSource)e.OldValue).RowsChanged -= timeline.DataSource_RowsChanged;
            if (e.NewValue != null)
                ((IDataSource)e.NewValue).RowsChanged += timeline.DataSource_RowsChanged;
            timeline.ReloadRows();
        }

        private static void OnWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Timeline)d).ScheduleRedraw();
        }

        private void DataSource_RowsChanged()
        {
            Dispatcher.BeginInvoke(new Action(ReloadRows));
        }

        private void Row_ItemChanged(IDataItem item)
        {
            ScheduleRedraw();
        }

        private void Row_RangeChanged(IDataRange range)
        {
            ScheduleRedraw();
        }

        /// <summary>
        /// Takes all rows anew, pinned rows first, each group in the source's order.
        /// </summary>
        private void ReloadRows()
        {
            foreach (IDataRow row in _rows)
                Subscribe(row, false);
            List<IDataRow> rows = DataSource?.GetRows() ?? new List<IDataRow>();
            _rows = rows.OrderBy(r => r.IsPinned ? 0 : 1).ToList();
            foreach (IDataRow row in _rows)
                Subscribe(row, true);
            ScheduleRedraw();
        }

        private void Subscribe(IDataRow row, bool on)
        {
            if (row.Items != null)
            {
                row.Items.ItemChanged -= Row_ItemChanged;
                if (on)
                    row.Items.ItemChanged += Row_ItemChanged;
            }
            if (row.Ranges != null)
            {
                row.Ranges.RangeChanged -= Row_RangeChanged;
                if (on)
                    row.Ranges.RangeChanged += Row_RangeChanged;
            }
        }

        /// <summary>
        /// Changes can come from any thread and in bursts; they are drawn once, on the UI thread.
        /// </summary>
        private void ScheduleRedraw()
        {
            if (_redrawQueued)
                return;
            _redrawQueued = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(Redraw));
        }
        #endregion

        #region drawing
        private void Redraw()
        {
            _redrawQueued = false;
            _axis.Children.Clear();
            _headers.Children.Clear();
            _body.Children.Clear();
            _drawnRows.Clear();
            double width = _body.ActualWidth;
            if (width <= 0 || Maximum <= Minimum)
                return;

            DrawAxis(width);
            double y = 0;
            int first = (int)_scroll.Value;
            int shown = 0;
            for (int i = first; i < _rows.Count && y < _body.ActualHeight; i++, shown++)
            {
                double height = DrawRow(_rows[i], y, width);
                _drawnRows.Add(Tuple.Create(_rows[i], y, height));
                y += height;
            }
            _scroll.Maximum = Math.Max(0, _rows.Count - 1);
            _scroll.ViewportSize = Math.Max(1, shown);
        }

        private double X(DateTime time, double width)
        {
            return (time - Minimum).Ticks * width / (Maximum - Minimum).Ticks;
        }

        /// <summary>
        /// Ticks at the smallest step that leaves 70 pixels between labels, with grid lines down
        /// the body.
        /// </summary>
        private void DrawAxis(double width)
        {
            double pixelsPerHour = width / (Maximum - Minimum).TotalHours;
            TimeSpan step = TickSteps.FirstOrDefault(s => s.TotalHours * pixelsPerHour >= 70);
            if (step == TimeSpan.Zero)
                step = TickSteps[TickSteps.Length - 1];

            DateTime tick = Minimum.Date;
            if (step < TimeSpan.FromDays(1))
                tick = tick.AddHours(Math.Floor(Minimum.TimeOfDay.TotalHours / step.TotalHours) * step.TotalHours);
            for (; tick <= Maximum; tick += step)
            {
                if (tick < Minimum)
                    continue;
                double x = X(tick, width);
                string format = step >= TimeSpan.FromDays(1) ? "ddd dd.MM." : tick.TimeOfDay == TimeSpan.Zero ? "dd.MM. HH:mm" : "HH:mm";
                TextBlock label = new TextBlock { Text = tick.ToString(format), FontSize = 11 };
                Add(_axis, label, x + 2, 3);
                Add(_axis, new Line { X1 = x, X2 = x, Y1 = 0, Y2 = AxisHeight, Stroke = Brushes.Gray }, 0, 0);
                Add(_body, new Line { X1 = x, X2 = x, Y1 = 0, Y2 = _body.ActualHeight, Stroke = Brushes.Gainsboro }, 0, 0);
            }
        }

        /// <summary>
        /// Draws one row at y and returns its height.
        /// </summary>
        private double DrawRow(IDataRow row, double y, double width)
        {
            List<IDataItem> items = row.Items?.GetItems(Minimum, Maximum) ?? new List<IDataItem>();
            int lineCount;
            Dictionary<IDataItem, int> lines = AssignLines(row, items, out lineCount);
            double height = Math.Max(1, lineCount) * LineHeight;

            // Time outside the row's valid span is greyed.
            if (row.MinimumDate.HasValue && row.MinimumDate.Value > Minimum)
                AddBlock(_body, 0, X(row.MinimumDate.Value, width), y, height, InvalidBrush);
            if (row.MaximumDate.HasValue && row.MaximumDate.Value < Maximum)
                AddBlock(_body, X(row.MaximumDate.Value, width), width, y, height, InvalidBrush);

            List<IDataRange> ranges = row.Ranges?.GetRanges(Minimum, Maximum) ?? new List<IDataRange>();
            foreach (IDataRange range in ranges)
                AddBlock(_body, X(range.Start, width), X(range.End, width), y, height, RangeBrush).ToolTip = range.Data;

            foreach (IDataItem item in items)
                DrawItem(item, y + lines[item] * LineHeight, width);

            Add(_body, new Line { X1 = 0, X2 = width, Y1 = y + height, Y2 = y + height, Stroke = Brushes.LightGray }, 0, 0);
            DrawHeader(row, y, height);
            return height;
        }

        /// <summary>
        /// Line of each item: all on one line unless the row is MultiLine; then one line per
        /// LineNumberOrder value when the row has a line number order, otherwise the first line
        /// on which the item overlaps no earlier item.
        /// </summary>
        private Dictionary<IDataItem, int> AssignLines(IDataRow row, List<IDataItem> items, out int lineCount)
        {
            Dictionary<IDataItem, int> lines = new Dictionary<IDataItem, int>();
            lineCount = 1;
            if (!row.MultiLine)
            {
                foreach (IDataItem item in items)
                    lines[item] = 0;
                return lines;
            }
            if (row.HasLineNumberOrder)
            {
                List<long> orders = items.Select(a => a.LineNumberOrder).Distinct().OrderBy(a => a).ToList();
                foreach (IDataItem item in items)
                    lines[item] = orders.IndexOf(item.LineNumberOrder);
                lineCount = Math.Max(1, orders.Count);
                return lines;
            }
            List<DateTime> lineEnds = new List<DateTime>();
            foreach (IDataItem item in items.OrderBy(a => a.Start))
            {
                int line = lineEnds.FindIndex(end => end <= item.Start);
                if (line < 0)
                {
                    line = lineEnds.Count;
                    lineEnds.Add(DateTime.MinValue);
                }
                lineEnds[line] = item.End ?? DateTime.MaxValue;
                lines[item] = line;
            }
            lineCount = Math.Max(1, lineEnds.Count);
            return lines;
        }

        private void DrawItem(IDataItem item, double y, double width)
        {
            // Bars are cut at the window's edges; an open end runs to the right edge.
            double x0 = Math.Max(-1, X(item.Start, width));
            double x1 = Math.Min(width + 1, item.End.HasValue ? X(item.End.Value, width) : width + 1);
            if (x1 <= x0)
                return;

            Canvas inner = new Canvas();
            foreach (IInnerSpan span in item.GetInnerSpans() ?? new List<IInnerSpan>())
                AddBlock(inner, X(span.Start, width) - x0, X(span.End, width) - x0, 0, LineHeight - 4, InnerSpanBrush);
            Grid content = new Grid();
            content.Children.Add(inner);
            // Bound, so a bar whose data is loaded later shows it then.
            ContentPresenter presenter = new ContentPresenter { ContentTemplateSelector = ItemTemplateSelector };
            presenter.SetBinding(ContentPresenter.ContentProperty, new Binding("Data") { Source = item });
            content.Children.Add(presenter);
            Border bar = new Border
            {
                Width = Math.Max(2, x1 - x0),
                Height = LineHeight - 4,
                Background = ItemBrush,
                BorderBrush = Brushes.SteelBlue,
                BorderThickness = new Thickness(1),
                ClipToBounds = true,
                Child = content,
                Tag = item,
            };
            Add(_body, bar, x0, y + 2);
        }

        private void DrawHeader(IDataRow row, double y, double height)
        {
            CheckBox pin = new CheckBox { IsChecked = row.IsPinned, ToolTip = "Pin", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2, 0, 4, 0) };
            pin.Click += (s, e) =>
            {
                row.IsPinned = pin.IsChecked == true;
                _rows = _rows.OrderBy(r => r.IsPinned ? 0 : 1).ToList();
                ScheduleRedraw();
            };
            DockPanel cell = new DockPanel { Width = _headerColumn.ActualWidth, Height = height };
            DockPanel.SetDock(pin, Dock.Left);
            cell.Children.Add(pin);
            cell.Children.Add(new ContentPresenter { Content = row, ContentTemplate = RowHeaderTemplate, VerticalAlignment = VerticalAlignment.Center });
            Add(_headers, cell, 0, y);
            Add(_headers, new Line { X1 = 0, X2 = _headerColumn.ActualWidth, Y1 = y + height, Y2 = y + height, Stroke = Brushes.LightGray }, 0, 0);
        }

        private static Rectangle AddBlock(Canvas canvas, double x0, double x1, double y, double height, Brush fill)
        {
            Rectangle block = new Rectangle { Width = Math.Max(0, x1 - x0), Height = height, Fill = fill };
            Add(canvas, block, x0, y);
            return block;
        }

        private static void Add(Canvas canvas, UIElement element, double x, double y)
        {
            Canvas.SetLeft(element, x);
            Canvas.SetTop(element, y);
            canvas.Children.Add(element);
        }

        private static void Place(Grid grid, UIElement element, int row, int column)
        {
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            grid.Children.Add(element);
        }
        #endregion

        #region mouse
        private void Body_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && _body.ActualWidth > 0)
            {
                // Zooms around the time under the mouse.
                double share = e.GetPosition(_body).X / _body.ActualWidth;
                TimeSpan span = Maximum - Minimum;
                TimeSpan newSpan = TimeSpan.FromTicks((long)(span.Ticks * (e.Delta > 0 ? 0.8 : 1.25)));
                DateTime anchor = Minimum + TimeSpan.FromTicks((long)(span.Ticks * share));
                MoveGrid(anchor - TimeSpan.FromTicks((long)(newSpan.Ticks * share)), anchor + TimeSpan.FromTicks((long)(newSpan.Ticks * (1 - share))));
            }
            else
            {
                _scroll.Value = Math.Max(0, Math.Min(_scroll.Maximum, _scroll.Value - Math.Sign(e.Delta) * 3));
            }
            e.Handled = true;
        }

        private void Body_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                RaiseDoubleClick(e);
                return;
            }
            // Only the empty area (and the shading and grid lines on it) moves the window.
            if (e.OriginalSource is Border || e.OriginalSource is TextBlock)
                return;
            _panStart = e.GetPosition(_body);
            _panMinimum = Minimum;
            _panMaximum = Maximum;
            _body.CaptureMouse();
        }

        private void RaiseDoubleClick(MouseButtonEventArgs e)
        {
            Point position = e.GetPosition(_body);
            var hit = _drawnRows.FirstOrDefault(r => position.Y >= r.Item2 && position.Y < r.Item2 + r.Item3);
            if (hit == null || _body.ActualWidth <= 0)
                return;
            // The bar is the Border whose Tag holds the item, up from what was clicked.
            IDataItem item = null;
            for (DependencyObject element = e.OriginalSource as DependencyObject; element != null && element != _body; element = VisualTreeHelper.GetParent(element))
            {
                if (element is Border border && border.Tag is IDataItem)
                {
                    item = (IDataItem)border.Tag;
                    break;
                }
            }
            DateTime time = Minimum + TimeSpan.FromTicks((long)(position.X / _body.ActualWidth * (Maximum - Minimum).Ticks));
            TimelineDoubleClick?.Invoke(this, new TimelineClickEventArgs(hit.Item1, item, time));
        }

        private void Body_MouseMove(object sender, MouseEventArgs e)
        {
            if (_panStart == null || _body.ActualWidth <= 0)
                return;
            double dx = e.GetPosition(_body).X - _panStart.Value.X;
            TimeSpan shift = TimeSpan.FromTicks((long)(-dx / _body.ActualWidth * (_panMaximum - _panMinimum).Ticks));
            MoveGrid(_panMinimum + shift, _panMaximum + shift);
        }
        #endregion
    }
}
