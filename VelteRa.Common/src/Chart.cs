/*
 * Renders data series into a bitmap of a fixed size. GetBitmap creates the bitmap and a Graphics,
 * and DrawChart passes a shrinking rectangle through title, legend, both axes and the plot area,
 * each piece returning the space left for the next. SeriesMinMax scans every point of every series
 * and returns the shared data bounds as integers scaled by 10000. The graph and both axes each
 * call it separately during one draw. A title or legend aligned at the center on both axes is
 * drawn last, over the plot, and reserves no space.
 */
using System.Collections.Generic;

namespace VelteRa.Common
{
    public class Chart
    {
        private System.Drawing.Bitmap _bitmap;

        public Chart()
        {
            Size = new System.Drawing.Size(100, 100);
            Title = new ChartTitle();
            SeriesList = new List<ChartSeriesBase>();
            VerticalAxis = new VerticalChartAxis();
            HorizontalAxis = new HorizontalChartAxis();
            Legend = new ChartLegend();
            ChartGraph = new ChartGraph();

            BackGround = null;
        }

        /// <summary>
        /// Bounds are stored as the point value times 10000, cast to int, so four decimal places
        /// survive: X = 1.23456 is stored as 12345. Starting from int.MinValue and int.MaxValue
        /// lets the first point win every comparison.
        /// </summary>
        internal ChartSeriesLimitValue SeriesMinMax()
        {
            ChartSeriesLimitValue newlim = new ChartSeriesLimitValue();
            newlim.MaxX = int.MinValue;
            newlim.MinX = int.MaxValue;
            newlim.MaxY = int.MinValue;
            newlim.MinY = int.MaxValue;
            foreach (ChartSeriesBase item in SeriesList)
            {
                foreach (var p in item.Points)
                {
                    if ((p.X * 10000) > newlim.MaxX)
                    {
                        newlim.MaxX = (int)(p.X * 10000);
                    }
                    if ((p.X * 10000) < newlim.MinX)
                    {
                        newlim.MinX = (int)(p.X * 10000);
                    }

                    if ((p.Y * 10000) > newlim.MaxY)
                    {
                        newlim.MaxY = (int)(p.Y * 10000);
                    }
                    if ((p.Y * 10000) < newlim.MinY)
                    {
                        newlim.MinY = (int)(p.Y * 10000);
                    }
                }
            }
            // With no points the maximum is still below the minimum, so the range falls back to
            // 0..1 in scaled units (0 to 0.0001 in data units). This keeps the width of the range
            // non-negative for the graph and the axes.
            if (newlim.MaxX < newlim.MinX)
            {
                newlim.MaxX = 1;
                newlim.MinX = 0;
            }

            if (newlim.MaxY < newlim.MinY)
            {
                newlim.MaxY = 1;
                newlim.MinY = 0;
            }

            return newlim;
        }


        public System.Drawing.Size Size { get; set; }
        public ChartTitle Title { get; private set; }
        public List<ChartSeriesBase> SeriesList { get; private set; }
        public VerticalChartAxis VerticalAxis { get; private set; }
        public HorizontalChartAxis HorizontalAxis { get; private set; }
        private ChartGraph ChartGraph { get; set; }
        public ChartLegend Legend { get; private set; }
        public System.Drawing.Brush BackGround { get; set; }
        public System.Drawing.Bitmap GetBitmap()
        {
            // Each call makes a new bitmap and keeps it in _bitmap. The Graphics is disposed in
            // finally even if drawing throws, and the bitmap itself goes to the caller.
            _bitmap = new System.Drawing.Bitmap(Size.Width, Size.Height);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(_bitmap);
            try
            {
                System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, _bitmap.Width, _bitmap.Height);
                DrawChart(g, rect);
            }
            finally
            {
                g.Dispose();
            }
            return _bitmap;
        }
        private void DrawChart(System.Drawing.Graphics g, System.Drawing.Rectangle rect)
        {
            if (BackGround != null) g.FillRectangle(BackGround, rect);
            System.Drawing.Rectangle drawrect = rect;

            // A title placed at an edge is drawn against the full rectangle and cuts its strip off
            // that rectangle. The legend then cuts its strip from what is left.
            if (Title.HorizontalAlign != HorizontalAlign.Center || Title.VerticalAlign != VerticalAlign.Center)
            {
                drawrect = Title.Draw(this, g, rect);
            }

            if (Legend.HorizontalAlign != HorizontalAlign.Center || Legend.VerticalAlign != VerticalAlign.Center)
            {
                drawrect = Legend.Draw(this, g, drawrect);
            }

            // Only the vertical axis width is measured here. It is cut from the left so that the
            // horizontal axis spans just the plot width, then restored so the vertical axis draws
            // into the height the horizontal axis left and removes its own width itself.
            var VerticalAxisSize = VerticalAxis.CalculateSize(this, g, drawrect);

            drawrect.Width -= VerticalAxisSize.Width;
            drawrect.X += VerticalAxisSize.Width;

            drawrect = HorizontalAxis.Draw(this, g, drawrect);

            drawrect.Width += VerticalAxisSize.Width;
            drawrect.X -= VerticalAxisSize.Width;

            drawrect = VerticalAxis.Draw(this, g, drawrect);

            // The plot area receives the rectangle left after both axes.
            ChartGraph.Draw(this, g, drawrect);

            // A centered title is drawn over the finished plot using the full rectangle. Its Draw
            // returns that rectangle unchanged, so a centered legend then gets the full rectangle;
            // otherwise the legend gets the plot rectangle.
            if (Title.HorizontalAlign == HorizontalAlign.Center && Title.VerticalAlign == VerticalAlign.Center)
            {
                drawrect = Title.Draw(this, g, rect);
            }

            if (Legend.HorizontalAlign == HorizontalAlign.Center && Legend.VerticalAlign == VerticalAlign.Center)
            {
                drawrect = Legend.Draw(this, g, drawrect);
            }
        }
    }
}
