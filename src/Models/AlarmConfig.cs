namespace TelemetryViewer.Models {
    /// <summary>
    /// One alarm or coded slot of a tab: the channel it shows and whether it is shown.
    /// </summary>
    public class AlarmConfig {
        public int Id { get; set; }
        public bool Enable { get; set; }
        public string Name { get; set; }
    }
}
