/*
 * Base for a named list of data points; ChartGraph calls Reset and then feeds the mapped pixel
 * points through DrawPoint, and ChartLegend asks for a swatch through DrawLegend.
 */
using System.Collections.Generic;
using System.Drawing;

namespace VelteRa3.Worksheet.Chart
{
    public abstract class ChartSeriesBase
    {
        public ChartSeriesBase()
        {
            this.Name = "";
            this.Points = new List<PointF>();
        }

        public string Name { get; set; }

        public List<PointF> Points { get; set; }

        internal abstract void DrawPoint(Graphics g, int Sourceindex, Point Destpoint);
        internal abstract void DrawLegend(Graphics g, Rectangle rect);
        internal abstract void Reset();
    }
}
