/*
 * Reads one coordinate of a Point for a binding: parameter x gives X, and y gives Y.
 */
using System;
using System.Windows;
using System.Windows.Data;
using TelemetryViewer.Utility;

namespace TelemetryViewer.Models {
    [ValueConversion(typeof(Boolean), typeof(Visibility))]
    public class GetCoord : ConverterMarkupExtension<SerieDescription> {

        public override Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture) {
            try {

                string selectCoord = (string)parameter;
                // Any other parameter gives the integer 0. A null parameter throws on Equals and a
                // value that isn't a Point fails its cast, and the catch returns 0 for both.
                if(selectCoord.Equals("x")) 
                    return ((Point)value).X;
                if (selectCoord.Equals("y"))
                    return ((Point)value).Y;
                return 0;

            } catch (Exception) {
                return 0;
            }
        }
        public override Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture) { throw new System.NotSupportedException(); }
    }
}
