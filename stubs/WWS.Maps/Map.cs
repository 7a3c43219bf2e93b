// Stand-in for the WWS.Maps library (Map), written from the client's calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WMGeo;
using WWS.Maps.GeoObjects;

namespace WWS.Maps
{
    /// <summary>
    /// A slippy map in Web Mercator: 256 pixel tiles at zoom levels 1..19, addressed by quad key,
    /// read from Caching (there is no download; without a tile, or without Caching, the plain
    /// background shows), with the objects of GeoObjectList drawn on top.
    /// Mouse: drag the empty map to move it, wheel to zoom around the mouse, click a selectable
    /// object to select it, drag a selected object (a polygon by its edit points) to move it; in
    /// the AddLinePoint/AddLinePointBetween actions a click adds a point to the selected polygon
    /// at its end / in its nearest edge. Ctrl+Z undoes the last change of an object's geometry.
    /// PointCoordText, if set, follows the mouse over objects as hover box.
    /// </summary>
    public class Map : Canvas
    {
        public enum MouseAction
        {
            Select,
            AddLinePoint,
            AddLinePointBetween,
        }

        internal const double EarthRadius = 6378137;
        private const int TileSize = 256;
        private const int MinZoom = 1;
        private const int MaxZoom = 19;
        private const double MaxLatitude = 85.05112878;
        private const string LayerKey = "road";

        private readonly Dictionary<string, ImageSource> _tiles = new Dictionary<string, ImageSource>();
        private readonly Stack<Action> _undo = new Stack<Action>();
        private readonly ContentPresenter _hoverBox = new ContentPresenter { IsHitTestVisible = false, Visibility = Visibility.Collapsed };
        private MapCaching _caching;
        private Point2D _center = new Point2D(0, 0);
        private int _zoom = 4;
        private GeoObject _selectedObject;
        private GeoObject _hovered;
        private TemplatedPointObject _pointCoordText;
        private bool _layerInitialized;
        private Point? _panStart;
        private Point _panStartWorld;
        private GeoObject _dragObject;
        private Action _dragUndo;
        private bool _dragMoved;

        public Map()
        {
            ClipToBounds = true;
            Focusable = true;
            Background = new SolidColorBrush(Color.FromRgb(0xE8, 0xE6, 0xE1));
            Children.Add(_hoverBox);
            GeoObjectList = new ObservableCollection<GeoObject>();
            GeoObjectList.CollectionChanged += GeoObjectList_CollectionChanged;
            CurrentMousePosGeo = new Point2D(0, 0);
            Loaded += (s, e) =>
            {
                if (!_layerInitialized)
                {
                    _layerInitialized = true;
                    MapLayerInitialized?.Invoke(this, EventArgs.Empty);
                }
            };
        }

        /// <summary>
        /// Raised once, when the map is loaded and its tile layer ready.
        /// </summary>
        public event EventHandler MapLayerInitialized;

        /// <summary>
        /// Culture of the map's labels and of geocoding, e.g. "de-DE".
        /// </summary>
        public static string MapCulture { get; set; } = CultureInfo.CurrentUICulture.Name;

        public MapCaching Caching
        {
            get { return _caching; }
            set
            {
                _caching = value;
                _tiles.Clear();
                InvalidateVisual();
            }
        }

        /// <summary>
        /// The geo point (X longitude, Y latitude) in the middle of the map.
        /// </summary>
        public Point2D MapCenterGeo
        {
            get { return _center; }
            set
            {
                _center = new Point2D(value.X, Math.Max(-MaxLatitude, Math.Min(MaxLatitude, value.Y)));
                InvalidateVisual();
            }
        }

        public ObservableCollection<GeoObject> GeoObjectList { get; private set; }

        /// <summary>
        /// The object that edits apply to; setting it selects it and unselects the one before.
        /// </summary>
        public GeoObject SelectedObject
        {
            get { return _selectedObject; }
            set
            {
                if (_selectedObject != null)
                    _selectedObject.Selected = false;
                _selectedObject = value;
                if (_selectedObject != null)
                    _selectedObject.Selected = true;
            }
        }

        public MouseAction CurrentMouseAction { get; set; }

        /// <summary>
        /// Geo position of the mouse when it last moved over the map.
        /// </summary>
        public Point2D CurrentMousePosGeo { get; private set; }

        public TemplatedPointObject PointCoordText
        {
            get { return _pointCoordText; }
            set
            {
                _pointCoordText = value;
                _hoverBox.Content = value;
                _hoverBox.ContentTemplate = value?.Template;
            }
        }

        #region moving and zooming
        public void moveToGeo(Point2D geo, int zoom)
        {
            _zoom = Math.Max(MinZoom, Math.Min(MaxZoom, zoom));
            MapCenterGeo = geo;
        }

        public void MoveToGeo(Point2D geo)
        {
            MapCenterGeo = geo;
        }

        /// <summary>
        /// Centres the geo box (X longitude, Y latitude) and takes the highest zoom at which it
        /// fits into nine tenths of the map. An empty box changes nothing.
        /// </summary>
        public void zoomTo(Rect box)
        {
            if (box.IsEmpty)
                return;
            int zoom = MaxZoom;
            for (; zoom > MinZoom; zoom--)
            {
                Point a = World(box.Left, box.Top, zoom);
                Point b = World(box.Right, box.Bottom, zoom);
                if (Math.Abs(b.X - a.X) <= ActualWidth * 0.9 && Math.Abs(b.Y - a.Y) <= ActualHeight * 0.9)
                    break;
            }
            Point p0 = World(box.Left, box.Top, zoom);
            Point p1 = World(box.Right, box.Bottom, zoom);
            moveToGeo(FromWorld((p0.X + p1.X) / 2, (p0.Y + p1.Y) / 2, zoom), zoom);
        }
        #endregion

        #region Web Mercator
        /// <summary>
        /// World pixel of a geo point at a zoom level: the world is 256 * 2^zoom pixels wide and
        /// high, x growing east from longitude -180, y growing south from latitude 85.05.
        /// </summary>
        internal static Point World(double longitude, double latitude, int zoom)
        {
            double size = (double)TileSize * (1 << zoom);
            double sin = Math.Sin(Math.Max(-MaxLatitude, Math.Min(MaxLatitude, latitude)) * Math.PI / 180);
            return new Point((longitude + 180) / 360 * size, (0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI)) * size);
        }

        internal static Point2D FromWorld(double x, double y, int zoom)
        {
            double size = (double)TileSize * (1 << zoom);
            double latitude = 90 - 360 * Math.Atan(Math.Exp(-(0.5 - y / size) * 2 * Math.PI)) / Math.PI;
            return new Point2D(x / size * 360 - 180, latitude);
        }

        /// <summary>
        /// Quad key of a tile: one digit per zoom level, from the tile's x and y bits.
        /// </summary>
        internal static string QuadKey(int tileX, int tileY, int zoom)
        {
            StringBuilder key = new StringBuilder(zoom);
            for (int i = zoom; i > 0; i--)
            {
                int mask = 1 << (i - 1);
                key.Append((char)('0' + ((tileX & mask) != 0 ? 1 : 0) + ((tileY & mask) != 0 ? 2 : 0)));
            }
            return key.ToString();
        }

        /// <summary>
        /// Pixel in this control of a geo point.
        /// </summary>
        internal Point GeoToPixel(double longitude, double latitude)
        {
            Point p = World(longitude, latitude, _zoom);
            Point c = World(_center.X, _center.Y, _zoom);
            return new Point(p.X - c.X + ActualWidth / 2, p.Y - c.Y + ActualHeight / 2);
        }

        internal Point2D PixelToGeo(Point pixel)
        {
            Point c = World(_center.X, _center.Y, _zoom);
            return FromWorld(pixel.X - ActualWidth / 2 + c.X, pixel.Y - ActualHeight / 2 + c.Y, _zoom);
        }

        /// <summary>
        /// Ground metres per pixel at a latitude.
        /// </summary>
        internal double MetresPerPixel(double latitude)
        {
            return Math.Cos(latitude * Math.PI / 180) * 2 * Math.PI * EarthRadius / ((double)TileSize * (1 << _zoom));
        }
        #endregion

        #region drawing
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (_caching != null && _caching.IsOpen())
            {
                Point c = World(_center.X, _center.Y, _zoom);
                double left = c.X - ActualWidth / 2;
                double top = c.Y - ActualHeight / 2;
                int count = 1 << _zoom;
                for (int y = Math.Max(0, (int)Math.Floor(top / TileSize)); y <= Math.Min(count - 1, (int)Math.Floor((top + ActualHeight) / TileSize)); y++)
                {
                    for (int x = (int)Math.Floor(left / TileSize); x <= (int)Math.Floor((left + ActualWidth) / TileSize); x++)
                    {
                        // East and west the world repeats.
                        ImageSource tile = GetTile(((x % count) + count) % count, y);
                        if (tile != null)
                            dc.DrawImage(tile, new Rect(x * TileSize - left, y * TileSize - top, TileSize, TileSize));
                    }
                }
            }
            foreach (GeoObject geoObject in GeoObjectList)
                if (geoObject.Visible)
                    geoObject.Render(dc, this);
        }

        /// <summary>
        /// A tile from the cache, decoded once; null where the cache has none.
        /// </summary>
        private ImageSource GetTile(int x, int y)
        {
            string quadKey = QuadKey(x, y, _zoom);
            ImageSource image;
            if (_tiles.TryGetValue(quadKey, out image))
                return image;
            bool noTile;
            byte[] data = _caching.getTile(LayerKey, quadKey, MapCulture, out noTile);
            if (!noTile && data != null && data.Length > 0)
            {
                try
                {
                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = new MemoryStream(data);
                    bitmap.EndInit();
                    bitmap.Freeze();
                    image = bitmap;
                }
                catch (NotSupportedException)
                {
                    // Bytes that are no image count as no tile.
                }
            }
            _tiles[quadKey] = image;
            return image;
        }

        private void GeoObjectList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (GeoObject geoObject in e.NewItems)
                {
                    geoObject.PropertyChanged -= GeoObject_PropertyChanged;
                    geoObject.PropertyChanged += GeoObject_PropertyChanged;
                }
            }
            InvalidateVisual();
        }

        private void GeoObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (GeoObjectList.Contains((GeoObject)sender))
                InvalidateVisual();
        }
        #endregion

        #region editing
        /// <summary>
        /// Forgets the changes Ctrl+Z could undo.
        /// </summary>
        public void ClearUndoQueue()
        {
            _undo.Clear();
        }

        /// <summary>
        /// Deletes the selected edit point of the selected polygon.
        /// </summary>
        public void DeleteLinePoint()
        {
            PolygonObject polygon = _selectedObject as PolygonObject;
            if (polygon == null || polygon.SelectedPointIndex < 0 || polygon.SelectedPointIndex >= polygon.PointCount)
                return;
            _undo.Push(UndoOf(polygon));
            polygon.RemoveSelectedPoint();
            polygon.RaiseObjectGeoChanged();
        }

        private void Undo()
        {
            if (_undo.Count > 0)
                _undo.Pop()();
        }

        /// <summary>
        /// An action that puts the object's geometry back as it is now and tells so.
        /// </summary>
        private static Action UndoOf(GeoObject geoObject)
        {
            Action restore = geoObject.Snapshot();
            return () =>
            {
                restore();
                geoObject.RaiseObjectGeoChanged();
            };
        }
        #endregion

        #region mouse and keyboard
        /// <summary>
        /// The topmost visible object under the pixel (the last drawn), optionally only selectable
        /// ones.
        /// </summary>
        private GeoObject ObjectAt(Point pixel, bool selectableOnly)
        {
            return GeoObjectList.Reverse().FirstOrDefault(o => o.Visible && (!selectableOnly || o.IsSelectable) && o.HitTest(pixel, this));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Focus();
            Point pixel = e.GetPosition(this);
            Point2D geo = PixelToGeo(pixel);
            PolygonObject polygon = _selectedObject as PolygonObject;
            if (polygon != null && (CurrentMouseAction == MouseAction.AddLinePoint ||
                (CurrentMouseAction == MouseAction.AddLinePointBetween && polygon.PointCount >= 2)))
            {
                _undo.Push(UndoOf(polygon));
                int index = CurrentMouseAction == MouseAction.AddLinePoint ? polygon.PointCount : polygon.NearestEdge(pixel, this) + 1;
                polygon.InsertPoint(index, geo);
                polygon.RaiseObjectGeoChanged();
                e.Handled = true;
                return;
            }

            GeoObject hit = ObjectAt(pixel, true);
            if (hit != null && hit.Selected && hit.StartDrag(pixel, this))
            {
                _dragObject = hit;
                _dragUndo = UndoOf(hit);
                _dragMoved = false;
            }
            else if (hit != null)
            {
                SelectedObject = hit;
                return;
            }
            else
            {
                _panStart = pixel;
                _panStartWorld = World(_center.X, _center.Y, _zoom);
            }
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point pixel = e.GetPosition(this);
            CurrentMousePosGeo = PixelToGeo(pixel);
            if (_dragObject != null)
            {
                if (!_dragMoved)
                {
                    _undo.Push(_dragUndo);
                    _dragMoved = true;
                }
                _dragObject.DragTo(CurrentMousePosGeo);
            }
            else if (_panStart != null)
            {
                MapCenterGeo = FromWorld(_panStartWorld.X - (pixel.X - _panStart.Value.X), _panStartWorld.Y - (pixel.Y - _panStart.Value.Y), _zoom);
            }
            else
            {
                Hover(pixel);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (_dragObject != null && _dragMoved)
                _dragObject.RaiseObjectGeoChanged();
            _dragObject = null;
            _panStart = null;
            ReleaseMouseCapture();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            SetHovered(null);
            _hoverBox.Visibility = Visibility.Collapsed;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            // The geo point under the mouse stays under it.
            Point pixel = e.GetPosition(this);
            Point2D geo = PixelToGeo(pixel);
            _zoom = Math.Max(MinZoom, Math.Min(MaxZoom, _zoom + Math.Sign(e.Delta)));
            Point world = World(geo.X, geo.Y, _zoom);
            MapCenterGeo = FromWorld(world.X - pixel.X + ActualWidth / 2, world.Y - pixel.Y + ActualHeight / 2, _zoom);
            e.Handled = true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Z && Keyboard.Modifiers == ModifierKeys.Control)
            {
                Undo();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The hover box shows the data object of the object under the mouse, beside the mouse.
        /// </summary>
        private void Hover(Point pixel)
        {
            GeoObject hovered = ObjectAt(pixel, false);
            SetHovered(hovered);
            if (_pointCoordText != null && hovered != null && hovered.DataObject != null)
            {
                _pointCoordText.DataObject = hovered.DataObject;
                SetLeft(_hoverBox, pixel.X + 12);
                SetTop(_hoverBox, pixel.Y + 12);
                _hoverBox.Visibility = Visibility.Visible;
            }
            else
            {
                _hoverBox.Visibility = Visibility.Collapsed;
            }
        }

        private void SetHovered(GeoObject hovered)
        {
            if (hovered == _hovered)
                return;
            if (_hovered != null)
                _hovered.IsHovered = false;
            _hovered = hovered;
            if (_hovered != null)
                _hovered.IsHovered = true;
            InvalidateVisual();
        }
        #endregion
    }
}
