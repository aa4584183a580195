using System.Collections.Generic;

namespace TelemetryViewer.Models {
    /// <summary>
    /// One channel of a matrix. Codes, when present, maps raw values to text.
    /// </summary>
    public class Channel {
        public string name { get; set; }
        public string shortname { get; set; }
        public string description { get; set; }
        public Unit unit { get; set; }
        public int min { get; set; }
        public int max { get; set; }
        public List<Code> Codes { get; set; }
    }
}
