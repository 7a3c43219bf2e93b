/*
 * User control for an Address, with dependency properties for the address itself, ShowPerson and
 * IsReadOnly. The code-behind only registers these properties and never reads them itself.
 */
using System.Windows;
using System.Windows.Interop;
using UserControl = System.Windows.Controls.UserControl;
using Microsoft.Win32;

namespace WPF_Smart.Controls
{
	/// <summary>
	/// Interaction logic for AddressControl.xaml
	/// </summary>
	public partial class AddressControl : UserControl
	{
		public AddressControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Defaults to null. The setter only calls SetValue because WPF bindings and styles write
		/// the dependency property directly and bypass this wrapper, so extra logic placed here
		/// would not run for them.
		/// </summary>
		public static readonly DependencyProperty CurrentAddressProperty =
			DependencyProperty.Register("CurrentAddress", typeof(ElneRel.SmartDispo.BusinessObjects.Address), typeof(AddressControl), new PropertyMetadata(null));
		public ElneRel.SmartDispo.BusinessObjects.Address CurrentAddress
		{
			get { return (ElneRel.SmartDispo.BusinessObjects.Address)GetValue(CurrentAddressProperty); }
			set
			{
				SetValue(CurrentAddressProperty, value);
			}
		}

		/// <summary>
		/// Defaults to true, while IsReadOnly below defaults to false.
		/// </summary>
		public static readonly DependencyProperty ShowPersonProperty =
			DependencyProperty.Register("ShowPerson", typeof(bool), typeof(AddressControl), new PropertyMetadata(true));
		public bool ShowPerson
		{
			get { return (bool)GetValue(ShowPersonProperty); }
			set { SetValue(ShowPersonProperty, value); }
		}

		public static readonly DependencyProperty IsReadOnlyProperty =
			DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(AddressControl), new PropertyMetadata(false));
		public bool IsReadOnly
		{
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value); }
		}

	}
}
