/*
 * Keeps the state of a map view and rebuilds everything drawn on the map from that state.
 * Initialize binds the model to a map and to the data lists. After that, every change of a
 * location, asset, timestamp, mark or flag ends in Redraw, which clears the map's object list and
 * adds fresh objects for locations, geofences, assets and timestamps. The selected location is
 * drawn instead with three edit objects kept for the model's lifetime, and in edit mode their
 * moves are written back to the location. Each drawn object carries its data object, so a click
 * selects the matching item through GeoObject_PropertyChanged, while _internChange keeps the
 * model's own writes from echoing back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using WMGeo;
using WPF_Smart.Controls;
using WWS.Common;
using WWS.Maps.GeoObjects;
using CircleObject = WWS.Maps.CircleObject;
using GeoMap = WWS.Maps.Map;
using PointObject = WWS.Maps.PointObject;
using PolygonObject = WWS.Maps.PolygonObject;
using TemplatedPointObject = WWS.Maps.TemplatedPointObject;

namespace OBMENO.SMART.Map
{
    /// <summary>
    /// What a map shows and edits: the locations (as points, and their geofences), the assets at
    /// their last position (all of them, and the marked ones), the tracker timestamps of the
    /// selected asset in userStart..userEnd (loaded by the map where CanLoadTimestamps, else by the
    /// screen, which raises Model.TimestampsChanged) and the lonely ones, and the selected
    /// location, which in EditMode can be moved and given a circle (CircleMode, Radius) or kept a
    /// point (AddressMode). The Can... flags tell what the screen showing the map allows. A click
    /// on an asset, timestamp or location selects it.
    /// </summary>
    public class MapModel : PropertyNotifyBase
    {
        #region the map of the program and its window
        /// <summary>
        /// Set only while the map window is open. OpenMapWindow checks it so that only one window
        /// opens, and OpenMapWindowCommand can execute only while it is null.
        /// </summary>
        static MapWindow _mapWindow;

        /// <summary>
        /// The model of the one map the screens share (see MapDockControl).
        /// </summary>
        public static MapModel GlobalMapModel
        {
            // Reading this creates the shared MapControl on first access, through
            // MapDockControl.GlobalMap.
            get { return MapDockControl.GlobalMap.MapModel; }
        }

        /// <summary>
        /// Shows the map in a window of its own; it goes back to its screen when the window closes.
        /// </summary>
        public static void OpenMapWindow()
        {
            if (_mapWindow == null)
            {
                // The dock is read before the window's dock takes the map, because MakeCurrent
                // changes the map's parent. A map whose parent is not a dock records null and
                // stays in no dock after the window closes.
                MapDockControl.BeforeWindow = MapDockControl.GlobalMap.Parent as MapDockControl;
                _mapWindow = new MapWindow { Owner = WPF_Smart.Model.Instance.MainWindow };
                _mapWindow.Show();
                _mapWindow.map.MakeCurrent();
            }
            _mapWindow.Activate();
        }

        /// <summary>
        /// Ends the map window (close: also close it, false when it is closing already) and
        /// brings the map back to the screen it came from.
        /// </summary>
        public static void CloseMapWindow(bool close)
        {
            MapWindow window = _mapWindow;
            if (window == null)
                return;
            // Cleared before Close, so a call made while the window is closing finds null and
            // returns at once.
            _mapWindow = null;
            if (close)
                window.Close();
            // Takes the map out of the window's dock before the old dock takes it back.
            window.map.Content = null;
            if (MapDockControl.BeforeWindow != null)
                MapDockControl.BeforeWindow.MakeCurrent();
            MapDockControl.BeforeWindow = null;
        }

        public ICommand OpenMapWindowCommand
        {
            // A new command is built on every read; it can execute only while no window is open.
            get { return new RelayCommand(p => OpenMapWindow(), p => _mapWindow == null); }
        }
        #endregion

        #region fields
        /// <summary>
        /// Frozen brushes are shared by every model and every drawn object; the first argument of
        /// FromArgb is the opacity.
        /// </summary>
        static readonly Brush LocationFill = Frozen(Color.FromArgb(200, 200, 200, 0));
        static readonly Brush LocationStroke = Frozen(Color.FromArgb(200, 200, 0, 0));
        static readonly Brush GeofenceFill = Frozen(Color.FromArgb(40, 200, 0, 0));
        static readonly Brush EditFill = Frozen(Color.FromArgb(50, 0xFF, 0, 0));
        static readonly Brush AssetFill = Frozen(Color.FromArgb(160, 128, 128, 128));
        static readonly Brush MarkedFill = Frozen(Color.FromArgb(255, 0xD1, 0x03, 0x18));
        static readonly Brush TimestampFill = Frozen(Color.FromArgb(200, 0, 150, 0));

        GeoMap _map;
        /// <summary>
        /// True while the model writes a location or the map selection itself, so the
        /// PropertyChanged handlers below ignore those changes instead of redrawing or reselecting.
        /// </summary>
        bool _internChange;
        /// <summary>
        /// The marked assets that Redraw reads; MarkedAssets holds the same assets in the same
        /// order for the grid.
        /// </summary>
        readonly List<Asset> _marked = new List<Asset>();
        /// <summary>
        /// Copies of locations whose geofence was moved, keyed by LocationID. Redraw draws a copy
        /// in place of its original until SaveGeofences stores the copies and empties the
        /// dictionary.
        /// </summary>
        readonly Dictionary<long, Location> _editedGeofences = new Dictionary<long, Location>();
        /// <summary>
        /// The point, circle and polygon here are the edit objects of the selected location. Every
        /// Redraw reuses them, and their move handlers are attached once, in the constructor.
        /// </summary>
        readonly PointObject _locPoint = new PointObject(PointObject.PointType.Square) { Fill = LocationFill, Stroke = Brushes.Black };
        readonly CircleObject _locCircle = new CircleObject { Fill = EditFill, StrokeThickness = 2, SelectedStrokeThickness = 3, HoverFill = EditFill };
        readonly PolygonObject _locPoly = new PolygonObject
        {
            Fill = EditFill,
            EditPointSelectedStrokeThickness = 4,
            EditPointSelectedStroke = Brushes.Black,
            EditPointFill = Brushes.Yellow,
            StartEditPointFill = Brushes.Orange,
            EndEditPointFill = Brushes.Yellow
        };

        bool _showAllLocations, _showAllAssets, _showGeofences, _editGeofence;
        /// <summary>
        /// CanShowAllLocations and CanShowAllAssets start true; all other Can flags start false.
        /// </summary>
        bool _canZoomLastPosition, _canShowInTreeMenu, _canSetAssetLocation, _canShowAllLocations = true, _canShowAllAssets = true;
        bool _canEditMode, _canLoadTimestamps, _canSelectAsset, _canShowGeofences;
        bool _editMode, _circleMode, _addressMode;
        /// <summary>
        /// The metres a location gets when CircleMode is turned on in edit mode, and the radius
        /// drawn for a circle location that has no radius of its own.
        /// </summary>
        double _radius = 100;
        Location _selectedLocation;
        Asset _selectedAsset;
        TrackerTimestamp _selectedTrackerTimestamp;
        /// <summary>
        /// Never null: the setter replaces null with an empty list, so Redraw can enumerate it
        /// directly.
        /// </summary>
        List<TrackerTimestamp> _lonelyTrackerTimestamps = new List<TrackerTimestamp>();
        DateTime? _userStart, _userEnd;
        #endregion

        public MapModel()
        {
            MarkedAssets = new ObservableCollection<Asset>();
            // Dragging the point or the circle moves the selected location; both go through
            // LocationMoved, which acts only in edit mode.
            _locPoint.ObjectGeoChanged += (s, e) => LocationMoved(_locPoint.Point);
            _locCircle.ObjectGeoChanged += (s, e) => LocationMoved(_locCircle.Point);
            _locPoly.ObjectGeoChanged += (s, e) =>
            {
                if (EditMode && SelectedLocation != null)
                {
                    // The flag stops SelectedLocation_PropertyChanged from redrawing; a redraw
                    // would remove and reload the polygon's points while it is being dragged.
                    _internChange = true;
                    SelectedLocation.Geofence = _locPoly.ToJSON(true, true);
                    _internChange = false;
                }
            };
        }

        /// <summary>
        /// Takes the map to draw on; MapReady follows once its layer is ready.
        /// </summary>
        public void Initialize(GeoMap map)
        {
            _map = map;
            _map.Caching = new WPF_Smart.DBMapCaching();
            // Point2D takes longitude as X and latitude as Y, here and everywhere in this class; 4
            // is the zoom level of the first view.
            _map.moveToGeo(new Point2D(10.19875, 50.23921), 4);
            _map.PointCoordText = new TemplatedPointObject { Template = new DataTemplate { VisualTree = new FrameworkElementFactory(typeof(MapHoverBox)) } };
            // Nothing is drawn before the map layer is ready. MapReady follows the first Redraw,
            // so its handlers find the objects already on the map.
            _map.MapLayerInitialized += (s, e) =>
            {
                Redraw();
                MapReady?.Invoke(this, EventArgs.Empty);
            };
            // From here on, any reload or change of the location and asset lists, and any
            // TimestampsChanged from the screen, redraws the whole map.
            DataModel.Instance.OnDataLoaded += Redraw;
            DataModel.Instance.LocationList.CollectionChanged += (s, e) => Redraw();
            DataModel.Instance.AssetList.CollectionChanged += (s, e) => Redraw();
            WPF_Smart.Model.Instance.TimestampsChanged += (s, e) => Redraw();
        }

        #region events
        public event EventHandler MapReady;

        /// <summary>
        /// Raised with the location to edit when the user asks to edit the location selected on
        /// the map.
        /// </summary>
        public event Action<Location> OnEditLocation;

        /// <summary>
        /// (model, old asset, new asset)
        /// </summary>
        public event Action<MapModel, Asset, Asset> SelectedAssetChanged;

        /// <summary>
        /// (model, old timestamp, new timestamp)
        /// </summary>
        public event Action<MapModel, TrackerTimestamp, TrackerTimestamp> SelectedTrackerTimestampChanged;
        #endregion

        #region properties
        public GeoMap Map
        {
            get { return _map; }
        }

        /// <summary>
        /// The grid below the map; it lists MarkedAssets.
        /// </summary>
        public ISmartDataGrid MapDataGrid { get; set; }

        public ObservableCollection<Asset> MarkedAssets { get; private set; }

        public bool ShowAllLocations { get { return _showAllLocations; } set { SetAndRedraw(ref _showAllLocations, value, nameof(ShowAllLocations)); } }
        public bool ShowAllAssets { get { return _showAllAssets; } set { SetAndRedraw(ref _showAllAssets, value, nameof(ShowAllAssets)); } }
        public bool ShowGeofences { get { return _showGeofences; } set { SetAndRedraw(ref _showGeofences, value, nameof(ShowGeofences)); } }

        /// <summary>
        /// Whether the shown geofences can be moved; SaveGeofences stores the moved ones.
        /// </summary>
        public bool EditGeofence { get { return _editGeofence; } set { SetAndRedraw(ref _editGeofence, value, nameof(EditGeofence)); } }

        /// <summary>
        /// The Can flags that Redraw does not read only raise PropertyChanged. CanSelectAsset
        /// redraws because it sets whether asset points can be selected.
        /// </summary>
        public bool CanZoomLastPosition { get { return _canZoomLastPosition; } set { Set(ref _canZoomLastPosition, value, nameof(CanZoomLastPosition)); } }
        public bool CanShowInTreeMenu { get { return _canShowInTreeMenu; } set { Set(ref _canShowInTreeMenu, value, nameof(CanShowInTreeMenu)); } }
        public bool CanSetAssetLocation { get { return _canSetAssetLocation; } set { Set(ref _canSetAssetLocation, value, nameof(CanSetAssetLocation)); } }
        public bool CanShowAllLocations { get { return _canShowAllLocations; } set { Set(ref _canShowAllLocations, value, nameof(CanShowAllLocations)); } }
        public bool CanShowAllAssets { get { return _canShowAllAssets; } set { Set(ref _canShowAllAssets, value, nameof(CanShowAllAssets)); } }
        public bool CanEditMode { get { return _canEditMode; } set { Set(ref _canEditMode, value, nameof(CanEditMode)); } }
        public bool CanLoadTimestamps { get { return _canLoadTimestamps; } set { Set(ref _canLoadTimestamps, value, nameof(CanLoadTimestamps)); } }
        public bool CanSelectAsset { get { return _canSelectAsset; } set { SetAndRedraw(ref _canSelectAsset, value, nameof(CanSelectAsset)); } }
        public bool CanShowGeofences { get { return _canShowGeofences; } set { Set(ref _canShowGeofences, value, nameof(CanShowGeofences)); } }

        /// <summary>
        /// Whether the selected location is being edited on the map. A location without position
        /// gets the middle of the map then.
        /// </summary>
        public bool EditMode
        {
            get { return _editMode; }
            set
            {
                _editMode = value;
                // Only turning edit mode on with a location that lacks a valid coordinate moves
                // the location, and it moves to the map centre.
                if (value && SelectedLocation != null && !SelectedLocation.Coordinate.Valid && _map != null)
                {
                    SelectedLocation.Longitude = _map.MapCenterGeo.X;
                    SelectedLocation.Latitude = _map.MapCenterGeo.Y;
                }
                // _editMode is already set, so the Redraw below makes the edit objects selectable
                // and selects the active shape.
                OnPropertyChanged(nameof(EditMode));
                Redraw();
                ShowSelectedLocation();
            }
        }

        /// <summary>
        /// The edited location is a circle of Radius metres.
        /// </summary>
        public bool CircleMode
        {
            get { return _circleMode; }
            set
            {
                _circleMode = value;
                if (value)
                {
                    // Circle and address mode exclude each other only when one of them is turned
                    // on; turning CircleMode off leaves AddressMode as it is.
                    _addressMode = false;
                    if (EditMode && SelectedLocation != null)
                        SelectedLocation.GeofenceRadius = Radius;
                }
                OnPropertyChanged(nameof(CircleMode));
                Redraw();
            }
        }

        /// <summary>
        /// The edited location is a point, placed by its address or by moving it.
        /// </summary>
        public bool AddressMode
        {
            get { return _addressMode; }
            set
            {
                _addressMode = value;
                // Turning AddressMode on clears CircleMode, which makes IsCircle and IsPolygon
                // false for every location, so the selected one is drawn and saved as a point.
                if (value)
                    _circleMode = false;
                OnPropertyChanged(nameof(AddressMode));
                Redraw();
            }
        }

        public double Radius
        {
            get { return _radius; }
            set
            {
                _radius = value;
                // The edit circle takes the new radius at once. The location takes it only while
                // it is drawn as a circle, e.g. with CircleMode off, AddressMode off and a
                // GeofenceRadius already set.
                _locCircle.Radius = value;
                if (EditMode && SelectedLocation != null && IsCircle(SelectedLocation))
                    SelectedLocation.GeofenceRadius = value;
                OnPropertyChanged(nameof(Radius));
            }
        }

        public Location SelectedLocation
        {
            get { return _selectedLocation; }
            set
            {
                // Only the selected location is followed: the handler moves from the old location
                // to the new one. Every set, even of the same location, redraws and zooms.
                if (_selectedLocation != null)
                    _selectedLocation.PropertyChanged -= SelectedLocation_PropertyChanged;
                _selectedLocation = value;
                if (_selectedLocation != null)
                    _selectedLocation.PropertyChanged += SelectedLocation_PropertyChanged;
                OnPropertyChanged(nameof(SelectedLocation));
                Redraw();
                ShowSelectedLocation();
            }
        }

        public Asset SelectedAsset
        {
            get { return _selectedAsset; }
            set
            {
                Asset old = _selectedAsset;
                // Setting the same asset does nothing. Otherwise the map redraws before the
                // timestamps load, so the new selection shows at once, and SelectedAssetChanged
                // comes last with the old and the new asset.
                if (old == value)
                    return;
                _selectedAsset = value;
                OnPropertyChanged(nameof(SelectedAsset));
                Redraw();
                if (CanLoadTimestamps && value != null)
                    LoadTimestamps(value);
                SelectedAssetChanged?.Invoke(this, old, value);
            }
        }

        public TrackerTimestamp SelectedTrackerTimestamp
        {
            get { return _selectedTrackerTimestamp; }
            set
            {
                TrackerTimestamp old = _selectedTrackerTimestamp;
                if (old == value)
                    return;
                // There is no redraw here: the timestamp's drawn point, if there is one, is
                // selected, and the map is centred on a valid position.
                _selectedTrackerTimestamp = value;
                OnPropertyChanged(nameof(SelectedTrackerTimestamp));
                SelectObjectOf(value);
                if (value != null && value.Position.Valid && _map != null)
                    _map.MoveToGeo(new Point2D(value.Longitude, value.Latitude));
                SelectedTrackerTimestampChanged?.Invoke(this, old, value);
            }
        }

        /// <summary>
        /// Timestamps shown without an asset of their own, e.g. those of one tracker.
        /// </summary>
        public List<TrackerTimestamp> LonelyTrackerTimestamps
        {
            get { return _lonelyTrackerTimestamps; }
            set
            {
                _lonelyTrackerTimestamps = value ?? new List<TrackerTimestamp>();
                OnPropertyChanged(nameof(LonelyTrackerTimestamps));
                Redraw();
            }
        }

        /// <summary>
        /// The time span of the selected asset's timestamps shown (local, open where null).
        /// </summary>
        public DateTime? userStart { get { return _userStart; } set { SetAndRedraw(ref _userStart, value, nameof(userStart)); } }
        public DateTime? userEnd { get { return _userEnd; } set { SetAndRedraw(ref _userEnd, value, nameof(userEnd)); } }

        public ICommand EditLocationCommand
        {
            get
            {
                // Can execute only outside edit mode, with a location selected, and when the
                // current user's rights are loaded and allow writing locations. Executing it only
                // raises OnEditLocation.
                return new RelayCommand(p => OnEditLocation?.Invoke(SelectedLocation),
                    p => CanEditMode && !EditMode && SelectedLocation != null && DataModel.Instance.CurrentUserRights != null && DataModel.Instance.CurrentUserRights.CanWriteLocations);
            }
        }
        #endregion

        #region marking
        public void MarkAsset(Asset asset, bool zoom)
        {
            // A null asset clears the marks, as a null list does in MarkAssets.
            Mark(asset == null ? new Asset[0] : new[] { asset }, zoom);
        }

        public void MarkAssets(List<Asset> assets, bool zoom)
        {
            Mark(assets ?? new List<Asset>(), zoom);
        }

        public void MarkAll(bool zoom)
        {
            Mark(DataModel.Instance.AssetList.ToList(), zoom);
        }

        /// <summary>
        /// Marks the assets of the category and of its subcategories.
        /// </summary>
        public void MarkCategory(Category category, bool zoom)
        {
            // ids doubles as the visited set: a category already seen is skipped, so a category
            // reached twice, or a loop in Children, is walked once. Example: A with children B and
            // C, and D under B, gives ids {A, B, C, D}. A null category gives no ids and clears
            // the marks.
            var ids = new HashSet<long>();
            var open = new Stack<Category>();
            open.Push(category);
            while (open.Count > 0)
            {
                Category c = open.Pop();
                if (c == null || !ids.Add(c.CategoryID))
                    continue;
                if (c.Children != null)
                    foreach (Category child in c.Children)
                        open.Push(child);
            }
            // Assets without a CategoryID are never marked by category.
            Mark(DataModel.Instance.AssetList.Where(a => a.CategoryID != null && ids.Contains(a.CategoryID.Value)).ToList(), zoom);
        }

        public void MarkNone(bool zoom)
        {
            Mark(new Asset[0], zoom);
            // Only MarkNone clears the grid's selection; the other Mark methods leave it as it is.
            if (MapDataGrid != null)
                MapDataGrid.ClearSelection();
        }

        /// <summary>
        /// zoom: frame the marked assets that have a position.
        /// </summary>
        private void Mark(IEnumerable<Asset> assets, bool zoom)
        {
            _marked.Clear();
            // Null entries are dropped; repeated assets are kept as given.
            _marked.AddRange(assets.Where(a => a != null));
            MarkedAssets.Clear();
            foreach (Asset asset in _marked)
                MarkedAssets.Add(asset);
            Redraw();
            if (!zoom || _map == null)
                return;
            // Only assets with a valid last position count for zooming. One such asset is centred
            // at zoom level 14. Two or more are framed by the box of their longitudes and
            // latitudes, e.g. (8, 50) and (9, 51) give the box from (8, 50) to (9, 51). With none,
            // the view stays as it is.
            var placed = _marked.Where(a => a.LastPosition.Valid).ToList();
            if (placed.Count == 1)
                _map.moveToGeo(new Point2D(placed[0].LastPositionLongitude, placed[0].LastPositionLatitude), 14);
            else if (placed.Count > 1)
                _map.zoomTo(new Rect(new Point(placed.Min(a => a.LastPositionLongitude), placed.Min(a => a.LastPositionLatitude)),
                    new Point(placed.Max(a => a.LastPositionLongitude), placed.Max(a => a.LastPositionLatitude))));
        }
        #endregion

        #region saving
        /// <summary>
        /// Clears the geofence values of the edited location that its kind does not use: a
        /// polygon (three points at least) keeps no radius, a circle no polygon, a point neither.
        /// </summary>
        public void SaveFinal()
        {
            Location location = SelectedLocation;
            if (!EditMode || location == null)
                return;
            // A polygon with fewer than three points does not pass here. IsPolygon already rules
            // out IsCircle, so such a location falls to the last branch and both values are
            // cleared.
            if (IsPolygon(location) && _locPoly.PointCount >= 3)
            {
                location.GeofenceRadius = null;
            }
            else if (IsCircle(location))
            {
                location.Geofence = null;
            }
            else
            {
                location.Geofence = null;
                location.GeofenceRadius = null;
            }
        }

        /// <summary>
        /// Stores the locations whose geofences were moved on the map.
        /// </summary>
        public void SaveGeofences()
        {
            // The values are copied to a list first. Each failed update shows the client's last
            // error, and the loop goes on. The dictionary is emptied after the loop in every case.
            foreach (Location location in _editedGeofences.Values.ToList())
                if (DataModel.Instance.Client.UpdateLocation(location) == null)
                    MessageBox.Show(DataModel.Instance.Client.LastError_Message, WPF_Smart.Model.GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            _editedGeofences.Clear();
            Redraw();
        }
        #endregion

        #region drawing
        /// <summary>
        /// CircleMode forces a circle. Without it, a location is a circle when it has a
        /// GeofenceRadius and AddressMode is off. Example: CircleMode off, AddressMode off and
        /// GeofenceRadius 250 give true; the same with AddressMode on gives false.
        /// </summary>
        private bool IsCircle(Location location)
        {
            return CircleMode || (!AddressMode && location.GeofenceRadius.HasValue);
        }

        private bool IsPolygon(Location location)
        {
            // A Geofence string counts only when the location is not a circle, so a location with
            // both a radius and a geofence is drawn as a circle.
            return !IsCircle(location) && !AddressMode && !string.IsNullOrEmpty(location.Geofence);
        }

        /// <summary>
        /// Puts everything on the map again.
        /// </summary>
        private void Redraw()
        {
            if (_map == null)
                return;
            var objects = _map.GeoObjectList;
            // All objects and the map's undo queue are dropped on every redraw, so undo never
            // reaches back past the last Redraw.
            objects.Clear();
            _map.ClearUndoQueue();

            // The selected location is skipped in this loop because the edit objects draw it
            // further down. For the end rule: an EndDate eight days back is left out, while one
            // six days back is still drawn.
            foreach (Location location in DataModel.Instance.LocationList)
            {
                // Locations ended more than a week ago are left out.
                if (location == SelectedLocation || !location.Coordinate.Valid || (location.EndDate.HasValue && location.EndDate.Value.AddDays(7) < DateTime.Now))
                    continue;
                if (ShowGeofences)
                {
                    // A moved geofence that is not yet saved is drawn from its edited copy, so the
                    // move survives redraws.
                    Location shape = _editedGeofences.ContainsKey(location.LocationID) ? _editedGeofences[location.LocationID] : location;
                    GeoObject geofence = GeofenceOf(shape);
                    if (geofence != null)
                    {
                        geofence.IsSelectable = EditGeofence;
                        // The handler captures the original location, so GeofenceMoved files the
                        // change under its LocationID. Geofences are selectable only while
                        // EditGeofence is on.
                        geofence.ObjectGeoChanged += (s, e) => GeofenceMoved(location, (GeoObject)s);
                        Add(geofence, location.Name, location);
                    }
                }
                if (ShowAllLocations)
                    Add(new PointObject(PointObject.PointType.Square) { Point = new Point3D(location.Longitude, location.Latitude, 0), Fill = LocationFill, Stroke = LocationStroke }, location.Name, location);
            }

            foreach (Asset asset in DataModel.Instance.AssetList)
            {
                bool marked = _marked.Contains(asset);
                // Marked and selected assets are drawn in MarkedFill even with ShowAllAssets off.
                // An asset without a valid last position is never drawn.
                if ((ShowAllAssets || marked || asset == SelectedAsset) && asset.LastPosition.Valid)
                    Add(new PointObject(PointObject.PointType.Square) { Point = new Point3D(asset.LastPositionLongitude, asset.LastPositionLatitude, 0), Fill = marked || asset == SelectedAsset ? MarkedFill : AssetFill, IsSelectable = CanSelectAsset }, asset.Name, asset);
            }

            IEnumerable<TrackerTimestamp> timestamps = LonelyTrackerTimestamps;
            // The timestamps drawn are the lonely ones plus the selected asset's within
            // userStart..userEnd; both bounds are inclusive and a null bound is open. Each is
            // labelled with its local time.
            if (SelectedAsset != null && SelectedAsset.Timestamps != null)
                timestamps = timestamps.Concat(SelectedAsset.Timestamps.Where(t => (userStart == null || t.TimestampLocal >= userStart) && (userEnd == null || t.TimestampLocal <= userEnd)));
            foreach (TrackerTimestamp timestamp in timestamps.Where(t => t.Position.Valid))
                Add(new PointObject(PointObject.PointType.Square) { Point = new Point3D(timestamp.Longitude, timestamp.Latitude, 0), Fill = TimestampFill }, timestamp.TimestampLocal.ToString(), timestamp);

            Location selected = SelectedLocation;
            if (selected != null && selected.Coordinate.Valid)
            {
                // All three edit objects are hidden and the polygon is emptied first; then only
                // the shape for the location's kind is shown. Point and circle always share the
                // location's coordinate.
                _locPoint.Visible = _locCircle.Visible = _locPoly.Visible = false;
                _locPoly.removeAllPoints();
                _locPoint.Point = _locCircle.Point = new Point3D(selected.Longitude, selected.Latitude, 0);
                GeoObject shape = _locPoint;
                if (IsCircle(selected))
                {
                    // A location without a radius of its own shows the model's Radius, 100 unless
                    // changed.
                    _locCircle.Radius = selected.GeofenceRadius ?? Radius;
                    shape = _locCircle;
                }
                else if (IsPolygon(selected))
                {
                    // A polygon location shows both the polygon and its point. In edit mode the
                    // polygon is the active shape; otherwise the point is.
                    _locPoly.FromJSON(selected.Geofence);
                    _locPoly.Visible = true;
                    shape = EditMode ? (GeoObject)_locPoly : _locPoint;
                    _locPoint.Visible = true;
                }
                shape.Visible = true;
                // All three are added on every redraw, hidden ones too, and they can be selected
                // only in edit mode.
                foreach (GeoObject edit in new GeoObject[] { _locPoint, _locCircle, _locPoly })
                {
                    edit.IsSelectable = EditMode;
                    Add(edit, selected.Name, selected);
                }
                if (EditMode)
                    _map.SelectedObject = shape;
            }
            // The list was cleared, so the selection is restored here, the timestamp before the
            // asset. In edit mode the map keeps the edit shape selected instead.
            if (!EditMode)
                SelectObjectOf((object)SelectedTrackerTimestamp ?? SelectedAsset);
        }

        /// <summary>
        /// Loads the asset's timestamps in userStart..userEnd and shows them if it is still selected.
        /// </summary>
        private async void LoadTimestamps(Asset asset)
        {
            // The await may end after another asset was selected. In that case, or when the call
            // returns null, the result is dropped, so an older request cannot overwrite the newer
            // selection.
            List<TrackerTimestamp> timestamps = await DataModel.Instance.Client.GetTrackerTimestampsAsync2(null, asset.AssetID, userStart, userEnd, OrderByItem.GetDefault("Timestamp"));
            if (timestamps == null || asset != SelectedAsset)
                return;
            // The timestamps are stored on the asset itself, where Redraw reads them.
            asset.Timestamps = timestamps.ToObservableCollection();
            Redraw();
        }

        private void Add(GeoObject geoObject, string name, object dataObject)
        {
            geoObject.Name = name;
            geoObject.DataObject = dataObject;
            // Edit objects are left out because the constructor's handlers deal with their moves.
            // Every other object is new on each redraw and gets its own subscription.
            if (geoObject != _locPoint && geoObject != _locCircle && geoObject != _locPoly)
                geoObject.PropertyChanged += GeoObject_PropertyChanged;
            _map.GeoObjectList.Add(geoObject);
        }

        private static GeoObject GeofenceOf(Location location)
        {
            // A geofence string wins over a radius. A location with neither has no geofence drawn.
            if (!string.IsNullOrEmpty(location.Geofence))
            {
                var polygon = new PolygonObject { Fill = GeofenceFill, Stroke = LocationStroke };
                polygon.FromJSON(location.Geofence);
                return polygon;
            }
            if (location.GeofenceRadius.HasValue)
                return new CircleObject { Point = new Point3D(location.Longitude, location.Latitude, 0), Radius = location.GeofenceRadius.Value, Fill = GeofenceFill, HoverFill = GeofenceFill, Stroke = LocationStroke, StrokeThickness = 2 };
            return null;
        }

        private void SelectObjectOf(object dataObject)
        {
            if (_map == null || EditMode)
                return;
            _internChange = true;
            // The first selectable object carrying the data object is selected. When no such
            // object is drawn, e.g. for an asset without position, the map selection is cleared.
            // _internChange keeps GeoObject_PropertyChanged from reading this as a click.
            _map.SelectedObject = dataObject == null ? null : _map.GeoObjectList.FirstOrDefault(o => o.DataObject == dataObject && o.IsSelectable);
            _internChange = false;
        }

        /// <summary>
        /// Zooms to the selected location, framing its circle or polygon.
        /// </summary>
        private void ShowSelectedLocation()
        {
            Location location = SelectedLocation;
            if (_map == null || location == null || !location.Coordinate.Valid)
                return;
            // Callers redraw first, so the edit circle and polygon already hold the location's
            // shape when their bounding boxes are used. A point, or a polygon without points, is
            // centred at zoom level 16.
            if (IsCircle(location))
                _map.zoomTo(_locCircle.BoundingBox);
            else if (IsPolygon(location) && _locPoly.PointCount > 0)
                _map.zoomTo(_locPoly.BoundingBox);
            else
                _map.moveToGeo(new Point2D(location.Longitude, location.Latitude), 16);
        }
        #endregion

        #region changes
        /// <summary>
        /// A click selected an object: the asset, timestamp or location behind it becomes the
        /// selection.
        /// </summary>
        private void GeoObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var geoObject = (GeoObject)sender;
            // Only a change to selected that the model did not make itself counts as a click.
            // Assets are taken only where CanSelectAsset, and locations only outside both edit
            // modes.
            if (_internChange || e.PropertyName != "Selected" || !geoObject.Selected)
                return;
            if (geoObject.DataObject is Asset && CanSelectAsset)
                SelectedAsset = (Asset)geoObject.DataObject;
            else if (geoObject.DataObject is TrackerTimestamp)
                SelectedTrackerTimestamp = (TrackerTimestamp)geoObject.DataObject;
            else if (geoObject.DataObject is Location && !EditMode && !EditGeofence)
                SelectedLocation = (Location)geoObject.DataObject;
        }

        private void LocationMoved(Point3D point)
        {
            Location location = SelectedLocation;
            if (!EditMode || location == null)
                return;
            // The flag keeps SelectedLocation_PropertyChanged from redrawing while the edit object
            // moves. Point and circle are kept at the same place, so switching between them keeps
            // the position.
            _internChange = true;
            location.Longitude = point.X;
            location.Latitude = point.Y;
            _locPoint.Point = _locCircle.Point = point;
            _internChange = false;
        }

        /// <summary>
        /// A geofence was moved: a copy of its location takes the new shape, for SaveGeofences.
        /// </summary>
        private void GeofenceMoved(Location location, GeoObject geofence)
        {
            if (!EditGeofence)
                return;
            Location edited;
            // The first move of a geofence adds a copy made with new Location(location); later
            // moves change that copy. A polygon stores its new outline; a circle stores only its
            // centre.
            if (!_editedGeofences.TryGetValue(location.LocationID, out edited))
                _editedGeofences[location.LocationID] = edited = new Location(location);
            var polygon = geofence as PolygonObject;
            if (polygon != null)
                edited.Geofence = polygon.ToJSON(true, true);
            var circle = geofence as CircleObject;
            if (circle != null)
            {
                edited.Longitude = circle.Point.X;
                edited.Latitude = circle.Point.Y;
            }
        }

        /// <summary>
        /// A position set from outside (an address found, a typed coordinate) moves the edited
        /// location on the map.
        /// </summary>
        private void SelectedLocation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_internChange)
                return;
            // Changes to any other property of the location are ignored.
            if (e.PropertyName == "Longitude" || e.PropertyName == "Latitude" || e.PropertyName == "Geofence" || e.PropertyName == "GeofenceRadius")
            {
                Redraw();
                // A radius change redraws without zooming, so the view stays put while the radius
                // is adjusted.
                if (e.PropertyName != "GeofenceRadius")
                    ShowSelectedLocation();
            }
        }
        #endregion

        #region helpers
        private void Set<T>(ref T field, T value, string propertyName)
        {
            // Set assigns and notifies without comparing, so setting the same value raises
            // PropertyChanged again; SetAndRedraw also redraws.
            field = value;
            OnPropertyChanged(propertyName);
        }

        private void SetAndRedraw<T>(ref T field, T value, string propertyName)
        {
            Set(ref field, value, propertyName);
            Redraw();
        }

        private static Brush Frozen(Color color)
        {
            var brush = new SolidColorBrush(color);
            // Freezing makes the brush read-only, which lets all drawn objects share it.
            brush.Freeze();
            return brush;
        }
        #endregion
    }
}
