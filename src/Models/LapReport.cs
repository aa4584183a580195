using System.Collections.Generic;

namespace TelemetryViewer.Models {
    /// <summary>
    /// A lap's statistics per channel, stored in its .nslr file.
    /// </summary>
    class LapReport {
        public Lap lap { get; set; }
        public List<ValueStats> stats { get; set; }
    }
}
