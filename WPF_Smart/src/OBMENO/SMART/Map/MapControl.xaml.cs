/*
 * A WPF user control that hosts a map and a data grid and exposes the map's state as dependency
 * properties. The constructor creates a private MapModel, sets DataContext to Model.Instance,
 * builds the XAML tree, then hands the named map and MapDataGrid elements to the model. Each
 * public property is two-way bound to the same-named property on that MapModel, so values flow
 * between the control and the model in both directions.
 */
using Infragistics.Windows.DataPresenter;
using ElneRel.SmartDispo.BusinessObjects;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using WPF_Smart;
using Binding = System.Windows.Data.Binding;

namespace OBMENO.SMART.Map
{
    /// <summary>
    /// Interaction logic for MapControl.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public partial class MapControl : UserControl
    {
        /// <summary>
        /// Assigned in the constructor. The bindings there capture this instance as their Source,
        /// so assigning another model later would leave them pointing at the first one.
        /// </summary>
        private MapModel _model;

        public MapModel MapModel
        {
            get { return _model; }
        }

        #region initialize
        public MapControl()
        {
            _model = new MapModel();
            // Set before InitializeComponent so bindings declared in the XAML resolve against
            // Model.Instance as the elements are created. The property bindings below name _model
            // as Source explicitly and do not depend on this.
            this.DataContext = Model.Instance;
            // Creates the elements named map and MapDataGrid. Both are null before this call,
            // which is why the model receives them only afterwards.
            InitializeComponent();

            // Must follow InitializeComponent, since it is passed the map element built from the
            // XAML.
            _model.Initialize(map);

            // binding
            this.SetBinding(ShowAllLocationsProperty, new Binding("ShowAllLocations") { Source = _model, Mode = System.Windows.Data.BindingMode.TwoWay });
            // Each binding in this block uses _model as Source in TwoWay mode. When a binding is
            // attached, WPF copies the model's current value into the control, so the defaults
            // registered below are overridden by the model's state. After that, a change on either
            // side reaches the other.
            this.SetBinding(ShowAllAssetsProperty, new Binding("ShowAllAssets") { Source = _model, Mode = System.Windows.Data.BindingMode.TwoWay });
            this.SetBinding(CanZoomLastPositionProperty, new Binding("CanZoomLastPosition") { Source = _model, Mode = System.Windows.Data.BindingMode.TwoWay });
            this.SetBinding(CanShowInTreeMenuProperty, new Binding("CanShowInTreeMenu") { Source = _model, Mode = System.Windows.Data.BindingMode.TwoWay });
            this.SetBinding(CanSetAssetLocationProperty, new Binding("CanSetAssetLocation") { Source = _model, Mode = System.Windows.Data.BindingMode.TwoWay });
            // Selection is shared both ways: a location or asset assigned to the control becomes
            // the model's selection, and a selection made in the model appears on the control.
            this.SetBinding(SelectedLocationProperty, new Binding("SelectedLocation") { Source = _model, Mode = System.Windows.Data.BindingMode.TwoWay });
            this.SetBinding(SelectedAssetProperty, new Binding("SelectedAsset") { Source = _model, Mode = System.Windows.Data.BindingMode.TwoWay });
            this.SetBinding(CanShowAllLocationsProperty, new Binding("CanShowAllLocations") { Source = _model, Mode = System.Windows.Data.BindingMode.TwoWay });
            this.SetBinding(CanShowAllAssetsProperty, new Binding("CanShowAllAssets") { Source = _model, Mode = System.Windows.Data.BindingMode.TwoWay });
            this.SetBinding(CanEditModeProperty, new Binding("CanEditMode") { Source = _model, Mode = System.Windows.Data.BindingMode.TwoWay });

            // Handed over after InitializeComponent, like the map, because the grid element does
            // not exist earlier.
            _model.MapDataGrid = MapDataGrid;
        }
        #endregion

        #region binding properties
        public bool ShowAllLocations
        {
            get { return (bool)this.GetValue(ShowAllLocationsProperty); }
            set { this.SetValue(ShowAllLocationsProperty, value); }
        }

        /// <summary>
        /// Default false is what the control reports before the constructor's binding supplies the
        /// model's value.
        /// </summary>
        public static readonly DependencyProperty ShowAllLocationsProperty =
            DependencyProperty.Register("ShowAllLocations", typeof(bool), typeof(MapControl),
                new PropertyMetadata(false));

        public bool ShowAllAssets
        {
            get { return (bool)this.GetValue(ShowAllAssetsProperty); }
            set { this.SetValue(ShowAllAssetsProperty, value); }
        }

        public static readonly DependencyProperty ShowAllAssetsProperty =
            DependencyProperty.Register("ShowAllAssets", typeof(bool), typeof(MapControl),
                new PropertyMetadata(false));

        public bool CanZoomLastPosition
        {
            get { return (bool)this.GetValue(CanZoomLastPositionProperty); }
            set { this.SetValue(CanZoomLastPositionProperty, value); }
        }

        public static readonly DependencyProperty CanZoomLastPositionProperty =
            DependencyProperty.Register("CanZoomLastPosition", typeof(bool), typeof(MapControl),
                new PropertyMetadata(false));

        public bool CanShowInTreeMenu
        {
            get { return (bool)this.GetValue(CanShowInTreeMenuProperty); }
            set { this.SetValue(CanShowInTreeMenuProperty, value); }
        }

        public static readonly DependencyProperty CanShowInTreeMenuProperty =
            DependencyProperty.Register("CanShowInTreeMenu", typeof(bool), typeof(MapControl),
                new PropertyMetadata(false));

        public bool CanSetAssetLocation
        {
            get { return (bool)this.GetValue(CanSetAssetLocationProperty); }
            set { this.SetValue(CanSetAssetLocationProperty, value); }
        }

        public static readonly DependencyProperty CanSetAssetLocationProperty =
            DependencyProperty.Register("CanSetAssetLocation", typeof(bool), typeof(MapControl),
                new PropertyMetadata(false));

        public Location SelectedLocation
        {
            get { return (Location)this.GetValue(SelectedLocationProperty); }
            set { this.SetValue(SelectedLocationProperty, value); }
        }

        /// <summary>
        /// Default null means nothing is selected. The getter casts directly, so the stored value
        /// must be a Location or null.
        /// </summary>
        public static readonly DependencyProperty SelectedLocationProperty =
            DependencyProperty.Register("SelectedLocation", typeof(Location), typeof(MapControl),
                new PropertyMetadata(null));

        public Asset SelectedAsset
        {
            get { return (Asset)this.GetValue(SelectedAssetProperty); }
            set { this.SetValue(SelectedAssetProperty, value); }
        }

        public static readonly DependencyProperty SelectedAssetProperty =
            DependencyProperty.Register("SelectedAsset", typeof(Asset), typeof(MapControl),
                new PropertyMetadata(null));

        public bool CanShowAllLocations
        {
            get { return (bool)this.GetValue(CanShowAllLocationsProperty); }
            set { this.SetValue(CanShowAllLocationsProperty, value); }
        }

        /// <summary>
        /// Unlike the other flags, this one and CanShowAllAssetsProperty default to true.
        /// </summary>
        public static readonly DependencyProperty CanShowAllLocationsProperty =
            DependencyProperty.Register("CanShowAllLocations", typeof(bool), typeof(MapControl),
                new PropertyMetadata(true));

        public bool CanShowAllAssets
        {
            get { return (bool)this.GetValue(CanShowAllAssetsProperty); }
            set { this.SetValue(CanShowAllAssetsProperty, value); }
        }

        public static readonly DependencyProperty CanShowAllAssetsProperty =
            DependencyProperty.Register("CanShowAllAssets", typeof(bool), typeof(MapControl),
                new PropertyMetadata(true));

        public bool CanEditMode
        {
            get { return (bool)this.GetValue(CanEditModeProperty); }
            set { this.SetValue(CanEditModeProperty, value); }
        }

        /// <summary>
        /// Default false, like most flags here, so editing stays off unless the bound model
        /// property or a caller enables it.
        /// </summary>
        public static readonly DependencyProperty CanEditModeProperty =
            DependencyProperty.Register("CanEditMode", typeof(bool), typeof(MapControl),
                                        new PropertyMetadata(false));
        #endregion
    }
}
