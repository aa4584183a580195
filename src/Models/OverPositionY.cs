/*
 * Same selection as OverPositionX, but it returns Y. The int in values[5] picks one of the four
 * SeriesInfo lists in values[0]–values[3], and the DataSeriesIndex of that list's first entry
 * selects a point from the collection in values[4].
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using TelemetryViewer.Utility;
using SciChart.Charting.Model.ChartData;
using System.Linq;

namespace TelemetryViewer.Models {
    [ValueConversion(typeof(Boolean), typeof(Visibility))]
    public class OverPositionY : MultiConverterMarkupExtension<OverPositionY> {

        public override Object Convert(Object[] values, Type targetType, Object parameter, System.Globalization.CultureInfo culture) {
            try {
                ObservableCollection<SeriesInfo> coord1 = (ObservableCollection<SeriesInfo>)values[0];
                ObservableCollection<SeriesInfo> coord2 = (ObservableCollection<SeriesInfo>)values[1];
                ObservableCollection<SeriesInfo> coord3 = (ObservableCollection<SeriesInfo>)values[2];
                ObservableCollection<SeriesInfo> coord4 = (ObservableCollection<SeriesInfo>)values[3];

                ObservableCollection<Point> points = (ObservableCollection<Point>)values[4];

                // Unboxing needs an int, so a null, a boxed long or a boxed double here throws and
                // yields 0.0.
                int traceId = (int)values[5];
                // Only the upper bound is compared, so a negative DataSeriesIndex throws in the
                // indexer and also yields 0.0.
                if (traceId == 0 && coord1.Count> 0 && coord1[0].DataSeriesIndex < points.Count)
                    return points[coord1[0].DataSeriesIndex].Y;
                if (traceId == 1 && coord2.Count> 0 && coord2[0].DataSeriesIndex < points.Count)
                    return points[coord2[0].DataSeriesIndex].Y;
                if (traceId == 2 && coord3.Count> 0 && coord3[0].DataSeriesIndex < points.Count)
                    return points[coord3[0].DataSeriesIndex].Y;
                if (traceId == 3 && coord4.Count> 0 && coord4[0].DataSeriesIndex < points.Count)
                    return points[coord4[0].DataSeriesIndex].Y;

                // Double.MinValue means no match: an empty list, an index past the end, or a trace
                // outside 0–3. It is kept apart from the 0.0 that a thrown exception returns.
                return Double.MinValue;

            } catch (Exception) {
                return 0.0;
            }
        }
        public override Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, System.Globalization.CultureInfo culture) { throw new System.NotSupportedException(); }
    }
}
