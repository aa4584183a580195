using LiveCharts.Geared;

namespace TelemetryViewer.Models {
    /// <summary>
    /// Holds four series for one lap. Every series is wrapped with Quality.Highest when it is
    /// created. Deltas are NaN without a best lap, so the .nsld files write NaN as "NaN".
    /// </summary>
    [System.Text.Json.Serialization.JsonNumberHandling(System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals)]
    class SpeedProfile {
        public GearedValues<double> distances { get; set; }
        public GearedValues<double> times { get; set; }
        public GearedValues<double> speeds { get; set; }
        public GearedValues<double> deltaTimes { get; set; }

        public SpeedProfile() {
            speeds = Geared.WithQuality<double>(new GearedValues<double>(), Quality.Highest);
            times = Geared.WithQuality<double>(new GearedValues<double>(), Quality.Highest);
            distances = Geared.WithQuality<double>(new GearedValues<double>(), Quality.Highest);
            deltaTimes = Geared.WithQuality<double>(new GearedValues<double>(), Quality.Highest);
        }

        /// <summary>
        /// Each series here is a new GearedValues built from the source's series, with
        /// Quality.Highest applied again so copies render like the originals.
        /// </summary>
        public SpeedProfile(SpeedProfile sp) {
            speeds = Geared.WithQuality<double>(new GearedValues<double>(sp.speeds), Quality.Highest);
            times = Geared.WithQuality<double>(new GearedValues<double>(sp.times), Quality.Highest);
            distances = Geared.WithQuality<double>(new GearedValues<double>(sp.distances), Quality.Highest);
            deltaTimes = Geared.WithQuality<double>(new GearedValues<double>(sp.deltaTimes), Quality.Highest);
        }
    }
}
