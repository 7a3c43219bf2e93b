using System.Windows;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;


namespace WPF_Smart
{

    public class NewAssetTypeWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal NewAssetTypeWindow newassettypewindow;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.ComboBox SymbolCombo;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.TextBox tbName;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.TextBox tbManu;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Button ButtonClearAttributeType;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.ComboBox cbAttributeGroup;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Button NewAssetTypeSaveButton;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Button NewAssetTypeCancelButton;

        private bool _contentLoaded;

        public NewAssetTypeWindow()
        {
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
            DialogResult = true;
        }

        private void NewAssetTypeCancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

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
            tbName.Focus();
            Keyboard.Focus(tbName);
        }

        private void ButtonClearAttributeType_Click(object sender, RoutedEventArgs e)
        {
            AssetTypeAttributeGroup = null;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Smart;component/newassettypewindow.xaml", System.UriKind.Relative);

#line 1 "..\..\newassettypewindow.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);

#line default
#line hidden
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.newassettypewindow = ((NewAssetTypeWindow)(target));

#line 5 "..\..\newassettypewindow.xaml"
                    this.newassettypewindow.Loaded += new System.Windows.RoutedEventHandler(this.Window_Loaded);

#line default
#line hidden
                    return;
                case 2:
                    this.SymbolCombo = ((System.Windows.Controls.ComboBox)(target));
                    return;
                case 3:
                    this.tbName = ((System.Windows.Controls.TextBox)(target));

#line 18 "..\..\newassettypewindow.xaml"
                    this.tbName.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.tbName_TextChanged);

#line default
#line hidden
                    return;
                case 4:
                    this.tbManu = ((System.Windows.Controls.TextBox)(target));

#line 21 "..\..\newassettypewindow.xaml"
                    this.tbManu.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.tbManu_TextChanged);

#line default
#line hidden
                    return;
                case 5:
                    this.ButtonClearAttributeType = ((System.Windows.Controls.Button)(target));

#line 33 "..\..\newassettypewindow.xaml"
                    this.ButtonClearAttributeType.Click += new System.Windows.RoutedEventHandler(this.ButtonClearAttributeType_Click);

#line default
#line hidden
                    return;
                case 6:
                    this.cbAttributeGroup = ((System.Windows.Controls.ComboBox)(target));
                    return;
                case 7:
                    this.NewAssetTypeSaveButton = ((System.Windows.Controls.Button)(target));

#line 55 "..\..\newassettypewindow.xaml"
                    this.NewAssetTypeSaveButton.Click += new System.Windows.RoutedEventHandler(this.NewAssetTypeSaveButton_Click);

#line default
#line hidden
                    return;
                case 8:
                    this.NewAssetTypeCancelButton = ((System.Windows.Controls.Button)(target));

#line 56 "..\..\newassettypewindow.xaml"
                    this.NewAssetTypeCancelButton.Click += new System.Windows.RoutedEventHandler(this.NewAssetTypeCancelButton_Click);

#line default
#line hidden
                    return;
            }
            this._contentLoaded = true;
        }
    }
}
