// Stand-in for the WWS.Maps library (WWS.Maps.GeoObjects.GeoObject), written from the client's
// calls.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using WMGeo;

namespace WWS.Maps.GeoObjects
{
    /// <summary>
    /// Something drawn on a Map at geo coordinates. DataObject is the client's object behind it,
    /// shown by the map's hover box. Only selectable objects can be selected by a click, and only
    /// selected ones dragged; a drag that moved the object ends with ObjectGeoChanged.
    /// </summary>
    public abstract class GeoObject : INotifyPropertyChanged
    {
        private string _name;
        private object _dataObject;
        private bool _isSelectable = true;
        private bool _visible = true;
        private bool _selected;
        private Brush _fill;
        private Brush _stroke = Brushes.Black;
        private double _strokeThickness = 1;

        public event PropertyChangedEventHandler PropertyChanged;

        public event RoutedPropertyChangedEventHandler<object> OnDataObjectChanged;

        public event EventHandler ObjectGeoChanged;

        public string Name
        {
            get { return _name; }
            set { Set(ref _name, value); }
        }

        public object DataObject
        {
            get { return _dataObject; }
            set
            {
                object old = _dataObject;
                Set(ref _dataObject, value);
                OnDataObjectChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<object>(old, value));
            }
        }

        public bool IsSelectable
        {
            get { return _isSelectable; }
            set { Set(ref _isSelectable, value); }
        }

        public bool Visible
        {
            get { return _visible; }
            set { Set(ref _visible, value); }
        }

        public bool Selected
        {
            get { return _selected; }
            set { Set(ref _selected, value); }
        }

        public Brush Fill
        {
            get { return _fill; }
            set { Set(ref _fill, value); }
        }

        public Brush Stroke
        {
            get { return _stroke; }
            set { Set(ref _stroke, value); }
        }

        public double StrokeThickness
        {
            get { return _strokeThickness; }
            set { Set(ref _strokeThickness, value); }
        }

        /// <summary>
        /// The geo extent: X/Left the smallest longitude, Y/Top the smallest latitude; empty for
        /// an object without a place of its own.
        /// </summary>
        public virtual Rect BoundingBox
        {
            get { return Rect.Empty; }
        }

        /// <summary>
        /// Set by the map while the mouse is over the object.
        /// </summary>
        internal bool IsHovered { get; set; }

        internal virtual void Render(DrawingContext dc, Map map)
        {
        }

        internal virtual bool HitTest(Point pixel, Map map)
        {
            return false;
        }

        /// <summary>
        /// Starts a drag at the pixel; false when the object cannot be dragged from there.
        /// </summary>
        internal virtual bool StartDrag(Point pixel, Map map)
        {
            return false;
        }

        internal virtual void DragTo(Point2D geo)
        {
        }

        /// <summary>
        /// An action that puts the geometry back as it is now.
        /// </summary>
        internal virtual Action Snapshot()
        {
            return () => { };
        }

        internal void RaiseObjectGeoChanged()
        {
            ObjectGeoChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            OnPropertyChanged(propertyName);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected static Pen MakePen(Brush brush, double thickness)
        {
            return brush == null ? null : new Pen(brush, thickness);
        }
    }

    /// <summary>
    /// Data object kind of a location's navigation point, told apart by the hover box.
    /// </summary>
    public class Location_NavPoint
    {
    }
}
