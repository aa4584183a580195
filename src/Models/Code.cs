namespace TelemetryViewer.Models {
    /// <summary>
    /// The text shown for a coded channel's raw value.
    /// </summary>
    public class Code {
        public double inValue { get; set; }
        public string outValue { get; set; }
    }
}
