/*
 * Builds a brush from a chart's configured colours. values[0] is the TabConfig list, and values[1]
 * and values[2] are the tab and chart indexes as strings. Parameter 1 picks FirstColor, and any
 * other integer picks SecondColor.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using TelemetryViewer.Utility;

namespace TelemetryViewer.Models {
	[ValueConversion(typeof(Boolean), typeof(Visibility))]
	public class SCI_SerieColorBrush : MultiConverterMarkupExtension<SCI_SerieColorBrush> {

		public override Object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture) {
			try {
				if (values[0] == DependencyProperty.UnsetValue)
					return new SolidColorBrush(Colors.White);
				int i = int.Parse((string)values[1]);
				int c = int.Parse((string)values[2]);
				Color color;
				// Example: "2", "0" and parameter "1" give tabs[2].chartConfig[0].FirstColor. An
				// unparseable string or an out-of-range index drops to the white brush in the
				// catch.
				ChartConfig config = ((ObservableCollection<TabConfig>)values[0])[i].chartConfig[c];
				int numColor = int.Parse((string)parameter);
				if (numColor == 1) {
					color = config.FirstColor;
				}else {
					color = config.SecondColor;
				}
				
				return new SolidColorBrush(color);
			} catch (Exception) {
				return new SolidColorBrush(Colors.White);
			}
		}
		public override Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, CultureInfo culture) { throw new NotSupportedException(); }
	}


}
