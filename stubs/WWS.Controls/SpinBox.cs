// Stand-in for the WWS.Controls library (SpinBox), written from the client's calls.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace WWS.Controls
{
    /// <summary>
    /// A number box with up/down buttons. The value stays within Minimum..Maximum; typed text is
    /// taken on Enter or when the box loses focus. ValueChanged bubbles on every change.
    /// </summary>
    public class SpinBox : UserControl
    {
        private readonly TextBox _text = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };

        public SpinBox()
        {
            RepeatButton up = new RepeatButton { Content = "\u25B2", FontSize = 7, Padding = new Thickness(2, 0, 2, 0) };
            RepeatButton down = new RepeatButton { Content = "\u25BC", FontSize = 7, Padding = new Thickness(2, 0, 2, 0) };
            up.Click += (s, e) => Value += 1;
            down.Click += (s, e) => Value -= 1;
            _text.LostFocus += (s, e) => TakeText();
            _text.KeyDown += (s, e) => { if (e.Key == Key.Enter) TakeText(); };

            UniformGrid buttons = new UniformGrid { Rows = 2, Columns = 1 };
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            DockPanel.SetDock(buttons, Dock.Right);
            DockPanel panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(_text);
            Content = panel;
            ShowValue();
        }

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(SpinBox), new PropertyMetadata(0.0, OnRangeChanged));

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(SpinBox), new PropertyMetadata(100.0, OnRangeChanged));

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(SpinBox),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(SpinBox));

        public event RoutedPropertyChangedEventHandler<double> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            SpinBox box = (SpinBox)d;
            // Minimum and Maximum may arrive from XAML after Value, so an inverted range does
            // not clamp yet.
            if (box.Minimum > box.Maximum)
                return value;
            return Math.Max(box.Minimum, Math.Min(box.Maximum, (double)value));
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SpinBox box = (SpinBox)d;
            box.ShowValue();
            box.RaiseEvent(new RoutedPropertyChangedEventArgs<double>((double)e.OldValue, (double)e.NewValue, ValueChangedEvent));
        }

        private void ShowValue()
        {
            _text.Text = Value.ToString(CultureInfo.CurrentCulture);
        }

        private void TakeText()
        {
            double value;
            if (double.TryParse(_text.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                Value = value;
            ShowValue();
        }
    }
}
