// Stand-in for Microsoft.Research.DynamicDataDisplay.Charts (D3 charting): legend, horizontal line, vertical range and segment.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    /// <summary>Lists the descriptions given to the plotter's graphs.</summary>
    public class Legend : StackPanel
    {
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.RegisterAttached("Description", typeof(string), typeof(Legend));
        public static void SetDescription(DependencyObject obj, string value) => obj.SetValue(DescriptionProperty, value);
        public static string GetDescription(DependencyObject obj) => (string)obj.GetValue(DescriptionProperty);

        internal void Update(IEnumerable<LineGraph> graphs)
        {
            Children.Clear();
            foreach (var g in graphs)
                if (GetDescription(g) != null)
                    Children.Add(new TextBlock { Text = GetDescription(g), Foreground = g.LinePen.Brush });
        }
    }

    public class HorizontalLine : ChartItem
    {
        double value;
        public double Value { get => value; set { this.value = value; InvalidateVisual(); } }
        public Brush Stroke { get; set; } = Brushes.Black;
        public double StrokeThickness { get; set; } = 1;

        protected override void Draw(DrawingContext dc)
        {
            double y = ToScreen(new Point(0, Value)).Y;
            dc.DrawLine(new Pen(Stroke, StrokeThickness), new Point(0, y), new Point(ActualWidth, y));
        }
    }

    public class VerticalRange : ChartItem
    {
        public double Value1 { get; set; }
        public double Value2 { get; set; }
        public Brush Fill { get; set; } = Brushes.LightGray;

        protected override void Draw(DrawingContext dc)
        {
            double x1 = ToScreen(new Point(Value1, 0)).X, x2 = ToScreen(new Point(Value2, 0)).X;
            dc.DrawRectangle(Fill, null, new Rect(new Point(x1, 0), new Point(x2, ActualHeight)));
        }
    }

    public class Segment : ChartItem
    {
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
        public Brush Stroke { get; set; } = Brushes.Black;

        protected override void Draw(DrawingContext dc) => dc.DrawLine(new Pen(Stroke, 2), ToScreen(StartPoint), ToScreen(EndPoint));
    }
}
