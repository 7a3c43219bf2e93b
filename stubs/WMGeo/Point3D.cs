// Stand-in for the WMGeo library (Point3D), written from the client's calls.

namespace WMGeo
{
    /// <summary>
    /// A plain 3D point: X longitude, Y latitude (degrees), Z height.
    /// </summary>
    public class Point3D
    {
        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }
    }
}
