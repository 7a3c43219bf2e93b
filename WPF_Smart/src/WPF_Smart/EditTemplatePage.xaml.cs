/*
 * Order templates are listed, edited in a form and stored or deleted through the model's client.
 * The list selection drives the form: each selection change loads the form from the selected
 * template. New, CreateFromOrder and Save work by setting or clearing that selection around their
 * own assignment of the form's order. On Save, a template whose OrderID is 0 is created and any
 * other is updated.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart
{
    /// <summary>
    /// The order templates new orders start from: a copy of the selected one is edited in the
    /// template form and stored on Save.
    /// </summary>
    public partial class EditTemplatePage : UserControl
    {
        public EditTemplatePage()
        {
            InitializeComponent();
            // Set after InitializeComponent, because TemplateForm exists only once the XAML has
            // been loaded.
            TemplateForm.SelectedItems = new List<OrderItem>();
        }

        /// <summary>
        /// The order templates, kept current by the data cache.
        /// </summary>
        public EntityCollection<Order> Templates
        {
            get { return Model.Instance.OrderTemplates; }
        }

        private void TemplateList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Order selected = TemplateList.SelectedItem as Order;
            // A null selection empties the form, so every path that clears the selection also
            // clears the form.
            TemplateForm.CurrentOrder = selected == null ? null : new Order(selected);
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            // The selection is cleared first because clearing it runs the selection handler, which
            // empties the form; done afterwards, it would wipe the new template.
            TemplateList.SelectedItem = null;
            TemplateForm.CurrentOrder = new Order() { IsTemplate = true, Name = "" };
        }

        /// <summary>
        /// Starts a new template as a fresh copy of the order: new items, not completed, not
        /// immutable, no asset assigned, so the order keeps its items. It is stored on Save.
        /// </summary>
        public void CreateFromOrder(Order order)
        {
            if (order == null)
                return;
            TemplateList.SelectedItem = null;
            // OrderID 0 sends this template down the CreateOrder path on Save.
            Order template = new Order(order) { OrderID = 0, IsTemplate = true, Name = "", CompletedAt = null, Immutable = false };
            foreach (OrderItem oi in template.OrderItems)
            {
                oi.OrderItemID = 0;
                oi.OrderID = 0;
                oi.AssetID = null;
                oi.CompletedAt = null;
                oi.CompletedBy = null;
                oi.Immutable = false;
            }
            TemplateForm.CurrentOrder = template;
        }

        private void AddItem_Click(object sender, RoutedEventArgs e)
        {
            if (TemplateForm.CurrentOrder == null)
                return;
            TemplateForm.CurrentOrder.OrderItems.Add(new OrderItem());
            TemplateForm.Refresh();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            Order order = TemplateForm.CurrentOrder;
            // A template with a blank name is silently not stored.
            if (order == null || string.IsNullOrWhiteSpace(order.Name))
                return;
            // A template from New or CreateFromOrder has ID 0 and is created; one picked from the
            // list keeps its ID and is updated.
            Order stored = order.OrderID == 0 ? Model.Instance.Client.CreateOrder(order) : Model.Instance.Client.UpdateOrder(order);
            if (stored == null)
            {
                MessageBox.Show(Model.Instance.Client.LastError_Message, Model.GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Selecting the stored entry runs the selection handler, so the form reloads from it.
            TemplateList.SelectedItem = Templates.Get(stored.OrderID);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the form from the current selection, or empties it when none is selected,
            // which discards an unsaved new template.
            TemplateList_SelectionChanged(null, null);
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            Order selected = TemplateList.SelectedItem as Order;
            if (selected == null)
                return;
            // Because of the short-circuit, DeleteOrder runs only after a Yes, and the error shows
            // only when it returns false.
            if (MessageBox.Show(Model.GetSR("WirklichLoeschen"), Model.GetSR("Rueckfrage"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes
                && !Model.Instance.Client.DeleteOrder(selected))
            {
                MessageBox.Show(Model.Instance.Client.LastError_Message, Model.GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
