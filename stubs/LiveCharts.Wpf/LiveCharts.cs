// Stand-in for the LiveCharts library (not served here): only the members that ScanPage uses.
// A PieChart draws one slice a PieSeries, sized by the series' share of the total of all its
// series, and labels it with the series' LabelPoint.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LiveCharts
{
    /// <summary>
    /// The point a label is made for: its value and its share of the chart's total (0 to 1).
    /// </summary>
    public class ChartPoint
    {
        public double Y { get; set; }
        public double Participation { get; set; }
    }

    public class ChartValues<T> : ObservableCollection<T>
    {
    }
}

namespace LiveCharts.Defaults
{
    public class ObservableValue
    {
        public ObservableValue(double value)
        {
            Value = value;
        }

        public double Value { get; set; }
    }
}

namespace LiveCharts.Wpf
{
    /// <summary>
    /// Holds its PieSeries as children, each stretched over the whole chart.
    /// </summary>
    public class PieChart : Grid
    {
        internal double Total
        {
            get { return Children.OfType<PieSeries>().Sum(s => s.Y); }
        }

        /// <summary>
        /// The share of the total that lies before the given series.
        /// </summary>
        internal double Before(PieSeries series)
        {
            return Children.OfType<PieSeries>().TakeWhile(s => s != series).Sum(s => s.Y);
        }
    }

    public class PieSeries : FrameworkElement
    {
        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register("Values", typeof(IEnumerable), typeof(PieSeries), new PropertyMetadata(null, Redraw));
        public static readonly DependencyProperty LabelPointProperty = DependencyProperty.Register("LabelPoint", typeof(Func<ChartPoint, string>), typeof(PieSeries), new PropertyMetadata(null, Redraw));
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(PieSeries), new PropertyMetadata(Brushes.Gray, Redraw));

        public IEnumerable Values
        {
            get { return (IEnumerable)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        public Func<ChartPoint, string> LabelPoint
        {
            get { return (Func<ChartPoint, string>)GetValue(LabelPointProperty); }
            set { SetValue(LabelPointProperty, value); }
        }

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        /// <summary>
        /// Shown as the tool tip of the series' slice.
        /// </summary>
        public string Title
        {
            get { return (string)ToolTip; }
            set { ToolTip = value; }
        }

        /// <summary>
        /// The sum of the series' values.
        /// </summary>
        internal double Y
        {
            get
            {
                if (Values == null) return 0;
                return Values.Cast<object>().Sum(v => v is Defaults.ObservableValue o ? o.Value : Convert.ToDouble(v));
            }
        }

        private static void Redraw(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A change of one series changes the share of every other one.
            if (((PieSeries)d).Parent is PieChart chart)
                foreach (UIElement series in chart.Children) series.InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            var chart = Parent as PieChart;
            double total = chart == null ? 0 : chart.Total;
            if (total <= 0 || Y <= 0) return;

            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            double radius = Math.Min(ActualWidth, ActualHeight) / 2;
            double start = chart.Before(this) / total * 2 * Math.PI;
            double share = Y / total;
            double end = start + share * 2 * Math.PI;

            if (share >= 1)
            {
                dc.DrawEllipse(Fill, null, center, radius, radius);
            }
            else
            {
                var figure = new PathFigure { StartPoint = center, IsClosed = true };
                figure.Segments.Add(new LineSegment(At(center, radius, start), true));
                figure.Segments.Add(new ArcSegment(At(center, radius, end), new Size(radius, radius), 0, share > 0.5, SweepDirection.Clockwise, true));
                dc.DrawGeometry(Fill, new Pen(Brushes.White, 1), new PathGeometry(new[] { figure }));
            }

            if (LabelPoint == null) return;
            var text = new FormattedText(LabelPoint(new ChartPoint { Y = Y, Participation = share }), CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, new Typeface("Segoe UI"), 12, Brushes.White, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            var middle = At(center, share >= 1 ? 0 : radius * 0.6, (start + end) / 2);
            dc.DrawText(text, new Point(middle.X - text.Width / 2, middle.Y - text.Height / 2));
        }

        /// <summary>
        /// The point at the given distance from the center, clockwise from twelve o'clock.
        /// </summary>
        private static Point At(Point center, double distance, double angle)
        {
            return new Point(center.X + distance * Math.Sin(angle), center.Y - distance * Math.Cos(angle));
        }
    }
}
