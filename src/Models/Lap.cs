using System.Collections.Generic;

namespace TelemetryViewer.Models {
    /// <summary>
    /// A lap's detail, stored in its .nsld file. lapType is 0 for a timed lap, 1 for an out lap
    /// and 2 for an in lap; times are in seconds.
    /// </summary>
    class Lap {
        public int number { get; set; }
        public int total { get; set; }
        public int lapType { get; set; }
        public bool isBest { get; set; }
        public double lapTime { get; set; }
        public List<double> sectorsTimes { get; set; }
        public SpeedProfile speedProfile { get; set; }

        public Lap() {
            sectorsTimes = new List<double>();
            speedProfile = new SpeedProfile();
        }
    }
}
