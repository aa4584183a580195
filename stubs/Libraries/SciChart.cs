// Stand-in for the SciChart chart library, which NuGet does not serve here.
// Only the plain data holders the program's converters build or read (an X/Y point series, a
// numeric range and a hover-info item); there is no chart renderer.
using System;
using System.Collections.Generic;

namespace SciChart.Charting.Model.DataSeries
{
    /// <summary>A list of (x, y) points, kept as two parallel lists.</summary>
    public class XyDataSeries<TX, TY>
    {
        private readonly TX[] xValues;
        private readonly TY[] yValues;

        public XyDataSeries()
        {
            xValues = Array.Empty<TX>();
            yValues = Array.Empty<TY>();
        }

        public XyDataSeries(TX[] x, TY[] y)
        {
            if (x == null) throw new ArgumentNullException(nameof(x));
            if (y == null) throw new ArgumentNullException(nameof(y));
            if (x.Length != y.Length) throw new ArgumentException("The X and Y arrays must have the same length.");
            xValues = (TX[])x.Clone();
            yValues = (TY[])y.Clone();
        }

        public IReadOnlyList<TX> XValues => xValues;

        public IReadOnlyList<TY> YValues => yValues;

        public int Count => xValues.Length;
    }
}

namespace SciChart.Data.Model
{
    /// <summary>A numeric range from Min to Max.</summary>
    public class DoubleRange
    {
        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; }

        public double Max { get; }
    }
}

namespace SciChart.Charting.Model.ChartData
{
    /// <summary>Hover information for one series: the index of the point under the cursor.</summary>
    public class SeriesInfo
    {
        public int DataSeriesIndex { get; set; }
    }
}
