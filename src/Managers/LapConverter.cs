/*
 * WPF converters that turn lap data into display text, brushes and DataTables for grids.
 * TimeFormat renders seconds as m:ss.fff or s.fff. The table builders create a local TimeFormat
 * instance to format each sector and lap time. Delta converters take a time as text and add a sign
 * or choose a brush. The table builders create one row per lap or lap report, and take their stat
 * columns either from the first report or from the active ReportConfig entries. Every Convert
 * method catches exceptions and returns a fallback value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using TelemetryViewer.Utility;
using System.Collections.ObjectModel;
using TelemetryViewer.Models;
using System.Data;

namespace TelemetryViewer.Managers
{
    [System.Windows.Data.ValueConversion(typeof(bool), typeof(Visibility))]
    public class TimeFormat : ConverterMarkupExtension<TimeFormat>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The value must be a boxed double; an int or a string fails the cast, and the
                // catch returns "0:00.000".
                var seconds = (double)value;

                // Zero means no time and is shown as "--", which ConvertBack maps back to 0.0.
                if (seconds == 0) return "--";

                var elapse = TimeSpan.FromSeconds(seconds);

                // TimeSpan custom formats print no sign, so the sign is added by hand. The m
                // specifier prints only the minutes component, so 3675 s renders as "1:15.000".
                // For example, -75.5 gives "-1:15.500".
                if (Math.Abs(seconds) >= 60)
                {
                    return (seconds < 0 ? "-" : "") + elapse.ToString("m\\:ss\\.fff");
                }
                else
                {
                    // Under a minute only seconds are shown; for example, 12.5 gives "12.500" and
                    // -0.25 gives "-0.250".
                    return (seconds < 0 ? "-" : "") + elapse.ToString("s\\.fff");
                }
            }
            catch (Exception)
            {
                return "0:00.000";
            }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan elapsed;
            // A value that is not a string makes this cast throw, and unlike Convert there is no
            // catch here.
            string time = (string)value;

            if (time == "--") return 0.0;

            // The minute pattern is tried first, and text without a colon such as "12.500" falls
            // through to the seconds-only pattern. Text carrying a leading "-" fits neither
            // pattern and yields 0.0.
            if (TimeSpan.TryParseExact(time, "m\\:ss\\.fff", null, out elapsed))
            {
                return elapsed.TotalSeconds;
            }
            if (TimeSpan.TryParseExact(time, "s\\.fff", null, out elapsed))
            {
                return elapsed.TotalSeconds;
            }
            return 0.0;
        }
    }

    [System.Windows.Data.ValueConversion(typeof(bool), typeof(Visibility))]
    public class TimeSignFormat : ConverterMarkupExtension<TimeSignFormat>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The input is text rather than a number, and "--" passes through unchanged.
                var time = (string)value;
                if (time == "--") return "--";

                // double.Parse uses the current culture, so the decimal separator must match it;
                // unparsable text lands in the catch and shows "--".
                var seconds = double.Parse(time);
                if (seconds == 0) return "--";

                var elapse = TimeSpan.FromSeconds(seconds);

                if (Math.Abs(seconds) >= 60)
                {
                    // Unlike TimeFormat, a positive delta gets a "+"; for example, "1.5" gives
                    // "+1.500" and "-61.5" gives "-1:01.500".
                    return (seconds < 0 ? "-" : "+") + elapse.ToString("m\\:ss\\.fff");
                }
                else
                {
                    return (seconds < 0 ? "-" : "+") + elapse.ToString("s\\.fff");
                }
            }
            catch (Exception)
            {
                return "--";
            }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [System.Windows.Data.ValueConversion(typeof(bool), typeof(Visibility))]
    public class TimeColorFormat : ConverterMarkupExtension<TimeColorFormat>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var strTime = (string)value;
                // "--", zero and negative deltas are light green and positive deltas are light
                // coral; for example, "-0.3" is green and "0.3" is coral. Each call creates a new
                // brush.
                if (strTime == "--") return new SolidColorBrush(Colors.LightGreen);

                var time = double.Parse(strTime);
                if (time <= 0) return new SolidColorBrush(Colors.LightGreen);

                return new SolidColorBrush(Colors.LightCoral);
            }
            catch (Exception)
            {
                // Unparsable text falls back to green, the same as no delta.
                return new SolidColorBrush(Colors.LightGreen);
            }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [System.Windows.Data.ValueConversion(typeof(bool), typeof(Visibility))]
    public class ToLapTable : ConverterMarkupExtension<ToLapTable>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var timeFormat = new TelemetryViewer.Managers.TimeFormat();
            var table = new System.Data.DataTable();
            try
            {
                var list = (ObservableCollection<Lap>)value;

                // prepare columns
                table.Columns.Add("Type");
                table.Columns.Add("Tot");
                table.Columns.Add("Lap");
                // With an empty list the table has only the Type, Tot, Lap and Time columns.
                // Otherwise the sector columns S1 to Sn come from the first lap alone.
                if (list.Count > 0)
                {
                    // A later lap with more sector times than the first gives Rows.Add a longer
                    // array than there are columns. Rows.Add then throws, and the catch returns
                    // only the rows added so far.
                    for (int k = 0; k < list[0].sectorsTimes.Count; k++)
                        table.Columns.Add("S" + (k + 1).ToString());
                }
                table.Columns.Add("Time");

                // prepare rows
                foreach (var item in list)
                {
                    // prepare
                    var l = new List<Object>();

                    string str = "";
                    // lapType 0 shows a trophy only for the best lap, 1 shows a right-pointing
                    // marker, and any other value shows a left-pointing one.
                    if(item.lapType==0)
                        str = (item.isBest == true) ? "🏆" : "";
                    else if (item.lapType == 1)
                        str = "⯈";
                    else
                        str= "⯇";
                    // Values are added in header order (marker, total, number, sectors, lap time),
                    // because Rows.Add fills columns by position.
                    l.Add(str);
                    l.Add(item.total);
                    l.Add(item.number);

                    foreach(var s in item.sectorsTimes)
                    {
                        // Sector times go through TimeFormat, so a zero sector shows "--" and a
                        // value that is not a double shows "0:00.000".
                        l.Add(timeFormat.Convert(s, typeof(string), null, null));
                    }

                    l.Add(timeFormat.Convert(item.lapTime, typeof(string), null, null));

                    // push row
                    table.Rows.Add(l.ToArray());
                }

                return table;
            }
            catch (Exception)
            {
                // On failure the partly built table is returned, so the grid still gets its
                // columns and every row finished before the error.
                return table;
            }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [System.Windows.Data.ValueConversion(typeof(bool), typeof(Visibility))]
    public class ToReportTable : ConverterMarkupExtension<ToReportTable>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var table = new System.Data.DataTable();
            var timeFormat = new TelemetryViewer.Managers.TimeFormat();
            try
            {
                var list = (ObservableCollection<LapReport>)value;

                // prepare columns
                table.Columns.Add("Lap");
                table.Columns.Add("Time");
                if (list.Count > 0)
                {
                    // The first report's stats define the columns, three per stat in Min, Avg, Max
                    // order. For example, stats Speed and Rpm give Lap, Time, Min Speed, Avg
                    // Speed, Max Speed, Min Rpm, Avg Rpm, Max Rpm.
                    foreach(var st in list[0].stats)
                    { 
                        table.Columns.Add("Min " + st.name);
                        table.Columns.Add("Avg " + st.name);
                        table.Columns.Add("Max " + st.name);
                    }
                }

                // prepare rows
                foreach (var item in list)
                {
                    // prepare
                    var l = new List<Object>();
                    l.Add(item.lap.number);
                    l.Add(timeFormat.Convert(item.lap.lapTime, typeof(string), null, null));

                    // Each row appends its own stats in its own order, so every report must list
                    // the same stats in the same order as the first for values to land under the
                    // right headers.
                    foreach (var st in item.stats)
                    {
                        // "0.##" keeps at most two decimals and drops trailing zeros in the
                        // current culture; for example, 3.456 gives "3.46" and 4.0 gives "4".
                        l.Add(st.min.ToString("0.##"));
                        l.Add(st.avg.ToString("0.##"));
                        l.Add(st.max.ToString("0.##"));
                    }

                    // push row
                    table.Rows.Add(l.ToArray());
                }

                return table;
            }
            catch (Exception)
            {
                return table;
            }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [System.Windows.Data.ValueConversion(typeof(bool), typeof(Visibility))]
    public class ToReportTable2 : MultiConverterMarkupExtension<ToReportTable2>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var table = new System.Data.DataTable();
            var timeFormat = new TelemetryViewer.Managers.TimeFormat();
            try
            {
                // values[0] holds the lap reports and values[1] the report configuration. A wrong
                // type or a missing value ends in the catch, which returns the view of whatever
                // was built.
                var list = (ObservableCollection<LapReport>)values[0];
                var cfg = (ObservableCollection<ReportConfig>)values[1];

                // prepare columns
                table.Columns.Add("Lap");
                table.Columns.Add("Time");
                // Only active entries add columns, one for each of min, avg and max that is set,
                // named description + "@@" + kind. For example, "Speed" with min and max set gives
                // "Speed@@Min" and "Speed@@Max".
                foreach(var c in cfg.Where(x => x.active))
                {
                    if (c.min) table.Columns.Add(c.description + "@@" + "Min");
                    if (c.avg) table.Columns.Add(c.description + "@@" + "Avg");
                    if (c.max) table.Columns.Add(c.description + "@@" + "Max");
                }

                // prepare rows
                foreach (var item in list)
                {
                    // prepare
                    var l = new List<Object>();
                    l.Add(item.lap.number);
                    l.Add(timeFormat.Convert(item.lap.lapTime, typeof(string), null, null));

                    // The row walks the same active entries in the same order as the column loop,
                    // so each value lines up with its column.
                    foreach (var rc in cfg.Where(x => x.active))
                    {
                        // Stats are matched to the entry by name, so their order inside the report
                        // does not matter here.
                        var st = item.stats.FirstOrDefault(s => s.name == rc.name);
                        if (rc.min) l.Add(st.min.ToString("0.##"));
                        if (rc.avg) l.Add(st.avg.ToString("0.##"));
                        if (rc.max) l.Add(st.max.ToString("0.##"));
                    }

                    // push row
                    table.Rows.Add(l.ToArray());
                }
                // The table's DefaultView is returned rather than the table itself.
                return table.DefaultView;
            }
            catch (Exception)
            {
                return table.DefaultView;
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [System.Windows.Data.ValueConversion(typeof(bool), typeof(Visibility))]
    public class ToReportTable3 : MultiConverterMarkupExtension<ToReportTable3>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var table = new System.Data.DataTable();
            var timeFormat = new TelemetryViewer.Managers.TimeFormat();
            try
            {
                var list = (ObservableCollection<LapReport>)values[0];
                var cfg = (ObservableCollection<ReportConfig>)values[1];

                // prepare columns
                table.Columns.Add("Lap");
                table.Columns.Add("Time");
                foreach (var c in cfg.Where(x => x.active))
                {
                    if (c.min) table.Columns.Add(c.description + "@@" + "Min");
                    if (c.avg) table.Columns.Add(c.description + "@@" + "Avg");
                    if (c.max) table.Columns.Add(c.description + "@@" + "Max");
                }

                // prepare rows
                foreach (var item in list)
                {
                    // prepare
                    var l = new List<Object>();
                    l.Add(item.lap.number);
                    l.Add(timeFormat.Convert(item.lap.lapTime, typeof(string), null, null));

                    foreach (var rc in cfg.Where(x => x.active))
                    {
                        var st = item.stats.FirstOrDefault(s => s.name == rc.name);
                        if (rc.min) l.Add(st.min.ToString("0.##"));
                        if (rc.avg) l.Add(st.avg.ToString("0.##"));
                        if (rc.max) l.Add(st.max.ToString("0.##"));
                    }

                    // push row
                    table.Rows.Add(l.ToArray());
                }
                // The columns and rows are the same as in ToReportTable2, but here the DataTable
                // itself is returned instead of its DefaultView.
                return table;
            }
            catch (Exception)
            {
                return table;
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [System.Windows.Data.ValueConversion(typeof(bool), typeof(Visibility))]
    public class ToReportTableHeader2 : MultiConverterMarkupExtension<ToReportTableHeader2>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var table = new System.Data.DataTable();
            try
            {
                var list = (ObservableCollection<LapReport>)values[0];
                var cfg = (ObservableCollection<ReportConfig>)values[1];

                // prepare columns
                table.Columns.Add(".@@ ");
                foreach (var c in cfg.Where(x => x.active))
                {
                    if (c.max || c.min || c.avg)
                        table.Columns.Add(c.description);
                }

                // Only columns are created and no rows, so the result is a view of an empty table.
                return table.DefaultView;
            }
            catch (Exception)
            {
                return table.DefaultView;
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
