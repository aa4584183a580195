/*
 * Builds a control name for a multi-binding by joining three bound strings and the converter
 * parameter with underscores.
 */
using System;
using System.Globalization;
using System.Windows;
using TelemetryViewer.Utility;

namespace TelemetryViewer.Managers
{
    [System.Windows.Data.ValueConversion(typeof(bool), typeof(Visibility))]
    public class ControlName : MultiConverterMarkupExtension<ControlName>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var pos = (string)values[0];
                var sec = (string)values[1];
                var controlType = (string)values[2];
                var type = (string)parameter;
                // The order is control type, position, section, then parameter; for example,
                // values ("3", "2", "Button") with parameter "Lbl" give "Button_3_2_Lbl". A value
                // that is not a string makes its cast throw, and the catch returns an empty name.
                return controlType + "_" + pos + "_" + sec + "_" + type;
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
