/*
 * Checks the report configuration file: its defaults built from the matrix's channels, a save and
 * read-back, a reset, and a file that does not parse.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TelemetryViewer.Managers;
using TelemetryViewer.Models;
using Xunit;

namespace TelemetryViewer.Tests
{
    public class ReportConfigTests : TempFolder
    {
        /// <summary>
        /// The path is relative to the working directory, which TempFolder makes a fresh temporary
        /// folder, so each test starts without this file.
        /// </summary>
        const string file = @".\Config\ReportConfig.nsrc";
        readonly EventExplorer explorer = new EventExplorer();
        readonly Matrix matrix = new Matrix()
        {
            id = 1,
            channels = new List<Channel>()
            {
                new Channel() { name = "speed", shortname = "Speed" },
                new Channel() { name = "rpm", shortname = "RPM" }
            }
        };

        [Fact]
        public void GetReportConfig_OnANewInstall_WritesOneActiveEntryPerChannelWithNoStatistics()
        {
            // With no file yet, the defaults come from the two channels in their order and are
            // written out.
            var rc = explorer.GetReportConfig(null, matrix);

            Assert.Equal(new[] { "speed", "rpm" }, rc.Select(c => c.name));
            Assert.Equal(new[] { "Speed", "RPM" }, rc.Select(c => c.description));
            Assert.All(rc, c => Assert.True(c.active && !c.min && !c.avg && !c.max));
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void SaveReportConfig_IsWhatGetReportConfigGivesBack_AndResetWritesTheDefaults()
        {
            var rc = explorer.GetReportConfig(null, matrix);
            // These edits change the speed entry's active flag and choose min and max for rpm, to
            // see them survive a save.
            rc[0].active = false;
            rc[1].min = true;
            rc[1].max = true;

            explorer.SaveReportConfig(null, rc);
            var saved = explorer.GetReportConfig(null, matrix);

            Assert.False(saved[0].active);
            Assert.True(saved[1].min && !saved[1].avg && saved[1].max);
            // With min and max chosen, rpm takes two columns.
            Assert.Equal(2, saved[1].numberOfColumn);

            explorer.ResetReportConfig(matrix);
            Assert.All(explorer.GetReportConfig(null, matrix), c => Assert.True(c.active && !c.min && !c.avg && !c.max));
        }

        [Fact]
        public void GetReportConfig_OfAFileThatDoesNotParse_IsNull()
        {
            // The file is not valid JSON, so GetReportConfig is expected to give null rather than
            // throw.
            File.WriteAllText(file, "{ not json");

            Assert.Null(explorer.GetReportConfig(null, matrix));
        }
    }
}
