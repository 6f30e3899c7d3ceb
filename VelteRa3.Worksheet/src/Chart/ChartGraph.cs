/*
 * Plots every series into the area left for it, mapping data to pixels with the bounds from
 * SeriesMinMax, then draws a top and a right border.
 */
using System.Drawing;

namespace VelteRa3.Worksheet.Chart
{
    class ChartGraph : ChartControl
    {

        internal override Size CalculateSize(Chart Owner, Graphics g, Rectangle rect)
        {
            if (!this.Visible)
                return new Size(0, 0);
            return new Size(rect.Size.Width, rect.Size.Height);
        }
        internal override Rectangle Draw(Chart Owner, Graphics g, Rectangle rect)
        {
            if (!this.Visible)
                return rect;
            ChartSeriesLimitValue extends = Owner.SeriesMinMax();

            float modx = 1;
            // Pixels per data unit; the bounds carry a factor of 10000, which is taken back out.
            // Width 200 over an extent of 20000 (data 0 to 2) gives 100. A zero extent keeps a
            // scale of 1.
            if (extends.MaxX - extends.MinX != 0)
                modx = ((rect.Width * 1.0f) / ((extends.MaxX - extends.MinX)) * 10000.0f);
            float mody = 1;
            if (extends.MaxY - extends.MinY != 0)
                mody = ((rect.Height * 1.0f) / ((extends.MaxY - extends.MinY)) * 10000.0f);
            int modindex;

            foreach (ChartSeriesBase series in Owner.SeriesList)
            {
                modindex = 0;
                // Clears per-pass state, such as a line series' previous point, before its points
                // are sent.
                series.Reset();
                Point point;
                foreach (PointF realpoint in series.Points)
                {
                    point = new Point();
                    point.X = (int)(modx * (realpoint.X - extends.MinX / 10000.0f)+rect.X);
                    // Y grows downward, so data is measured up from the bottom edge. Points above
                    // the area are pinned to its top edge; points below it are not clamped.
                    point.Y = (int)(-mody * (realpoint.Y - extends.MinY / 10000.0f)+rect.Y+rect.Height);
                    if(point.Y<rect.Y)
                    point.Y = rect.Y;
                    series.DrawPoint(g, modindex, point);

                }


            }

            g.DrawLine(new Pen(Color.Black), rect.X,rect.Y,rect.X+rect.Width-1, rect.Y);
            g.DrawLine(new Pen(Color.Black), rect.X + rect.Width-1, rect.Y, rect.X + rect.Width-1, rect.Y+rect.Height-1);

            return new Rectangle(0,0,0,0);


        }
    }
}
