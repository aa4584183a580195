/*
 * Picks colours, numbers and strings for WPF bindings in a lap and sector timing report and in
 * telemetry chart panels. Each class derives from MultiConverterMarkupExtension and overrides
 * Convert to read an ordered values array from a multi-binding; ConvertBack always throws, so only
 * the source-to-target direction works. The report converters read a DataGrid cell or row together
 * with its DataView and DataRow, and return a SolidColorBrush based on the row's "Type" marker and
 * on whether the cell holds the fastest time in its column. The chart converters find a
 * ChartConfig by tab and chart index, choose its first or second channel name by the converter
 * parameter, and look that name up in a List<Serie> or a Matrix of channels. Almost every Convert
 * body is wrapped in try/catch and turns any failure into a neutral default (0, "0", "", " ",
 * empty values, grey or the double range limits) instead of letting the binding fail.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using TelemetryViewer.Managers;
using TelemetryViewer.Utility;

namespace TelemetryViewer.Models
{
    /// <summary>
    /// Colours a lap report header by the words in its text: gold for "Avg", deep sky blue for
    /// "Min", light coral for "Max" and light grey for anything else.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class LapReportHeaderStyle : MultiConverterMarkupExtension<LapReportHeaderStyle>
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only values[0] is read, and it must be a TextBlock; any other bound object,
            // including null, gets the light grey brush.
            if (values[0] is TextBlock)
            {
                TextBlock textBlock = values[0] as TextBlock;

                try
                {
                    // The checks run in this order and the first match wins, so a header such as
                    // "Avg Min" is gold, not blue. Contains is case-sensitive, so "avg" falls
                    // through to grey.
                    if (textBlock.Text.Contains("Avg"))
                    {
                        return new SolidColorBrush(Colors.Gold);
                    }
                    else if (textBlock.Text.Contains("Min"))
                    {
                        return new SolidColorBrush(Colors.DeepSkyBlue);
                    }
                    else if (textBlock.Text.Contains("Max"))
                    {
                        return new SolidColorBrush(Colors.LightCoral);
                    }
                    else
                    {
                        return new SolidColorBrush(Colors.LightGray);
                    }
                }
                catch (Exception)
                {
                    // Any exception while reading the text gives the same grey brush as an
                    // unmatched header.
                    return new SolidColorBrush(Colors.LightGray);
                }
            }
            else
            {
                return new SolidColorBrush(Colors.LightGray);
            }
        }

        /// <summary>
        /// Only the forward conversion is supported; a binding that writes back through this
        /// converter gets NotImplementedException.
        /// </summary>
        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Chooses the text brush for one sector report cell. values[0] is the DataGridCell, values[1]
    /// the grid's DataView and values[2] the DataRow behind the cell. The "Type" column holds a
    /// marker: "⯈" and "⯇" rows are treated as headers, and other rows hold times. The fastest time
    /// in each timed column is shown light green.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class SectorReportStyle : MultiConverterMarkupExtension<SectorReportStyle>
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A DataGridColumnHeader in values[0] takes the branch further down. Any other object,
            // or a null DataView or DataRow, falls through to the light grey default at the end.
            if (values[0] is DataGridCell)
            {
                DataGridCell dataGridCell = values[0] as DataGridCell;
                DataView dataView = values[1] as DataView;
                DataRow row = values[2] as DataRow;
                

                if (dataView != null)
                {
                    if (row != null)
                    {
                        // The column header must be a string, because it is used as the DataRow
                        // column name; a non-string header makes this cast throw outside any try
                        // block.
                        string colname = (string)dataGridCell.Column.Header;

                        // The marker cell itself is coloured: "⯈" green, "⯇" coral, "🏆" gold and
                        // any other marker grey. The comparison is exact, so a marker with extra
                        // spaces counts as "other".
                        if (colname == "Type")
                        {
                            if (row.Field<string>(colname) == "⯈")
                            {
                                return new SolidColorBrush(Colors.LightGreen);
                            }
                            else if (row.Field<string>(colname) == "⯇")
                            {
                                return new SolidColorBrush(Colors.LightCoral);
                            }
                            else if (row.Field<string>(colname) == "🏆")
                            {
                                return new SolidColorBrush(Colors.Gold);
                            }

                            return new SolidColorBrush(Colors.LightGray);
                        }
                        
                        // On the two header row types the Time cell is greyed. On other rows Time
                        // goes on to the fastest-value check like a sector column.
                        if(colname == "Time")
                        {
                            if(row.Field<string>("Type") == "⯈" || row.Field<string>("Type") == "⯇")
                            {
                                return new SolidColorBrush(Colors.LightGray);
                            }
                        }

                        // A "⯈" row greys its first sector column, matching the way a "⯇" row
                        // greys its last one below.
                        if (colname == "S1" && row.Field<string>("Type") == "⯈")
                        {
                            return new SolidColorBrush(Colors.LightGray);
                        }

                        // The table is Type, Tot, Lap, S1..Sn, Time, so the last sector column is
                        // "S" + (column count - 4). On a "⯇" row that column is greyed.
                        if (colname == "S" + (dataView.Table.Columns.Count - 4).ToString() && row.Field<string>("Type") == "⯇")
                        {
                            return new SolidColorBrush(Colors.LightGray);
                        }

                        // The fastest-value check needs more than one row in the view and skips
                        // the "Lap" and "Tot" columns; those cells end in the grey default at the
                        // bottom of the method.
                        if (dataView.Count > 1 && colname != "Lap" && colname != "Tot")//Skip headers
                        {
                            TimeFormat timeFormat = new TimeFormat();
                            List<double> doubleValues = new List<double>();

                            for (int i = 0; i < dataView.Count; i++)
                            {
                                // The minimum is taken only over rows that have a time in this
                                // column: "--" cells and both header row types are left out, so a
                                // header row can never be the fastest.
                                if ((string)dataView[i][colname] != "--" && (string)dataView[i]["Type"] != "⯈" && (string)dataView[i]["Type"] != "⯇")
                                {
                                    // TimeFormat.ConvertBack turns the displayed time string back
                                    // into a double, so the comparison below is numeric and not by
                                    // text.
                                    doubleValues.Add((double)timeFormat.ConvertBack((string)dataView[i][colname], typeof(double), null, null));
                                }
                            }

                            // A "--" cell gets the value -1 instead of being parsed.
                            double value = row.Field<string>(colname) != "--" ? (double)timeFormat.ConvertBack(row.Field<string>(colname), typeof(double), null, null) : -1;

                            try
                            {
                                // Example: if a column holds times that parse to 31.2, 30.8 and
                                // 31.5, the minimum is 30.8 and only that cell turns green. Two
                                // rows tied at the minimum both turn green. With no timed rows,
                                // DefaultIfEmpty makes the minimum 0. The comparison is an exact
                                // double equality, so it relies on the same string always parsing
                                // to the same value.
                                if (value == doubleValues.DefaultIfEmpty(0).Min())
                                {
                                    return new SolidColorBrush(Colors.LightGreen);
                                }
                                else
                                {
                                    return new SolidColorBrush(Colors.LightGray);
                                }
                            }
                            catch (Exception)
                            {
                                return new SolidColorBrush(Colors.LightGray);
                            }
                        }
                    }
                }
            }
            else if (values[0] is DataGridColumnHeader)
            {
                // Column headers of the sector grid always get light grey; the try/catch here
                // returns the same brush on both paths.
                try
                {
                    return new SolidColorBrush(Colors.LightGray);
                }
                catch (Exception)
                {
                    return new SolidColorBrush(Colors.LightGray);
                }
            }
            // Reached for Lap and Tot cells, for grids with a single row, and for unmatched bound
            // objects.
            return new SolidColorBrush(Colors.LightGray);
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Paints the background of a sector report row: "⯈" and "⯇" header rows get a dark grey band,
    /// and all other rows stay transparent. values[0] must be a DataGridRow and values[1] a
    /// DataView, and values[2] supplies the DataRow whose "Type" field is tested.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class SectorRowBackground : MultiConverterMarkupExtension<SectorRowBackground>
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] is DataGridRow && values[1] is DataView)
            {
                DataRow row = values[2] as DataRow;

                if (row != null)
                {
                    if (row.Field<string>("Type") == "⯈" || row.Field<string>("Type") == "⯇")//Skip headers
                    {
                        // Opaque RGB 40,40,40, which sets header rows apart from the transparent
                        // data rows.
                        return new SolidColorBrush(Color.FromArgb(255, 40, 40, 40));
                    }
                    else
                    {
                        return new SolidColorBrush(Colors.Transparent);
                    }
                }
            }
            return new SolidColorBrush(Colors.Transparent);
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Returns the largest value of one chart's series. values[0] is the
    /// ObservableCollection&lt;TabConfig&gt;, values[1] and values[2] are tab and chart indexes
    /// given as strings, values[3] is the List&lt;Serie&gt;, and a parameter of "1" selects the
    /// chart's FirstName channel while any other number selects SecondName.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class M_SerieViewMax : MultiConverterMarkupExtension<M_SerieViewMax>
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Until the tab list or the series list is bound (UnsetValue or null) the result
                // is 0 rather than an exception.
                if(values[0] == DependencyProperty.UnsetValue || values[0] == null)
                {
                    return (double)0;
                }

                if (values[3] == DependencyProperty.UnsetValue || values[3] == null)
                {
                    return (double)0;
                }

                // int.Parse needs the indexes as strings; a non-numeric value, a missing parameter
                // or an index out of range throws and the catch returns 0.
                int indexTab = int.Parse((string)values[1]);
                int index = int.Parse((string)values[2]);
                ChartConfig chartConfig = ((ObservableCollection<TabConfig>)values[0])[indexTab].chartConfig[index];
                string Name = int.Parse((string)parameter) == 1 ? chartConfig.FirstName : chartConfig.SecondName;
                // Series are matched by exact name and the first match is used, so duplicate names
                // resolve to the earlier entry.
                Serie serie = ((List<Serie>)values[3]).FirstOrDefault(l => l.name == Name);

                if (serie == null)
                {
                    return (double)0;
                }

                // DefaultIfEmpty runs before the NaN filter: an empty series gives 0, and NaN
                // samples are skipped, so {1.5, NaN, 3.2} gives 3.2. A series made only of NaN
                // filters down to nothing, Max throws on the empty sequence, and the catch returns
                // 0.
                return serie.values.ToList().DefaultIfEmpty(0).Where(v => !Double.IsNaN(v)).Max();
            }
            catch (Exception )
            {
                return (double)0;
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Same inputs and lookup as M_SerieViewMax, but it returns the smallest non-NaN value of the
    /// chosen series, with 0 when the inputs are unbound or the series is missing.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class M_SerieViewMin : MultiConverterMarkupExtension<M_SerieViewMin>
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values[0] == DependencyProperty.UnsetValue || values[0] == null)
                {
                    return (double)0;
                }

                if (values[3] == DependencyProperty.UnsetValue || values[3] == null)
                {
                    return (double)0;
                }

                int indexTab = int.Parse((string)values[1]);
                int index = int.Parse((string)values[2]);

                ChartConfig chartConfig = ((ObservableCollection<TabConfig>)values[0])[indexTab].chartConfig[index];
                string Name = int.Parse((string)parameter) == 1 ? chartConfig.FirstName : chartConfig.SecondName;
                Serie serie = ((List<Serie>)values[3]).FirstOrDefault(l => l.name == Name);
 
                if (serie == null)
                {
                    return (double)0;
                }

                // {1.5, NaN, -0.4} gives -0.4; an empty series gives 0, and an all-NaN series
                // reaches the catch and also gives 0.
                return serie.values.ToList().DefaultIfEmpty(0).Where(v => !Double.IsNaN(v)).Min();
            }
            catch (Exception)
            {
                return (double)0;
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Supplies the plotted points for one chart line as LiveCharts Geared values. It uses the same
    /// tab, chart and series inputs as the other chart converters, and it returns an empty
    /// GearedValues whenever nothing should be drawn, so the chart always receives a collection.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class M_SerieValues : MultiConverterMarkupExtension<M_SerieValues>
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values[0] == DependencyProperty.UnsetValue || values[0] == null)
                {
                    return new LiveCharts.Geared.GearedValues<double>();
                }

                if (values[3] == DependencyProperty.UnsetValue || values[3] == null)
                {
                    return new LiveCharts.Geared.GearedValues<double>();
                }

                // The parameter is parsed here and used to gate by the enable flags; it is parsed
                // again below to pick the channel name.
                int selection = int.Parse((string)parameter);                

                int indexTab = int.Parse((string)values[1]);
                int index = int.Parse((string)values[2]);

                ChartConfig chartConfig = ((ObservableCollection<TabConfig>)values[0])[indexTab].chartConfig[index];

                // A disabled first or second line produces an empty collection. Only the
                // selections 1 and 2 are gated this way; other numbers are not checked for an
                // enable flag.
                if (selection == 1 && !chartConfig.FirstEnable)
                {
                    return new LiveCharts.Geared.GearedValues<double>();
                }

                if (selection == 2 && !chartConfig.SecondEnable)
                {
                    return new LiveCharts.Geared.GearedValues<double>();
                }

                string Name = int.Parse((string)parameter) == 1 ? chartConfig.FirstName : chartConfig.SecondName;
                Serie serie = ((List<Serie>)values[3]).FirstOrDefault(l => l.name == Name);

                if (serie == null)
                {
                    return new LiveCharts.Geared.GearedValues<double>();
                }
                else
                {
                    // The series values are wrapped in a new GearedValues set to the highest
                    // quality setting.
                    return LiveCharts.Geared.Geared.WithQuality<double>(new LiveCharts.Geared.GearedValues<double>(serie.values), LiveCharts.Geared.Quality.Highest);
                }
            }
            catch (Exception )
            {
                return new LiveCharts.Geared.GearedValues<double>();
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Returns the chosen series' current value as a double for the chart at the given tab and
    /// chart index. Unlike the other chart converters, it does not check for unbound inputs first
    /// and leaves those cases to the catch.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class M_SerieCurrent : MultiConverterMarkupExtension<M_SerieCurrent>
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                int indexTab = int.Parse((string)values[1]);
                int index = int.Parse((string)values[2]);
                ChartConfig chartConfig = ((ObservableCollection<TabConfig>)values[0])[indexTab].chartConfig[index];
                string Name = int.Parse((string)parameter) == 1 ? chartConfig.FirstName : chartConfig.SecondName;

                Serie serie = ((List<Serie>)values[3]).FirstOrDefault(l => l.name == Name);

                // When no series matches, current is null and the cast to double throws; the catch
                // then returns 0. Unbound inputs end the same way through a failed cast.
                double? current = serie?.current;

                return (double)current;
            }
            catch (Exception )
            {
                return (double)0;
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Turns a coded channel's current reading into its display text. values[0] is the tab list,
    /// values[1] the tab index as a string, values[2] the row index as an int, values[3] the
    /// List&lt;Serie&gt; and values[4] the Matrix that holds the channel definitions with their
    /// Codes tables.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class M_SerieCodedString : MultiConverterMarkupExtension<M_SerieCodedString>
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Only the Matrix is checked for being unbound; problems with the other inputs
                // reach the catch, which also returns "".
                if (values[4] == DependencyProperty.UnsetValue || values[4] == null)
                {
                    return "";
                }

                int indexTab = int.Parse((string)values[1]);
                // Unlike the chart converters, this index is bound as an int and cast directly; a
                // string here makes the cast throw and the result is "".
                int index = (int)values[2];
                AlarmConfig alarmConfig = ((ObservableCollection<TabConfig>)values[0])[indexTab].codedConfig[index];
                string Name = alarmConfig.Name;
                // The name comes from the AlarmConfig in the tab's codedConfig list, and it must
                // match both a Matrix channel and a series. A channel with no Codes or an empty
                // Codes list gives "".
                Channel channel = ((Matrix)values[4]).channels.FirstOrDefault(l => l.name == Name);
                Serie serie = null;

                if (channel != null)
                {
                    if (channel.Codes != null)
                    {
                        if (channel.Codes.Count > 0)
                        {
                            serie = ((List<Serie>)values[3]).FirstOrDefault(l => l.name == Name);
                        }
                        else
                        {
                            return "";
                        }
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }

                if (serie == null)
                {
                    return "";
                }

                // The lookup needs an exact match between a code's inValue and the series' current
                // value. When none matches, outCode is null, reading outValue throws, and the
                // catch returns "".
                Code outCode = channel.Codes.FirstOrDefault(c => c.inValue == serie.current);

                return outCode.outValue.ToString();
            }
            catch (Exception )
            {
                return "";
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Formats the chosen series' current value for display, with at most three decimals, for
    /// example 12.34567 becomes "12.346" and 4.0 becomes "4".
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class M_SerieCurrentString : MultiConverterMarkupExtension<M_SerieCurrentString>
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                int indexTab = int.Parse((string)values[1]);
                int index = int.Parse((string)values[2]);
                ChartConfig chartConfig = ((ObservableCollection<TabConfig>)values[0])[indexTab].chartConfig[index];
                string Name = int.Parse((string)parameter) == 1 ? chartConfig.FirstName : chartConfig.SecondName;

                Serie serie = ((List<Serie>)values[3]).FirstOrDefault(l => l.name == Name);

                // When no series matches, the null-conditional returns null, not "0"; only
                // exceptions such as bad indexes give "0".
                return serie?.current.ToString("0.###");
            }
            catch (Exception )
            {
                return "0";
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Text form of M_SerieViewMax: the largest non-NaN value of the chosen series, formatted with
    /// at most three decimals, and "0" for unbound inputs, an empty series list, an unmatched name
    /// or any failure.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class M_SerieViewMaxString : MultiConverterMarkupExtension<M_SerieViewMaxString>
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values[0] == DependencyProperty.UnsetValue || values[0] == null)
                {
                    return "0";
                }

                if (values[3] == DependencyProperty.UnsetValue || values[3] == null)
                {
                    return "0";
                }

                int indexTab = int.Parse((string)values[1]);
                int index = int.Parse((string)values[2]);
                ChartConfig chartConfig = ((ObservableCollection<TabConfig>)values[0])[indexTab].chartConfig[index];
                string Name = int.Parse((string)parameter) == 1 ? chartConfig.FirstName : chartConfig.SecondName;

                // An empty series list is answered before the name lookup, although the lookup
                // would also find nothing and return "0".
                if (((List<Serie>)values[3]).Count == 0)
                {
                    return "0";
                }

                Serie serie = ((List<Serie>)values[3]).FirstOrDefault(l => l.name == Name);

                if (serie == null)
                {
                    return "0";
                }

                // Example: {0.1234, NaN, 7.25} gives "7.25". An all-NaN series makes Max throw,
                // which ends in the catch as "0".
                return serie.values.ToList().DefaultIfEmpty(0).Where(v => !Double.IsNaN(v)).Max().ToString("0.###");
            }
            catch (Exception )
            {
                return "0";
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Text form of M_SerieViewMin, with the same inputs and "0" fallbacks as M_SerieViewMaxString.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class M_SerieViewMinString : MultiConverterMarkupExtension<M_SerieViewMinString>
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values[0] == DependencyProperty.UnsetValue || values[0] == null)
                {
                    return "0";
                }

                if (values[3] == DependencyProperty.UnsetValue || values[3] == null)
                {
                    return "0";
                }

                int indexTab = int.Parse((string)values[1]);
                int index = int.Parse((string)values[2]);

                ChartConfig chartConfig = ((ObservableCollection<TabConfig>)values[0])[indexTab].chartConfig[index];
                string Name = int.Parse((string)parameter) == 1 ? chartConfig.FirstName : chartConfig.SecondName;

                if (((List<Serie>)values[3]).Count == 0)
                {
                    return "0";
                }

                Serie serie = ((List<Serie>)values[3]).FirstOrDefault(l => l.name == Name);

                if (serie == null)
                {
                    return "0";
                }

                // Example: {2.5, -1.0004, NaN} gives "-1". The rounding to three decimals can hide
                // small differences between close values.
                return serie.values.ToList().DefaultIfEmpty(0).Where(v => !Double.IsNaN(v)).Min().ToString("0.###");
            }
            catch (Exception )
            {
                return "0";
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Gives the lower axis limit for a channel named directly by values[0] (a string), looked up
    /// in the Matrix at values[1]. Any missing input, unknown name or failure gives
    /// double.MinValue.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class M_SerieRangeMin_ByName : MultiConverterMarkupExtension<M_SerieRangeMin_ByName>
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values[0] == DependencyProperty.UnsetValue || values[0] == null)
                {
                    return double.MinValue;
                }

                if (values[1] == DependencyProperty.UnsetValue || values[1] == null)
                {
                    return double.MinValue;
                }

                // The name is cast to string inside the lambda, so a non-string values[0] throws
                // and the catch returns double.MinValue.
                Channel channel = ((Matrix)values[1]).channels.FirstOrDefault(l => l.name == (string)values[0]);

                // The channel's min is converted to double; the first channel with a matching name
                // wins.
                return channel != null ? (double)channel.min : double.MinValue;
            }
            catch (Exception )
            {
                return double.MinValue;
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Like M_SerieRangeMin_ByName, but a non-null values[2] overrides the channel's configured
    /// minimum.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class M_SerieRangeMin_ByName_Custom : MultiConverterMarkupExtension<M_SerieRangeMin_ByName_Custom>
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values[0] == DependencyProperty.UnsetValue || values[0] == null)
                {
                    return double.MinValue;
                }

                if (values[1] == DependencyProperty.UnsetValue || values[1] == null)
                {
                    return double.MinValue;
                }

                // An unbound override gives double.MinValue without consulting the channel; only a
                // null override falls back to the channel lookup.
                if (values[2] == DependencyProperty.UnsetValue)
                {
                    return double.MinValue;
                }

                // The override must arrive as a boxed double; another numeric type, such as an
                // int, makes the unboxing cast throw and the result is double.MinValue.
                if(values[2] != null)
                {
                    return (double)values[2];
                }

                Channel channel = ((Matrix)values[1]).channels.FirstOrDefault(l => l.name == (string)values[0]);

                return channel != null ? (double)channel.min : double.MinValue;
            }
            catch (Exception )
            {
                return double.MinValue;
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Gives the upper axis limit for a channel named by values[0] in the Matrix at values[1]. Any
    /// missing input, unknown name or failure gives double.MaxValue.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class M_SerieRangeMax_ByName : MultiConverterMarkupExtension<M_SerieRangeMax_ByName>
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values[0] == DependencyProperty.UnsetValue || values[0] == null)
                {
                    return double.MaxValue;
                }

                if (values[1] == DependencyProperty.UnsetValue || values[1] == null)
                {
                    return double.MaxValue;
                }

                Channel channel = ((Matrix)values[1]).channels.FirstOrDefault(l => l.name == (string)values[0]);

                // The first channel with the matching name supplies max, converted to double.
                return channel != null ? (double)channel.max : double.MaxValue;
            }
            catch (Exception )
            {
                return double.MaxValue;
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Like M_SerieRangeMax_ByName, but a non-null values[2] overrides the channel's configured
    /// maximum.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class M_SerieRangeMax_ByName_Custom : MultiConverterMarkupExtension<M_SerieRangeMax_ByName_Custom>
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values[0] == DependencyProperty.UnsetValue || values[0] == null)
                {
                    return double.MaxValue;
                }

                if (values[1] == DependencyProperty.UnsetValue || values[1] == null)
                {
                    return double.MaxValue;
                }

                if (values[2] == DependencyProperty.UnsetValue)
                {
                    return double.MaxValue;
                }

                // As with the minimum variant, the override must be a boxed double, and an unbound
                // override gives double.MaxValue instead of the channel's max.
                if (values[2] != null)
                {
                    return (double)values[2];
                }

                Channel channel = ((Matrix)values[1]).channels.FirstOrDefault(l => l.name == (string)values[0]);

                return channel != null ? (double)channel.max : double.MaxValue;
            }
            catch (Exception )
            {
                return double.MaxValue;
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Gives a chart axis minimum from the configured min of the chosen channel. It uses the tab,
    /// chart index and parameter lookup of the chart converters, with a Matrix in values[3] instead
    /// of a series list. Unbound inputs, an unknown channel or any failure give 0.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class M_SerieRangeMin : MultiConverterMarkupExtension<M_SerieRangeMin>
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values[0] == DependencyProperty.UnsetValue || values[0] == null)
                {
                    return (double)0;
                }

                if (values[3] == DependencyProperty.UnsetValue || values[3] == null)
                {
                    return (double)0;
                }

                int indexTab = int.Parse((string)values[1]);
                int index = int.Parse((string)values[2]);
                ChartConfig chartConfig = ((ObservableCollection<TabConfig>)values[0])[indexTab].chartConfig[index];
                string Name = int.Parse((string)parameter) == 1 ? chartConfig.FirstName : chartConfig.SecondName;

                Channel channel = ((Matrix)values[3]).channels.FirstOrDefault(l => l.name == Name);

                // Only the channel definition is read, not the recorded samples, so the axis keeps
                // the channel's configured range whatever data is loaded.
                return channel != null ? (double)channel.min : 0;
            }
            catch (Exception )
            {
                return (double)0;
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Gives a chart axis maximum from the chosen channel's configured max, scaled up by ten
    /// percent. Unbound inputs, an unknown channel or any failure give 10.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class M_SerieRangeMax : MultiConverterMarkupExtension<M_SerieRangeMax>
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values[0] == DependencyProperty.UnsetValue || values[0] == null)
                {
                    return (double)10;
                }

                if (values[3] == DependencyProperty.UnsetValue || values[3] == null)
                {
                    return (double)10;
                }

                int indexTab = int.Parse((string)values[1]);
                int index = int.Parse((string)values[2]);
                ChartConfig chartConfig = ((ObservableCollection<TabConfig>)values[0])[indexTab].chartConfig[index];
                string Name = int.Parse((string)parameter) == 1 ? chartConfig.FirstName : chartConfig.SecondName;

                Channel channel = ((Matrix)values[3]).channels.FirstOrDefault(l => l.name == Name);

                // The scaling is done in decimal and then converted to double: a max of 200 gives
                // 220, and a max of -50 gives -55, which moves a negative limit further down. With
                // no channel the result is 10.
                return channel != null ? (double)(channel.max * System.Convert.ToDecimal(1.1)) : (double)10;
            }
            catch (Exception )
            {
                return (double)10;
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Builds a chart label as "description [unit]" from the Matrix channel chosen by tab, chart
    /// index and parameter. For example, description "Speed" with unit "km/h" gives "Speed [km/h]".
    /// A channel without a unit gives "Speed []".
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class M_SerieDescription : MultiConverterMarkupExtension<M_SerieDescription>
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Only UnsetValue is checked here; a null tab list or Matrix fails in the cast or
                // lookup below, and the catch returns the same single space.
                if (values[0] == DependencyProperty.UnsetValue)
                {
                    return " ";
                }

                if (values[3] == DependencyProperty.UnsetValue)
                {
                    return " ";
                }

                int indexTab = int.Parse((string)values[1]);
                int index = int.Parse((string)values[2]);
                ChartConfig chartConfig = ((ObservableCollection<TabConfig>)values[0])[indexTab].chartConfig[index];
                string Name = int.Parse((string)parameter) == 1 ? chartConfig.FirstName : chartConfig.SecondName;
                Channel channel = ((Matrix)values[3]).channels.FirstOrDefault(l => l.name == Name);

                // A single space, rather than an empty string, is returned for an unknown channel,
                // matching the other fallbacks in this converter.
                return channel != null ? String.Format("{0} [{1}]", channel.description, channel.unit != null ? channel.unit.name : "") : " ";
            }
            catch (Exception )
            {
                return " ";
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
