namespace TelemetryViewer.Models {
    /// <summary>
    /// The program's version posted to the server's appversion.
    /// </summary>
    class AppVersion {
        public string version { get; set; }
    }
}
