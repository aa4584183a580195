/*
 * Keeps the sample history of one telemetry channel and turns lists of these series into values
 * for chart bindings. Serie copies the channel's text and limits at construction, then grows its
 * values list through Add, AddRange or AddDiff; each of these also updates current. Each converter
 * takes a bound List<Serie> and, as its parameter, a series name, and finds the first series with
 * that name. The scroll converters ignore the parameter and use the first series' count and view
 * settings to work out a moving chart window. Any exception inside a converter ends in a fixed
 * fallback value, and no converter supports ConvertBack.
 */
using LiveCharts.Geared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace TelemetryViewer.Models
{
    public class Serie : INotifyPropertyChanged
    {
        /*
         * RaisePropertyChangedEvent 
         */
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name, which defaults to the calling member's name
        /// through CallerMemberName.
        /// </summary>
        public void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            // With no subscribers the event is null, so the check avoids a NullReferenceException.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        /*
         * Fields
         */
        public string name { get; set; }
        public string shortname { get; set; }
        public string description { get; set; }
        public string unit { get; set; }
        /// <summary>
        /// min and max are copied once from the channel as decimals; SerieMin and SerieMax read
        /// them to set axis limits.
        /// </summary>
        public decimal min { get; set; }
        public decimal max { get; set; }
        /// <summary>
        /// current holds the value from the last add call; Clear leaves it as it is.
        /// </summary>
        public double current { get; set; }
        public List<double> values { get; set; }
        public ViewConfig viewConfig { get; set; }




        /*
         * Constructor 
         */
        public Serie(Channel c, ViewConfig vc)
        {
            name = c.name;
            shortname = c.shortname;
            min = c.min;
            max = c.max;
            // A channel without a unit gets an empty string, so the description converters then
            // show "[]" after the text.
            unit = c.unit != null ? c.unit.name : "";
            description = c.description;
            values = new List<double>();
            viewConfig = vc;
        }

        public void Add(Object val)
        {
            values.Add(Convert.ToDouble(val));
            current = Convert.ToDouble(val);
        }
        /// <summary>
        /// Appends t copies of the same value, for example val 2 and t 3 append 2, 2, 2. With t of
        /// 0 nothing is appended but current is still set, and a negative t makes Enumerable.Repeat
        /// throw.
        /// </summary>
        public void AddRange(Object val, int t)
        {
            values.AddRange(Enumerable.Repeat(Convert.ToDouble(val), t).ToList());
            current = Convert.ToDouble(val);
        }
        /// <summary>
        /// vals is taken as the full history, and only the items past the current count are
        /// appended. For example, with 3 stored values and 5 in vals, vals[3] and vals[4] are
        /// added. If vals is not longer, nothing is added but current still takes vals' last item.
        /// </summary>
        public void AddDiff(List<double> vals)
        {
            values.AddRange(vals.Skip(values.Count).ToList());
            if (vals.Count > 0)
                current = Convert.ToDouble(vals.Last());
        }
        public void Clear()
        {
            values.Clear();
        }


    }


    /*
     * We need to convert for each displayed signal View
     */

    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public class SerieDescription : Utility.ConverterMarkupExtension<SerieDescription>
    {
        /// <summary>
        /// A null value casts to a null list, and FirstOrDefault then throws; the catch turns this
        /// into the same single-space result as an unknown name.
        /// </summary>
        public override object Convert(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var t = ((List<Serie>)value).FirstOrDefault(l => l.name == (string)parameter);
                if (t != null)
                    return string.Format("{0} [{1}]", t.description, t.unit);
                else
                    return " ";
            }
            catch (Exception)
            {
                return " ";
            }
        }

        public override object ConvertBack(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            // These converters only work one way, from the series list to the view, so ConvertBack
            // throws.
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public class SerieShortDescription : Utility.ConverterMarkupExtension<SerieShortDescription>
    {
        public override object Convert(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Same lookup as SerieDescription, but it shows the short name with the unit in
                // brackets.
                var t = ((List<Serie>)value).FirstOrDefault(l => l.name == (string)parameter);
                if (t != null)
                    return string.Format("{0} [{1}]", t.shortname, t.unit);
                else
                    return " ";
            }
            catch (Exception)
            {
                return " ";
            }
        }

        public override object ConvertBack(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public class SerieValues : Utility.ConverterMarkupExtension<SerieValues>
    {
        public override object Convert(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var l = ((List<Serie>)value).FirstOrDefault(l => l.name == (string)parameter);
                // Returns the series' own values list, so the binding sees that list itself. An
                // unknown name gives null, and only an exception gives the empty GearedValues.
                return l?.values;
            }
            catch (Exception)
            {
                return new GearedValues<double>();
            }
        }

        public override object ConvertBack(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public class SerieMin : Utility.ConverterMarkupExtension<SerieMin>
    {
        public override object Convert(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var l = ((List<Serie>)value).FirstOrDefault(l => l.name == (string)parameter);
                // min is a decimal, so an unknown name gives null, while an exception gives the
                // double 0.0.
                return l?.min;
            }
            catch (Exception)
            {
                return 0.0;
            }
        }

        public override object ConvertBack(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public class SerieScrollFrom : Utility.ConverterMarkupExtension<SerieScrollFrom>
    {
        public override object Convert(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // The window comes from the first series only, so all series in the list are
                // expected to share its count and view settings.
                Serie first;
                if (((List<Serie>)value).Count > 0)
                    first = ((List<Serie>)value)[0];
                else
                    return 0;
                var max = first.viewConfig.max;
                var step = first.viewConfig.step;

                var times = first.values.Count;
                // The division truncates, because the result is an int. With max 100, step 10,
                // offset 0 and 135 samples, num is (135-100)/10 = 3, and the window starts at
                // 10*(3+1) = 40. A step of 0 throws, and the catch then returns 0.
                int num = (times - max)  / step;
                var rest = times % max;
                // While there are fewer samples than max, the start stays at the offset. At
                // exactly max samples num is 0, so the start is already one step in.
                return (times < max ? 0 : ((step * (num + 1)))) + first.viewConfig.offset;
              
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public override object ConvertBack(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public class SerieScrollTo : Utility.ConverterMarkupExtension<SerieScrollTo>
    {
        public override object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                Serie first;

                if (((List<Serie>)value).Count > 0)
                    first = ((List<Serie>)value)[0];
                else
                    return 1000;
                var max = first.viewConfig.max;
                var step = first.viewConfig.step;

                var times = first.values.Count;
                int num = (times - max) / step;
                var rest = times % max;
                // The end is the start from SerieScrollFrom plus max, so the window always spans
                // max samples. With the same example, 40+100 = 140. With fewer than max samples it
                // is max plus the offset.
                return (double)((times < max ? max : (step * (num + 1) + max)) + first.viewConfig.offset);

            }
            catch (Exception)
            {
                return 1000;
            }
        }

        public override object ConvertBack(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public class SerieMax : Utility.ConverterMarkupExtension<SerieMax>
    {
        public override object Convert(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var l = ((List<Serie>)value).FirstOrDefault(l => l.name == (string)parameter);
                // Multiplies by 1.1 to leave headroom above the channel maximum, for example max
                // 50 gives 55.0. An unknown name gives null, and an exception gives 10.0.
                return (l?.max) *(System.Convert.ToDecimal(1.1));
            }
            catch (Exception)
            {
                return 10.0;
            }
        }

        public override object ConvertBack(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public class SerieCurrent : Utility.ConverterMarkupExtension<SerieCurrent>
    {
        public override object Convert(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var l = ((List<Serie>)value).FirstOrDefault(l => l.name == (string)parameter);
                // An unknown name falls back to 0.0 through the null-coalescing operator.
                return l?.current ?? 0.0;
            }
            catch (Exception)
            {
                return 0.0;
            }
        }

        public override object ConvertBack(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }


    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public class SerieMaxView : Utility.ConverterMarkupExtension<SerieMaxView>
    {
        public override object Convert(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var l = ((List<Serie>)value).FirstOrDefault(l => l.name == (string)parameter);
                // An unknown name, with l null, or an empty values list makes this throw, and the
                // catch returns 0.0. It scans the whole history on each call.
                return l.values.Max();
            }
            catch (Exception)
            {
                return 0.0;
            }
        }

        public override object ConvertBack(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public class SerieMinView : Utility.ConverterMarkupExtension<SerieMinView>
    {
        public override object Convert(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var l = ((List<Serie>)value).FirstOrDefault(l => l.name == (string)parameter);
                // Same rules as SerieMaxView, but it takes the lowest stored sample.
                return l.values.Min();
            }
            catch (Exception)
            {
                return 0.0;
            }
        }

        public override object ConvertBack(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public class SerieCurrentBar : Utility.ConverterMarkupExtension<SerieCurrentBar>
    {
        public override object Convert(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var l = ((List<Serie>)value).FirstOrDefault(l => l.name == (string)parameter);
                // A new single-point collection is made on each call, so a bar chart shows just
                // the latest value.
                var vals = new GearedValues<double>();
                vals.Add(l?.current ?? 0.0);
                return vals;
            }
            catch (Exception)
            {
                var vals = new GearedValues<double>();
                vals.Add(0);
                return vals;
            }
        }

        public override object ConvertBack(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public class SerieCurrentSigned : Utility.MultiConverterMarkupExtension<SerieCurrentSigned>
    {
        public override object Convert(object[] values, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Multi-binding: values[0] must be the series list, and values[1] a string holding
                // an integer sign or factor.
                var l = ((List<Serie>)values[0]).FirstOrDefault(l => l.name == (string)parameter);
                // A string that is not numeric or not an int makes int.Parse throw, and the catch
                // returns 0.0.
                double inv = int.Parse((string)values[1]);
                // For example, current 3.5 with "-1" gives -3.5. An unknown name makes the product
                // null, which becomes 0.0.
                return l?.current * inv ?? 0.0;
            }
            catch (Exception)
            {
                return 0.0;
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes,
          object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
