// Stand-in for the Xceed Extended WPF Toolkit (Xceed.Wpf.Toolkit), written from the SmartDispo
// client's calls: DateTimePicker, MaskedTextBox and ColorPicker on plain WPF controls.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A date (DatePicker) and a time of day (text box, e.g. 14:30). Value changes when either is
    /// edited; a time that does not parse leaves the time of day as it was.
    /// </summary>
    public class DateTimePicker : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(DateTime?), typeof(DateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (o, e) => ((DateTimePicker)o).OnValueChanged((DateTime?)e.OldValue, (DateTime?)e.NewValue)));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(DateTimePicker));

        private readonly DatePicker _date = new DatePicker();
        private readonly TextBox _time = new TextBox { Width = 50, Margin = new Thickness(4, 0, 0, 0), VerticalContentAlignment = VerticalAlignment.Center };
        private bool _showing;

        public DateTimePicker()
        {
            DockPanel.SetDock(_time, Dock.Right);
            var panel = new DockPanel();
            panel.Children.Add(_time);
            panel.Children.Add(_date);
            Content = panel;
            _date.SelectedDateChanged += (s, e) => TakeInput();
            _time.LostFocus += (s, e) => TakeInput();
        }

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private void OnValueChanged(DateTime? oldValue, DateTime? newValue)
        {
            _showing = true;
            try
            {
                _date.SelectedDate = newValue?.Date;
                // The time box shows only the culture's short time, so seconds are not shown. The
                // toolkit's DateTimePicker instead shows the whole value in one text box formatted
                // by its Format and FormatString properties.
                _time.Text = newValue?.ToString("t", CultureInfo.CurrentCulture) ?? "";
            }
            finally
            {
                _showing = false;
            }
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldValue, newValue, ValueChangedEvent));
        }

        private void TakeInput()
        {
            if (_showing)
            {
                return;
            }
            if (_date.SelectedDate == null)
            {
                SetCurrentValue(ValueProperty, null);
                return;
            }
            TimeSpan time = Value?.TimeOfDay ?? TimeSpan.Zero;
            if (DateTime.TryParse(_time.Text, CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out var parsed))
            {
                time = parsed.TimeOfDay;
            }
            SetCurrentValue(ValueProperty, _date.SelectedDate.Value.Date + time);
            _time.Text = Value?.ToString("t", CultureInfo.CurrentCulture) ?? "";
        }
    }

    /// <summary>
    /// A text box; the client sets no mask, so text is taken as typed.
    /// </summary>
    public class MaskedTextBox : TextBox
    {
        static MaskedTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MaskedTextBox), new FrameworkPropertyMetadata(typeof(TextBox)));
        }
    }

    /// <summary>
    /// A drop-down of the named colours, each shown as a swatch; a colour set from outside that is
    /// not among them is added to the list.
    /// </summary>
    public class ColorPicker : ComboBox
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            nameof(SelectedColor), typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (o, e) => ((ColorPicker)o).OnSelectedColorChanged((Color?)e.OldValue, (Color?)e.NewValue)));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(SelectedColorChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorPicker));

        static ColorPicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ComboBox)));
        }

        public ColorPicker()
        {
            // This stub lists every named colour of Colors once each, with Distinct dropping
            // colours shared by two names such as Aqua and Cyan. The toolkit's ColorPicker, a
            // Control rather than a ComboBox, shows its own sets of available, standard and recent
            // colours.
            foreach (var color in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static).Select(p => (Color)p.GetValue(null)).Distinct())
            {
                Items.Add(color);
            }
            var swatch = new FrameworkElementFactory(typeof(Rectangle));
            swatch.SetValue(Shape.WidthProperty, 40.0);
            swatch.SetValue(Shape.HeightProperty, 14.0);
            swatch.SetValue(Shape.StrokeProperty, Brushes.Gray);
            swatch.SetBinding(Shape.FillProperty, new Binding { Converter = new ColorToBrush() });
            ItemTemplate = new DataTemplate { VisualTree = swatch };
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SetCurrentValue(SelectedColorProperty, (Color?)SelectedItem);
        }

        private void OnSelectedColorChanged(Color? oldValue, Color? newValue)
        {
            if (newValue.HasValue && !Items.Contains(newValue.Value))
            {
                Items.Add(newValue.Value);
            }
            SelectedItem = newValue;
            RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>(oldValue, newValue, SelectedColorChangedEvent));
        }

        private sealed class ColorToBrush : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value is Color color ? new SolidColorBrush(color) : null;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return (value as SolidColorBrush)?.Color;
            }
        }
    }
}
