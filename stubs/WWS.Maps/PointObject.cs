// Stand-in for the WWS.Maps library (PointObject), written from the client's calls.
using System;
using System.Windows;
using System.Windows.Media;
using WMGeo;
using WWS.Maps.GeoObjects;

namespace WWS.Maps
{
    /// <summary>
    /// A marker at one geo point, drawn as a 10 pixel shape.
    /// </summary>
    public class PointObject : GeoObject
    {
        public enum PointType
        {
            Square,
        }

        private const double Size = 10;
        private Point3D _point = new Point3D(0, 0, 0);

        public PointObject(PointType type)
        {
        }

        /// <summary>
        /// X longitude, Y latitude, Z height.
        /// </summary>
        public Point3D Point
        {
            get { return _point; }
            set { Set(ref _point, value); }
        }

        public Point2D PointGeo2D
        {
            get { return new Point2D(_point.X, _point.Y); }
        }

        public override Rect BoundingBox
        {
            get { return new Rect(_point.X, _point.Y, 0, 0); }
        }

        internal override void Render(DrawingContext dc, Map map)
        {
            Point p = map.GeoToPixel(_point.X, _point.Y);
            dc.DrawRectangle(Fill, MakePen(Stroke, Selected ? 2 * StrokeThickness : StrokeThickness),
                new Rect(p.X - Size / 2, p.Y - Size / 2, Size, Size));
        }

        internal override bool HitTest(Point pixel, Map map)
        {
            Point p = map.GeoToPixel(_point.X, _point.Y);
            return Math.Abs(pixel.X - p.X) <= Size / 2 + 1 && Math.Abs(pixel.Y - p.Y) <= Size / 2 + 1;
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
            Point3D old = _point;
            return () => Point = old;
        }
    }
}
