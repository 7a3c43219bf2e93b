/*
 * Page for composing a new order: an order dated from tomorrow for a week is prepared, the user
 * adds lines by picking a category, an asset type, an asset or a blank line, or fills it from a
 * template, then sends it or hands it over as a template. InitOrder builds a fresh NewOrder when
 * the page first loads and again after each send or discard. The handlers change
 * OrderForm.CurrentOrder and then call check to set the buttons. Adding an item whose ID and type
 * already appear in the order asks for confirmation first.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Effects;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;

using WPF_Smart.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System.Windows.Xps.Packaging;


namespace WPF_Smart
{
    public partial class NewOrderPage : UserControl
    {

        public static readonly DependencyProperty CanSaveProperty = DependencyProperty.Register("CanSave", typeof(bool), typeof(NewOrderPage), new PropertyMetadata(false));

        public bool CanSave
        {
            get
            {
                return (bool)GetValue(CanSaveProperty);
            }
            set
            {
                SetValue(CanSaveProperty, value);
            }
        }

        #region Member

        public static readonly DependencyProperty NewOrderProperty = DependencyProperty.Register("NewOrder", typeof(Order), typeof(NewOrderPage), new PropertyMetadata(null));

        public Order NewOrder
        {
            get
            {
                return (Order)GetValue(NewOrderProperty);
            }
            set
            {
                SetValue(NewOrderProperty, value);
            }
        }
        #endregion

        public NewOrderPage()
        {
            // The data context is the shared model, not the page, so XAML bindings resolve against
            // Model.Instance.
            this.DataContext = Model.Instance;

            InitializeComponent();

            // The first order is built on Loaded and only if NewOrder is still null, so an order
            // assigned before loading is kept.
            Loaded += NewOrderPage_Loaded;

        }

        private void NewOrderPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (NewOrder == null) { InitOrder(); }
        }

        private void InitOrder()
        {
            NewOrder = new Order() { Orderer = DataModel.Instance.CurrentUser, CreatedAtLocal = System.DateTime.Now };

            // With today as day N, the start is day N+1 at local midnight, converted to UTC;
            // adding 6.999999 days (6 days 23:59:59.9136) puts the end about 0.09 s before day N+8
            // at local midnight.
            DateTime d = DateTime.Now.AddDays(1);


            OrderForm.AutoSetStart(d.Date.ToUniversalTime());
            OrderForm.AutoSetEnd(d.Date.AddDays(6.999999).ToUniversalTime());



            NewOrder.Name = "";
            NewOrder.Immutable = false;

            check();
        }

        #region Handlers

        /// <summary>
        /// True when any non-null item has this ItemID and an ItemType equal to typ; items without
        /// an ItemID are skipped.
        /// </summary>
        private bool alreadyHere(long id, int typ)
        {
            foreach (OrderItem oi in OrderForm.CurrentOrder.OrderItems)
            {
                if (oi != null)
                {
                    if (oi.ItemID != null)
                    {
                        if (oi.ItemID.Value == id)
                        {
                            if (oi.ItemType.Value == typ)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }


        private void CatSelect_CatSelected(object sender, CatSelectionMadeEventArgs e)
        {
            if (e.cat == null) { return; }

            if (alreadyHere(e.cat.CategoryID, 3) == true)
            {
                // A duplicate raises a Yes/No/Cancel prompt; only Yes adds a second line, while No
                // and Cancel both leave the order unchanged.
                if (MessageBox.Show((String)FindResource("DoppelteKategorie"), (String)FindResource("FrageStr"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            // New lines get amount 1 and the order's current start and end; .Value needs both
            // dates to be set.
            OrderItem i = new OrderItem()
            {
                ItemID = e.cat.CategoryID,
                ItemType = (int)EntityTypes.etCategory,
                Amount = 1,
                StartDate = NewOrder.StartDate.Value,
                EndDate = NewOrder.EndDate.Value
            };
            OrderForm.CurrentOrder.OrderItems.Add(i);
            check();
        }


        private void TypeSelect_SelectedTypeChanged(object sender, EventArgs e)
        {
            if (TypeSelect.SelectedType == null) { return; }

            if (alreadyHere(TypeSelect.SelectedType.AssetTypeID, 2) == true)
            {
                if (MessageBox.Show((String)FindResource("DoppelterTyp"), (String)FindResource("FrageStr"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
            }
            OrderItem oi = new OrderItem()
            {
                ItemID = TypeSelect.SelectedType.AssetTypeID,
                ItemType = (int)EntityTypes.etAssetType,
                Amount = 1,
                StartDate = NewOrder.StartDate.Value,
                EndDate = NewOrder.EndDate.Value
            };

            OrderForm.CurrentOrder.OrderItems.Add(oi);
            check();
        }



        private void SendOrderButton_Click(object sender, RoutedEventArgs e)
        {
            // An Order built from NewOrder is passed to AddOrder by ref, then InitOrder replaces
            // NewOrder so the page is ready for the next order.
            Order newO = new Order(NewOrder);
            Model.Instance.AddOrder(ref newO);
            InitOrder();
        }

        private void DelOrderButton_Click(object sender, RoutedEventArgs e)
        {
            InitOrder();
        }

        private void SaveTemplateButton_Click(object sender, RoutedEventArgs e)
        {
            // The template sub-tab is focused before the template tab builds a template from the
            // current order.
            Model.Instance.MainWindow.EditTemplateSubTab.Focus();
            Model.Instance.MainWindow.EditTemplateTab.CreateFromOrder(OrderForm.CurrentOrder);
        }

        #endregion

        private void check()
        {
            // Both buttons are disabled first, so each early return leaves them off; for example,
            // one item and no location enables only Save as template.
            SendOrderButton.IsEnabled = false;
            SaveTemplateButton.IsEnabled = false;
            if (OrderForm == null) { return; }
            if (OrderForm.CurrentOrder == null) { return; }

            if (OrderForm.CurrentOrder.OrderItems == null) { return; }
            if (OrderForm.CurrentOrder.OrderItems.Count == 0) { return; }
            SaveTemplateButton.IsEnabled = true;

            if (OrderForm.CurrentOrder.Location == null) { return; }
            if (OrderForm.CurrentOrder.Orderer == null) { return; }

            bool t = true;
            if (OrderForm.CurrentOrder.StartDate == null) { t = false; }
            if (OrderForm.CurrentOrder.EndDate == null) { t = false; }
            // A lifted comparison with a null date is false, so missing dates are caught only by
            // the two checks above.
            if (OrderForm.CurrentOrder.StartDate > OrderForm.CurrentOrder.EndDate) { t = false; }
            SendOrderButton.IsEnabled = t;
        }

        private void OrderForm_BasicsChanged(object sender, RoutedEventArgs e)
        {
            check();
        }



        private void NewItemButton_Click(object sender, RoutedEventArgs e)
        {
            // A blank line with no ID or type; UpdateLayout runs so the new row exists before it
            // is selected and its comment field focused at index Count - 1.
            OrderItem i = new OrderItem()
            {
                ItemID = null,
                ItemType = null,
                Amount = 1,
                StartDate = NewOrder.StartDate.Value,
                EndDate = NewOrder.EndDate.Value
            };
            OrderForm.CurrentOrder.OrderItems.Add(i);
            check();
            OrderForm.UpdateLayout();
            OrderForm.setSelectedIndex(OrderForm.CurrentOrder.OrderItems.Count - 1);
            OrderForm.focusComment(OrderForm.CurrentOrder.OrderItems.Count - 1);
        }

 

        private void TemplateCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TemplateCombo.SelectedItem == null) { return; }

            // The orderer and period are saved before CurrentOrder is replaced, so the template
            // supplies the lines and other fields while these three values stay.
            long OrdererID = OrderForm.CurrentOrder.OrdererID;

            DateTime? s = OrderForm.CurrentOrder.StartDate;
            DateTime? ed = OrderForm.CurrentOrder.EndDate;

            // OrderID 0 and IsTemplate false make the copy a new ordinary order.
            OrderForm.CurrentOrder = new Order((Order)TemplateCombo.SelectedItem) { OrderID = 0, IsTemplate = false, Name = "", OrdererID = OrdererID, StartDate = s, EndDate = ed };

            foreach (OrderItem oi in OrderForm.CurrentOrder.OrderItems)
            {
                // Item and order IDs are zeroed and per-line dates cleared, so the lines are no
                // longer tied to the template's rows.
                oi.OrderItemID = 0;
                oi.OrderID = 0;
                oi.StartDate = null;
                oi.EndDate = null;
            }

            check();

            // Clearing the selection lets the same template be picked again; the change re-enters
            // this handler, which returns at the null check.
            TemplateCombo.SelectedItem = null;
        }


        private void AssetSelect_DoubleClicked(object selectedItem)
        {
            if (AssetSelect.SelectedItem == null) { return; }
            // Categories shown in the asset picker are ignored, and only an Asset selection is
            // added, with the same duplicate prompt as the other pickers.
            if  (AssetSelect.SelectedItem is Category)  { return; }

            if (alreadyHere(((Asset)AssetSelect.SelectedItem).AssetID, 1) == true)
            {
                if (MessageBox.Show((String)FindResource("DoppeltesBetriebsmittel"), (String)FindResource("FrageStr"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
            }
            OrderItem i = new OrderItem()
            {
                ItemID = ((Asset)AssetSelect.SelectedItem).AssetID,
                ItemType = (int)EntityTypes.etAsset,
                Amount = 1,
                StartDate = NewOrder.StartDate.Value,
                EndDate = NewOrder.EndDate.Value
            };
            OrderForm.CurrentOrder.OrderItems.Add(i);
            check();
        }


    }
}
