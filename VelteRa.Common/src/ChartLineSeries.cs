/*
 * Draws a series as a polyline. Each drawn point connects to the one kept in PreviousPoint, and
 * First suppresses the segment for the first point after construction or Reset. The legend sample
 * is a horizontal line through the middle of its box.
 */
namespace VelteRa.Common
{
    public class ChartLineSeries : ChartSeriesBase
    {
        public ChartLineSeries()
        {
            Pen = new System.Drawing.Pen(System.Drawing.Color.Black);
            First = true;
        }
        public System.Drawing.Pen Pen { get; set; }
        /// <summary>
        /// Points must arrive in series order, with Reset called before each pass; otherwise the
        /// segments join the wrong points.
        /// </summary>
        internal override void DrawPoint(System.Drawing.Graphics g, int Sourceindex, System.Drawing.Point Destpoint)
        {
            if (!First)
            {
                g.DrawLine(Pen, PreviousPoint, Destpoint);
            }
            PreviousPoint = Destpoint;
            First = false;
        }
        internal override void DrawLegend(System.Drawing.Graphics g, System.Drawing.Rectangle rect)
        {
            g.DrawLine(Pen, rect.X, rect.Y + rect.Height / 2, rect.X + rect.Width - 1, rect.Y + rect.Height / 2);
        }
        private bool First;
        private System.Drawing.Point PreviousPoint = new System.Drawing.Point(-1, -1);
        internal override void Reset()
        {
            First = true; 
        }
    }
}
