/*
 * Draws a single text label with an optional background and border, optionally rotated by
 * TextRange degrees, and reports the space it takes. Draw moves the graphics origin to the label's
 * center and rotates around it, so the text and box are drawn centered on that point. It then
 * returns the rectangle minus the label's band, which the chart and axes use as their remaining
 * space. Empty text or a hidden title takes no space and draws nothing.
 */
using System;
using System.Drawing;

namespace VelteRa3.Worksheet.Chart
{
    public class ChartTitle : ChartControl
    {
        public ChartTitle()
            : base()
        {
            this.VerticalAlign = VerticalAlign.Top;
            this.HorizontalAlign = HorizontalAlign.Center;
            this.BackColor = null;
            this.Border = null;
            this.Text = "";
            this.TextRange = Range.Degree0;
            this.Margin = 1;
            this.Orientation = Orientation.UpDown;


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
        public Orientation Orientation
        {
            get { return this.Orient; }
            set { this.Orient = value; }
        }

        internal override Size CalculateSize(Chart Owner, Graphics g, Rectangle rect)
        {
            if (!this.Visible || this.Text == "")
                return new Size(0, 0);
            SizeF size = g.MeasureString(this.Text, this.Font);
            size.Width += Margin * 2;
            size.Height += Margin * 2;
            // At 90 or 270 degrees the label lies on its side, so its width and height swap.
            if (TextRange == Range.Degree90 || TextRange == Range.Degree270)
                return new Size((int)size.Height, (int)size.Width);
            else
                return new Size((int)size.Width, (int)size.Height);
        }

        internal override Rectangle Draw(Chart Owner, Graphics g, Rectangle rect)
        {
            if (!this.Visible || this.Text == "")
                return rect;
            SizeF size = g.MeasureString(this.Text, this.Font);
            size.Width += Margin * 2;
            size.Height += Margin * 2;
            float X = rect.Width / 2 + rect.X;
            float Y = rect.Height / 2 + rect.Y;
            float width = size.Width;
            float height = size.Height;
            if (TextRange == Range.Degree90 || TextRange == Range.Degree270)
            {
                width = size.Height;
                height = size.Width;
            }
            // Alignment acts as a sign. For rect (0,0,400,300), Top, Center and an 80x20 text with
            // margin 1, the center lands at (200,11) and CalculateEndRect returns (0,23,400,277).
            X += (rect.Width / 2.0f - width / 2.0f) * (int)this.HorizontalAlign;
            Y += (rect.Height / 2.0f - height / 2.0f) * (int)this.VerticalAlign;


            g.TranslateTransform(X, Y);
            g.RotateTransform((int)TextRange);

            size.Width -= Margin * 2;
            size.Height -= Margin * 2;

            // The box is the text size without margin, so the margin only spaces the label from
            // its neighbors, not from its own border.
            Rectangle newrect = new Rectangle((int)(-size.Width / 2), (int)(-size.Height / 2), (int)size.Width - 1, (int)size.Height - 1);
            if (this.BackColor != null)
                g.FillRectangle(this.BackColor, newrect);
            if (this.Border != null)
                g.DrawRectangle(this.Border, newrect);

            g.DrawString(this.Text, this.Font, new SolidBrush(this.ForeColor), -size.Width / 2, -size.Height / 2);
            // The transform is cleared so that later drawing on g is not shifted or rotated.
            g.ResetTransform();

            return CalculateEndRect((int)width + 1, (int)height + 1, rect);
        }
        public Pen Border { get; set; }
        public Brush BackColor { get; set; }
        public string Text { get; set; }
        public Range TextRange { get; set; }
        public int Margin { get; set; }


    }
}
