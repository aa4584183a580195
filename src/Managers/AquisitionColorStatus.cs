/*
 * Turns two bound booleans, connection state then acquisition state, into a status brush for a
 * multi-binding: red when not connected, yellow when connected but not acquiring, and green when
 * both are true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using TelemetryViewer.Utility;

namespace TelemetryViewer.Managers
{
    [System.Windows.Data.ValueConversion(typeof(bool), typeof(Visibility))]
    public class AquisitionColorStatus : MultiConverterMarkupExtension<AquisitionColorStatus>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var connected = (bool)values[0];
                var acquisition = (bool)values[1];
                // Connection is checked first, so a disconnected source shows red whatever the
                // acquisition flag says; for example, (false, true) gives red and (true, false)
                // gives yellow.
                return (!connected) ? Brushes.Red
                            : (!acquisition) ? Brushes.Yellow
                            : Brushes.Green;
            }
            catch (Exception)
            {
                return "";
            }
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
