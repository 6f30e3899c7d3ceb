/*
 * Base for the drawable chart parts, with shared font, color, visibility and alignment defaults.
 * It has two abstract hooks that measure and draw within a rectangle, and CalculateEndRect, which
 * Draw implementations use to return the space left after placing themselves.
 */
using System.Drawing;

namespace VelteRa3.Worksheet.Chart
{
    public abstract class ChartControl
    {
        public ChartControl()
        {
            this.Visible = true;
            this.Font = new Font("Times New Roman", 12);
            this.ForeColor = Color.Black;

            this.HAlign = HorizontalAlign.Center;
            this.VAlign = VerticalAlign.Center;
            this.Orient = Orientation.UpDown;
        }
        public bool Visible { get; set; }
        public System.Drawing.Font Font { get; set; }
        public System.Drawing.Color ForeColor { get; set; }
        /// <summary>
        /// Internal alignment state; subclasses expose it through public properties with their own
        /// names.
        /// </summary>
        internal HorizontalAlign HAlign { get; set; }
        internal VerticalAlign VAlign { get; set; }
        internal Orientation Orient { get; set; }
        internal abstract Size CalculateSize(Chart Owner, Graphics g, Rectangle rect);
        internal abstract Rectangle Draw(Chart Owner, Graphics g, Rectangle rect);
        /// <summary>
        /// Returns rect minus the band a part took, chosen by alignment: dx wide at the left or
        /// right, or dy tall at the top or bottom. UpDown checks vertical alignment first and
        /// LeftRight checks horizontal first; a part centered both ways gets rect unchanged. For
        /// rect (0,0,200,100), Top and dy 20 the result is (0,20,200,80).
        /// </summary>
        internal Rectangle CalculateEndRect(int dx, int dy, Rectangle rect)
        {
            if (this.Orient == Orientation.UpDown)
            {
                switch (this.VAlign)
                {
                    case VerticalAlign.Top:
                        return new Rectangle(rect.X, rect.Y + dy, rect.Width, rect.Height - dy);
                    case VerticalAlign.Bottom:
                        return new Rectangle(rect.X, rect.Y, rect.Width, rect.Height - dy);
                    default:
                        break;
                }
            }
            switch (this.HAlign)
            {
                case HorizontalAlign.Left:
                    return new Rectangle(rect.X + dx, rect.Y, rect.Width - dx, rect.Height);
                case HorizontalAlign.Right:
                    return new Rectangle(rect.X, rect.Y, rect.Width - dx, rect.Height);
            }
            if (this.Orient != Orientation.UpDown)
            {
                switch (this.VAlign)
                {
                    case VerticalAlign.Top:
                        return new Rectangle(rect.X, rect.Y + dy, rect.Width, rect.Height - dy);
                    case VerticalAlign.Bottom:
                        return new Rectangle(rect.X, rect.Y, rect.Width, rect.Height - dy);
                    default:
                        break;
                }

            }
            return rect;
        }

    }
}
