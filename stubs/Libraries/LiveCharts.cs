// Stand-in for the LiveCharts chart library (LiveCharts, LiveCharts.Wpf, LiveCharts.Geared), which
// NuGet does not serve here. It draws each line series as a plain polyline in its axes' range, with
// a few tick labels per axis; nothing more (no animation, zoom, tooltip or legend).
//
// Series and axes are Freezables kept in FreezableCollections that are stored in dependency
// properties of the chart, so they take the chart as inheritance context: {Binding} on them uses
// the chart's DataContext and ElementName resolves in the chart's name scope. Any change of a
// series or axis property (or of the collections) re-renders the chart.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LiveCharts.Charts;

namespace LiveCharts
{
    /// <summary>The side of the plot a Y axis is drawn on: left (LeftBottom) or right (RightTop).</summary>
    public enum AxisPosition
    {
        LeftBottom,
        RightTop,
    }
}

namespace LiveCharts.Charts
{
    /// <summary>
    /// Maps values of an axis range [Min, Max] linearly onto a pixel range. An empty or invalid
    /// range is widened so the mapping is always defined.
    /// </summary>
    public readonly struct AxisScale
    {
        private readonly double fromPixel;
        private readonly double toPixel;

        public AxisScale(double min, double max, double fromPixel, double toPixel)
        {
            if (!IsFinite(min) || !IsFinite(max))
            {
                min = 0;
                max = 1;
            }
            else if (!(max > min))
            {
                double centre = min;
                min = centre - 1;
                max = centre + 1;
            }
            Min = min;
            Max = max;
            this.fromPixel = fromPixel;
            this.toPixel = toPixel;
        }

        public double Min { get; }

        public double Max { get; }

        public double ToPixels(double value) => fromPixel + (value - Min) / (Max - Min) * (toPixel - fromPixel);

        /// <summary>The value of tick <paramref name="index"/> of <paramref name="count"/> evenly spaced ticks from Min to Max.</summary>
        public double Tick(int index, int count) => Min + (Max - Min) * index / (count - 1);

        internal static bool IsFinite(double value) => !double.IsNaN(value) && !double.IsInfinity(value);
    }
}

namespace LiveCharts.Wpf.Charts.Base
{
    /// <summary>What every chart holds: its series, its axes and the renderer.</summary>
    public abstract class Chart : Control
    {
        private const int TickCount = 5;
        private const double AxisColumnWidth = 50;
        private const double TextRowHeight = 18;
        private const double Gap = 6;

        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            nameof(Series), typeof(FreezableCollection<LineSeries>), typeof(Chart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty AxisXProperty = DependencyProperty.Register(
            nameof(AxisX), typeof(FreezableCollection<Axis>), typeof(Chart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty AxisYProperty = DependencyProperty.Register(
            nameof(AxisY), typeof(FreezableCollection<Axis>), typeof(Chart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        protected Chart()
        {
            // Local values (not shared defaults), so XAML property elements add to this chart's own
            // collections and the items get this chart as inheritance context.
            SetValue(SeriesProperty, new FreezableCollection<LineSeries>());
            SetValue(AxisXProperty, new FreezableCollection<Axis>());
            SetValue(AxisYProperty, new FreezableCollection<Axis>());
        }

        public FreezableCollection<LineSeries> Series
        {
            get => (FreezableCollection<LineSeries>)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }

        public FreezableCollection<Axis> AxisX
        {
            get => (FreezableCollection<Axis>)GetValue(AxisXProperty);
            set => SetValue(AxisXProperty, value);
        }

        public FreezableCollection<Axis> AxisY
        {
            get => (FreezableCollection<Axis>)GetValue(AxisYProperty);
            set => SetValue(AxisYProperty, value);
        }

        /// <summary>
        /// The chart draws no tooltip of its own; this only closes the chart's ToolTip if one was
        /// given as a ToolTip object and is open.
        /// </summary>
        public void HideTooltip()
        {
            if (ToolTip is ToolTip tip)
                tip.IsOpen = false;
        }

        protected override void OnRender(DrawingContext dc)
        {
            var bounds = new Rect(RenderSize);
            // A transparent fill at least, so the whole chart area is hit-testable (MouseLeave etc.).
            dc.DrawRectangle(Background ?? Brushes.Transparent, null, bounds);

            List<LineSeries> series = Series?.ToList() ?? new List<LineSeries>();
            List<Axis> axesY = AxisY?.ToList() ?? new List<Axis>();
            if (axesY.Count == 0)
                axesY.Add(new Axis());
            Axis axisX = AxisX?.FirstOrDefault() ?? new Axis();
            double[][] data = series.Select(s => s.ReadValues()).ToArray();

            // Plot area: one label column per Y axis on its side, a label row for X below.
            int leftColumns = axesY.Count(a => a.Position == AxisPosition.LeftBottom);
            int rightColumns = axesY.Count - leftColumns;
            bool yTitles = axesY.Any(a => !string.IsNullOrEmpty(a.Title));
            bool xTitle = !string.IsNullOrEmpty(axisX.Title);
            double top = Gap + (yTitles ? TextRowHeight : 0) + TextRowHeight / 2;
            double bottom = bounds.Height - TextRowHeight - (xTitle ? TextRowHeight : 0);
            double left = leftColumns * AxisColumnWidth + Gap;
            double right = bounds.Width - rightColumns * AxisColumnWidth - Gap;
            if (right - left < 1 || bottom - top < 1)
                return;
            var plot = new Rect(new Point(left, top), new Point(right, bottom));

            int sampleCount = data.Length == 0 ? 0 : data.Max(d => d.Length);
            var xScale = new AxisScale(Limit(axisX.MinValue, 0), Limit(axisX.MaxValue, sampleCount - 1), plot.Left, plot.Right);
            var yScales = new AxisScale[axesY.Count];
            for (int i = 0; i < axesY.Count; i++)
                yScales[i] = ScaleFor(i, axesY[i], series, data, plot);

            // Lines.
            dc.PushClip(new RectangleGeometry(plot));
            for (int s = 0; s < series.Count; s++)
            {
                int axisIndex = series[s].ScalesYAt;
                AxisScale yScale = axisIndex >= 0 && axisIndex < yScales.Length
                    ? yScales[axisIndex]
                    : ScaleFor(axisIndex, null, series, data, plot);
                DrawLine(dc, data[s], xScale, yScale, series[s].Stroke ?? Brushes.SteelBlue);
            }
            dc.Pop();

            // Labels.
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
            int leftSlot = 0, rightSlot = 0;
            for (int i = 0; i < axesY.Count; i++)
            {
                Axis axis = axesY[i];
                Brush brush = axis.Foreground ?? Foreground ?? Brushes.Gray;
                bool onLeft = axis.Position == AxisPosition.LeftBottom;
                double columnLeft = onLeft
                    ? plot.Left - Gap - (leftSlot++ + 1) * AxisColumnWidth
                    : plot.Right + Gap + rightSlot++ * AxisColumnWidth;
                var column = new Rect(columnLeft, 0, AxisColumnWidth - 4, bounds.Height);
                for (int t = 0; t < TickCount; t++)
                {
                    double value = yScales[i].Tick(t, TickCount);
                    FormattedText text = Text(Format(axis, value), brush, typeface, pixelsPerDip);
                    double x = onLeft ? column.Right - text.Width : column.Left + 4;
                    dc.DrawText(text, new Point(x, yScales[i].ToPixels(value) - text.Height / 2));
                }
                if (!string.IsNullOrEmpty(axis.Title))
                {
                    FormattedText title = Text(axis.Title, brush, typeface, pixelsPerDip);
                    double x = onLeft ? column.Right - title.Width : column.Left + 4;
                    dc.DrawText(title, new Point(x, Gap / 2));
                }
            }

            Brush xBrush = axisX.Foreground ?? Foreground ?? Brushes.Gray;
            for (int t = 0; t < TickCount; t++)
            {
                double value = xScale.Tick(t, TickCount);
                FormattedText text = Text(Format(axisX, value), xBrush, typeface, pixelsPerDip);
                double x = Math.Max(0, Math.Min(bounds.Width - text.Width, xScale.ToPixels(value) - text.Width / 2));
                dc.DrawText(text, new Point(x, plot.Bottom + 2));
            }
            if (xTitle)
            {
                FormattedText title = Text(axisX.Title, xBrush, typeface, pixelsPerDip);
                dc.DrawText(title, new Point(plot.Left + (plot.Width - title.Width) / 2, plot.Bottom + 2 + TextRowHeight));
            }
        }

        /// <summary>The Y scale of axis <paramref name="index"/>: its own limits, else the range of the data of the series that scale at it.</summary>
        private static AxisScale ScaleFor(int index, Axis axis, List<LineSeries> series, double[][] data, Rect plot)
        {
            double min = double.NaN, max = double.NaN;
            for (int s = 0; s < series.Count; s++)
            {
                if (series[s].ScalesYAt != index)
                    continue;
                foreach (double v in data[s])
                {
                    if (!AxisScale.IsFinite(v))
                        continue;
                    if (double.IsNaN(min) || v < min) min = v;
                    if (double.IsNaN(max) || v > max) max = v;
                }
            }
            return new AxisScale(Limit(axis?.MinValue ?? double.NaN, min), Limit(axis?.MaxValue ?? double.NaN, max), plot.Bottom, plot.Top);
        }

        private static double Limit(double axisValue, double fromData) => double.IsNaN(axisValue) ? fromData : axisValue;

        /// <summary>One polyline through the finite values; a NaN or infinite value breaks the line.</summary>
        private static void DrawLine(DrawingContext dc, double[] values, AxisScale xScale, AxisScale yScale, Brush stroke)
        {
            var geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                bool inFigure = false;
                for (int i = 0; i < values.Length; i++)
                {
                    if (!AxisScale.IsFinite(values[i]))
                    {
                        inFigure = false;
                        continue;
                    }
                    var point = new Point(xScale.ToPixels(i), yScale.ToPixels(values[i]));
                    if (inFigure)
                        ctx.LineTo(point, true, false);
                    else
                        ctx.BeginFigure(point, false, false);
                    inFigure = true;
                }
            }
            geometry.Freeze();
            dc.DrawGeometry(null, new Pen(stroke, 1.5) { LineJoin = PenLineJoin.Round }, geometry);
        }

        private static string Format(Axis axis, double value)
        {
            Func<double, string> formatter = axis.LabelFormatter;
            return formatter != null ? formatter(value) : value.ToString("G4", CultureInfo.CurrentCulture);
        }

        private FormattedText Text(string text, Brush brush, Typeface typeface, double pixelsPerDip) =>
            new FormattedText(text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, FontSize, brush, pixelsPerDip);
    }
}

namespace LiveCharts.Wpf
{
    /// <summary>A chart with X/Y axes whose series are drawn as lines.</summary>
    public class CartesianChart : LiveCharts.Wpf.Charts.Base.Chart
    {
    }

    /// <summary>A series of numbers drawn as a line; sample i is at X = i.</summary>
    public class LineSeries : Freezable
    {
        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register(
            nameof(Values), typeof(IEnumerable), typeof(LineSeries), new PropertyMetadata(null, OnValuesChanged));

        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            nameof(Stroke), typeof(Brush), typeof(LineSeries), new PropertyMetadata(null));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(LineSeries), new PropertyMetadata(null));

        public static readonly DependencyProperty ScalesYAtProperty = DependencyProperty.Register(
            nameof(ScalesYAt), typeof(int), typeof(LineSeries), new PropertyMetadata(0));

        /// <summary>The numbers to draw (any IEnumerable of numbers, e.g. GearedValues&lt;double&gt; or List&lt;double&gt;).</summary>
        public IEnumerable Values
        {
            get => (IEnumerable)GetValue(ValuesProperty);
            set => SetValue(ValuesProperty, value);
        }

        public Brush Stroke
        {
            get => (Brush)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        /// <summary>The series name (kept only; the stand-in draws no legend).</summary>
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>Index into the chart's AxisY of the axis this series is scaled at.</summary>
        public int ScalesYAt
        {
            get => (int)GetValue(ScalesYAtProperty);
            set => SetValue(ScalesYAtProperty, value);
        }

        protected override Freezable CreateInstanceCore() => new LineSeries();

        internal double[] ReadValues()
        {
            IEnumerable values = Values;
            if (values == null)
                return Array.Empty<double>();
            if (values is IEnumerable<double> doubles)
                return doubles.ToArray();
            var result = new List<double>();
            foreach (object item in values)
            {
                try
                {
                    result.Add(item is IConvertible c ? c.ToDouble(CultureInfo.InvariantCulture) : double.NaN);
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    result.Add(double.NaN);
                }
            }
            return result.ToArray();
        }

        private static void OnValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var series = (LineSeries)d;
            if (e.OldValue is INotifyCollectionChanged oldValues)
                oldValues.CollectionChanged -= series.ValuesCollectionChanged;
            if (e.NewValue is INotifyCollectionChanged newValues)
                newValues.CollectionChanged += series.ValuesCollectionChanged;
        }

        /// <summary>A change inside the values is reported as a change of this series, so the chart redraws.</summary>
        private void ValuesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (CheckAccess())
                NotifyChanged();
            else
                Dispatcher.BeginInvoke(new Action(NotifyChanged));
        }

        private void NotifyChanged()
        {
            if (IsFrozen)
                return;
            WritePreamble();
            WritePostscript();
        }
    }

    /// <summary>An axis of a chart: its limits (NaN = from the data), label format, title and colour.</summary>
    public class Axis : Freezable
    {
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            nameof(MinValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            nameof(MaxValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty LabelFormatterProperty = DependencyProperty.Register(
            nameof(LabelFormatter), typeof(Func<double, string>), typeof(Axis), new PropertyMetadata(null));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(Axis), new PropertyMetadata(null));

        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register(
            nameof(Foreground), typeof(Brush), typeof(Axis), new PropertyMetadata(null));

        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            nameof(Position), typeof(AxisPosition), typeof(Axis), new PropertyMetadata(AxisPosition.LeftBottom));

        public double MinValue
        {
            get => (double)GetValue(MinValueProperty);
            set => SetValue(MinValueProperty, value);
        }

        public double MaxValue
        {
            get => (double)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }

        public Func<double, string> LabelFormatter
        {
            get => (Func<double, string>)GetValue(LabelFormatterProperty);
            set => SetValue(LabelFormatterProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>Label colour; null uses the chart's Foreground.</summary>
        public Brush Foreground
        {
            get => (Brush)GetValue(ForegroundProperty);
            set => SetValue(ForegroundProperty, value);
        }

        /// <summary>For Y axes: LeftBottom draws the labels left of the plot, RightTop right of it.</summary>
        public AxisPosition Position
        {
            get => (AxisPosition)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        protected override Freezable CreateInstanceCore() => new Axis();
    }
}

namespace LiveCharts.Geared
{
    /// <summary>Drawing quality requested for a series (the stand-in always draws every point).</summary>
    public enum Quality
    {
        Highest,
    }

    /// <summary>
    /// An observable list of chart values: a series bound to it redraws as values are added.
    /// System.Text.Json reads and writes it as a JSON array.
    /// </summary>
    public class GearedValues<T> : System.Collections.ObjectModel.ObservableCollection<T>
    {
        public GearedValues()
        {
        }

        public GearedValues(IEnumerable<T> values) : base(values)
        {
        }
    }

    public static class Geared
    {
        /// <summary>Returns <paramref name="values"/> itself; the stand-in has only one drawing quality.</summary>
        public static GearedValues<T> WithQuality<T>(GearedValues<T> values, Quality quality) => values;
    }
}
