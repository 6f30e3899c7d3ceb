/*
 * Draws each point as a filled triangle. Its tip sits on the data point, and its base is Size
 * pixels wide and Size pixels above the tip. Nothing is kept between points, so Reset has no work.
 */
namespace VelteRa.Common
{
    public class ChartPointSeries : ChartSeriesBase
    {
        public ChartPointSeries()
        {
            Brush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
            Size = 10;
        }

        public System.Drawing.Brush Brush { get; set; }
        public int Size { get; set; }
        internal override void DrawPoint(System.Drawing.Graphics g, int Sourceindex, System.Drawing.Point Destpoint)
        {
            var p = new System.Drawing.Point[3];
            p[0] = Destpoint;
            p[1] = new System.Drawing.Point(Destpoint.X - Size / 2, Destpoint.Y - Size);
            p[2] = new System.Drawing.Point(Destpoint.X + Size / 2, Destpoint.Y - Size);

            g.FillPolygon(Brush, p);
        }
        internal override void DrawLegend(System.Drawing.Graphics g, System.Drawing.Rectangle rect)
        {
            // The tip is moved down by Size/2 so the upward triangle is centered vertically in the
            // legend box. With a box center at y 10 and Size 10, the tip is at 15 and the base at
            // 5.
            DrawPoint(g, 0, new System.Drawing.Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2 + Size / 2));
        }
        internal override void Reset()
        {

        }
    }
}
