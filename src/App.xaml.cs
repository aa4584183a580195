using System.Windows;

namespace TelemetryViewer
{
    /// <summary>
    /// Starts MainWindow (StartupUri), whose constructor does the rest.
    /// </summary>
    public partial class App : Application
    {
    }
}
