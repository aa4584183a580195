using System.Collections.Generic;

namespace TelemetryViewer.Models {
    /// <summary>
    /// A telemetry layout: its channels, in the order each message carries them, and its config.
    /// </summary>
    class Matrix {
        public int id { get; set; }
        public string name { get; set; }
        public List<Channel> channels { get; set; }
        public TrackConfig config { get; set; }
    }
}
