namespace TelemetryViewer.Models {
    /// <summary>
    /// A map vertex that marks the start line or a sector boundary.
    /// </summary>
    class SectorVertex : Vertex {
        public int id { get; set; }
    }
}
