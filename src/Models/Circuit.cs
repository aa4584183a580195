namespace TelemetryViewer.Models {
    /// <summary>
    /// A circuit; path is the name of its map files in .\Maps.
    /// </summary>
    class Circuit {
        public int id { get; set; }
        public string name { get; set; }
        public string path { get; set; }
    }
}
