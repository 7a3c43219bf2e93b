/*
 * A combo-like control that shows the selected AssetType and opens a popup with TypeList to choose
 * another. The control is its own DataContext, so its XAML binds to its own properties. Picking an
 * item in the list sets SelectedType and closes the popup, and Enter or Escape close it too. Each
 * assignment through the SelectedType setter raises the bubbling TypeChanged event, even when the
 * value is unchanged. Bindings and direct SetValue calls bypass this setter and raise nothing.
 */
using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Input;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaction logic for TypeComboControl.xaml
    /// </summary>
    public partial class TypeComboControl : UserControl
    {
        public TypeComboControl()
        {
            // Set before InitializeComponent so bindings in the XAML find this control from the
            // start.
            this.DataContext = this;
            InitializeComponent();
            // Goes through the setter, so TypeChanged is already raised once during construction.
            SelectedType = null;
        }

        public static readonly DependencyProperty SelectedTypeProperty = 
            DependencyProperty.Register("SelectedType", 
                typeof(AssetType), 
                typeof(TypeComboControl), 
                new PropertyMetadata(null));

        public AssetType SelectedType
        {
            get { return (AssetType)GetValue(SelectedTypeProperty); }
            set
            { 
                SetValue(SelectedTypeProperty, value);
                RaiseTypeChangedEvent();
            }
        }

        public static readonly RoutedEvent TypeChangedEvent = EventManager.RegisterRoutedEvent(
            "TypeChanged",RoutingStrategy.Bubble, typeof(RoutedEventHandler),
            typeof(TypeComboControl));

        public event RoutedEventHandler TypeChanged
        {
            add { AddHandler(TypeChangedEvent, value); }
            remove { RemoveHandler(TypeChangedEvent, value); }
        }

        private void RaiseTypeChangedEvent()
        {
            RoutedEventArgs iNewEventArgs = new RoutedEventArgs(TypeComboControl.TypeChangedEvent);
            RaiseEvent(iNewEventArgs);
        }

        private void MainLayout_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                TypePopup.IsOpen = true;

                if (!TypePopup.IsOpen)
                {
                    TypePopup.IsOpen = true;
                }

                // Marking the event handled stops the MouseUp from bubbling on to parent elements.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Syncs the list with the current value before focusing its filter, so typing filters
        /// straight away. The focus moves from the popup to the list and then to the filter.
        /// </summary>
        private void TypePopup_Opened(object sender, EventArgs e)
        {
            TypeList.SelectedType = SelectedType;
            TypePopup.Focus();
            TypeList.Focus();
            TypeList.FocusFilter();
        }

        private void TypePopup_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Escape)
            {
                TypePopup.IsOpen = false;
            }
        }

        private void TypeList_SelectedTypeChanged(object sender, EventArgs e)
        {
            SelectedType = TypeList.SelectedType;
            TypePopup.IsOpen = false;
        }

        /// <summary>
        /// GotFocus is a routed bubbling event, so focus landing on any child also scrolls the list
        /// to the selected type.
        /// </summary>
        private void typeComboControl_GotFocus(object sender, RoutedEventArgs e)
        {
            TypeList.ShowSelected();
        }

        private void TypeComboControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
