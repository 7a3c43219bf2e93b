// Stand-in for the WWS.Maps library (PolygonObject), written from the client's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using WMGeo;
using WWS.Maps.GeoObjects;

namespace WWS.Maps
{
    /// <summary>
    /// A closed polygon of geo points (a geofence, say). While selected its points show as edit
    /// points (the first and last in their own fills, the selected one with its own outline); a
    /// drag moves an edit point, and the map adds, inserts and deletes points.
    /// </summary>
    public class PolygonObject : GeoObject
    {
        private const double EditPointRadius = 4;
        private static readonly Regex Number = new Regex(@"-?\d+(\.\d+)?([eE][-+]?\d+)?");
        private readonly List<Point2D> _points = new List<Point2D>();
        private int _selectedPoint = -1;
        private Brush _editPointFill = Brushes.White;
        private Brush _startEditPointFill = Brushes.White;
        private Brush _endEditPointFill = Brushes.White;
        private Brush _editPointSelectedStroke = Brushes.Red;
        private double _editPointSelectedStrokeThickness = 2;

        public Brush EditPointFill
        {
            get { return _editPointFill; }
            set { Set(ref _editPointFill, value); }
        }

        public Brush StartEditPointFill
        {
            get { return _startEditPointFill; }
            set { Set(ref _startEditPointFill, value); }
        }

        public Brush EndEditPointFill
        {
            get { return _endEditPointFill; }
            set { Set(ref _endEditPointFill, value); }
        }

        public Brush EditPointSelectedStroke
        {
            get { return _editPointSelectedStroke; }
            set { Set(ref _editPointSelectedStroke, value); }
        }

        public double EditPointSelectedStrokeThickness
        {
            get { return _editPointSelectedStrokeThickness; }
            set { Set(ref _editPointSelectedStrokeThickness, value); }
        }

        public int PointCount
        {
            get { return _points.Count; }
        }

        public override Rect BoundingBox
        {
            get
            {
                if (_points.Count == 0)
                    return Rect.Empty;
                return new Rect(new Point(_points.Min(p => p.X), _points.Min(p => p.Y)), new Point(_points.Max(p => p.X), _points.Max(p => p.Y)));
            }
        }

        public void removeAllPoints()
        {
            _points.Clear();
            _selectedPoint = -1;
            OnPropertyChanged("PointCount");
        }

        /// <summary>
        /// The points as JSON, longitude before latitude: with geoJson a GeoJSON polygon
        /// {"type":"Polygon","coordinates":[[[lon,lat],...]]}, otherwise the bare list
        /// [[lon,lat],...]; closeRing repeats the first point at the end.
        /// </summary>
        public string ToJSON(bool geoJson, bool closeRing)
        {
            List<Point2D> ring = new List<Point2D>(_points);
            if (closeRing && ring.Count > 0)
                ring.Add(ring[0]);
            StringBuilder json = new StringBuilder("[");
            for (int i = 0; i < ring.Count; i++)
            {
                if (i > 0)
                    json.Append(',');
                json.Append('[').Append(ring[i].X.ToString("R", CultureInfo.InvariantCulture)).Append(',')
                    .Append(ring[i].Y.ToString("R", CultureInfo.InvariantCulture)).Append(']');
            }
            json.Append(']');
            return geoJson ? "{\"type\":\"Polygon\",\"coordinates\":[" + json + "]}" : json.ToString();
        }

        /// <summary>
        /// Takes the points from either form ToJSON writes; a closing point equal to the first is
        /// dropped.
        /// </summary>
        public void FromJSON(string json)
        {
            _points.Clear();
            _selectedPoint = -1;
            List<double> numbers = Number.Matches(json ?? "").Cast<Match>()
                .Select(m => double.Parse(m.Value, CultureInfo.InvariantCulture)).ToList();
            for (int i = 0; i + 1 < numbers.Count; i += 2)
                _points.Add(new Point2D(numbers[i], numbers[i + 1]));
            if (_points.Count > 1 && _points[0].X == _points[_points.Count - 1].X && _points[0].Y == _points[_points.Count - 1].Y)
                _points.RemoveAt(_points.Count - 1);
            OnPropertyChanged("PointCount");
        }

        #region editing (called by the map)
        internal int SelectedPointIndex
        {
            get { return _selectedPoint; }
            set { Set(ref _selectedPoint, value); }
        }

        internal void InsertPoint(int index, Point2D geo)
        {
            _points.Insert(index, geo);
            SelectedPointIndex = index;
            OnPropertyChanged("PointCount");
        }

        internal void RemoveSelectedPoint()
        {
            _points.RemoveAt(_selectedPoint);
            SelectedPointIndex = Math.Min(_selectedPoint, _points.Count - 1);
            OnPropertyChanged("PointCount");
        }

        /// <summary>
        /// Index of the edge (from point i to point i+1, the last one closing the ring) nearest to
        /// the pixel.
        /// </summary>
        internal int NearestEdge(Point pixel, Map map)
        {
            int best = 0;
            double bestDistance = double.MaxValue;
            for (int i = 0; i < _points.Count; i++)
            {
                Point a = map.GeoToPixel(_points[i].X, _points[i].Y);
                Point b = map.GeoToPixel(_points[(i + 1) % _points.Count].X, _points[(i + 1) % _points.Count].Y);
                Vector ab = b - a;
                double t = ab.LengthSquared > 0 ? Math.Max(0, Math.Min(1, Vector.Multiply(pixel - a, ab) / ab.LengthSquared)) : 0;
                double distance = (pixel - (a + t * ab)).Length;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = i;
                }
            }
            return best;
        }

        private int EditPointAt(Point pixel, Map map)
        {
            for (int i = 0; i < _points.Count; i++)
                if ((pixel - map.GeoToPixel(_points[i].X, _points[i].Y)).Length <= EditPointRadius + 2)
                    return i;
            return -1;
        }
        #endregion

        internal override void Render(DrawingContext dc, Map map)
        {
            List<Point> pixels = _points.Select(p => map.GeoToPixel(p.X, p.Y)).ToList();
            if (pixels.Count > 1)
            {
                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext context = geometry.Open())
                {
                    context.BeginFigure(pixels[0], true, true);
                    context.PolyLineTo(pixels.Skip(1).ToList(), true, false);
                }
                dc.DrawGeometry(Fill, MakePen(Stroke, StrokeThickness), geometry);
            }
            if (!Selected)
                return;
            for (int i = 0; i < pixels.Count; i++)
            {
                Brush fill = i == 0 ? _startEditPointFill : i == pixels.Count - 1 ? _endEditPointFill : _editPointFill;
                Pen pen = i == _selectedPoint ? MakePen(_editPointSelectedStroke, _editPointSelectedStrokeThickness) : MakePen(Brushes.Black, 1);
                dc.DrawEllipse(fill, pen, pixels[i], EditPointRadius, EditPointRadius);
            }
        }

        internal override bool HitTest(Point pixel, Map map)
        {
            if (EditPointAt(pixel, map) >= 0)
                return true;
            // Inside test: a ray to the right crosses the edges an odd number of times.
            bool inside = false;
            for (int i = 0, j = _points.Count - 1; i < _points.Count; j = i++)
            {
                Point a = map.GeoToPixel(_points[i].X, _points[i].Y);
                Point b = map.GeoToPixel(_points[j].X, _points[j].Y);
                if ((a.Y > pixel.Y) != (b.Y > pixel.Y) && pixel.X < (b.X - a.X) * (pixel.Y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>
        /// Only an edit point can be dragged; it becomes the selected point.
        /// </summary>
        internal override bool StartDrag(Point pixel, Map map)
        {
            int index = EditPointAt(pixel, map);
            if (index < 0)
                return false;
            SelectedPointIndex = index;
            return true;
        }

        internal override void DragTo(Point2D geo)
        {
            _points[_selectedPoint] = geo;
            OnPropertyChanged("Points");
        }

        internal override Action Snapshot()
        {
            List<Point2D> old = new List<Point2D>(_points);
            int oldSelected = _selectedPoint;
            return () =>
            {
                _points.Clear();
                _points.AddRange(old);
                SelectedPointIndex = oldSelected;
                OnPropertyChanged("PointCount");
            };
        }
    }
}
