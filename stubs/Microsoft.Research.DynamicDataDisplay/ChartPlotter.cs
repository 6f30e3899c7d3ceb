// Stand-in for Microsoft.Research.DynamicDataDisplay (D3 charting): a plain chart that draws its graphs in the visible data rectangle.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.DataSources;

[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay")]
[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay.Charts")]

namespace Microsoft.Research.DynamicDataDisplay
{
    public class Viewport
    {
        public Rect Domain { get; set; } = Rect.Empty;
    }

    /// <summary>Grid whose children are chart items; they are drawn over the whole plot area.</summary>
    public class ChartPlotter : Grid
    {
        Rect visible = Rect.Empty;
        public Viewport Viewport { get; } = new Viewport();
        public Legend Legend { get; } = new Legend { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };

        /// <summary>
        /// This stub adds only the legend: there are no axes, grid lines or mouse zoom and pan,
        /// which the real D3 ChartPlotter sets up by default.
        /// </summary>
        public ChartPlotter()
        {
            Background = Brushes.White;
            ClipToBounds = true;
            Children.Add(Legend);
        }

        /// <summary>Data rectangle shown; empty means fit to the data.</summary>
        public Rect Visible
        {
            get => visible.IsEmpty ? DataBounds() : visible;
            set { visible = value; Redraw(); }
        }

        public void FitToView() { visible = DataBounds(); Redraw(); }

        internal void Redraw()
        {
            foreach (var item in Children.OfType<ChartItem>()) item.InvalidateVisual();
            Legend.Update(Children.OfType<LineGraph>());
        }

        Rect DataBounds()
        {
            Rect r = Rect.Empty;
            foreach (var g in Children.OfType<LineGraph>())
                foreach (var p in g.DataSource.GetPoints()) r.Union(p);
            if (r.IsEmpty) return Viewport.Domain.IsEmpty ? new Rect(0, 0, 1, 1) : Viewport.Domain;
            if (r.Width == 0) r.Width = 1;
            if (r.Height == 0) r.Height = 1;
            return r;
        }
    }

    /// <summary>A chart child drawing in data coordinates of its plotter.</summary>
    public abstract class ChartItem : FrameworkElement
    {
        protected ChartPlotter Plotter => Parent as ChartPlotter;

        protected Point ToScreen(Point p)
        {
            Rect v = Plotter.Visible;
            return new Point((p.X - v.X) / v.Width * ActualWidth, ActualHeight - (p.Y - v.Y) / v.Height * ActualHeight);
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (Plotter != null && ActualWidth > 0 && ActualHeight > 0) Draw(dc);
        }

        protected abstract void Draw(DrawingContext dc);
    }

    public class LineGraph : ChartItem
    {
        public IPointDataSource DataSource { get; }
        public Pen LinePen { get; set; } = new Pen(Brushes.Black, 1);

        public LineGraph(IPointDataSource dataSource)
        {
            DataSource = dataSource;
            dataSource.DataChanged += (s, e) => Dispatcher.BeginInvoke(new System.Action(() => Plotter?.Redraw()));
        }

        protected override void Draw(DrawingContext dc)
        {
            var points = DataSource.GetPoints().Select(ToScreen).ToList();
            for (int i = 1; i < points.Count; i++) dc.DrawLine(LinePen, points[i - 1], points[i]);
        }
    }

    /// <summary>
    /// Here Header and the axis titles are only aligned within the Grid, over the plot; in D3 they
    /// are placed in panels around the plot area.
    /// </summary>
    public class Header : ContentControl
    {
        public Header() { HorizontalAlignment = HorizontalAlignment.Center; VerticalAlignment = VerticalAlignment.Top; }
    }

    public class VerticalAxisTitle : ContentControl
    {
        public VerticalAxisTitle()
        {
            HorizontalAlignment = HorizontalAlignment.Left; VerticalAlignment = VerticalAlignment.Center;
            LayoutTransform = new RotateTransform(-90);
        }
    }

    public class HorizontalAxisTitle : ContentControl
    {
        public HorizontalAxisTitle() { HorizontalAlignment = HorizontalAlignment.Center; VerticalAlignment = VerticalAlignment.Bottom; }
    }
}
