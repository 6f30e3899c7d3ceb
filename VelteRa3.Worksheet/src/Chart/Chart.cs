/*
 * Holds a chart's settings and series and renders them into a new bitmap. GetBitmap hands a
 * Graphics to DrawChart, which lays the parts out by passing a shrinking rectangle from each
 * part's Draw to the next: side-aligned title and legend, then the horizontal axis, the vertical
 * axis and finally the plot. The axes and the plot each call SeriesMinMax for the data bounds.
 */
using System.Collections.Generic;
using System.Drawing;

namespace VelteRa3.Worksheet.Chart
{
    public class Chart
    {
        Bitmap _bitmap;
        public Chart()
        {
            this.Size = new Size(100, 100);
            this.Title = new ChartTitle();
            this.SeriesList = new List<ChartSeriesBase>();
            this.VerticalAxis = new VerticalChartAxis();
            this.HorizontalAxis = new HorizontalChartAxis();
            this.Legend = new ChartLegend();
            this.ChartGraph = new ChartGraph();
            
            this.BackGround = null;
        }
        /// <summary>
        /// Scans every point of every series and returns the bounds multiplied by 10000 and
        /// truncated to int, so points with X 0.5 and 2.25 give MinX 5000 and MaxX 22500.
        /// </summary>
        internal ChartSeriesLimitValue SeriesMinMax()
        {
            ChartSeriesLimitValue extends = new ChartSeriesLimitValue();
            extends.MaxX = int.MinValue;
            extends.MinX = int.MaxValue;
            extends.MaxY = int.MinValue;
            extends.MinY = int.MaxValue;
            foreach (ChartSeriesBase series in this.SeriesList)
                foreach (PointF point in series.Points)
                {
                    if (point.X * 10000 > extends.MaxX)
                        extends.MaxX = (int)(point.X * 10000);
                    if (point.X * 10000 < extends.MinX)
                        extends.MinX = (int)(point.X * 10000);
                    if (point.Y * 10000 > extends.MaxY)
                        extends.MaxY = (int)(point.Y * 10000);
                    if (point.Y * 10000 < extends.MinY)
                        extends.MinY = (int)(point.Y * 10000);
                }
            // With no points the seeds stay crossed, so the range falls back to 0 to 1 in scaled
            // units; a single point leaves max equal to min and is kept.
            if (extends.MaxX < extends.MinX)
            {
                extends.MaxX = 1;
                extends.MinX = 0;
            }
            if (extends.MaxY < extends.MinY)
            {
                extends.MaxY = 1;
                extends.MinY = 0;
            }
            return extends;
        }
        public Size Size { get; set; }
        public ChartTitle Title { get; private set; }
        public List<ChartSeriesBase> SeriesList { get; private set; }
        public VerticalChartAxis VerticalAxis { get; private set; }
        public HorizontalChartAxis HorizontalAxis { get; private set; }

        ChartGraph ChartGraph { get; set; }
        public ChartLegend Legend { get; private set; }

        public Brush BackGround { get; set; }

        public Bitmap GetBitmap()
        {
            _bitmap = new Bitmap(this.Size.Width, this.Size.Height);


            Graphics g = Graphics.FromImage(_bitmap);
            try
            {
                Rectangle rect = new Rectangle(0, 0, _bitmap.Width, _bitmap.Height);
                this.DrawChart(g, rect);


            }
            finally
            {

                g.Dispose();
            }
            return _bitmap;
        }

        void DrawChart(Graphics g, Rectangle rect)
        {
            

            if (this.BackGround != null)
                g.FillRectangle(this.BackGround, rect);
            


            Rectangle newrect = rect;

            // Both alignment enums use 0 for Center, so a title or legend pinned to any side is
            // drawn first and takes its band from the space left for the axes and plot.
            if ((int)Title.HorizontalAlign != 0 || ((int)this.Title.VerticalAlign != 0))
                newrect = this.Title.Draw(this, g, rect);

            if ((int)Legend.HorizontalAlign != 0 || ((int)this.Legend.VerticalAlign != 0))
                newrect = this.Legend.Draw(this, g, newrect);



            // The horizontal axis is drawn to the right of the strip the vertical axis will need,
            // so its ticks line up with the plot; the vertical axis then takes that strip from the
            // height the horizontal axis left.
            System.Drawing.Size leftsize = this.VerticalAxis.CalculateSize(this, g, newrect);
            newrect.Width -= leftsize.Width;
            newrect.X += leftsize.Width;
            newrect = HorizontalAxis.Draw(this, g, newrect);
            newrect.Width += leftsize.Width;
            newrect.X -= leftsize.Width;
            newrect = VerticalAxis.Draw(this, g, newrect);

            
            ChartGraph.Draw(this, g, newrect);

            // A title or legend centered both ways takes no space: it is drawn last, over the
            // plot.
            if ((int)Title.HorizontalAlign == 0 && ((int)this.Title.VerticalAlign == 0))
                newrect = this.Title.Draw(this, g, rect);

            if ((int)Legend.HorizontalAlign == 0 && ((int)this.Legend.VerticalAlign == 0))
                newrect = this.Legend.Draw(this, g, newrect);




        }
    }
}
