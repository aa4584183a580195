/*
 * Writes a lap table and a report table with Excels.write, then reads the workbook back with NPOI
 * to check the layout of both sheets. Report columns named "Channel@@Stat" are expected to get a
 * two-row header, with the channel over merged cells and the statistic below.
 */
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using NPOI.XSSF.UserModel;
using TelemetryViewer.Managers;
using TelemetryViewer.Models;
using Xunit;

namespace TelemetryViewer.Tests
{
    public class ExcelsTests : TempFolder
    {
        [Fact]
        public void Write_GivesTheLapAndReportSheets_WithTheirHeaderRowsAndRows()
        {
            var laps = new DataTable();
            foreach (string c in new[] { "Type", "Tot", "Lap", "S1", "S2", "Time" })
                laps.Columns.Add(c);
            laps.Rows.Add("🏆", 1, 1, "30.500", "29.750", "1:00.250");
            var report = new DataTable();
            // Columns.Add(name) makes string columns, so every value, 218 included, is read back
            // as text.
            foreach (string c in new[] { "Lap", "Time", "Speed@@Min", "Speed@@Max", "RPM@@Avg" })
                report.Columns.Add(c);
            report.Rows.Add(1, "1:00.250", "80.5", "218", "11000");
            // Gear is active but has no statistic chosen, and the report table has no column for
            // it.
            var config = new ObservableCollection<ReportConfig>()
            {
                new ReportConfig() { name = "speed", description = "Speed", active = true, min = true, max = true },
                new ReportConfig() { name = "gear", description = "Gear", active = true },
                new ReportConfig() { name = "rpm", description = "RPM", active = true, avg = true }
            };

            Excels.write("laps.xlsx", laps, report, config);

            using var file = File.OpenRead("laps.xlsx");
            var book = new XSSFWorkbook(file);
            var lapSheet = book.GetSheet("Laps");
            Assert.Equal("S2", lapSheet.GetRow(0).GetCell(4).StringCellValue);
            Assert.Equal("1:00.250", lapSheet.GetRow(1).GetCell(5).StringCellValue);
            var reportSheet = book.GetSheet("Report");
            Assert.Equal("Speed", reportSheet.GetRow(0).GetCell(2).StringCellValue);
            Assert.Equal("RPM", reportSheet.GetRow(0).GetCell(4).StringCellValue);
            // Speed spans its Min and Max columns at index 2 and 3, so the merge is C1:D1, while
            // RPM has only one column and no merge.
            Assert.Equal("C1:D1", reportSheet.GetMergedRegion(0).FormatAsString());
            Assert.Equal(new[] { "Lap", "Time", "Min", "Max", "Avg" }, new[] { 0, 1, 2, 3, 4 }.Select(i => reportSheet.GetRow(1).GetCell(i).StringCellValue));
            // Data rows start at row 2, below both header rows.
            Assert.Equal("218", reportSheet.GetRow(2).GetCell(3).StringCellValue);
        }
    }
}
