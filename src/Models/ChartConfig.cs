using System.Windows.Media;

namespace TelemetryViewer.Models {
    /// <summary>
    /// One chart of a tab: two series, each with its channel name, enable flag, colour, min and max
    /// flags and optional custom axis limits (null for the channel's own).
    /// </summary>
    public class ChartConfig {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string SecondName { get; set; }
        public bool FirstEnable { get; set; }
        public bool SecondEnable { get; set; }
        public Color FirstColor { get; set; }
        public Color SecondColor { get; set; }
        public bool FirstMin { get; set; }
        public bool FirstMax { get; set; }
        public bool SecondMin { get; set; }
        public bool SecondMax { get; set; }
        public double? FirstCustomMin { get; set; }
        public double? FirstCustomMax { get; set; }
        public double? SecondCustomMin { get; set; }
        public double? SecondCustomMax { get; set; }
    }
}
