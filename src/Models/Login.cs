namespace TelemetryViewer.Models {
    /// <summary>
    /// The credentials posted to the server's login.
    /// </summary>
    class Login {
        public string username { get; set; }
        public string password { get; set; }
    }
}
