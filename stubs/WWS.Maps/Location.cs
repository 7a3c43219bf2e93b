// Stand-in for the WWS.Maps library (Location), written from the client's calls.
using WMGeo;

namespace WWS.Maps
{
    /// <summary>
    /// An address found by geocoding, with its position (X longitude, Y latitude).
    /// </summary>
    public class Location
    {
        public string AddressLine { get; set; }

        public string PostalCode { get; set; }

        public string Locality { get; set; }

        public string City { get; set; }

        public string Suburb { get; set; }

        public string CountryRegion { get; set; }

        public Point2D Point { get; set; }
    }
}
