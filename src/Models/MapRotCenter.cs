/*
 * Halves the first bound double for a multi-binding, so a value of 800 gives 400.
 */
using System;
using System.Windows;
using System.Windows.Data;
using TelemetryViewer.Utility;

namespace TelemetryViewer.Models {
    [ValueConversion(typeof(Boolean), typeof(Visibility))]
    public class MapRotCenter : MultiConverterMarkupExtension<MapRotCenter> {

        public override Object Convert(Object[] values, Type targetType, Object parameter, System.Globalization.CultureInfo culture) {
            try {
                double centerX = ((double)values[0])/2;

                return centerX;
            } catch (Exception) {
                // If the first value isn't a boxed double, or the values array is empty, the cast
                // or index throws and 200 is returned instead.
                return 200;
            }
        }
        public override Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, System.Globalization.CultureInfo culture) { throw new System.NotSupportedException(); }
    }
}
