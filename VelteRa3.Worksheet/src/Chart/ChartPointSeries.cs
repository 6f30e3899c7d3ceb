/*
 * Draws each point as a filled triangle, Size pixels tall and about Size wide, lying above the
 * point with its tip on it. There is no per-pass state, so Reset does nothing.
 */
using System.Drawing;

namespace VelteRa3.Worksheet.Chart
{
    public class ChartPointSeries:ChartSeriesBase
    {
        public ChartPointSeries()
            : base()
        {
            this.Brush = new SolidBrush(Color.Black);
            this.Size = 10;
        }

        public Brush Brush { get; set; }

        public int Size { get; set; }

        internal override void DrawPoint(Graphics g, int Sourceindex, Point Destpoint)
        {
            Point[] p = new Point[3];
            p[0] = Destpoint;
            p[1] = new Point(Destpoint.X - Size / 2, Destpoint.Y - Size);
            p[2] = new Point(Destpoint.X + Size / 2, Destpoint.Y - Size);
            g.FillPolygon(this.Brush, p);

        }

        internal override void DrawLegend(Graphics g, Rectangle rect)
        {
            // The tip is moved down by half of Size so the triangle sits centered in the swatch
            // rectangle.
            this.DrawPoint(g, 0, new Point(rect.X+rect.Width/2,rect.Y+rect.Height/2+this.Size/2));
        }

        internal override void Reset()
        {
            
        }
    }
}
