// Stand-in for GeoCoordinatePortable's GeoCoordinate: a point on the Earth in degrees.
namespace GeoCoordinatePortable
{
    public class GeoCoordinate
    {
        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }
}
