using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// The form of an order: its basics (name, orderer, location, period, comment) and its items.
    /// BasicsChanged tells the page that a basic value changed, SelectionChanged that other items
    /// are selected.
    /// </summary>
    public partial class OrderFormControl : UserControl
    {
        public OrderFormControl()
        {
            InitializeComponent();
        }

        public Order CurrentOrder
        {
            get { return (Order)GetValue(CurrentOrderProperty); }
            set { SetValue(CurrentOrderProperty, value); }
        }

        public static readonly DependencyProperty CurrentOrderProperty =
            DependencyProperty.Register("CurrentOrder", typeof(Order), typeof(OrderFormControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, CurrentOrderChanged));

        private static void CurrentOrderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var form = (OrderFormControl)d;
            if (e.OldValue != null)
                ((Order)e.OldValue).PropertyChanged -= form.Order_PropertyChanged;
            if (e.NewValue != null)
                ((Order)e.NewValue).PropertyChanged += form.Order_PropertyChanged;
            form.RaiseEvent(new RoutedEventArgs(BasicsChangedEvent));
        }

        private void Order_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(BasicsChangedEvent));
        }

        public static readonly RoutedEvent BasicsChangedEvent =
            EventManager.RegisterRoutedEvent("BasicsChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(OrderFormControl));

        public event RoutedEventHandler BasicsChanged
        {
            add { AddHandler(BasicsChangedEvent, value); }
            remove { RemoveHandler(BasicsChangedEvent, value); }
        }

        public static readonly RoutedEvent SelectionChangedEvent =
            EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(OrderFormControl));

        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>
        /// The selected items in the order of the list.
        /// </summary>
        public List<OrderItem> SelectedItems
        {
            get { return ItemGrid.Items.OfType<OrderItem>().Where(i => ItemGrid.SelectedItems.Contains(i)).ToList(); }
        }

        private void ItemGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The grid's own event would bubble on as well; the form's event replaces it.
            e.Handled = true;
            RaiseEvent(new RoutedEventArgs(SelectionChangedEvent));
        }

        public int getSelectedIndex()
        {
            return ItemGrid.SelectedIndex;
        }

        /// <summary>
        /// Selects the item with the index alone; an index past the end selects nothing.
        /// </summary>
        public void setSelectedIndex(int index)
        {
            ItemGrid.SelectedIndex = index < ItemGrid.Items.Count ? index : -1;
            if (ItemGrid.SelectedItem != null)
                ItemGrid.ScrollIntoView(ItemGrid.SelectedItem);
        }

        /// <summary>
        /// Puts the item's comment cell into editing.
        /// </summary>
        public void focusComment(int index)
        {
            if (index < 0 || index >= ItemGrid.Items.Count)
                return;
            ItemGrid.Focus();
            ItemGrid.CurrentCell = new DataGridCellInfo(ItemGrid.Items[index], CommentColumn);
            ItemGrid.BeginEdit();
        }

        /// <summary>
        /// Shows the items anew after the page changed the list of the order.
        /// </summary>
        public void Refresh()
        {
            ItemGrid.Items.Refresh();
        }

        /// <summary>
        /// Sets the start of the order; the items that started with the order start with it again.
        /// </summary>
        public void AutoSetStart(DateTime start)
        {
            if (CurrentOrder == null)
                return;
            DateTime? old = CurrentOrder.StartDate;
            foreach (OrderItem item in CurrentOrder.OrderItems.Where(i => i.StartDate == old))
                item.StartDate = start;
            CurrentOrder.StartDate = start;
        }

        /// <summary>
        /// Sets the end of the order; the items that ended with the order end with it again.
        /// </summary>
        public void AutoSetEnd(DateTime end)
        {
            if (CurrentOrder == null)
                return;
            DateTime? old = CurrentOrder.EndDate;
            foreach (OrderItem item in CurrentOrder.OrderItems.Where(i => i.EndDate == old))
                item.EndDate = end;
            CurrentOrder.EndDate = end;
        }
    }
}
