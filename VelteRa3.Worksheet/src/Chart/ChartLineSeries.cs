/*
 * Draws a series as a polyline by joining each point to the one before it. First, set again by
 * Reset, keeps a new pass from joining to the last point of the previous pass.
 */
using System.Drawing;

namespace VelteRa3.Worksheet.Chart
{
    public class ChartLineSeries : ChartSeriesBase
    {
        private bool First = true;
        private Point PreviousPoint = new Point(-1, -1);
        public ChartLineSeries()
            : base()
        {
            this.Pen = new Pen(Color.Black);
            this.First = true;
        }

        public Pen Pen { get; set; }

        internal override void DrawPoint(Graphics g, int Sourceindex, Point Destpoint)
        {
            if (!First)
                g.DrawLine(this.Pen, this.PreviousPoint, Destpoint);
            this.PreviousPoint = Destpoint;
            First = false;

        }

        /// <summary>
        /// The legend swatch is a horizontal line across the middle of the given rectangle.
        /// </summary>
        internal override void DrawLegend(Graphics g, Rectangle rect)
        {
            g.DrawLine(this.Pen, rect.X, rect.Y + rect.Height / 2, rect.X + rect.Width - 1, rect.Y + rect.Height / 2);
        }

        internal override void Reset()
        {
            this.First = true;
        }
    }
}
