using System;
using System.Windows;
using System.Windows.Controls;

namespace EldaTo.Visual
{
    /// <summary>
    /// Horizontal WrapPanel whose last child stretches over the rest of its line (the text box after
    /// the selected items of OmniSelectBox).
    /// </summary>
    public class WrapPanelFill : WrapPanel
    {
        protected override Size ArrangeOverride(Size finalSize)
        {
            double x = 0, y = 0, lineHeight = 0;
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                UIElement child = InternalChildren[i];
                Size size = child.DesiredSize;
                if (x > 0 && x + size.Width > finalSize.Width)
                {
                    x = 0;
                    y += lineHeight;
                    lineHeight = 0;
                }
                double width = i == InternalChildren.Count - 1 ? Math.Max(size.Width, finalSize.Width - x) : size.Width;
                child.Arrange(new Rect(x, y, width, size.Height));
                x += width;
                lineHeight = Math.Max(lineHeight, size.Height);
            }
            return finalSize;
        }
    }
}
