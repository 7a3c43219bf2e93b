/*
 * Code-behind for a modal dialog that gathers a new asset's name, ERP ID, amount, serial, type,
 * category and options, exposing the values as dependency properties bound through the window's
 * own DataContext. The constructor seeds defaults, applies the current user's rights and flattens
 * the category tree into CatIDList. Text and type change handlers all call check, which colours
 * invalid inputs and enables Save only when name, ERP ID and amount pass. The Save and Cancel
 * buttons set DialogResult, which closes the dialog, and the caller then reads the properties.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using ElneRel.SmartDispo.BusinessObjects;
namespace WPF_Smart {
    /// <summary>
    /// NewAssetWindow.xaml
    /// </summary>
    public partial class NewAssetWindow : Window {
        public static readonly DependencyProperty assetNameProperty =
                DependencyProperty.Register("assetName", typeof( string ), typeof( NewAssetWindow ), new PropertyMetadata( ) );
        public static readonly DependencyProperty AssetSerialProperty =
                DependencyProperty.Register("AssetSerial", typeof( string ), typeof( NewAssetWindow ), new PropertyMetadata( ) );
        public static readonly DependencyProperty CatIDListProperty =
                DependencyProperty.Register("CatIDList", typeof( ObservableCollection<long> ), typeof( NewAssetWindow ), new PropertyMetadata( ) );
        public string assetName {
            get { return (string)GetValue( assetNameProperty ); }
            set { SetValue( assetNameProperty, value ); }
        }
        public string AssetSerial {
            get { return (string)GetValue( AssetSerialProperty ); }
            set { SetValue( AssetSerialProperty, value ); }
        }
        /// <summary>
        /// Null while the combo is not yet connected or when no type is chosen; check relies on
        /// this to draw the missing-type border.
        /// </summary>
        public AssetType assetType {
            get {
                return AssetTypeCombo?.SelectedType;
            }
        }
        public NewAssetWindow() {
            // Set before InitializeComponent so the bindings created while the XAML loads resolve
            // against this window's properties.
            DataContext = this;

            InitializeComponent( );


            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // An empty ERP ID makes validERP false, so the explicit check call below starts the
            // dialog with Save disabled and the ERP box highlighted.
            assetERP = "";
            assetAmount = 1;
            AssetSerial = "";
            AssetTypeCombo.SelectedType = null;
            NewAssetERP.Focus();
            check( );
            // The help button stays visible only when the configured help text is non-empty; null
            // and zero-length text both collapse it.
            ERPHelpTextBlock.Text = Model.Instance.Config.ERPHelp;
            if( ERPHelpTextBlock.Text == null ) {
                ButtonShowERPHelp.Visibility = Visibility.Collapsed;
            }
            else if( ERPHelpTextBlock.Text.Length < 1 ) {
                ButtonShowERPHelp.Visibility = Visibility.Collapsed;
            }
            // The warning is informational only; the constructor continues and the dialog still
            // opens when NewAssetOK is false.
            if( ! Model.Instance.NewAssetOK ) {
                MessageBox.Show( (string)FindResource("LizenzWarnung"), (string)FindResource("Warnung"), MessageBoxButton.OK, MessageBoxImage.Exclamation );
            }
            InitCatList( );
            // Each option is both pre-checked and enabled exactly when the user has the matching
            // right, so a user without the right sees it unchecked and locked.
            CheckQR.IsChecked = Model.Instance.CurrentUserRights.CanCreateTracker;
            CheckQR.IsEnabled = Model.Instance.CurrentUserRights.CanCreateTracker;
            CheckService.IsChecked = Model.Instance.CurrentUserRights.CanCreateServiceTask;
            CheckService.IsEnabled = Model.Instance.CurrentUserRights.CanCreateServiceTask;
        }
        public ObservableCollection<long> CatIDList {
            get { return (ObservableCollection<long>)GetValue( CatIDListProperty ); }
            set { SetValue( CatIDListProperty, value ); }
        }
        /// <summary>
        /// Depth-first, parent before children: a root holding A (with child A1) and B yields A,
        /// A1, B.
        /// </summary>
        private void AddCat( Category cat ) {
            CatIDList.Add( cat.CategoryID );
            foreach( Category subCat in cat.Children )
                AddCat( subCat );
        }
        /// <summary>
        /// The root's own ID is listed only when the root has no children; otherwise only its
        /// descendants are collected, and the root itself is never added.
        /// </summary>
        private void InitCatList() {
            CatIDList = new ObservableCollection<long>( );
            var rootCat = Model.Instance.CategoryTree;
            if( rootCat.Children == null || rootCat.Children.Count == 0 ) {
                CatIDList.Add( rootCat.CategoryID );
                return;
            }
            foreach( Category cat in rootCat.Children )
                AddCat( cat );
        }


        public static readonly DependencyProperty IsRentalProperty =
            DependencyProperty.Register("IsRental", typeof(bool), typeof(NewAssetWindow), new PropertyMetadata(false));
        public bool IsRental {
            get { return (bool)GetValue( IsRentalProperty ); }
            set { SetValue( IsRentalProperty, value ); }
        }
        private void Window_Loaded( object sender, RoutedEventArgs e ) {
        }

        private void NewAssetCancelButton_Click( object sender, RoutedEventArgs e ) {
            DialogResult = false;
        }

        private void NewAssetSaveButton_Click( object sender, RoutedEventArgs e ) {
            DialogResult = true;
        }



        /// <summary>
        /// Reads the text box directly instead of a bound property, so it reflects the current
        /// keystrokes even before any binding updates.
        /// </summary>
        public bool validName {
            get {
                if( NewAssetNameBox.Text == null )
                    return false;
                if( NewAssetNameBox.Text.Length < 1 )
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Rejects null or empty IDs and any ID already used by an asset in AssetList, compared
        /// with exact, case-sensitive string equality; each call scans the whole list.
        /// </summary>
        public bool validERP {
            get {
                if( assetERP == null )
                    return false;
                if( assetERP.Length < 1 )
                    return false;

                foreach( Asset asset in Model.Instance.AssetList ) {
                    if( asset.ErpID == assetERP )
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// The null guards let this run even while some named elements are still unassigned;
        /// without the save button there is nothing to enable, so it returns at once.
        /// </summary>
        private void check() {
            if( NewAssetSaveButton == null )
                return;
            // A missing type only gets a highlighted border here; unlike the other fields it does
            // not clear ok, so Save can be enabled without a type.
            if( TypeBorder != null ) {
                if( assetType != null ) {
                    TypeBorder.BorderThickness = new Thickness( 0 );
                    TypeBorder.Padding = new Thickness( 0 );
                }
                else {
                    TypeBorder.BorderThickness = new Thickness( 2.0 );
                    TypeBorder.Padding = new Thickness( 3, 0, 3, 0 );
                }
            }
            bool ok = true;

            if( NewAssetNameBox != null ) {
                if( validName ) {
                    NewAssetNameBox.Background = SystemColors.WindowBrush;
                }
                else {
                    NewAssetNameBox.Background = new System.Windows.Media.SolidColorBrush( System.Windows.Media.Colors.LightPink );
                    ok = false;
                }
            }
            if( NewAssetERP != null ) {
                if( validERP ) {
                    NewAssetERP.Background = SystemColors.WindowBrush;
                }
                else {
                    NewAssetERP.Background = new System.Windows.Media.SolidColorBrush( System.Windows.Media.Colors.LightPink );
                    ok = false;
                }
            }
            // An amount of zero or below disables Save; the property's default of 1 passes.
            if( NewAssetAmount != null ) {
                if( assetAmount > 0 ) {
                    NewAssetAmount.Background = SystemColors.WindowBrush;
                }
                else {
                    NewAssetAmount.Background = new System.Windows.Media.SolidColorBrush( System.Windows.Media.Colors.LightPink );
                    ok = false;
                }
            }
            // Save ends up enabled only when every connected field passed; a field whose control
            // is null is skipped rather than failing.
            NewAssetSaveButton.IsEnabled = ok;
        }

        private void NewAssetNameBox_TextChanged( object sender, System.Windows.Controls.TextChangedEventArgs e ) {
            check( );
        }
        public static readonly DependencyProperty assetERPProperty =
                DependencyProperty.Register("assetERP", typeof( string ), typeof( NewAssetWindow ), new PropertyMetadata( ) );
        public string assetERP {
            get { return (string)GetValue( assetERPProperty ); }
            set { SetValue( assetERPProperty, value ); }
        }
        public static readonly DependencyProperty CatIDProperty =
                DependencyProperty.Register("CatID", typeof( long? ), typeof( NewAssetWindow ), new PropertyMetadata( ) );
        public long? CatID {
            get { return (long?)GetValue( CatIDProperty ); }
            set { SetValue( CatIDProperty, value ); }
        }
        /// <summary>
        /// Defaults to 1, the same value the constructor assigns explicitly.
        /// </summary>
        public static readonly DependencyProperty assetAmountProperty =
                DependencyProperty.Register("assetAmount", typeof( int ), typeof( NewAssetWindow ), new PropertyMetadata(1) );
        public int assetAmount {
            get { return (int)GetValue( assetAmountProperty ); }
            set { SetValue( assetAmountProperty, value ); }
        }

        private void NewAssetERP_TextChanged( object sender, System.Windows.Controls.TextChangedEventArgs e ) {
            check( );
        }

        private void NewAssetSerialBox_TextChanged( object sender, System.Windows.Controls.TextChangedEventArgs e ) {
        }

        private void buttonAddType_Click( object sender, RoutedEventArgs e ) {
            // A null ID means no type was created, and the current selection is left unchanged.
            long? id = Model.Instance.Controller.CreateAssetType( );
            if( id != null ) {
                // The selection is queued on the dispatcher so it runs after this click handler
                // returns rather than inside it; the lifted comparison with the nullable ID
                // matches the created type, and the loop stops at the first match.
                Dispatcher.BeginInvoke( new Action( () => {
                    foreach( AssetType at in Model.Instance.AssetTypes ) {
                        if( at.AssetTypeID == id ) {
                            AssetTypeCombo.SelectedType = at;
                            break;
                        }
                    }
                } ) );
            }
        }

        private void ButtonShowERPHelp_Click( object sender, RoutedEventArgs e ) {
            ERPHelpPopup.IsOpen = true;
        }

        private void ButtonClearFilter_Click( object sender, RoutedEventArgs e ) {
            // Clears only the location selection; no other field is reset.
            LocationBox.SelectedLocation = null;
        }

        private void AssetTypeCombo_TypeChanged( object sender, RoutedEventArgs e ) {
            check( );
        }

        private void AssetTypeCombo_Loaded( object sender, RoutedEventArgs e ) {
            // Reloads the combo's type list each time the combo is loaded, so the types shown
            // follow the current model state.
            AssetTypeCombo.TypeList.RefreshList( );
        }
    }
}
