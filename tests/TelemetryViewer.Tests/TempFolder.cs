using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelemetryViewer.Tests
{
    /// <summary>
    /// Runs a test in a fresh folder made the working directory, holding a copy of the empty
    /// database, as the program runs in its own folder.
    /// </summary>
    public abstract class TempFolder : IDisposable
    {
        readonly string previous = Directory.GetCurrentDirectory();
        readonly string folder = Path.Combine(Path.GetTempPath(), "tv-" + Path.GetRandomFileName());

        protected TempFolder()
        {
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "TelemetryViewer.db"), Path.Combine(folder, "TelemetryViewer.db"));
            Directory.SetCurrentDirectory(folder);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(folder, true);
        }
    }
}
