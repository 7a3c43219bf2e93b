/*
 * Shows stored locations on a map and lets the user edit the location bound to Location as a plain
 * point, a circle geofence or a polygon geofence. Three long-lived map objects (locPoint,
 * locCircle, locPoly) stand for the edited location. Init clears the map, optionally draws the
 * other locations through PutLocationsOnMap, and re-adds these three objects; UpdateMapView then
 * sets their position, visibility and zoom from Location. Edits made on the map flow back into
 * Location through the objects' change events, and moving the point or circle starts an
 * asynchronous reverse geocode that fills the address. The internChange flag marks changes the
 * control makes itself, so that the toggle-button handlers and the location's PropertyChanged
 * handler ignore them instead of echoing them back.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using WMGeo;
using WWS.Maps;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaction logic for LocationMapControl.xaml
    /// </summary>
    public partial class LocationMapControl : UserControl
    {
        /// <summary>
        /// True while the control itself writes to Location or sets toggle buttons;
        /// NewLoc_PropertyChanged and every Tb*_Checked or spinner handler return early while it is
        /// set, which keeps map edits and location updates from feeding back into each other.
        /// </summary>
        private bool internChange = false;
        /// <summary>
        /// True from the start of a reverse geocode request until its callback runs, so at most one
        /// request from this control is in flight at a time.
        /// </summary>
        private bool reverseGeoCodeRunning = false;
        /// <summary>
        /// Set when the position moves while a request is running; the callback then starts one
        /// more request for the latest coordinates, so several moves during one request collapse
        /// into a single follow-up.
        /// </summary>
        private bool needNewAddress = false;
        /// <summary>
        /// Created once and re-added by every Init, so the event handlers attached in the
        /// constructor stay in effect for the control's lifetime.
        /// </summary>
        private PointObject locPoint = new PointObject(PointObject.PointType.Square);
        /// <summary>
        /// Circle geofence of the edited location: red fill at alpha 50, rising to alpha 100 on
        /// hover.
        /// </summary>
        private CircleObject locCircle = new CircleObject()
        {
            Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(50, 0xFF, 0, 0)),
            StrokeThickness = 2,
            SelectedStrokeThickness = 3,
            HoverFill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 0xFF, 0, 0)),
        };
        /// <summary>
        /// Polygon geofence editor; the start edit point is orange and the others are yellow, so
        /// the first vertex can be told apart.
        /// </summary>
        private PolygonObject locPoly = new PolygonObject()
        {
            Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(50, 0xFF, 0, 0)),
            EditPointSelectedStrokeThickness = 4,
            EditPointSelectedStroke = System.Windows.Media.Brushes.Black,
            EditPointFill = System.Windows.Media.Brushes.Yellow,
            StartEditPointFill = System.Windows.Media.Brushes.Orange,
            EndEditPointFill = System.Windows.Media.Brushes.Yellow
        };

        public LocationMapControl()
        {
            // The DataContext is set before InitializeComponent so that bindings created while the
            // XAML loads already resolve against Model.Instance.
            this.DataContext = Model.Instance;
            this.InitializeComponent();
            this.map.Caching = new DBMapCaching();
            // Initial center before any location is shown, given as longitude (X) then latitude
            // (Y), the same order used for all Point2D values in this control.
            this.map.MapCenterGeo = new Point2D(9.47429, 48.271852);
            // Init runs once the map layer is ready, and again when data loads, when ShowAll
            // changes and when a new Location is set.
            this.map.MapLayerInitialized += LocationMap_MapLayerInitialized;
            this.map.Loaded += Map_Loaded;

            // The three geometry handlers copy map edits back into Location. Radius edits are
            // caught separately through the circle's PropertyChanged.
            locPoint.ObjectGeoChanged += LocPoint_ObjectGeoChanged;
            locCircle.ObjectGeoChanged += LocCircle_ObjectGeoChanged;
            locPoly.ObjectGeoChanged += LocPoly_ObjectGeoChanged;
            locCircle.PropertyChanged += LocCircle_PropertyChanged;

            // When the model finishes loading locations, the map is rebuilt so that the other
            // locations appear.
            DataModel.Instance.OnDataLoaded += Instance_OnDataLoaded;
        }

        /// <summary>
        /// loaded event of the map control: we need to set the pointer template here because resources from the map need to be addressed and these are loaded at this time
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Map_Loaded (object sender, RoutedEventArgs e)
        {
            map.PointCoordText = new TemplatedPointObject() { Template= (System.Windows.DataTemplate) System.Windows.Application.Current.Resources["MapHoverBox" ] };
        }

        /// <summary>
        /// event is raised when DataModel has fetched the geographic locations: we can update the map
        /// </summary>
        private void Instance_OnDataLoaded()
        {
            Init();
        }

        private void LocCircle_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only radius changes made in edit mode reach GeofenceRadius; radii set by
            // UpdateMapView outside edit mode are not written back.
            if (e.PropertyName == "Radius" && EditMode && Location != null)
            {
                Location.GeofenceRadius = locCircle.Radius;
            }
        }

        private void LocPoly_ObjectGeoChanged(object sender, EventArgs e)
        {
            if (Location != null && EditMode)
            {
                // Geofence stores the polygon as a JSON string, which UpdateMapView later reads
                // back through FromJSON.
                Location.Geofence = locPoly.ToJSON(true, true);
            }
        }

        private void LocCircle_ObjectGeoChanged(object sender, EventArgs e)
        {
            if (Location != null && EditMode)
            {
                // internChange stops NewLoc_PropertyChanged from moving the objects back and
                // recentering the map while the handler writes the coordinates.
                internChange = true;
                // The comparison skips the update and the geocode when the circle changed without
                // moving its center, for example after a radius change.
                if (Location.Longitude != locCircle.Point.X || Location.Latitude != locCircle.Point.Y)
                {
                    Location.Longitude = locCircle.Point.X;
                    Location.Latitude = locCircle.Point.Y;
                    if (reverseGeoCodeRunning)
                    {
                        needNewAddress = true;
                    }
                    else
                    {
                        // Location is passed as the state object so that the callback can discard
                        // the result if a different location was set in the meantime.
                        WWS.Maps.RestServices.ReverseGeocodeAsync(RestServices.CurrentBackendKey, Map.MapCulture,
                                                                  new WMGeo.Point2D(Location.Longitude, Location.Latitude), Location, reverseGeoCode_Callback);
                        reverseGeoCodeRunning = true;
                    }
                }
                internChange = false;
            }
        }

        /// <summary>
        /// Same flow as the circle handler, driven by dragging the point marker.
        /// </summary>
        private void LocPoint_ObjectGeoChanged(object sender, EventArgs e)
        {
            if (Location != null && EditMode)
            {
                internChange = true;
                if (Location.Longitude != locPoint.Point.X || Location.Latitude != locPoint.Point.Y)
                {
                    Location.Longitude = locPoint.Point.X;
                    Location.Latitude = locPoint.Point.Y;
                    if (reverseGeoCodeRunning)
                    {
                        needNewAddress = true;
                    }
                    else
                    {
                        WWS.Maps.RestServices.ReverseGeocodeAsync(RestServices.CurrentBackendKey, Map.MapCulture,
                                                                  new WMGeo.Point2D(Location.Longitude, Location.Latitude), Location, reverseGeoCode_Callback);
                        reverseGeoCodeRunning = true;
                    }
                }
                internChange = false;
            }
        }

        /// <summary>
        /// Applies the address only when a result arrived and the bound Location is still the
        /// object the request was made for. If City is null, Locality is used and the suburb is
        /// ignored. Otherwise the suburb is merged: City "A" with Suburb "B" gives "A-B", while a
        /// Suburb "A-B" that already contains "A" is used as it is.
        /// </summary>
        private void reverseGeoCode_Callback(object state, WWS.Maps.Location location)
        {
            if (location != null && Location == state)
            {
                string city = location.City;
                if (city == null)
                {
                    city = location.Locality;
                }
                else if (location.Suburb != null)
                {
                    if (location.Suburb.Contains(city))
                    {
                        city = location.Suburb;
                    }
                    else
                    {
                        city = city + "-" + location.Suburb;
                    }
                }

                Location.AddressObject.City = city;
                Location.AddressObject.Street = location.AddressLine;
                Location.AddressObject.Zip = location.PostalCode;
                Location.AddressObject.Country = location.CountryRegion;
                // Both "DE" and "Germany" are normalized to the single value "Deutschland".
                if (Location.AddressObject.Country == "DE" || Location.AddressObject.Country == "Germany")
                {
                    Location.AddressObject.Country = "Deutschland";
                }

            }

            // Cleared even when the result is null or discarded, so a failed request does not
            // block later ones.
            reverseGeoCodeRunning = false;
            // A follow-up runs only if the position moved during the request and editing is still
            // active; it uses the current coordinates.
            if (needNewAddress && Location != null && EditMode)
            {
                WWS.Maps.RestServices.ReverseGeocodeAsync(RestServices.CurrentBackendKey, Map.MapCulture,
                                                          new WMGeo.Point2D(Location.Longitude, Location.Latitude), Location, reverseGeoCode_Callback);
                reverseGeoCodeRunning = true;
            }
            // Cleared in both cases, so a pending follow-up is dropped if Location became null or
            // edit mode ended.
            needNewAddress = false;
        }
        #region dependency properties

        /// <summary>
        /// Defaults to true; controls whether Init draws the other locations next to the edited
        /// one.
        /// </summary>
        public bool ShowAll
        {
            get { return (bool)GetValue(ShowAllProperty); }
            set { SetValue(ShowAllProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ShowAll.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ShowAllProperty =
            DependencyProperty.Register("ShowAll", typeof(bool), typeof(LocationMapControl), new PropertyMetadata(true, new PropertyChangedCallback(ShowAllChangedIntern)));

        /// <summary>
        /// The static metadata callback forwards to the instance, which rebuilds the map.
        /// </summary>
        private static void ShowAllChangedIntern(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LocationMapControl c = (LocationMapControl)d;
            c.ShowAllChanged();
        }

        private void ShowAllChanged()
        {
            Init();
        }

        /// <summary>
        /// puts all locations on the map except the one that is currently
        /// edited. The other locations are shown transparent, the widget geofence is shown red. 
        /// </summary>
        private void PutLocationsOnMap()
        {
            // Draws every location except the edited one, matched by LocationID; when Location is
            // null, none is skipped. The drawn objects cannot be selected, so only the three edit
            // objects react to the mouse.
            foreach (ElneRel.SmartDispo.BusinessObjects.Location loc in Model.Instance.LocationList)
            {
                if (Location == null || Location.LocationID != loc.LocationID)
                {
                    // Locations whose end date lies more than 7 days in the past are hidden; for
                    // example, one ending 8 days ago is skipped, while one ending 6 days ago is
                    // still shown.
                    if (loc.EndDate.HasValue && loc.EndDate.Value.AddDays(7) < DateTime.Now)
                    {
                        continue;// skip old locations            
                    }
                    // A polygon takes precedence over a radius, and a radius over a plain point,
                    // when deciding which shape represents a location.
                    if (!String.IsNullOrEmpty(loc.Geofence))
                    {
                        PolygonObject poly = new PolygonObject();
                        poly.FromJSON(loc.Geofence);
                        poly.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(40, 200, 0, 0));
                        poly.Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(200, 200, 0, 0));
                        poly.Name = loc.Name;
                        poly.DataObject = loc;
                        poly.IsSelectable = false;
                        map.GeoObjectList.Add(poly);
                    }
                    else if (loc.GeofenceRadius.HasValue)
                    {
                        CircleObject circle = new CircleObject();
                        circle.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(40, 200, 0, 0));
                        circle.Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(200, 200, 0, 0));
                        circle.HoverFill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(40, 200, 0, 0));
                        circle.StrokeThickness = 2;
                        circle.Point = new Point3D(loc.Longitude, loc.Latitude, 0);
                        circle.Radius = loc.GeofenceRadius.Value;
                        circle.Name = loc.Name;
                        circle.DataObject = loc;
                        circle.IsSelectable = false;
                        map.GeoObjectList.Add(circle);
                    }
                    else
                    {
                        PointObject point = new PointObject(PointObject.PointType.Square);
                        point.Point = new Point3D(loc.Longitude, loc.Latitude, 0);
                        point.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(200, 200, 200, 0));
                        point.Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(200, 200, 0, 0));
                        point.Name = loc.Name;
                        point.DataObject = loc;
                        point.IsSelectable = false;
                        map.GeoObjectList.Add(point);
                    }
                }
            }
        }

        /// <summary>
        /// clears everything on the map and re-puts the elements on the map
        /// </summary>
        private void Init()
        {
            // Clearing the undo queue stops undo on the map from bringing back objects from the
            // previous rebuild.
            map.GeoObjectList.Clear();
            map.ClearUndoQueue();
            if (ShowAll)
            {
                PutLocationsOnMap();
            }
            // The edit objects are added even when Location is null; UpdateMapView decides whether
            // they are visible.
            map.GeoObjectList.Add(this.locPoint);
            map.GeoObjectList.Add(this.locCircle);
            map.GeoObjectList.Add(this.locPoly);
        }

        private void LocationMap_MapLayerInitialized(object sender, EventArgs e)
        {
            Init();
        }

        /// <summary>
        /// The location being shown or edited. Setting it swaps the PropertyChanged subscription,
        /// rebuilds the map and repositions the view.
        /// </summary>
        public ElneRel.SmartDispo.BusinessObjects.Location Location
        {
            get { return (ElneRel.SmartDispo.BusinessObjects.Location)GetValue(LocationProperty); }
            set { SetValue(LocationProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Location.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LocationProperty =
            DependencyProperty.Register("Location", typeof(ElneRel.SmartDispo.BusinessObjects.Location), typeof(LocationMapControl),
                new PropertyMetadata(null, new PropertyChangedCallback((o, e) =>
                {
                    LocationMapControl c = (LocationMapControl)o;
                    ElneRel.SmartDispo.BusinessObjects.Location oldLoc = e.OldValue as ElneRel.SmartDispo.BusinessObjects.Location;
                    // Unsubscribing stops coordinate changes on the old location from moving this
                    // control's objects.
                    if (oldLoc != null) oldLoc.PropertyChanged -= c.NewLoc_PropertyChanged;
                    ElneRel.SmartDispo.BusinessObjects.Location newLoc = e.NewValue as ElneRel.SmartDispo.BusinessObjects.Location;
                    if (newLoc != null)
                    {
                        // Init runs before the subscription and the toggle reset, so the other
                        // locations are redrawn without the new one.
                        c.Init();
                        newLoc.PropertyChanged += c.NewLoc_PropertyChanged;
                        if (c.EditMode && c.Location != null)
                        {
                            // Drops any pending follow-up geocode for the previous location; a
                            // request that is still running is discarded by the callback's state
                            // check.
                            c.needNewAddress = false;
                            // Setting the toggles from data must not trigger the Tb*_Checked
                            // handlers, which would change visibility and selection on their own.
                            c.internChange = true;
                            c.tbCircle.IsChecked = c.Location.GeofenceRadius.HasValue;
                            c.tbPolygon.IsChecked = String.IsNullOrEmpty(c.Location.Geofence) == false;
                            // The point toggle is checked only when the location has neither a
                            // radius nor a polygon; if both are set, circle and polygon are both
                            // checked.
                            c.tbPoint.IsChecked = !c.tbCircle.IsChecked.Value && !c.tbPolygon.IsChecked.Value;
                            c.tbAddBetween.IsChecked = false;
                            c.tbAddPoint.IsChecked = false;
                            c.map.CurrentMouseAction = Map.MouseAction.Select;

                            c.internChange = false;
                        }
                    }
                    // Runs even when the new value is null, which hides the edit objects and moves
                    // the map to the overview.
                    c.UpdateMapView();
                })));

        #endregion dependency properties. 

        /// <summary>
        /// Reacts to coordinate changes made outside the map, such as SetLocationPositionFromMouse;
        /// changes written by the geometry handlers arrive while internChange is set and are
        /// ignored.
        /// </summary>
        private void NewLoc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!internChange)
            {
                if (e.PropertyName == "Longitude" || e.PropertyName == "Latitude")
                {
                    internChange = true;
                    this.locCircle.Point = new Point3D(Location.Longitude, Location.Latitude, 0);
                    this.locPoint.Point = new Point3D(Location.Longitude, Location.Latitude, 0);
                    // In circle mode the point marker stays hidden and the circle shows the
                    // position.
                    this.locPoint.Visible = !tbCircle.IsChecked.Value;
                    // In polygon mode the map is not recentered on the point, so the polygon being
                    // edited stays in view.
                    if (!tbPolygon.IsChecked.Value)
                    {
                        map.moveToGeo(new WMGeo.Point2D(Location.Longitude, Location.Latitude), 14);
                    }
                    UpdateMapView();
                    internChange = false;
                }
            }
        }

        /// <summary>
        /// Defaults to false; when false, map edits are not written back to Location and the
        /// selection is cleared by UpdateMapView.
        /// </summary>
        public bool EditMode
        {
            get { return (bool)GetValue(EditModeProperty); }
            set { SetValue(EditModeProperty, value); }
        }

        // Using a DependencyProperty as the backing store for EditMode.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty EditModeProperty =
            DependencyProperty.Register("EditMode", typeof(bool), typeof(LocationMapControl), new PropertyMetadata(false, new PropertyChangedCallback((o, e) =>
            {
                LocationMapControl c = (LocationMapControl)o;
                // Nothing happens here when edit mode is turned off or no location is set.
                if (c.EditMode && c.Location != null)
                {
                    c.internChange = true;
                    c.tbCircle.IsChecked = c.Location.GeofenceRadius.HasValue;
                    c.tbPolygon.IsChecked = String.IsNullOrEmpty(c.Location.Geofence) == false;
                    c.tbPoint.IsChecked = !c.tbCircle.IsChecked.Value && !c.tbPolygon.IsChecked.Value;
                    c.tbAddBetween.IsChecked = false;
                    // Add-point mode starts on its own only for an empty polygon; for example, a
                    // newly chosen polygon with 0 points lets clicks add vertices right away.
                    c.tbAddPoint.IsChecked = c.tbPolygon.IsChecked.Value && c.locPoly.PointCount == 0;
                    if (c.tbPolygon.IsChecked.Value)
                    {
                        c.map.SelectedObject = c.locPoly;
                        if (c.tbAddPoint.IsChecked.Value)
                        {
                            c.map.CurrentMouseAction = Map.MouseAction.AddLinePoint;
                        }
                        else
                        {
                            c.map.CurrentMouseAction = Map.MouseAction.Select;
                        }
                    }
                    // Each object whose toggle is checked is marked as selected on the map.
                    if (c.tbCircle.IsChecked.Value)
                    {
                        c.locCircle.Selected = true;
                    }
                    if (c.tbPolygon.IsChecked.Value)
                    {
                        c.locPoly.Selected = true;
                    }
                    if (c.tbPoint.IsChecked.Value)
                    {
                        c.locPoint.Selected = true;
                    }
                    c.internChange = false;
                }
            })));

        /// <summary>
        /// clears the geofence values of the current location that do not belong to the selected geofence type
        /// </summary>
        public void SaveFinal()
        {
            // Requires a Location whenever EditMode is true. A polygon is kept only with at least
            // 3 points; with fewer, the checks fall through, so if circle is not checked both
            // geofence values are cleared and the location stays a plain point.
            if (EditMode)
            {
                if (tbPolygon.IsChecked.Value && locPoly.PointCount >= 3)
                {
                    Location.GeofenceRadius = null;
                }
                else if (tbCircle.IsChecked.Value)
                {
                    Location.Geofence = null;
                }
                else
                {
                    Location.Geofence = null;
                    Location.GeofenceRadius = null;
                }

            }
        }

        /// <summary>
        /// Writes the mouse position directly; because internChange is not set,
        /// NewLoc_PropertyChanged then moves the map objects and the view.
        /// </summary>
        public void SetLocationPositionFromMouse()
        {
            if (Location != null && EditMode)
            {
                Location.Longitude = map.CurrentMousePosGeo.X;
                Location.Latitude = map.CurrentMousePosGeo.Y;
            }
        }

        /// <summary>
        /// sets the location of the map control to the actual value of the location
        /// </summary>
        private void UpdateMapView()
        {
            // Hiding everything and emptying the polygon first means stale shapes never remain,
            // and the polygon is rebuilt from JSON rather than added to.
            this.locPoint.Visible = false;
            this.locCircle.Visible = false;
            this.locPoly.Visible = false;
            locPoly.removeAllPoints();
            if (!EditMode)
            {
                map.SelectedObject = null;
            }

            // Before the control is loaded, the objects stay hidden and the map is not moved.
            if (!IsLoaded || map == null)
            {
                return;
            }

            // A location with an invalid coordinate is shown the same way as no location at all.
            if (Location != null && Location.Coordinate.Valid)
            {
                locCircle.DataObject = Location;
                locPoly.DataObject = Location;
                locPoint.DataObject = Location;
                locCircle.Name = locPoint.Name = Location.Name;
                locCircle.Point = new Point3D(Location.Longitude, Location.Latitude, 0);
                locPoint.Point = new Point3D(Location.Longitude, Location.Latitude, 0);
                // The radius is checked first, so the circle is shown and the map zooms to fit it.
                if (Location.GeofenceRadius.HasValue)
                {
                    this.locCircle.Visible = true;
                    locCircle.Radius = Location.GeofenceRadius.Value;
                    map.zoomTo(locCircle.BoundingBox);
                }
                else if (!String.IsNullOrEmpty(Location.Geofence))
                {
                    locPoly.FromJSON(Location.Geofence);
                    this.locPoly.Visible = true;
                    // In polygon mode the point marker stays visible together with the polygon.
                    this.locPoint.Visible = true;
                    map.zoomTo(locPoly.BoundingBox);
                }
                else
                {
                    this.locPoint.Visible = true;
                    // A plain point is centered at zoom level 16.
                    map.moveToGeo(locPoint.PointGeo2D, 16);
                }
            }
            else
            {
                // Without a valid location, the map falls back to a fixed center at zoom level 4.
                map.moveToGeo(new Point2D(10.19875, 50.23921), 4);
            }
        }

        /// <summary>
        /// The three shape toggles act as a group: checking one unchecks the others. Unchecking
        /// polygon or circle while the other is also unchecked falls back to the point toggle.
        /// </summary>
        private void TbPolygon_Checked(object sender, RoutedEventArgs e)
        {
            if (internChange)
            {
                return;
            }
            if (Location != null)
            {
                if (tbPolygon.IsChecked.Value)
                {
                    tbPoint.IsChecked = false;
                    tbCircle.IsChecked = false;
                    this.locPoly.Visible = true;
                    this.locPoint.Visible = true;
                    map.SelectedObject = locPoly;
                }
                else
                {
                    this.locPoly.Visible = false;
                    if (!tbCircle.IsChecked.Value) { this.locPoint.Visible = true; tbPoint.IsChecked = true; }
                }
            }
        }

        private void TbCircle_Checked(object sender, RoutedEventArgs e)
        {
            if (internChange)
            {
                return;
            }
            if (Location != null)
            {
                if (tbCircle.IsChecked.Value)
                {
                    tbPoint.IsChecked = false;
                    tbPolygon.IsChecked = false;
                    this.locCircle.Visible = true;
                    // The new circle takes its radius from the spRadius spinner instead of from
                    // the location.
                    locCircle.Radius = spRadius.Value;
                    this.locPoint.Visible = false;
                    map.SelectedObject = locCircle;
                }
                else
                {
                    this.locCircle.Visible = false;
                    if (!tbPolygon.IsChecked.Value) { this.locPoint.Visible = true; tbPoint.IsChecked = true; }
                }
            }
        }

        private void TbPoint_Checked(object sender, RoutedEventArgs e)
        {
            if (internChange)
            {
                return;
            }
            if (Location != null)
            {
                if (tbPoint.IsChecked.Value)
                {
                    this.locPoint.Visible = true;
                    this.locCircle.Visible = false;
                    this.locPoly.Visible = false;
                    tbCircle.IsChecked = false;
                    tbPolygon.IsChecked = false;
                }
                else
                {
                    // Unchecking point while the other two are unchecked checks it again, so these
                    // handlers keep at least one shape toggle checked.
                    if (!tbPolygon.IsChecked.Value)
                    {
                        if (!tbCircle.IsChecked.Value)
                        {
                            tbPoint.IsChecked = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Add-point and add-between are mutually exclusive and take effect only in polygon mode,
        /// where they switch the map's mouse action; unchecking either returns the map to Select.
        /// </summary>
        private void TbAddPoint_Checked(object sender, RoutedEventArgs e)
        {
            if (internChange)
            {
                return;
            }
            if (Location != null)
            {
                if (tbPolygon.IsChecked.Value)
                {
                    map.SelectedObject = locPoly;
                    tbAddBetween.IsChecked = false;
                    map.CurrentMouseAction = (tbAddPoint.IsChecked.Value) ? Map.MouseAction.AddLinePoint : Map.MouseAction.Select;
                }
            }
        }

        private void TbAddBetween_Checked(object sender, RoutedEventArgs e)
        {
            if (internChange)
            {
                return;
            }
            if (Location != null)
            {
                if (tbPolygon.IsChecked.Value)
                {
                    map.SelectedObject = locPoly;
                    tbAddPoint.IsChecked = false;
                    map.CurrentMouseAction = (tbAddBetween.IsChecked.Value) ? Map.MouseAction.AddLinePointBetween : Map.MouseAction.Select;
                }
            }
        }

        /// <summary>
        /// Ignored while the control sets values itself and before it is loaded; in edit mode the
        /// new radius reaches Location through LocCircle_PropertyChanged.
        /// </summary>
        private void SpRadius_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (internChange)
            {
                return;
            }
            if (!IsLoaded) return;

            locCircle.Radius = spRadius.Value;
        }

        private void BtDeletePoint_Click(object sender, RoutedEventArgs e)
        {
            // The map removes a line point itself; any resulting change to the polygon reaches
            // Location only through LocPoly_ObjectGeoChanged.
            map.DeleteLinePoint();
        }
    }
}
