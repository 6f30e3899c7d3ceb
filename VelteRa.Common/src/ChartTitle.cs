/*
 * Draws a single text with optional background and border, rotated by TextRange and placed by
 * alignment in a rectangle. CalculateSize and Draw both measure the text plus Margin on each side
 * and swap width and height for 90 and 270. Draw returns the rectangle minus the occupied strip.
 * Empty text or Visible false takes no space. The axes reuse this class for their names.
 */
namespace VelteRa.Common
{
    public class ChartTitle : ChartControl
    {
        public ChartTitle()
        {
            VerticalAlign = VelteRa.Common.VerticalAlign.Top;
            HorizontalAlign = VelteRa.Common.HorizontalAlign.Center;
            BackColor = null;
            Border = null;
            Text = "";
            TextRange = Range.Degree0;
            Margin = 1;
            Orientation = VelteRa.Common.Orientation.UpDown;
        }
        public Orientation Orientation { get { return Orient; } set { Orient = value; } }
        public VerticalAlign VerticalAlign { get { return VAlign; } set { VAlign = value; } }
        public HorizontalAlign HorizontalAlign { get { return HAlign; } set { HAlign = value; } }
        public System.Drawing.Pen Border { get; set; }
        public System.Drawing.Brush BackColor { get; set; }
        public string Text { get; set; }
        public Range TextRange { get; set; }
        public int Margin { get; set; }
        internal override System.Drawing.Size CalculateSize(Chart Owner, System.Drawing.Graphics g, System.Drawing.Rectangle rect)
        {
            if (!Visible || Text == "")
            {
                return new System.Drawing.Size(0, 0);
            }

            System.Drawing.SizeF s = g.MeasureString(Text, Font);
            s.Width += Margin * 2;
            s.Height += Margin * 2;

            if (TextRange == Range.Degree90 || TextRange == Range.Degree270)
            {
                return new System.Drawing.Size((int)s.Height, (int)s.Width);
            }
            else
            {
                return new System.Drawing.Size((int)s.Width, (int)s.Height);
            }
        }
        internal override System.Drawing.Rectangle Draw(Chart Owner, System.Drawing.Graphics g, System.Drawing.Rectangle rect)
        {
            if (!Visible || Text == "")
            {
                return rect;
            }
            System.Drawing.SizeF s = g.MeasureString(Text, Font);
            s.Width += Margin * 2;
            s.Height += Margin * 2;

            // Start from the center of the rectangle. The alignment's numeric value scales a shift
            // of half the free space, the same placement the legend uses.
            float X = (rect.Width / 2) + rect.X;
            float Y = (rect.Height / 2) + rect.Y;
            float width = s.Width;
            float height = s.Height;
            if (TextRange == Range.Degree90 || TextRange == Range.Degree270)
            {
                width = s.Height;
                height = s.Width;
            }

            X += (rect.Width / 2f - width / 2) * (int)HorizontalAlign;
            Y += (rect.Height / 2f - height / 2) * (int)VerticalAlign;





            // The origin moves to the text center and the drawing rotates by TextRange's numeric
            // value in degrees, so text drawn around (0,0) turns in place. ResetTransform
            // afterwards keeps the rotation off later drawing.
            g.TranslateTransform(X, Y);
            g.RotateTransform((int)TextRange);

            // Margin is removed again so the background and border fit the text itself, not the
            // margin.
            s.Width -= Margin * 2;
            s.Height -= Margin * 2;
            System.Drawing.Rectangle backrect = new System.Drawing.Rectangle((int)(-s.Width / 2), (int)(-s.Height / 2), (int)s.Width - 1, (int)s.Height - 1);
            if (BackColor != null) g.FillRectangle(BackColor, backrect);
            if (Border != null) g.DrawRectangle(Border, backrect);

            g.DrawString(Text, Font, new System.Drawing.SolidBrush(ForeColor), -s.Width / 2, -s.Height / 2);

            g.ResetTransform();
            // The occupied size uses the rotated width and height plus a one-pixel gap.
            return CalculateEndRect((int)(width + 1), (int)(height + 1), rect);
        }
    }
}
