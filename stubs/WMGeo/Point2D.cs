// Stand-in for the WMGeo library (Point2D), written from the client's calls.
using System;

namespace WMGeo
{
    /// <summary>
    /// A plain 2D point. For geo positions X is the longitude and Y the latitude in degrees; for
    /// UTM positions X is the easting and Y the northing in metres.
    /// </summary>
    public class Point2D
    {
        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public static Point2D operator -(Point2D a, Point2D b)
        {
            return new Point2D(a.X - b.X, a.Y - b.Y);
        }

        /// <summary>
        /// Euclidean length of the point seen as a vector.
        /// </summary>
        public double getNorm()
        {
            return Math.Sqrt(X * X + Y * Y);
        }
    }
}
