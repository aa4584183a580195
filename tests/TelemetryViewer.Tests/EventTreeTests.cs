/*
 * Checks the event tree kept by EventExplorer, adding, renaming and removing events, sessions,
 * runs and laps, along with the matching folders under .\Data in the test's temporary working
 * directory. Each test starts from the empty database copied in by TempFolder, so ids and run and
 * lap numbers begin afresh. Several checks read back through a second EventExplorer, so they cover
 * what was stored and not only what the first instance holds in its tree.
 */
using System.IO;
using System.Linq;
using TelemetryViewer.Managers;
using TelemetryViewer.Models;
using Xunit;

namespace TelemetryViewer.Tests
{
    public class EventTreeTests : TempFolder
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own
        /// explorer and no tree is shared.
        /// </summary>
        readonly EventExplorer explorer = new EventExplorer();

        [Fact]
        public void AddEvent_StoresRowAndFolder_AndRefusesTheSameName()
        {
            int id = explorer.AddEvent("Monza 2/3", 7);

            Assert.True(id > 0);
            var stored = new EventExplorer().getEvent(id);
            Assert.Equal("Monza 2/3", stored.name);
            Assert.Equal(7, stored.circuit);
            // The slash in the event name is expected to become an underscore in the folder name,
            // so "Monza 2/3" gives "Monza 2_3".
            Assert.True(Directory.Exists(@".\Data\Monza 2_3"));
            // A second event with the same name is refused with -1, even when it has another
            // circuit.
            Assert.Equal(-1, explorer.AddEvent("Monza 2/3", 1));
        }

        [Fact]
        public void ModEvent_StoresACircuitChangeAlone_AndMovesTheFolderOnARename()
        {
            int id = explorer.AddEvent("Imola", 1);

            // With the same name and a new circuit, only the circuit is expected to change.
            explorer.ModEvent("Imola", 2, id);
            Assert.Equal(2, new EventExplorer().getEvent(id).circuit);

            // A new name should move the folder, so the old folder is gone afterwards.
            explorer.ModEvent("Mugello", 2, id);
            Assert.Equal("Mugello", new EventExplorer().getEvent(id).name);
            Assert.True(Directory.Exists(@".\Data\Mugello"));
            Assert.False(Directory.Exists(@".\Data\Imola"));
        }

        [Fact]
        public void AddSession_AddsUnderTheEvent_AndRefusesASecondOfTheSameName()
        {
            int ev = explorer.AddEvent("Vallelunga", 1);

            int id = explorer.AddSession("FP1", ev);

            Assert.True(id > 0);
            // The session is the event's only child item, and its id matches the one AddSession
            // returned.
            Assert.Equal(id, explorer.getEvent(ev).Items.Single().id);
            Assert.True(Directory.Exists(@".\Data\Vallelunga\FP1"));
            Assert.Equal(-1, explorer.AddSession("FP1", ev));
        }

        [Fact]
        public void AddRunAndAddLap_NumberInOrder_AndGetLapFindsTheTreeItem()
        {
            int ev = explorer.AddEvent("Misano", 1);
            int ses = explorer.AddSession("Race", ev);

            int first = explorer.AddRun(ses);
            int second = explorer.AddRun(ses);
            // The lap goes under the second run, which is the last item of the session.
            int lap = explorer.AddLap(second);

            Assert.Equal("Run_0001", explorer.getRun(first).name);
            Assert.Equal("Run_0002", explorer.getRun(second).name);
            Assert.True(Directory.Exists(@".\Data\Misano\Race\Run_0001"));
            Assert.True(Directory.Exists(@".\Data\Misano\Race\Run_0002"));
            var item = explorer.getLap(lap);
            Assert.Equal("Lap_0001", item.name);
            // Assert.Same checks reference identity, so getLap must give the very item in the
            // tree: the single lap of the last run of the single session.
            Assert.Same(explorer.tree.Single().Items.Single().Items.Last().Items.Single(), item);
        }

        [Fact]
        public void RemoveRun_LeavesItsSessionExpandedAndSelected()
        {
            int ev = explorer.AddEvent("Estoril", 1);
            // A sibling session is added first, so the checks below single out the run's own
            // session and not merely the only one.
            explorer.AddSession("Other", ev);
            int ses = explorer.AddSession("Qualifying", ev);
            int run = explorer.AddRun(ses);

            explorer.RemoveRun(explorer.getRun(run));

            var session = explorer.getSession(ses);
            Assert.Empty(session.Items);
            Assert.True(session.isExpanded);
            Assert.True(session.isSelected);
            Assert.False(Directory.Exists(@".\Data\Estoril\Qualifying\Run_0001"));
        }

        [Fact]
        public void RemoveLap_DeletesItsReport_SoANewLapInItsPlaceHasNone()
        {
            int ev = explorer.AddEvent("Portimao", 1);
            int ses = explorer.AddSession("FP3", ev);
            int run = explorer.AddRun(ses);
            var first = explorer.getLap(explorer.AddLap(run));
            var (e, s, r) = (explorer.getEvent(ev), explorer.getSession(ses), explorer.getRun(run));
            EventExplorer.WriteLapReport(new LapReport() { lap = new Lap() { number = 1 } }, e, s, r, first);

            explorer.RemoveLap(first);
            var second = explorer.getLap(explorer.AddLap(run));

            // The new lap takes the freed number and so the same path, and the old report must not
            // carry over to it.
            Assert.Equal(first.path, second.path);
            Assert.Null(EventExplorer.ReadLapReport(e, s, r, second));
        }

        [Fact]
        public void RemoveEvent_RemovesTheRowAndTheFolder()
        {
            int ev = explorer.AddEvent("Jerez", 1);
            explorer.AddRun(explorer.AddSession("FP2", ev));

            explorer.RemoveEvent(explorer.getEvent(ev));

            // A fresh explorer finds no event left.
            Assert.Empty(new EventExplorer().tree);
            Assert.False(Directory.Exists(@".\Data\Jerez"));
        }
    }
}
