/*
 * Computes the scale factor that fits a bounding box into a canvas. The values come in this order:
 * canvas height, canvas width, max X, min X, max Y, min Y.
 */
using System;
using System.Windows;
using System.Windows.Data;
using TelemetryViewer.Utility;

namespace TelemetryViewer.Models {
    [ValueConversion(typeof(Boolean), typeof(Visibility))]
    public class MapSize : MultiConverterMarkupExtension<MapSize> {

        public override Object Convert(Object[] values, Type targetType, Object parameter, System.Globalization.CultureInfo culture) {
            try {
                double canvasW =  (double)values[1];
                double canvasH = (double)values[0];

                double maxY = (double)values[4];
                double minY = (double)values[5];

                double maxX = (double)values[2];
                double minX = (double)values[3];

                double dimX = Math.Abs(maxY-minY);

                double dimY = Math.Abs(maxX-minX);

                double scaleX = dimX == 0 ? 0.5 : (canvasW / dimX);
                double scaleY = dimY == 0 ? 0.5 : (canvasH / dimY);

                // The smaller fit wins. Example: a 600×300 canvas with X 0–50 and Y 0–400 gives
                // scaleX 1.5 and scaleY 6, and ratio 2 is not above 8, so the result is 1.5 × 0.75
                // = 1.125. A zero X extent makes the ratio infinite, which picks scaleX, and zero
                // extents on both axes give 0.375.
                double otherScale = (canvasW/canvasH) > (dimX/dimY) ? (scaleY * 0.75) : (scaleX * 0.75);

                return otherScale;
            } catch (Exception) {
                return 0.5;
            }
        }
        public override Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, System.Globalization.CultureInfo culture) { throw new System.NotSupportedException(); }
    }
}
