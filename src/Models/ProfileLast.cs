/*
 * Reduces a Lap to the last sample of one speed-profile series for display. The parameter picks
 * speeds, times or deltaTimes, and anything else picks distances. timeS gives the last time
 * formatted as text.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using TelemetryViewer.Managers;
using TelemetryViewer.Utility;

namespace TelemetryViewer.Models {
    [ValueConversion(typeof(Boolean), typeof(Visibility))]
    public class ProfileLast : ConverterMarkupExtension<ProfileLast> {

        public override Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture) {
            // On an empty series Last() throws, and the catch then gives what a null lap gives.
            try {
                TimeFormat t = new TimeFormat();
                if ((string)parameter == "speed") {
                    // A null lap and a NaN last sample both give 0.0.
                    return ((Lap) value) == null? 0.0 : double.IsNaN(((Lap)value).speedProfile.speeds.Last()) ? 0.0 : ((Lap)value).speedProfile.speeds.Last();
                }
                if((string)parameter == "time") {
                    return ((Lap)value) == null? 0.0 : double.IsNaN(((Lap)value).speedProfile.times.Last()) ? 0.0 : ((Lap)value).speedProfile.times.Last();
                }
                if ((string)parameter == "timeS") {
                    // Formats through TimeFormat.Convert with a null parameter and a null culture.
                    // A NaN time is formatted as 0.0, and a null lap shows --.
                    return ((Lap)value) == null ? "--" : double.IsNaN(((Lap)value).speedProfile.times.Last()) ? t.Convert(0.0,typeof(string),null,null) : t.Convert(((Lap)value).speedProfile.times.Last(),typeof(string),null,null);
                }
                if ((string)parameter == "delta") {
                    return ((Lap)value) == null? 0.0 : double.IsNaN(((Lap)value).speedProfile.deltaTimes.Last()) ? 0.0 : ((Lap)value).speedProfile.deltaTimes.Last();
                }
                // A null parameter also ends up here, since none of the string comparisons match
                // it.
                return ((Lap) value) == null? 0.0 : double.IsNaN(((Lap)value).speedProfile.distances.Last()) ? 0.0 : ((Lap)value).speedProfile.distances.Last();
            } catch (Exception) {
                // This catches a value that isn't a Lap as well as a null speedProfile or series.
                // It returns text for timeS, which expects text, and 0.0 for every other
                // parameter.
                return (string)parameter == "timeS" ? "--" : 0.0;
            }
        }
        public override Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture) { throw new System.NotSupportedException(); }
    }
}
