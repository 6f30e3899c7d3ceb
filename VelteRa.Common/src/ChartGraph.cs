/*
 * Plots every series inside the rectangle the axes leave. Data is mapped to pixels using the
 * bounds from SeriesMinMax, and the top and right border lines are drawn last.
 */
namespace VelteRa.Common
{
    class ChartGraph : ChartControl
    {
        public ChartGraph()
        {
        }
        internal override System.Drawing.Size CalculateSize(Chart Owner, System.Drawing.Graphics g, System.Drawing.Rectangle rect)
        {
            if (!Visible)
            {
                return new System.Drawing.Size(0, 0);
            }

            return rect.Size;
        }
        internal override System.Drawing.Rectangle Draw(Chart Owner, System.Drawing.Graphics g, System.Drawing.Rectangle rect)
        {
            if (!Visible)
            {
                return rect;
            }
            ChartSeriesLimitValue min = Owner.SeriesMinMax();

            float Padx = 1;
            // Padx is pixels per data unit. The bounds are scaled by 10000, so the ratio is
            // multiplied back: width 200 with MinX 0 and MaxX 50000 (5.0) gives 200 / 50000 *
            // 10000 = 40 px per unit. A zero range keeps the scale at 1.
            if (min.MaxX - min.MinX != 0) Padx = (float)rect.Width / (float)(min.MaxX - min.MinX) * 10000;

            float Pady = 1;
            if (min.MaxY - min.MinY != 0) Pady = (float)rect.Height / (float)(min.MaxY - min.MinY) * 10000;

            foreach (ChartSeriesBase series in Owner.SeriesList)
            {
                int PrintIndex = 0;
                // Reset comes before each series so a line series does not join its first point to
                // a point left from an earlier series or draw.
                series.Reset();
                foreach (System.Drawing.PointF p in series.Points)
                {
                    System.Drawing.Point P = new System.Drawing.Point();
                    P.X = (int)(Padx * (p.X - min.MinX / 10000f) + rect.X);
                    // The Y axis is flipped, so the data minimum lands on the bottom edge and
                    // larger values move up. A point that would fall above the top edge is clamped
                    // to it.
                    P.Y = (int)(-Pady * (p.Y - min.MinY / 10000f) + rect.Y + rect.Height);
                    if (P.Y < rect.Y)
                    {
                        P.Y = rect.Y;
                    }
                    series.DrawPoint(g, PrintIndex, P);
                }

            }
            g.DrawLine(new System.Drawing.Pen(System.Drawing.Color.Black), rect.X, rect.Y, rect.X + rect.Width - 1, rect.Y);
            g.DrawLine(new System.Drawing.Pen(System.Drawing.Color.Black), rect.X + rect.Width - 1, rect.Y, rect.X + rect.Width - 1, rect.Y + rect.Height - 1);

            // The returned rectangle is empty; Chart does not use it.
            return new System.Drawing.Rectangle(0, 0, 0, 0);
        }
    }
}
