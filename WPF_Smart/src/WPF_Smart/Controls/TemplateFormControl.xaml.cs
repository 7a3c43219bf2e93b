/*
 * A WPF user control for editing one Order. It has a name box whose text is written into the
 * order, and an order-item grid whose selection is mirrored into a list the caller supplies.
 * Dependency properties carry the order, an edit flag, that selection list and a layout switch;
 * the layout switch moves the item dock between two grids. Selection changes and name edits each
 * raise a bubbling routed event so parent elements can react. The context menu deletes or
 * duplicates entries directly in CurrentOrder.OrderItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ElneRel.SmartDispo.BusinessObjects;
using System.Resources;


namespace WPF_Smart.Controls
{
    public partial class TemplateFormControl : UserControl
    {
        public static readonly DependencyProperty CurrentOrderProperty = DependencyProperty.Register("CurrentOrder", typeof(Order), typeof(TemplateFormControl),
        new PropertyMetadata(null));

        public static readonly DependencyProperty CanEditAnythingProperty = DependencyProperty.Register("CanEditAnything", typeof(bool), typeof(TemplateFormControl),
        new PropertyMetadata(true));

        /// <summary>
        /// Defaults to null and the control never creates the list, so the caller must supply one;
        /// while it is null, grid selection is not mirrored and no SelectionChanged event is
        /// raised.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register("SelectedItems", typeof(List<OrderItem>), typeof(TemplateFormControl),
        new PropertyMetadata(null));

        /// <summary>
        /// Defaults to false, and AlignmentChanged runs only when the value changes, so the
        /// starting layout is whatever the XAML defines.
        /// </summary>
        public static readonly DependencyProperty AlignVerticallyProperty = DependencyProperty.Register("AlignVertically", typeof(bool), typeof(TemplateFormControl),
        new PropertyMetadata(false, new PropertyChangedCallback(AlignmentChanged)));

        public TemplateFormControl()
        {
            InitializeComponent();
            // Starts in the same pink that NameBox_TextChanged uses for an empty name, so a blank
            // form is marked before any typing.
            NameBox.Background = new SolidColorBrush(Colors.LightPink);
        }

        public Order CurrentOrder // which Order
        {
            get { return (Order)GetValue(CurrentOrderProperty); }
            set { SetValue(CurrentOrderProperty, value); }
        }

        public bool CanEditAnything // refers to posten
        {
            get { return (bool)GetValue(CanEditAnythingProperty); }
            set { SetValue(CanEditAnythingProperty, value); }
        }

        public List<OrderItem> SelectedItems // selected posten from posten grid
        {
            get { return (List<OrderItem>)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        public bool AlignVertically
        {
            get { return (bool)GetValue(AlignVerticallyProperty); }
            set { SetValue(AlignVerticallyProperty, value); }
        }

        private static void AlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // True moves PostenDock from MainGrid into AttributeGrid at row 10 spanning both
            // columns, shrinks MainGrid column 2 to Auto and hides the splitter. False moves the
            // dock back to row 0, column 2 of MainGrid with star width. The dock is removed from
            // one grid before being added to the other, because a WPF element can have only one
            // parent.
            if ((d as TemplateFormControl).AlignVertically)
            {
                (d as TemplateFormControl).MainGrid.Children.Remove((d as TemplateFormControl).PostenDock);
                (d as TemplateFormControl).AttributeGrid.Children.Add((d as TemplateFormControl).PostenDock);
                Grid.SetRow((d as TemplateFormControl).PostenDock, 10);
                Grid.SetColumn((d as TemplateFormControl).PostenDock, 0);
                Grid.SetColumnSpan((d as TemplateFormControl).PostenDock, 2);

                (d as TemplateFormControl).MainGrid.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Auto);
                (d as TemplateFormControl).Splitter1.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                (d as TemplateFormControl).AttributeGrid.Children.Remove((d as TemplateFormControl).PostenDock);
                (d as TemplateFormControl).MainGrid.Children.Add((d as TemplateFormControl).PostenDock);
                Grid.SetRow((d as TemplateFormControl).PostenDock, 0);
                Grid.SetColumn((d as TemplateFormControl).PostenDock, 2);

                (d as TemplateFormControl).MainGrid.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
                (d as TemplateFormControl).Splitter1.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void LocationBox_LocationChanged(object sender, RoutedEventArgs e)
        {
        }

        private void OrderItemGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool Changed = false;
            // Added items are appended to SelectedItems and removed items are taken out, keeping
            // the list in step with the grid; entries that are not OrderItem are skipped. Example:
            // clicking row B while A is selected gives AddedItems={B} and RemovedItems={A}, so the
            // list goes from [A] to [B] and one event is raised.
            if (e.AddedItems != null && e.AddedItems.Count > 0 && SelectedItems != null)
            {
                foreach (var item in e.AddedItems)
                {
                    if (item is OrderItem)
                    {
                        SelectedItems.Add(item as OrderItem);
                        Changed = true;
                    }
                }
            }

            if (e.RemovedItems != null && e.RemovedItems.Count > 0 && SelectedItems != null)
            {
                foreach (var item in e.RemovedItems)
                {
                    if (item is OrderItem)
                    {
                        SelectedItems.Remove(item as OrderItem);
                        Changed = true;
                    }
                }
            }

            // Raised at most once per grid notification, however many items were added or removed.
            if (Changed)
            {
                RaiseSelectionChangedEvent(); // to let others refresh themselves
            }
        }

        public int getSelectedIndex()
        {
            return OrderItemGrid.SelectedIndex;
        }

        public void setSelectedIndex(int index)
        {
            // Out-of-range indexes are ignored, so passing -1 does not clear the current
            // selection.
            if (index < 0) return;
            if (index >= OrderItemGrid.Items.Count) return;
            OrderItemGrid.SelectedIndex = index;
        }

        private void MI_DEL_Click(object sender, RoutedEventArgs e)
        {
            int i = OrderItemGrid.SelectedIndex;
            if (i >= 0)
            {
                // Deletes by grid row index, so this relies on the grid rows being in the same
                // order as CurrentOrder.OrderItems.
                CurrentOrder.OrderItems.RemoveAt(i);
            }
        }

        private void MI_DUP_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedItems.Count == 1)
            {
                // Copies the single selected item and clears AssetID on the copy. Inserting at the
                // selected index puts the copy above the original, pushing the original down one
                // row; Refresh then redraws the grid from the order's list.
                OrderItem pos = new OrderItem(SelectedItems[0])
                { AssetID = null, };

                CurrentOrder.OrderItems.Insert(getSelectedIndex(), pos);
                Refresh();
            }
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            int i = OrderItemGrid.SelectedIndex;

            // Delete and duplicate both need a selected row and CanEditAnything to be true.
            MI_DEL.IsEnabled = i >= 0 && CanEditAnything;
            MI_DUP.IsEnabled = i >= 0 && CanEditAnything;
        }

        public void Refresh()
        {
            OrderItemGrid.Items.Refresh();
        }

        #region event  SelectionChanged
        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>
        /// Bubble routing lets handlers on ancestor elements receive the event raised by this
        /// control.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent =
                EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TemplateFormControl));

        void RaiseSelectionChangedEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(TemplateFormControl.SelectionChangedEvent);
            this.RaiseEvent(args);
        }
        #endregion

        #region event NameChanged
        public event RoutedEventHandler NameChanged
        {
            add { AddHandler(NameChangedEvent, value); }
            remove { RemoveHandler(NameChangedEvent, value); }
        }

        public static readonly RoutedEvent NameChangedEvent =
                EventManager.RegisterRoutedEvent("NameChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TemplateFormControl));

        void RaiseNameChangedEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(TemplateFormControl.NameChangedEvent);
            this.RaiseEvent(args);
        }
        #endregion

        private void NameBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // evaluate name and check for null or empty
            if (CurrentOrder != null)
            {
                // The order's Name follows the text box on every keystroke.
                CurrentOrder.Name = NameBox.Text;
            }
            // Raised even when no order is set and even for an empty name.
            RaiseNameChangedEvent();
            //not valid
            NameBox.Background = new SolidColorBrush(Colors.LightPink);
            // The background is first reset to pink and turns white only for non-empty text, so ""
            // stays pink while "A" becomes white.
            if (NameBox.Text == null) return;
            if (NameBox.Text.Length < 1) return;
            //valid
            NameBox.Background = new SolidColorBrush(Colors.White);
        }
    }
}
