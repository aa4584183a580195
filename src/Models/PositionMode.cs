namespace TelemetryViewer.Models {
    /// <summary>
    /// How the car is placed on the map: 0 by distance, 1 by GPS.
    /// </summary>
    class PositionMode {
        public int id { get; set; }
        public string name { get; set; }
    }
}
