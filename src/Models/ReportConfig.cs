namespace TelemetryViewer.Models {
    /// <summary>
    /// One channel of the lap report: whether it is shown and which statistics it shows.
    /// </summary>
    public class ReportConfig {
        public string name { get; set; }
        public string description { get; set; }
        public bool active { get; set; }
        public bool min { get; set; }
        public bool avg { get; set; }
        public bool max { get; set; }
        /// <summary>
        /// How many report columns the entry takes: one for each of min, avg and max that is on.
        /// </summary>
        public int numberOfColumn { get { return (min ? 1 : 0) + (avg ? 1 : 0) + (max ? 1 : 0); } }
    }
}
