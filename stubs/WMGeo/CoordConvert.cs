// Stand-in for the WMGeo library (CoordConvert), written from the client's calls.
using System;

namespace WMGeo
{
    /// <summary>
    /// Conversions between WGS84 geo coordinates and UTM.
    /// </summary>
    public static class CoordConvert
    {
        private const double A = 6378137.0;                 // WGS84 semi-major axis
        private const double F = 1 / 298.257223563;         // WGS84 flattening
        private const double K0 = 0.9996;                   // UTM scale on the central meridian
        private const double FalseEasting = 500000.0;
        private const double FalseNorthingSouth = 10000000.0;

        /// <summary>
        /// The standard 6 degree UTM zone (1..60) of a geo point (X longitude, Y latitude).
        /// </summary>
        public static int getZoneFromGeo(Point2D geo)
        {
            int zone = (int)Math.Floor((geo.X + 180.0) / 6.0) + 1;
            return Math.Max(1, Math.Min(60, zone));
        }

        /// <summary>
        /// Projects a geo point (X longitude, Y latitude in degrees) into the given UTM zone.
        /// Returns X easting and Y northing in metres; southern latitudes get the false northing
        /// of 10,000 km.
        /// </summary>
        public static Point2D geoToUTM(Point2D geo, int zone)
        {
            double e2 = F * (2 - F);
            double e4 = e2 * e2;
            double e6 = e4 * e2;
            double ep2 = e2 / (1 - e2);

            double lat = geo.Y * Math.PI / 180.0;
            double lon0 = ((zone - 1) * 6 - 180 + 3) * Math.PI / 180.0;
            double lon = geo.X * Math.PI / 180.0;

            double sinLat = Math.Sin(lat);
            double cosLat = Math.Cos(lat);
            double tanLat = Math.Tan(lat);

            double n = A / Math.Sqrt(1 - e2 * sinLat * sinLat);
            double t = tanLat * tanLat;
            double c = ep2 * cosLat * cosLat;
            double a = cosLat * (lon - lon0);

            // Length of the meridian arc from the equator to the latitude.
            double m = A * ((1 - e2 / 4 - 3 * e4 / 64 - 5 * e6 / 256) * lat
                - (3 * e2 / 8 + 3 * e4 / 32 + 45 * e6 / 1024) * Math.Sin(2 * lat)
                + (15 * e4 / 256 + 45 * e6 / 1024) * Math.Sin(4 * lat)
                - (35 * e6 / 3072) * Math.Sin(6 * lat));

            double easting = K0 * n * (a
                + (1 - t + c) * Math.Pow(a, 3) / 6
                + (5 - 18 * t + t * t + 72 * c - 58 * ep2) * Math.Pow(a, 5) / 120) + FalseEasting;

            double northing = K0 * (m + n * tanLat * (a * a / 2
                + (5 - t + 9 * c + 4 * c * c) * Math.Pow(a, 4) / 24
                + (61 - 58 * t + t * t + 600 * c - 330 * ep2) * Math.Pow(a, 6) / 720));

            if (geo.Y < 0)
                northing += FalseNorthingSouth;

            return new Point2D(easting, northing);
        }
    }
}
