/*
 * WPF value converters that turn the tab configuration and live telemetry data into display values
 * for chart, alarm and coded-signal panels: labels, brushes, visibility flags, SciChart data
 * series, axis formats and ranges. Most of the multi-value converters read their binding values in
 * one layout. The first value is the ObservableCollection of TabConfig and the second is a tab
 * index as a string. The third is a chart index as a string, or an alarm or coded index as a boxed
 * int. The fourth is a channel Matrix, a List of Serie or a bool string, depending on the
 * converter. Where a converter reads the parameter, it parses it as an integer: 1 picks the first
 * series of a chart and any other value picks the second. Each Convert wraps its work in a try
 * block that maps any failed cast, parse or index to a fixed neutral result, and every ConvertBack
 * throws NotSupportedException.
 */
using TelemetryViewer.Utility;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace TelemetryViewer.Models
{
    /// <summary>
    /// Returns the label for one series of a chart: the short name of the channel whose name
    /// matches the configured series name, followed by its unit in brackets.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class M_SerieShortName : MultiConverterMarkupExtension<M_SerieShortName>
    {
        /// <summary>
        /// values[3] must be the channel Matrix. A missing or null collection or Matrix yields a
        /// single space rather than an empty string. Example: the series name resolves to a channel
        /// with shortname Spd and unit km/h, giving "Spd [km/h]"; a channel without a unit gives
        /// "Spd []".
        /// </summary>
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values[0] == DependencyProperty.UnsetValue || values[0] == null)
                    return " ";
                if (values[3] == DependencyProperty.UnsetValue || values[3] == null)
                    return " ";

                // Indices arrive as strings, so a non-numeric or out-of-range value throws and
                // ends in the catch with a blank label.
                int idxTab = int.Parse((string)values[1]);
                int idxChart = int.Parse((string)values[2]);

                ObservableCollection<TabConfig> _tabConfig = (ObservableCollection<TabConfig>)values[0];
                ChartConfig _config = _tabConfig[idxTab].chartConfig[idxChart];

                // Parameter 1 selects the first series of the chart; any other integer selects the
                // second.
                string Name = (int.Parse((string)parameter) == 1) ? _config.FirstName : _config.SecondName;
                // The first channel with an exactly equal name wins; if no channel carries this
                // name, the label falls back to a blank.
                Channel ch = ((Matrix)values[3]).channels.FirstOrDefault(l => l.name == Name);
                return (ch != null) ? string.Format("{0} [{1}]", ch.shortname, (ch.unit != null) ? (ch.unit.name) : "") : " ";
            }
            catch (Exception)
            {
                return " ";
            }

        }

        /// <summary>
        /// Bindings that use these converters can only flow one way; writing a value back from the
        /// target throws.
        /// </summary>
        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Turns the configured colour of the first or second series into a SolidColorBrush, with white
    /// as the fallback.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class M_SerieColor : MultiConverterMarkupExtension<M_SerieColor>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Only UnsetValue is checked here; a null collection fails on indexing and reaches
                // the catch, which returns the same white brush.
                if (values[0] == DependencyProperty.UnsetValue)
                    return new SolidColorBrush(Colors.White);

                int idxTab = int.Parse((string)values[1]);
                int idxChart = int.Parse((string)values[2]);

                ObservableCollection<TabConfig> _tabConfig = (ObservableCollection<TabConfig>)values[0];
                ChartConfig _config = _tabConfig[idxTab].chartConfig[idxChart];

                // A new brush is created on every call, so each re-evaluation of the binding
                // produces a fresh instance.
                if (int.Parse((string)parameter) == 1)
                {
                    return new SolidColorBrush(_config.FirstColor);
                }
                else
                {
                    return new SolidColorBrush(_config.SecondColor);
                }
            }
            catch (Exception)
            {
                return new SolidColorBrush(Colors.White);
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Maps a series' enable flag to Visible or Hidden. Hidden keeps the element's layout space,
    /// unlike the Collapsed used by the max/min, alarm and coded converters.
    /// </summary>
    [ValueConversionAttribute(typeof(bool), typeof(Visibility))]
    
    public class M_SerieVisibility : MultiConverterMarkupExtension<M_SerieVisibility>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A missing collection, like any exception below, hides the element.
                if (values[0] == DependencyProperty.UnsetValue)
                    return Visibility.Hidden;

                int idxTab = int.Parse((string)values[1]);
                int idxChart = int.Parse((string)values[2]);

                ObservableCollection<TabConfig> _tabConfig = (ObservableCollection<TabConfig>)values[0];
                ChartConfig _config = _tabConfig[idxTab].chartConfig[idxChart];

                if (int.Parse((string)parameter) == 1)
                    return (_config.FirstEnable) ? Visibility.Visible : Visibility.Hidden;
                else
                    return (_config.SecondEnable) ? Visibility.Visible : Visibility.Hidden;
            }
            catch (Exception)
            {
                return Visibility.Hidden;
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Uses the same selection as M_SerieVisibility but returns the raw enable flag as a bool,
    /// defaulting to false on missing input or error.
    /// </summary>
    [ValueConversionAttribute(typeof(bool), typeof(Visibility))]

    public class M_SerieEnable : MultiConverterMarkupExtension<M_SerieEnable>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values[0] == DependencyProperty.UnsetValue)
                    return false;

                int idxTab = int.Parse((string)values[1]);
                int idxChart = int.Parse((string)values[2]);

                ObservableCollection<TabConfig> _tabConfig = (ObservableCollection<TabConfig>)values[0];
                ChartConfig _config = _tabConfig[idxTab].chartConfig[idxChart];

                if (int.Parse((string)parameter) == 1)
                    return (_config.FirstEnable);
                else
                    return (_config.SecondEnable);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Reports whether the max or min marker of a series is switched on, but only when the series
    /// itself is enabled.
    /// </summary>
    [ValueConversionAttribute(typeof(bool), typeof(Visibility))]
    public class M_SerieMaxMinEnable : MultiConverterMarkupExtension<M_SerieMaxMinEnable>
    {
        /// <summary>
        /// values[3] carries a string that bool.Parse reads as the max/min selector: "True" selects
        /// the max flag and "False" the min flag. Any other text throws and returns false.
        /// </summary>
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values[0] == DependencyProperty.UnsetValue)
                    return false;

                int idxTab = int.Parse((string)values[1]);
                int idxChart = int.Parse((string)values[2]);

                ObservableCollection<TabConfig> _tabConfig = (ObservableCollection<TabConfig>)values[0];
                ChartConfig _config = _tabConfig[idxTab].chartConfig[idxChart];

                int param = int.Parse((string)parameter);
                bool isMax = bool.Parse((string)values[3]);

                // A disabled series answers false whatever its max/min flags say. Example:
                // parameter 2, values[3] "True", SecondEnable true and SecondMax false give false;
                // with SecondMax true the result is true.
                if (param == 1)
                {
                    if (_config.FirstEnable == false)
                        return false;
                    else
                        return (isMax) ? _config.FirstMax : _config.FirstMin;
                }
                else
                {
                    if (_config.SecondEnable == false)
                        return false;
                    else
                        return (isMax) ? _config.SecondMax : _config.SecondMin;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Exact complement of M_SerieMaxMinEnable on every path, including the fallbacks, which return
    /// true here where the other returns false.
    /// </summary>
    [ValueConversionAttribute(typeof(bool), typeof(Visibility))]
    public class M_SerieMaxMinDisable : MultiConverterMarkupExtension<M_SerieMaxMinDisable>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values[0] == DependencyProperty.UnsetValue)
                    return true;

                int idxTab = int.Parse((string)values[1]);
                int idxChart = int.Parse((string)values[2]);

                ObservableCollection<TabConfig> _tabConfig = (ObservableCollection<TabConfig>)values[0];
                ChartConfig _config = _tabConfig[idxTab].chartConfig[idxChart];

                int param = int.Parse((string)parameter);
                bool isMax = bool.Parse((string)values[3]);

                if (param == 1)
                {
                    // A disabled series reports true here, mirroring the false returned by
                    // M_SerieMaxMinEnable.
                    if (_config.FirstEnable == false)
                        return true;
                    else
                        return (isMax) ? !_config.FirstMax : !_config.FirstMin;
                }
                else
                {
                    if (_config.SecondEnable == false)
                        return true;
                    else
                        return (isMax) ? !_config.SecondMax : !_config.SecondMin;
                }
            }
            catch (Exception)
            {
                return true;
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Visibility form of the max/min check: Visible only when the series is enabled and its
    /// selected max or min flag is set, Collapsed otherwise, so a marker that is off takes no
    /// layout space.
    /// </summary>
    [ValueConversionAttribute(typeof(bool), typeof(Visibility))]
    public class M_SerieMaxMinVisibility : MultiConverterMarkupExtension<M_SerieMaxMinVisibility>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values[0] == DependencyProperty.UnsetValue)
                    return Visibility.Collapsed;

                int idxTab = int.Parse((string)values[1]);
                int idxChart = int.Parse((string)values[2]);

                ObservableCollection<TabConfig> _tabConfig = (ObservableCollection<TabConfig>)values[0];
                ChartConfig _config = _tabConfig[idxTab].chartConfig[idxChart];

                int param = int.Parse((string)parameter);
                // Uses the same string-to-bool selector as the other max/min converters; a parse
                // failure collapses the element.
                bool isMax = bool.Parse((string)values[3]);

                if (param == 1)
                {
                    if (_config.FirstEnable == false)
                        return Visibility.Collapsed;
                    else
                        return (isMax) ?
                            ((_config.FirstMax) ? (Visibility.Visible) : (Visibility.Collapsed)) :
                                ((_config.FirstMin) ? (Visibility.Visible) : (Visibility.Collapsed));
                }
                else
                {
                    if (_config.SecondEnable == false)
                        return Visibility.Collapsed;
                    else
                        return (isMax) ?
                            ((_config.SecondMax) ? (Visibility.Visible) : (Visibility.Collapsed)) :
                                ((_config.SecondMin) ? (Visibility.Visible) : (Visibility.Collapsed));
                }
            }
            catch (Exception)
            {
                return Visibility.Collapsed;
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Background brush for a series: light grey when the chosen series is enabled, transparent
    /// when it is disabled or on any error.
    /// </summary>
    [ValueConversionAttribute(typeof(bool), typeof(Visibility))]
    public class M_SerieVisibilityColor : MultiConverterMarkupExtension<M_SerieVisibilityColor>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values[0] == DependencyProperty.UnsetValue)
                    return new SolidColorBrush(Colors.Transparent);

                int idxTab = int.Parse((string)values[1]);
                int idxChart = int.Parse((string)values[2]);

                ObservableCollection<TabConfig> _tabConfig = (ObservableCollection<TabConfig>)values[0];
                ChartConfig _config = _tabConfig[idxTab].chartConfig[idxChart];

                if (int.Parse((string)parameter) == 1)
                    return (_config.FirstEnable) ? new SolidColorBrush(Colors.LightGray) : new SolidColorBrush(Colors.Transparent);
                else
                    return (_config.SecondEnable) ? new SolidColorBrush(Colors.LightGray) : new SolidColorBrush(Colors.Transparent);
            }
            catch (Exception)
            {
                return new SolidColorBrush(Colors.Transparent);
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Label for one alarm entry: the short name of the channel matching the alarm's configured
    /// name, without a unit.
    /// </summary>
    [ValueConversionAttribute(typeof(bool), typeof(Visibility))]

    public class M_AlarmShortName : MultiConverterMarkupExtension<M_AlarmShortName>
    {
        public override object Convert(object[] values, Type trgetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values[0] == DependencyProperty.UnsetValue || values[0] == null)
                    return " ";
                if (values[3] == DependencyProperty.UnsetValue || values[3] == null)
                    return " ";

                int idxTab = int.Parse((string)values[1]);
                // Unlike the chart converters, the alarm index is expected as a boxed int, not a
                // string. A string here makes the unboxing cast throw, and the label becomes
                // blank.
                int idxAlarm = (int)values[2];

                ObservableCollection<TabConfig> _tabConfig = (ObservableCollection<TabConfig>)values[0];
                // Alarm entries come from the tab's alarmConfig list, which is indexed separately
                // from the chartConfig list.
                AlarmConfig _alarmConfig = _tabConfig[idxTab].alarmConfig[idxAlarm];

                string Name = _alarmConfig.Name;
                Channel ch = ((Matrix)values[3]).channels.FirstOrDefault(l => l.name == Name);
                return (ch != null) ? string.Format("{0}", ch.shortname) : " ";
            }
            catch (Exception)
            {
                return " ";
            }

        }
        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Shows an alarm row when its configuration is enabled and collapses it otherwise or on error.
    /// </summary>
    [ValueConversionAttribute(typeof(bool), typeof(Visibility))]
    public class M_AlarmVisibility : MultiConverterMarkupExtension<M_AlarmVisibility>
    {
        public override object Convert(object[] values, Type trgetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values[0] == DependencyProperty.UnsetValue)
                    return Visibility.Collapsed;

                int idxTab = int.Parse((string)values[1]);
                int idxAlarm = (int)values[2];

                ObservableCollection<TabConfig> _tabConfig = (ObservableCollection<TabConfig>)values[0];
                AlarmConfig _alarmConfig = _tabConfig[idxTab].alarmConfig[idxAlarm];

                return (_alarmConfig.Enable) ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception)
            {
                return Visibility.Collapsed;
            }
        }
        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Reads the live state of an alarm; values[3] must be the List of Serie holding the current
    /// readings.
    /// </summary>
    [ValueConversionAttribute(typeof(bool), typeof(Visibility))]
    public class M_AlarmValue : MultiConverterMarkupExtension<M_AlarmValue>
    {
        /// <summary>
        /// The converter parameter is not read; the alarm is chosen only by the tab index string
        /// and the boxed int alarm index.
        /// </summary>
        public override object Convert(object[] values, Type trgetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values[0] == DependencyProperty.UnsetValue)
                    return false;

                int idxTab = int.Parse((string)values[1]);
                int idxAlarm = (int)values[2];

                ObservableCollection<TabConfig> _tabConfig = (ObservableCollection<TabConfig>)values[0];
                AlarmConfig _alarmConfig = _tabConfig[idxTab].alarmConfig[idxAlarm];

                // When no series matches the alarm name, the null-conditional yields null, and
                // Convert.ToBoolean(object) returns false for null. A matched current value goes
                // through the same conversion; a type it cannot convert throws into the catch.
                return System.Convert.ToBoolean(((List<Serie>)values[3]).FirstOrDefault(l => l.name == _alarmConfig.Name)?.current);
            }
            catch (Exception)
            {
                return false;
            }

        }
        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Colours an alarm cell light coral while the matching series' current value converts to true,
    /// and light grey otherwise.
    /// </summary>
    [ValueConversionAttribute(typeof(bool), typeof(Visibility))]
    public class M_AlarmValueColor : MultiConverterMarkupExtension<M_AlarmValueColor>
    {
        public override object Convert(object[] values, Type trgetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values[0] == DependencyProperty.UnsetValue)
                    return new SolidColorBrush(Colors.LightGray);
                // A null list is not caught by these checks; FirstOrDefault on it throws, and the
                // catch gives the same grey brush.
                if (values[3] == DependencyProperty.UnsetValue)
                    return new SolidColorBrush(Colors.LightGray);

                int idxTab = int.Parse((string)values[1]);
                int idxAlarm = (int)values[2];

                ObservableCollection<TabConfig> _tabConfig = (ObservableCollection<TabConfig>)values[0];
                AlarmConfig _alarmConfig = _tabConfig[idxTab].alarmConfig[idxAlarm];

                return System.Convert.ToBoolean(((List<Serie>)values[3]).FirstOrDefault(l => l.name == _alarmConfig.Name)?.current) ? new SolidColorBrush(Colors.LightCoral) : new SolidColorBrush(Colors.LightGray);
            }
            catch (Exception)
            {
                return new SolidColorBrush(Colors.LightGray);
            }
        }
        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Label for a coded-signal entry, resolved like M_AlarmShortName but against the tab's
    /// codedConfig list, whose items are also AlarmConfig.
    /// </summary>
    [ValueConversionAttribute(typeof(bool), typeof(Visibility))]
    public class M_CodedShortName : MultiConverterMarkupExtension<M_CodedShortName>
    {
        public override object Convert(object[] values, Type trgetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values[0] == DependencyProperty.UnsetValue || values[0] == null)
                    return " ";
                if (values[3] == DependencyProperty.UnsetValue || values[3] == null)
                    return " ";

                int idxTab = int.Parse((string)values[1]);
                // As with alarms, the index must be a boxed int; a string value makes the cast
                // throw and the label becomes blank.
                int idxCoded = (int)values[2];

                ObservableCollection<TabConfig> _tabConfig = (ObservableCollection<TabConfig>)values[0];
                AlarmConfig _alarmConfig = _tabConfig[idxTab].codedConfig[idxCoded];

                string Name = _alarmConfig.Name;
                Channel ch = ((Matrix)values[3]).channels.FirstOrDefault(l => l.name == Name);
                return (ch != null) ? string.Format("{0}", ch.shortname) : " ";
            }
            catch (Exception)
            {
                return " ";
            }

        }
        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Shows a coded-signal row when its AlarmConfig entry is enabled, and collapses it otherwise
    /// or on error.
    /// </summary>
    [ValueConversionAttribute(typeof(bool), typeof(Visibility))]
    public class M_CodedVisibility : MultiConverterMarkupExtension<M_CodedVisibility>
    {
        public override object Convert(object[] values, Type trgetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values[0] == DependencyProperty.UnsetValue)
                    return Visibility.Collapsed;

                int idxTab = int.Parse((string)values[1]);
                int idxCoded = (int)values[2];

                ObservableCollection<TabConfig> _tabConfig = (ObservableCollection<TabConfig>)values[0];
                AlarmConfig _alarmConfig = _tabConfig[idxTab].codedConfig[idxCoded];

                return (_alarmConfig.Enable) ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception)
            {
                return Visibility.Collapsed;
            }
        }
        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
        /// <summary>
        /// Builds the SciChart data series for one chart trace, plotting each value against its
        /// position in the serie's value list.
        /// </summary>
        [ValueConversionAttribute(typeof(bool), typeof(Visibility))]

    public class SCI_SerieValues : MultiConverterMarkupExtension<SCI_SerieValues>
    {
        /// <summary>
        /// values[3] must be the List of Serie. Every empty or failure case returns a new empty
        /// XyDataSeries rather than null, so the chart always receives a series object.
        /// </summary>
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values[0] == DependencyProperty.UnsetValue || values[0] == null)
                    return new XyDataSeries<int, double>() { };
                if (values[3] == DependencyProperty.UnsetValue || values[3] == null)
                    return new XyDataSeries<int, double>() { };
                int chartID = int.Parse((string)parameter);
                int idxTab = (int.Parse((string)values[1]));
                int idxChart = (int.Parse((string)values[2]));

                ObservableCollection<TabConfig> _tabConfig = (ObservableCollection<TabConfig>)values[0];
                ChartConfig _config = _tabConfig[idxTab].chartConfig[idxChart];
                // A disabled trace is given an empty series instead of its data. A parameter other
                // than 1 or 2 skips both checks and reads the second series name.
                if (chartID == 1 && !_config.FirstEnable)
                    return new XyDataSeries<int, double>() { };
                else if (chartID == 2 && !_config.SecondEnable)
                    return new XyDataSeries<int, double>() { };

                string Name = (int.Parse((string)parameter) == 1) ? _config.FirstName : _config.SecondName;
                Serie serie = ((List<Serie>)values[3]).FirstOrDefault(l => l.name == Name);

                // X values are the indices 0 to Count-1 and Y values are the serie's values in
                // order. Example: values {3.5, 4.0, 2.1} become the points (0,3.5), (1,4.0) and
                // (2,2.1). An empty or unmatched serie yields an empty series.
                return (serie != null && serie.values.Count > 0) ? new XyDataSeries<int, double>(Enumerable.Range(0, serie.values.Count()).ToArray(), serie.values.ToArray()) : new XyDataSeries<int, double>() { };
            }
            catch (Exception)
            {
                return new XyDataSeries<int, double>() { };
            }
        }
        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Chooses the axis label format string for a chart trace from the size of its limits.
    /// </summary>
    [ValueConversionAttribute(typeof(bool), typeof(Visibility))]
    public class SCI_SerieAxisFormat : MultiConverterMarkupExtension<SCI_SerieAxisFormat>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // "0.#" is the default: at most one decimal place, so 3.14 shows as 3.1.
                if (values[0] == DependencyProperty.UnsetValue || values[0] == null)
                    return "0.#";
                if (values[3] == DependencyProperty.UnsetValue || values[3] == null)
                    return "0.#";

                int idxTab = int.Parse((string)values[1]);
                int idxChart = int.Parse((string)values[2]);

                ObservableCollection<TabConfig> _tabConfig = (ObservableCollection<TabConfig>)values[0];
                ChartConfig _config = _tabConfig[idxTab].chartConfig[idxChart];

                string Name = (int.Parse((string)parameter) == 1) ? _config.FirstName : _config.SecondName;
                Channel ch = ((Matrix)values[3]).channels.FirstOrDefault(l => l.name == Name);
                if (ch == null)
                    return "0.#";

                // Custom limits from the chart configuration take precedence; a null limit falls
                // back to the channel's own min or max.
                double? min = (int.Parse((string)parameter) == 1) ? _config.FirstCustomMin : _config.SecondCustomMin;
                double? max = (int.Parse((string)parameter) == 1) ? _config.FirstCustomMax : _config.SecondCustomMax;

                // When either end exceeds 9999 in magnitude, the format switches to "#,##0,.# K",
                // where the comma just before the decimal point divides the value by a thousand.
                // Example: custom max 25000 with channel min 0 selects it, so 25000 shows as 25 K
                // and 12345 as 12.3 K; a max of 9999 keeps "0.#".
                return (Math.Abs(min ?? ch.min) > 9999 || Math.Abs(max ?? ch.max) > 9999) ? "#,##0,.# K" : "0.#";
            }
            catch (Exception)
            {
                return "0.#";
            }

        }
        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Computes the visible Y range for a chart trace from custom or channel limits, adding
    /// head-room above the maximum.
    /// </summary>
    [ValueConversionAttribute(typeof(bool), typeof(Visibility))]

    public class SCI_SerieRange : MultiConverterMarkupExtension<SCI_SerieRange>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values[0] == DependencyProperty.UnsetValue || values[0] == null)
                    return new DoubleRange(0, 10);
                if (values[3] == DependencyProperty.UnsetValue || values[3] == null)
                    return new DoubleRange(0, 10);

                int idxTab = int.Parse((string)values[1]);
                int idxChart = int.Parse((string)values[2]);

                ObservableCollection<TabConfig> _tabConfig = (ObservableCollection<TabConfig>)values[0];
                ChartConfig _config = _tabConfig[idxTab].chartConfig[idxChart];

                string Name = (int.Parse((string)parameter) == 1) ? _config.FirstName : _config.SecondName;
                Channel ch = ((Matrix)values[3]).channels.FirstOrDefault(l => l.name == Name);

                double? min = (int.Parse((string)parameter) == 1) ? _config.FirstCustomMin : _config.SecondCustomMin;
                double? max = (int.Parse((string)parameter) == 1) ? _config.FirstCustomMax : _config.SecondCustomMax;

                // Two limits of exactly 0 would give a zero-width range, so the maximum is raised
                // to 1. Two null limits compare equal but fail the zero test, so they are left
                // unchanged.
                if ((min == max) && min == 0) max = 1;

                // Only the upper bound is multiplied by 1.1. Example: custom min null with channel
                // min -5 and custom max 50 gives -5 to 55, and two zero custom limits give 0 to
                // 1.1. An unknown channel gives 0 to 10 even when custom limits exist.
                return (ch != null) ? new DoubleRange(min ?? ch.min, (max == null) ? (ch.max) * 1.1 : max.Value * 1.1) : new DoubleRange(0, 10);
            }
            catch (Exception)
            {
                return new DoubleRange(0, 10);
            }

        }
        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Computes the scrolling X window for the chart from the first serie in a List of Serie and
    /// its viewConfig.
    /// </summary>
    [ValueConversionAttribute(typeof(bool), typeof(Visibility))]

    public class SCI_SerieScroll : MultiConverterMarkupExtension<SCI_SerieScroll>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {

                // Here values[0] is the serie list itself, not the tab collection. A missing or
                // empty list gives a default window of 0 to 1000.
                if (values[0] == DependencyProperty.UnsetValue || values[0] == null)
                    return new DoubleRange(0, 1000);

                Serie SelectedSerie = (((List<Serie>)values[0]).Count > 0) ? ((List<Serie>)values[0])[0] : null;

                if (SelectedSerie == null)
                    return new DoubleRange(0, 1000);

                int maxValue = SelectedSerie.viewConfig.max;
                int stepValue = SelectedSerie.viewConfig.step;

                int totalValue = SelectedSerie.values.Count;
                // Integer division counts how many whole steps the data has moved past the first
                // window. A zero step throws here and returns the default window, as does a zero
                // max in the modulo on the next line.
                int siteValue = (totalValue - maxValue) / stepValue;
                int restValue = totalValue % maxValue;
                int offset = SelectedSerie.viewConfig.offset;
                // Until the data fills one window (total below max), the window is 0 to max. After
                // that it starts one step past the last whole step and spans max, with both ends
                // shifted by offset. Example: max 100, step 50 and offset 0 give 0 to 100 for 80
                // values and 200 to 300 for 250 values; 260 values truncate to the same window,
                // and exactly 100 values give 50 to 150.
                return new DoubleRange((
                    (totalValue < maxValue) ? 0 : (stepValue * (siteValue + 1))) + offset,
                    ((totalValue < maxValue) ? maxValue : (stepValue * (siteValue + 1) + maxValue)) + offset);
            }
            catch (Exception)
            {
                return new DoubleRange(0, 1000);
            }

        }
        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }


    /// <summary>
    /// Single-value converter that passes a Color through and substitutes white for an unset or
    /// null value.
    /// </summary>
    [ValueConversionAttribute(typeof(bool), typeof(Visibility))]
    public class ColorIsNull : ConverterMarkupExtension<ColorIsNull>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value == DependencyProperty.UnsetValue)
                    return Colors.White;
                if (value == null)
                    return Colors.White;
                // Unboxing requires the value to be a Color; any other type throws, and the catch
                // returns white.
                return (Color)value;
            }
            catch (Exception)
            {
                return Colors.White;
            }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }


    /// <summary>
    /// Single-value converter that returns the chartConfig list of the tab whose index is given as
    /// the converter parameter, or null when the cast, parse or index fails.
    /// </summary>
    [ValueConversionAttribute(typeof(bool), typeof(Visibility))]
    public class GetTabConfig : ConverterMarkupExtension<GetTabConfig>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                ObservableCollection<TabConfig> _tabConfig = (ObservableCollection<TabConfig>)value;
                int idxTab = int.Parse((string)parameter);
                return _tabConfig[idxTab].chartConfig;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }


    /// <summary>
    /// Performs the same lookup as M_SerieColor but returns the raw Color instead of a brush, with
    /// white as the fallback; parameter 1 picks FirstColor and anything else picks SecondColor.
    /// </summary>
    [ValueConversionAttribute(typeof(bool), typeof(Visibility))]
    public class SCI_SerieColor : MultiConverterMarkupExtension<SCI_SerieColor>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A null collection is not guarded here and reaches the catch through the failed
                // indexing.
                if (values[0] == DependencyProperty.UnsetValue)
                    return Colors.White;

                int idxTab = int.Parse((string)values[1]);
                int idxChart = int.Parse((string)values[2]);

                ObservableCollection<TabConfig> _tabConfig = (ObservableCollection<TabConfig>)values[0];
                ChartConfig _config = _tabConfig[idxTab].chartConfig[idxChart];

                if (int.Parse((string)parameter) == 1)
                {
                    return _config.FirstColor;
                }
                else
                {
                    return _config.SecondColor;
                }
            }
            catch (Exception)
            {
                return Colors.White;
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
