// Stand-in for the GeoCoordinatePortable library, which NuGet does not serve here.
// It holds a latitude/longitude pair and gives the great-circle (haversine) distance between two
// points on a sphere of the mean Earth radius; nothing more.
using System;

namespace GeoCoordinatePortable
{
    public class GeoCoordinate
    {
        private const double EarthRadiusMetres = 6371000.0;

        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        /// <summary>Latitude in degrees.</summary>
        public double Latitude { get; }

        /// <summary>Longitude in degrees.</summary>
        public double Longitude { get; }

        /// <summary>Great-circle distance to <paramref name="other"/> in metres (haversine formula).</summary>
        public double GetDistanceTo(GeoCoordinate other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            double lat1 = ToRadians(Latitude);
            double lat2 = ToRadians(other.Latitude);
            double sinHalfDLat = Math.Sin((lat2 - lat1) / 2);
            double sinHalfDLon = Math.Sin(ToRadians(other.Longitude - Longitude) / 2);

            double h = sinHalfDLat * sinHalfDLat + Math.Cos(lat1) * Math.Cos(lat2) * sinHalfDLon * sinHalfDLon;
            return 2 * EarthRadiusMetres * Math.Asin(Math.Sqrt(Math.Min(1.0, h)));
        }

        private static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
    }
}
