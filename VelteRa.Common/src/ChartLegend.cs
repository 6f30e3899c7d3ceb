/*
 * Draws one row of series entries, each a marker sample followed by the name, in a box placed by
 * alignment, or at Position when both alignments are centered. CalculateSize measures the row.
 * Draw places and paints the row, then cuts its size off the rectangle with CalculateEndRect. The
 * public alignment and orientation properties forward to the base's HAlign, VAlign and Orient.
 */
namespace VelteRa.Common
{
    public class ChartLegend : ChartControl
    {
        public ChartLegend()
        {
            Border = null;
            BackColor = null;
            Margin = 5;
            VerticalAlign = VelteRa.Common.VerticalAlign.Center;
            HorizontalAlign = VelteRa.Common.HorizontalAlign.Center;
            Position = new System.Drawing.Point(0, 0);
        }
        public System.Drawing.Point Position { get; set; }
        public Orientation Orientation { get { return Orient; } set { Orient = value; } }
        public VerticalAlign VerticalAlign { get { return VAlign; } set { VAlign = value; } }
        public HorizontalAlign HorizontalAlign { get { return HAlign; } set { HAlign = value; } }
        public System.Drawing.Pen Border { get; set; }
        public System.Drawing.Brush BackColor { get; set; }
        public int Margin { get; set; }
        internal override System.Drawing.Size CalculateSize(Chart Owner, System.Drawing.Graphics g, System.Drawing.Rectangle rect)
        {
            if (!Visible)
            {
                return new System.Drawing.Size(0, 0);
            }

            // Width adds, for each series, a marker slot of 1.5 × text height plus the name's
            // width. Height is the tallest name. Margin on both sides and 4 px for the frame are
            // added afterwards. Every series is measured here, including those with an empty name.
            System.Drawing.SizeF maxsize = new System.Drawing.SizeF();
            foreach (ChartSeriesBase item in Owner.SeriesList)
            {
                System.Drawing.SizeF ns = g.MeasureString(item.Name, Font);
                if (ns.Height > maxsize.Height)
                {
                    maxsize.Height = ns.Height;
                }
                maxsize.Width += ns.Height * 1.5f + ns.Width;
            }
            maxsize.Width += (Margin * 2) + 4;
            maxsize.Height += (Margin * 2) + 4;

            return maxsize.ToSize();
        }
        internal override System.Drawing.Rectangle Draw(Chart Owner, System.Drawing.Graphics g, System.Drawing.Rectangle rect)
        {
            if (!Visible)
            {
                return rect;
            }

            System.Drawing.Size ctrlSize = CalculateSize(Owner, g, rect);

            // Start from the center of rect. The alignment's numeric value then scales a shift by
            // half the free space in that direction, which moves the box toward an edge.
            float X = (rect.Width / 2) + rect.X;
            float Y = (rect.Height / 2) + rect.Y;
            float width = ctrlSize.Width;
            float height = ctrlSize.Height;

            X += (rect.Width / 2f - width / 2) * (int)HorizontalAlign;
            Y += (rect.Height / 2f - height / 2) * (int)VerticalAlign;

            // The margin and frame allowance are removed again so width and height are the inner
            // content size. X and Y then move from the box center toward its top-left corner.
            width -= (Margin * 2) + 4;
            height -= (Margin * 2) + 4;
            X -= (width / 2) + 1;
            Y -= (height / 2) + 1;

            // With both alignments centered, the computed position is discarded and Position is
            // used as an offset from the rectangle's corner.
            if (VerticalAlign == VerticalAlign.Center && HorizontalAlign == HorizontalAlign.Center)
            {
                X = rect.X + Position.X;
                Y = rect.Y + Position.Y;
            }
            // The background and border are 4 px larger than the content in each direction.
            if (BackColor != null)
            {
                g.FillRectangle(BackColor, X, Y, width + 4, height + 4);
            }
            if (Border != null)
            {
                g.DrawRectangle(Border, X, Y, width + 4, height + 4);
            }
            X += 2;
            Y += 2;

            foreach (ChartSeriesBase item in Owner.SeriesList)
            {
                if (item.Name != "")
                {
                    // The marker box is (height - 4) wide and height tall. The text starts 1.5 ×
                    // height after the entry start, matching the slot reserved in CalculateSize.
                    // Entries with an empty name are skipped.
                    item.DrawLegend(g, new System.Drawing.Rectangle((int)X + 2, (int)Y, (int)(height) - 4, (int)(height)));
                    X += height * 1.5f;

                    var size = g.MeasureString(item.Name, Font);
                    g.DrawString(item.Name, Font, new System.Drawing.SolidBrush(ForeColor), X, Y);
                    X += size.Width;
                }
            }
            // The extra 1 leaves a one-pixel gap between the legend and what follows.
            return CalculateEndRect(ctrlSize.Width + 1, ctrlSize.Height + 1, rect);
        }

    }
}
