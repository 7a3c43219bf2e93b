// Stand-in for the WWS.Maps library (CircleObject), written from the client's calls.
using System;
using System.Windows;
using System.Windows.Media;
using WMGeo;
using WWS.Maps.GeoObjects;

namespace WWS.Maps
{
    /// <summary>
    /// A circle of Radius metres around a geo point (a geofence, say). It is filled with
    /// HoverFill while the mouse is over it and outlined with SelectedStrokeThickness while
    /// selected; a drag moves its centre.
    /// </summary>
    public class CircleObject : GeoObject
    {
        private const double MetresPerDegreeLatitude = Map.EarthRadius * Math.PI / 180;
        private Point3D _point = new Point3D(0, 0, 0);
        private double _radius;
        private Brush _hoverFill;
        private double _selectedStrokeThickness = 2;

        /// <summary>
        /// The centre: X longitude, Y latitude, Z height.
        /// </summary>
        public Point3D Point
        {
            get { return _point; }
            set { Set(ref _point, value); }
        }

        /// <summary>
        /// Radius in metres.
        /// </summary>
        public double Radius
        {
            get { return _radius; }
            set { Set(ref _radius, value); }
        }

        public Brush HoverFill
        {
            get { return _hoverFill; }
            set { Set(ref _hoverFill, value); }
        }

        public double SelectedStrokeThickness
        {
            get { return _selectedStrokeThickness; }
            set { Set(ref _selectedStrokeThickness, value); }
        }

        public override Rect BoundingBox
        {
            get
            {
                double dLat = _radius / MetresPerDegreeLatitude;
                double dLon = dLat / Math.Max(0.01, Math.Cos(_point.Y * Math.PI / 180));
                return new Rect(_point.X - dLon, _point.Y - dLat, 2 * dLon, 2 * dLat);
            }
        }

        private double PixelRadius(Map map)
        {
            return _radius / map.MetresPerPixel(_point.Y);
        }

        internal override void Render(DrawingContext dc, Map map)
        {
            double r = PixelRadius(map);
            dc.DrawEllipse(IsHovered && _hoverFill != null ? _hoverFill : Fill,
                MakePen(Stroke, Selected ? _selectedStrokeThickness : StrokeThickness),
                map.GeoToPixel(_point.X, _point.Y), r, r);
        }

        internal override bool HitTest(Point pixel, Map map)
        {
            return (pixel - map.GeoToPixel(_point.X, _point.Y)).Length <= Math.Max(6, PixelRadius(map));
        }

        internal override bool StartDrag(Point pixel, Map map)
        {
            return true;
        }

        internal override void DragTo(Point2D geo)
        {
            Point = new Point3D(geo.X, geo.Y, _point.Z);
        }

        internal override Action Snapshot()
        {
            Point3D oldPoint = _point;
            double oldRadius = _radius;
            return () => { Point = oldPoint; Radius = oldRadius; };
        }
    }
}
