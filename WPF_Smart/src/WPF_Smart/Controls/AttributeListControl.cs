/*
 * Builds an editor for the values of a list attribute entirely in code: a ListBox shows the
 * container's Attributes next to a "+" and a "-" button. Setting Attribute rebinds the list, and
 * IsReadOnly switches the buttons on or off through its change callback. "+" reads one value from
 * AddAttributeValueWindow and hands it to the container's AddAttribute. "-" removes the selected
 * value straight from Attributes. Both buttons do nothing while no Attribute is set.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using Attribute = ElneRel.SmartDispo.BusinessObjects.Attribute;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Shows the values of a list attribute (an AttributeContainer of a list type); while not
    /// read-only a value is added with AddAttributeValueWindow or the selected one removed.
    /// </summary>
    public class AttributeListControl : UserControl
    {
        /// <summary>
        /// The callback runs only on a change, and the default is false, so the buttons start
        /// enabled and are first disabled when IsReadOnly becomes true.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(AttributeListControl),
                new PropertyMetadata(false, (o, e) => ((AttributeListControl)o).buttons.IsEnabled = !(bool)e.NewValue));

        /// <summary>
        /// Created in field initializers, so the IsReadOnly callback always finds the button panel
        /// already in place.
        /// </summary>
        private readonly ListBox list = new ListBox { DisplayMemberPath = "ValueAsString", MinHeight = 40 };
        private readonly StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal };
        private AttributeContainer attribute;

        public AttributeListControl()
        {
            var add = new Button { Content = "+", Width = 22, Margin = new Thickness(2) };
            var remove = new Button { Content = "-", Width = 22, Margin = new Thickness(2) };
            add.Click += Add_Click;
            remove.Click += (s, e) =>
            {
                // Does nothing when no container is set or nothing is selected.
                if (attribute != null && list.SelectedItem is Attribute selected)
                    attribute.Attributes.Remove(selected);
            };
            buttons.Children.Add(add);
            buttons.Children.Add(remove);
            // The buttons are added first because a DockPanel's last child fills the remaining
            // space: the buttons dock right and the list takes the rest.
            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Right);
            panel.Children.Add(buttons);
            panel.Children.Add(list);
            Content = panel;
        }

        public AttributeContainer Attribute
        {
            get { return attribute; }
            set
            {
                attribute = value;
                // The container's own collection is bound, so adds and removes show up as far as
                // that collection reports them. A null container empties the list.
                list.ItemsSource = value?.Attributes;
            }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Asks for a value of the attribute's type and adds it; an empty or unreadable input
        /// adds nothing.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (attribute == null)
                return;
            var window = new AddAttributeValueWindow { Owner = Window.GetWindow(this), Attribute = new Attribute() };
            window.AttributeType = attribute.AttributeType;
            if (window.ShowDialog() != true)
                return;
            var value = new Attribute();
            double d;
            int i;
            // The first visible editor with usable input wins, checked in this order. A visible
            // checkbox always yields a value, false when unchecked. The double field is parsed
            // with the current culture, so "1,5" reads as 1.5 where the comma is the decimal sign.
            // If the int field holds "12a", TryParse fails, and if the entity box is not visible
            // either, the else branch returns and nothing is added.
            if (window.dpDate.Visibility == Visibility.Visible && window.dpDate.SelectedDate.HasValue)
                value.DateTimeAttributeLocal = window.dpDate.SelectedDate;
            else if (window.dtDateTime.Visibility == Visibility.Visible && window.dtDateTime.SelectedDateTime.HasValue)
                value.DateTimeAttributeLocal = window.dtDateTime.SelectedDateTime;
            else if (window.tbDouble.Visibility == Visibility.Visible && double.TryParse(window.tbDouble.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out d))
                value.DoubleAttribute = d;
            else if (window.tbText.Visibility == Visibility.Visible && !string.IsNullOrEmpty(window.tbText.Text))
                value.TextAttribute = window.tbText.Text;
            else if (window.cbBool.Visibility == Visibility.Visible)
                value.BooleanAttribute = window.cbBool.IsChecked == true;
            else if (window.tbInt.Visibility == Visibility.Visible && int.TryParse(window.tbInt.Text, out i))
                value.IntAttribute = i;
            else if (window.cbEntity.Visibility == Visibility.Visible && window.cbEntity.SelectedItem != null)
                value.EntityAttribute = window.cbEntity.SelectedItem;
            else
                return;
            // Reached only when one branch has set a value.
            attribute.AddAttribute(value);
        }
    }
}
