using Microsoft.Win32;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using TelemetryViewer.Models;

namespace TelemetryViewer.Managers
{
    /// <summary>
    /// Exports the lap table and the lap report to an Excel workbook.
    /// </summary>
    static class Excels
    {
        /// <summary>
        /// Asks where to save the workbook; a cancelled dialog writes nothing.
        /// </summary>
        public static void export(DataTable laps, DataTable report, ObservableCollection<ReportConfig> reportConfig)
        {
            SaveFileDialog dialog = new SaveFileDialog() { Filter = "Excel workbook (*.xlsx)|*.xlsx", DefaultExt = ".xlsx", FileName = "Laps.xlsx" };
            if (dialog.ShowDialog() == true)
                write(dialog.FileName, laps, report, reportConfig);
        }

        /// <summary>
        /// Sheet "Laps" holds the lap table. Sheet "Report" holds, as the report grids show it, a
        /// row with each shown channel's description spanning its columns after Lap and Time, a
        /// row with the column names after "@@", then the rows.
        /// </summary>
        public static void write(string path, DataTable laps, DataTable report, ObservableCollection<ReportConfig> reportConfig)
        {
            IWorkbook workbook = new XSSFWorkbook();

            ISheet lapSheet = workbook.CreateSheet("Laps");
            WriteRow(lapSheet.CreateRow(0), laps.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            for (int r = 0; r < laps.Rows.Count; r++)
                WriteRow(lapSheet.CreateRow(r + 1), laps.Rows[r].ItemArray.Select(v => v.ToString()));

            ISheet reportSheet = workbook.CreateSheet("Report");
            IRow header = reportSheet.CreateRow(0);
            int column = 2;
            foreach (ReportConfig rc in reportConfig.Where(rc => rc.active && (rc.min || rc.avg || rc.max)))
            {
                header.CreateCell(column).SetCellValue(rc.description);
                if (rc.numberOfColumn > 1)
                    reportSheet.AddMergedRegion(new CellRangeAddress(0, 0, column, column + rc.numberOfColumn - 1));
                column += rc.numberOfColumn;
            }
            WriteRow(reportSheet.CreateRow(1), report.Columns.Cast<DataColumn>().Select(c => c.ColumnName.Contains("@@") ? c.ColumnName.Split("@@")[1] : c.ColumnName));
            for (int r = 0; r < report.Rows.Count; r++)
                WriteRow(reportSheet.CreateRow(r + 2), report.Rows[r].ItemArray.Select(v => v.ToString()));

            using (FileStream file = File.Create(path))
            {
                workbook.Write(file);
            }
        }

        static void WriteRow(IRow row, IEnumerable<string> texts)
        {
            int column = 0;
            foreach (string text in texts)
                row.CreateCell(column++).SetCellValue(text);
        }
    }
}
