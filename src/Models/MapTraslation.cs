using System;
using System.Windows;
using System.Windows.Data;
using TelemetryViewer.Utility;

namespace TelemetryViewer.Models {
    [ValueConversion(typeof(Boolean), typeof(Visibility))]
    public class MapTraslation : MultiConverterMarkupExtension<MapTraslation> {

        /// <summary>
        /// Returns the Canvas offset that centres the track. The values are canvas height, canvas
        /// width, maxX, minX, maxY, minY. Parameter "0" pairs half the height with the X centre;
        /// any other number pairs half the width with the Y centre.
        /// </summary>
        public override Object Convert(Object[] values, Type targetType, Object parameter, System.Globalization.CultureInfo culture) {
            try {
                double canvasW =  (double)values[1];
                double canvasH = (double)values[0];

                double maxX = (double)values[2];
                double minX = (double)values[3];
                double maxY = (double)values[4];
                double minY = (double)values[5];

                double dimX = Math.Abs(maxY-minY);
                double dimY = Math.Abs(maxX-minX);

                // A zero extent uses scale 0.5 instead of dividing by zero.
                double scaleX = dimX == 0 ? 0.5 : (canvasW / dimX);
                double scaleY = dimY == 0 ? 0.5 : (canvasH / dimY);

                // The same scale that MapSize draws with: dimX is the Y extent and dimY the X
                // extent, and the axis that fits tighter sets the scale, times 0.75. Example:
                // canvas 800×400, X 0–100, Y 0–200: both ratios are 4, so 4 × 0.75 = 3, and
                // parameter "1" gives 400 − 100 × 3 = 100.
                double otherScale = (canvasW/canvasH) > (dimX/dimY) ? (scaleY * 0.75) : (scaleX * 0.75);
                
                double id = double.Parse((string)parameter);
                
                double canvasCenter = id == 0 ? ((double)values[0])/2 : ((double)values[1])/2;
                double trackCenter =  id == 0 ? ((double)values[2]+(double)values[3])/2 : ((double)values[4]+(double)values[5])/2;


                return canvasCenter - (trackCenter*otherScale);


            } catch (Exception) {
                return 0;
            }
        }
        public override Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, System.Globalization.CultureInfo culture) { throw new System.NotSupportedException(); }
    }
}
