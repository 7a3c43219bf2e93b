/*
 * Dialog for entering a new asset type: its name, manufacturer, maintenance interval and attribute
 * group are dependency properties on the window, which is its own DataContext. Save is enabled
 * only when the name is non-empty and no asset type in Model.Instance.AssetTypes has the same name
 * and manufacturer, ignoring case. Save and cancel only set DialogResult, leaving the entered
 * values in the properties for whoever opened the dialog.
 */
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;


namespace WPF_Smart
{

    public partial class NewAssetTypeWindow : System.Windows.Window
    {
        public NewAssetTypeWindow()
        {
            // With the window as DataContext, the markup binds straight to the properties declared
            // below.
            this.DataContext = this;
            InitializeComponent();

            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
        }

        #region Properties

        public static readonly DependencyProperty AssetTypeNameProperty = DependencyProperty.Register("AssetTypeName",
            typeof(string), typeof(NewAssetTypeWindow), new UIPropertyMetadata(""));
        public string AssetTypeName
        {
            get
            {
                return (string)GetValue(AssetTypeNameProperty);
            }
            set
            {
                SetValue(AssetTypeNameProperty, value);
            }
        }

        public static readonly DependencyProperty AssetTypeManufacturerProperty = DependencyProperty.Register("AssetTypeManufacturer",
            typeof(string), typeof(NewAssetTypeWindow), new UIPropertyMetadata(""));
        public string AssetTypeManufacturer
        {
            get
            {
                return (string)GetValue(AssetTypeManufacturerProperty);
            }
            set
            {
                SetValue(AssetTypeManufacturerProperty, value);
            }
        }

        public static readonly DependencyProperty AssetTypeMaintenanceIntervallProperty = DependencyProperty.Register("AssetTypeMaintenanceIntervall",
            typeof(int), typeof(NewAssetTypeWindow), new UIPropertyMetadata(0));
        public int AssetTypeMaintenanceIntervall
        {
            get
            {
                return (int)GetValue(AssetTypeMaintenanceIntervallProperty);
            }
            set
            {
                SetValue(AssetTypeMaintenanceIntervallProperty, value);
            }
        }

        /// <summary>
        /// The attribute group defaults to null; ButtonClearAttributeType_Click sets it back to
        /// null.
        /// </summary>
        public static readonly DependencyProperty AssetTypeAttributeGroupProperty = DependencyProperty.Register("AssetTypeAttributeGroup",
            typeof(AttributeGroup), typeof(NewAssetTypeWindow), new PropertyMetadata((PropertyChangedCallback)null));
        public AttributeGroup AssetTypeAttributeGroup
        {
            get
            {
                return (AttributeGroup)GetValue(AssetTypeAttributeGroupProperty);
            }
            set
            {
                SetValue(AssetTypeAttributeGroupProperty, value);
            }
        }

        #endregion

        private void NewAssetTypeSaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return that value.
            DialogResult = true;
        }

        private void NewAssetTypeCancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Re-run on every change to either text box. The name must be non-empty, but the
        /// manufacturer may be empty and is compared as typed. For example, if "Pump" by "X"
        /// exists, typing "pump" with "x" disables Save, while "pump" with "Y" enables it.
        /// </summary>
        private void checkText()
        {
            bool isOK = false;
            string s = tbName.Text;
            if (s != null && s.Length > 0)
            {
                isOK = true;
                foreach (AssetType a in Model.Instance.AssetTypes)
                {
                    if (string.Compare(a.Name, s, true) == 0 && string.Compare(a.Manufacturer, tbManu.Text, true) == 0)
                    {
                        isOK = false;
                        break;
                    }
                }
            }

            NewAssetTypeSaveButton.IsEnabled = isOK;
        }

        private void tbName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            checkText();
        }

        private void tbManu_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            checkText();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Both logical and keyboard focus go to the name box, so typing starts there as soon
            // as the window opens.
            tbName.Focus();
            Keyboard.Focus(tbName);
        }

        private void ButtonClearAttributeType_Click(object sender, RoutedEventArgs e)
        {
            AssetTypeAttributeGroup = null;
        }
    }
}
