/*
 * Hands a chart the whole series of a Lap's speed profile named by the parameter: speed, time or
 * delta, or distances for anything else, null included.
 */
using LiveCharts.Geared;
using System;
using System.Windows;
using System.Windows.Data;
using TelemetryViewer.Utility;

namespace TelemetryViewer.Models {
    [ValueConversion(typeof(Boolean), typeof(Visibility))]
    public class ProfileValues : ConverterMarkupExtension<ProfileValues> {

        public override Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture) {
            try {
                if((string)parameter == "speed") {
                    return ((Lap)value).speedProfile.speeds;
                } else if ((string)parameter == "time") {
                    return ((Lap)value).speedProfile.times;
                } else if ((string)parameter == "delta") {
                    return ((Lap)value).speedProfile.deltaTimes;
                } else {
                    return ((Lap)value).speedProfile.distances;
                }
            } catch (Exception) {
                // A null or non-Lap value, or a null speedProfile, throws and gets a new empty
                // series here, so the chart binds to an empty series rather than to nothing.
                return new GearedValues<double>();
            }
        }
        public override Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture) { throw new System.NotSupportedException(); }
    }
}
