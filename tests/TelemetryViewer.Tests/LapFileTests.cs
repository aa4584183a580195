/*
 * Checks the files of one lap: the raw message file that WriteMex appends to and RemoveMex trims,
 * and the lap detail and lap report that are written and read back. The constructor builds an
 * event, a session, a run and a lap in the test's temporary folder, so each test starts with a lap
 * that has no files.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LiveCharts.Geared;
using TelemetryViewer.Managers;
using TelemetryViewer.Models;
using Xunit;

namespace TelemetryViewer.Tests
{
    public class LapFileTests : TempFolder
    {
        readonly EventExplorer explorer = new EventExplorer();
        readonly TreeItem ev, session, run, lap;

        public LapFileTests()
        {
            int e = explorer.AddEvent("Mugello", 1);
            int s = explorer.AddSession("Race", e);
            int r = explorer.AddRun(s);
            lap = explorer.getLap(explorer.AddLap(r));
            run = explorer.getRun(r);
            session = explorer.getSession(s);
            ev = explorer.getEvent(e);
        }

        [Fact]
        public void WriteMex_LaysMessagesEndToEnd_AndRemoveMexDropsTheLast()
        {
            EventExplorer.WriteMex(new byte[] { 1, 2, 3, 4 }, ev, session, run, lap);
            EventExplorer.WriteMex(new byte[] { 5, 6, 7, 8 }, ev, session, run, lap);
            EventExplorer.WriteMex(new byte[] { 9, 10, 11, 12 }, ev, session, run, lap);

            // RemoveMex with 4 is expected to drop the last 4-byte message, leaving 8 of the 12
            // bytes.
            EventExplorer.RemoveMex(4, ev, session, run, lap);

            // GetLapPath names the message file that the writes went to.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, File.ReadAllBytes(EventExplorer.GetLapPath(ev, session, run, lap)));
        }

        [Fact]
        public void LapDetailAndReport_ComeBackAsWritten()
        {
            // This is lap type 2, marked best, with three sector times of 30.5, 29.75 and 31 that
            // add up to the 91.25 s lap time.
            var written = new Lap() { number = 3, total = 2, lapType = 2, isBest = true, lapTime = 91.25, sectorsTimes = new List<double>() { 30.5, 29.75, 31 } };
            written.speedProfile.distances.Add(10);
            written.speedProfile.times.Add(0.4);
            written.speedProfile.speeds.Add(91.5);
            // A NaN delta is included to check that it survives the round trip.
            written.speedProfile.deltaTimes.Add(double.NaN);
            var report = new LapReport() { lap = written, stats = new List<ValueStats>() { new ValueStats() { name = "speed", min = 80.5m, avg = 150.25m, max = 218 } } };

            EventExplorer.WriteLapDetail(written, ev, session, run, lap);
            EventExplorer.WriteLapReport(report, ev, session, run, lap);
            Lap read = EventExplorer.ReadLapDetail(ev, session, run, lap);
            LapReport readReport = EventExplorer.ReadLapReport(ev, session, run, lap);

            // Comparing tuples checks the lap read back field by field in one assertion.
            Assert.Equal((3, 2, 2, true, 91.25), (read.number, read.total, read.lapType, read.isBest, read.lapTime));
            Assert.Equal(written.sectorsTimes, read.sectorsTimes);
            Assert.Equal(new[] { 10.0, 0.4, 91.5 }, new[] { read.speedProfile.distances.Single(), read.speedProfile.times.Single(), read.speedProfile.speeds.Single() });
            Assert.True(double.IsNaN(read.speedProfile.deltaTimes.Single()));
            Assert.Equal(91.25, readReport.lap.lapTime);
            var stats = readReport.stats.Single();
            Assert.Equal(("speed", 80.5m, 150.25m, 218m), (stats.name, stats.min, stats.avg, stats.max));

            // Written again, shorter: no bytes of the longer JSON may stay behind.
            EventExplorer.WriteLapDetail(new Lap() { number = 4 }, ev, session, run, lap);
            EventExplorer.WriteLapReport(new LapReport() { lap = new Lap() { number = 4 } }, ev, session, run, lap);
            Assert.Equal(4, EventExplorer.ReadLapDetail(ev, session, run, lap).number);
            Assert.Equal(4, EventExplorer.ReadLapReport(ev, session, run, lap).lap.number);
        }

        [Fact]
        public void ReadingALapWithoutItsFiles_GivesNull()
        {
            // The constructor added the lap but wrote neither detail nor report, so both reads are
            // expected to give null rather than throw.
            Assert.Null(EventExplorer.ReadLapDetail(ev, session, run, lap));
            Assert.Null(EventExplorer.ReadLapReport(ev, session, run, lap));
        }
    }
}
