/*
 * Three converters turn a bound boolean into UI values: a visibility that the converter parameter
 * can invert, or one of two fixed brushes. Each catches conversion failures and returns its "off"
 * result, which is Collapsed, Gray or Coral.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using TelemetryViewer.Utility;

namespace TelemetryViewer.Managers
{
    [System.Windows.Data.ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibility : ConverterMarkupExtension<BoolToVisibility>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Null collapses whatever the parameter says.
                if (value == null) return Visibility.Collapsed;

                if ((bool)value)
                {
                    // The parameter is the text "True" or "False", and bool.Parse ignores case.
                    // With no parameter, true shows and false hides; "False" inverts this, so
                    // false with "False" is Visible. Any other text makes bool.Parse throw, and
                    // the catch collapses.
                    return (parameter == null || bool.Parse((string)parameter)) ? Visibility.Visible : Visibility.Collapsed;
                }
                return (parameter != null && !bool.Parse((string)parameter)) ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception)
            {
                return Visibility.Collapsed;
            }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [System.Windows.Data.ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToColor : ConverterMarkupExtension<BoolToColor>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A value that is not a bool lands in the catch and gives Gray, the same as false.
                return ((bool)value) ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Gray;
            }
            catch (Exception)
            {
                return System.Windows.Media.Brushes.Gray;
            }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [System.Windows.Data.ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToRedGreen : ConverterMarkupExtension<BoolToRedGreen>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Input that is not a bool gives Coral, the same as false.
                return ((bool)value) ? System.Windows.Media.Brushes.LimeGreen : System.Windows.Media.Brushes.Coral;
            }
            catch (Exception)
            {
                return System.Windows.Media.Brushes.Coral;
            }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
