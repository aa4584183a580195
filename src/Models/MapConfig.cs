using System.Collections.Generic;

namespace TelemetryViewer.Models {
    /// <summary>
    /// A circuit's map settings, stored in .\Maps\*.nsmc. sectors holds the sector boundaries in
    /// real-length units.
    /// </summary>
    class MapConfig {
        public int id { get; set; }
        public int offset { get; set; }
        public int rotation { get; set; }
        public List<double> sectors { get; set; }
        public int positionMode { get; set; }
        public double circuitRealLen { get; set; }

        public MapConfig() {
            sectors = new List<double>();
        }
    }
}
