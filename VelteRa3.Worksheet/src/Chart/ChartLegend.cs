/*
 * Draws a one-row legend: each series' swatch from DrawLegend followed by its name, inside an
 * optional filled and bordered box. CalculateSize measures the row plus padding. Draw places the
 * box by alignment or, when it is centered both ways, at Position inside the given rectangle, and
 * then returns the rectangle minus the box's band.
 */
using System.Drawing;

namespace VelteRa3.Worksheet.Chart
{
    public class ChartLegend : ChartControl
    {
        public ChartLegend()
        {
            this.Border = null;
            this.BackColor = null;
            this.Margin = 5;
            this.VerticalAlign = VerticalAlign.Center;
            this.HorizontalAlign = HorizontalAlign.Center;
            this.Position = new Point(0,0);
        }
        public VerticalAlign VerticalAlign
        {
            get { return this.VAlign; }
            set { this.VAlign = value; }
        }
        public HorizontalAlign HorizontalAlign
        {
            get { return this.HAlign; }
            set { this.HAlign = value; }
        }
        public Point Position { get; set; }
        public Orientation Orientation
        {
            get { return this.Orient; }
            set { this.Orient = value; }
        }
        internal override Size CalculateSize(Chart Owner, Graphics g, Rectangle rect)
        {
            if (!this.Visible)
                return new Size(0, 0);
            // Width sums, per series, a swatch 1.5 text heights wide plus the name; height is the
            // tallest name. Margin on both sides plus 4 pixels of box padding is then added to
            // each.
            SizeF size = new SizeF();
            SizeF tmp;
            foreach (ChartSeriesBase series in Owner.SeriesList)
            {
                tmp = g.MeasureString(series.Name, this.Font);
                if (tmp.Height > size.Height)
                    size.Height = tmp.Height;
                size.Width += tmp.Height * 1.5f + tmp.Width;
            }
            size.Width += Margin * 2 + 4;
            size.Height += Margin * 2 + 4;

            return size.ToSize();
        }
        internal override Rectangle Draw(Chart Owner, Graphics g, Rectangle rect)
        {
            if (!this.Visible)
                return rect;
            Size size = this.CalculateSize(Owner, g, rect);
            float X = rect.Width / 2 + rect.X;
            float Y = rect.Height / 2 + rect.Y;
            float width = size.Width;
            float height = size.Height;
            // Alignment is -1, 0 or 1, so this moves the center to the near side, keeps it, or
            // moves it to the far side, half the box from the edge. For rect (0,0,400,300), size
            // 120x30, margin 5 and Left/Top, the center becomes (60,15); once the padding is
            // removed the box starts at (6,6), 110 by 20.
            X += (rect.Width / 2.0f - width / 2.0f) * (int)this.HorizontalAlign;
            Y += (rect.Height / 2.0f - height / 2.0f) * (int)this.VerticalAlign;
            width -= Margin * 2 + 4;
            height -= Margin * 2 + 4;
            X -= (width / 2.0f + 1);
            Y -= (height / 2.0f + 1);

            // Centered both ways, Position is used as an offset from the rectangle's corner
            // instead of an alignment.
            if (this.VerticalAlign == VerticalAlign.Center && this.HorizontalAlign == HorizontalAlign.Center) {
                X = rect.X + this.Position.X;
                Y = rect.Y + this.Position.Y;
            }

            if (this.BackColor != null)
                g.FillRectangle(this.BackColor, X, Y, width + 4, height + 4);
            if (this.Border != null)
                g.DrawRectangle(this.Border, X, Y, width + 4, height + 4);

            X += 2;
            Y += 2;

            foreach (ChartSeriesBase series in Owner.SeriesList)
            {
                // Series with an empty name get no swatch or text.
                if (series.Name != "")
                {
                    series.DrawLegend(g, new Rectangle((int)X + 2, (int)Y, (int)height - 4, (int)height));
                    X += height * 1.5f;
                    SizeF tmp = g.MeasureString(series.Name, this.Font);
                    g.DrawString(series.Name, this.Font, new SolidBrush(this.ForeColor), X, Y);
                    X += tmp.Width;
                }
            }
            return CalculateEndRect(size.Width + 1, size.Height + 1, rect);
        }
        public Pen Border { get; set; }
        public Brush BackColor { get; set; }
        public int Margin { get; set; }
    }
}
