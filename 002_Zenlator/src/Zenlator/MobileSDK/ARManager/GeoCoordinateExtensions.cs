using System;
using GeoCoordinatePortable;

namespace Zenlator.MobileSDK.ARManager {
    public static class GeoCoordinateExtensions {
        /// <summary>
        /// Mean earth radius in metres; the earth is treated as a sphere.
        /// </summary>
        private const double EarthRadius = 6371000.0;

        /// <summary>
        /// Great-circle distance in metres and initial bearing in degrees clockwise from north
        /// (0 to 360) from this point to the other.
        /// </summary>
        public static double[] DistanceAndBearingTo(this GeoCoordinate from, GeoCoordinate to) {
            var lat1 = from.Latitude * Math.PI / 180.0;
            var lat2 = to.Latitude * Math.PI / 180.0;
            var dLat = lat2 - lat1;
            var dLon = (to.Longitude - from.Longitude) * Math.PI / 180.0;

            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            var distance = 2 * EarthRadius * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

            var bearing = Math.Atan2(Math.Sin(dLon) * Math.Cos(lat2),
                Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon));
            // Atan2 gives -180 to 180 degrees; adding 360 and taking the remainder maps this to 0
            // to 360, so -90 becomes 270. Index 0 is the distance, index 1 the bearing.
            return new[] {distance, (bearing * 180.0 / Math.PI + 360.0) % 360.0};
        }
    }
}
