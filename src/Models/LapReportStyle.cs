using NPOI.SS.Formula.Functions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace TelemetryViewer.Models
{
    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public class LapReportStyle : Utility.MultiConverterMarkupExtension<LapReportStyle>
    {
        public override object Convert(object[] values, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            
            // values[0] is the cell, values[1] the view of all rows, values[2] this cell's row.
            // Headers and any other input are grey.
            if (values[0] is DataGridCell)
            {
                var cell = values[0] as DataGridCell;
                if (cell != null)
                {
                    var view = values[1] as DataView;
                    if (view != null)
                    {
                        var row = values[2] as DataRow;
                        if (row != null)
                        {
                            // DisplayIndex is also used as the data column index, so reordering
                            // columns changes which values are read.
                            var i = cell.Column.DisplayIndex;
                            // With one row or fewer nothing is compared. The first two display
                            // columns are never coloured.
                            if (view.Count <= 1 || i == 0 || i == 1) return new SolidColorBrush(Colors.LightGray);
                            var vals = new List<double>();
                            // Every row of the view must hold a string parseable as a double in
                            // this column. The parse is outside the try, so any other value throws
                            // out of Convert.
                            for (int j = 0; j < view.Count; j++)
                            {
                                vals.Add(double.Parse((string)view[j][i]));
                            }
                            var val = double.Parse((string)row.ItemArray[i]);
                            try
                            {
                                // Ties all get the same colour, and when every value is equal the
                                // minimum check wins, so all cells are blue. Example: 1.2, 1.5,
                                // 1.3 colour blue, coral and grey.
                                if (val == vals.Min()) return new SolidColorBrush(Colors.DeepSkyBlue);
                                else if (val == vals.Max()) return new SolidColorBrush(Colors.LightCoral);
                                else return new SolidColorBrush(Colors.LightGray);
                            }
                            catch (Exception)
                            {
                                return new SolidColorBrush(Colors.LightGray);
                            }
                        }
                    }
                }
            }
            else if (values[0] is DataGridColumnHeader)
            {
                try
                {
                    return new SolidColorBrush(Colors.LightGray);
                }
                catch (Exception)
                {
                    return new SolidColorBrush(Colors.LightGray);
                }
            }
            return new SolidColorBrush(Colors.LightGray);
        }

        public override object[] ConvertBack(object value, Type[] targetTypes,
          object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
