/*
 * A WPF user control for a Delivery that sets label visibility and font weight from dependency
 * property change callbacks. Setting CurrentDelivery picks which of two label pairs is visible,
 * and setting PrintView toggles ItemLabel between bold and normal weight. CanEdit and LimitedEdit
 * only store values and run no code of their own when changed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaction logic for DeliveryFormControl.xaml
    /// </summary>
    public partial class DeliveryFormControl : UserControl
    {
        public DeliveryFormControl()
        {
            // Loads the XAML that creates the named labels the static change callbacks below write
            // to.
            InitializeComponent();
        }

        public Delivery CurrentDelivery
        {
            get { return (Delivery)GetValue(CurrentDeliveryProperty); }
            set { SetValue(CurrentDeliveryProperty, value); }
        }

        /// <summary>
        /// The default value of null does not invoke CurrentChanged, so the labels keep their
        /// XAML-declared visibility until a value is set.
        /// </summary>
        public static readonly DependencyProperty CurrentDeliveryProperty =
            DependencyProperty.Register(nameof(CurrentDelivery), typeof(Delivery), typeof(DeliveryFormControl),
            new PropertyMetadata(null, CurrentChanged));

        /// <summary>
        /// Each call sets all four labels. For example, dtDelivery shows DNoteTypeLabel and
        /// DNoteTypeLabel2 and collapses the picking pair, while dtPicking does the reverse. Any
        /// other type collapses all four, and null falls back to showing the delivery-note pair.
        /// </summary>
        private static void CurrentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
			if (((DeliveryFormControl)d).CurrentDelivery != null)
			{
				((DeliveryFormControl)d).DNoteTypeLabel.Visibility = ((DeliveryFormControl)d).CurrentDelivery.DeliveryType == DeliveryType.dtDelivery ? Visibility.Visible : Visibility.Collapsed;
				((DeliveryFormControl)d).PickingTypeLabel.Visibility = ((DeliveryFormControl)d).CurrentDelivery.DeliveryType == DeliveryType.dtPicking ? Visibility.Visible : Visibility.Collapsed;

				((DeliveryFormControl)d).DNoteTypeLabel2.Visibility = ((DeliveryFormControl)d).CurrentDelivery.DeliveryType == DeliveryType.dtDelivery ? Visibility.Visible : Visibility.Collapsed;
				((DeliveryFormControl)d).PickingTypeLabel2.Visibility = ((DeliveryFormControl)d).CurrentDelivery.DeliveryType == DeliveryType.dtPicking ? Visibility.Visible : Visibility.Collapsed;
			}
			else
			{
				((DeliveryFormControl)d).DNoteTypeLabel.Visibility = Visibility.Visible;
				((DeliveryFormControl)d).PickingTypeLabel.Visibility = Visibility.Collapsed;

				((DeliveryFormControl)d).DNoteTypeLabel2.Visibility = Visibility.Visible;
				((DeliveryFormControl)d).PickingTypeLabel2.Visibility = Visibility.Collapsed;
			}
        }

        public bool CanEdit
        {
            get { return (bool)GetValue(CanEditProperty); }
            set { SetValue(CanEditProperty, value); }
        }

        /// <summary>
        /// Defaults to true and has no change callback, so a new value only affects whatever binds
        /// to it.
        /// </summary>
        public static readonly DependencyProperty CanEditProperty =
            DependencyProperty.Register(nameof(CanEdit), typeof(bool), typeof(DeliveryFormControl),
            new PropertyMetadata(true));

        public bool LimitedEdit
        {
            get { return (bool)GetValue(LimitedEditProperty); }
            set { SetValue(LimitedEditProperty, value); }
        }

        /// <summary>
        /// Defaults to false and, like CanEdit, runs no code when it changes.
        /// </summary>
        public static readonly DependencyProperty LimitedEditProperty =
            DependencyProperty.Register(nameof(LimitedEdit), typeof(bool), typeof(DeliveryFormControl),
            new PropertyMetadata(false));

        public bool PrintView
        {
            get { return (bool)GetValue(PrintViewProperty); }
            set { SetValue(PrintViewProperty, value); }
        }

        public static readonly DependencyProperty PrintViewProperty =
            DependencyProperty.Register(nameof(PrintView), typeof(bool), typeof(DeliveryFormControl),
            new PropertyMetadata(false, PrintViewChanged));

        /// <summary>
        /// A true value makes ItemLabel bold and false makes it normal. Because the default of
        /// false does not trigger this callback, ItemLabel keeps its XAML weight until PrintView is
        /// set.
        /// </summary>
        private static void PrintViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (((DeliveryFormControl)d).PrintView)
            {
                ((DeliveryFormControl)d).ItemLabel.FontWeight = System.Windows.FontWeights.Bold;
            }
            else
            {
                ((DeliveryFormControl)d).ItemLabel.FontWeight = System.Windows.FontWeights.Normal;
            }
        }
    }
}
