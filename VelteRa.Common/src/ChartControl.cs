/*
 * Base for each drawable chart piece. It holds visibility, font, color and alignment, and
 * CalculateEndRect cuts the strip a piece occupies off one edge of a rectangle. Subclasses measure
 * in CalculateSize, then paint in Draw and return the leftover rectangle, which Chart passes to
 * the next piece.
 */
namespace VelteRa.Common
{
    public abstract class ChartControl
    {
        public ChartControl()
        {
            Visible = true;
            Font = new System.Drawing.Font("Times New Roman", 12);
            ForeColor = System.Drawing.Color.Black;
            HAlign = HorizontalAlign.Center;
            VAlign = VerticalAlign.Center;
            Orient = Orientation.UpDown;
        }
        /// <summary>
        /// These are kept internal; subclasses expose them through their own public properties
        /// where needed.
        /// </summary>
        internal HorizontalAlign HAlign { get; set; }
        internal VerticalAlign VAlign { get; set; }
        internal Orientation Orient { get; set; }
        /// <summary>
        /// dx and dy are the size the piece occupies. With UpDown orientation the vertical
        /// alignment is checked first, so a Top or Bottom piece cuts height; otherwise the
        /// horizontal alignment wins and a Left or Right piece cuts width. Top and Left also move
        /// the origin, while Bottom and Right keep it. For example, (0,0,100,100) with Top and dy
        /// 20 gives (0,20,100,80). When neither alignment applies, the rectangle comes back
        /// unchanged.
        /// </summary>
        internal System.Drawing.Rectangle CalculateEndRect(int dx, int dy, System.Drawing.Rectangle rect)
        {
            if (Orient == Orientation.UpDown)
            {
                switch (VAlign)
                {
                    case VerticalAlign.Top:
                        return new System.Drawing.Rectangle(rect.X, rect.Y + dy, rect.Width, rect.Height - dy);
                    case VerticalAlign.Bottom:
                        return new System.Drawing.Rectangle(rect.X, rect.Y, rect.Width, rect.Height - dy);
                    default:
                        break;
                }

            }
            switch (HAlign)
            {
                case HorizontalAlign.Left:
                    return new System.Drawing.Rectangle(rect.X + dx, rect.Y, rect.Width - dx, rect.Height);
                case HorizontalAlign.Right:
                    return new System.Drawing.Rectangle(rect.X, rect.Y, rect.Width - dx, rect.Height);
                default:
                    break;
            }
            if (Orient != Orientation.UpDown)
            {
                switch (VAlign)
                {
                    case VerticalAlign.Top:
                        return new System.Drawing.Rectangle(rect.X, rect.Y + dy, rect.Width, rect.Height - dy);
                    case VerticalAlign.Bottom:
                        return new System.Drawing.Rectangle(rect.X, rect.Y, rect.Width, rect.Height - dy);
                    default:
                        break;
                }

            }
            return rect;
        }
        public bool Visible { get; set; }
        public System.Drawing.Font Font { get; set; }
        public System.Drawing.Color ForeColor { get; set; }
        /// <summary>
        /// Chart reserves space with one piece's CalculateSize and later calls its Draw, so both
        /// must agree on the size the piece takes.
        /// </summary>
        internal abstract System.Drawing.Size CalculateSize(Chart Owner, System.Drawing.Graphics g, System.Drawing.Rectangle rect);
        internal abstract System.Drawing.Rectangle Draw(Chart Owner, System.Drawing.Graphics g, System.Drawing.Rectangle rect);
    }
}
