namespace TelemetryViewer.Models {
    /// <summary>
    /// The hardware key posted to the server's hwlogin.
    /// </summary>
    class HwLogin {
        public string hw_key { get; set; }
    }
}
