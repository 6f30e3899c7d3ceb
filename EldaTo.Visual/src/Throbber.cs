/*
 * A 20 by 20 busy indicator: a dashed steel-blue ellipse whose rotation transform is animated from
 * 0 to 360 degrees in one second, repeating forever.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace EldaTo.Visual
{
    /// <summary>
    /// Busy indicator: an open ring that keeps turning while the control is visible.
    /// </summary>
    public class Throbber : UserControl
    {
        public Throbber()
        {
            Width = 20;
            Height = 20;
            var rotation = new RotateTransform();
            var ring = new Ellipse
            {
                Stroke = Brushes.SteelBlue,
                StrokeThickness = 3,
                StrokeDashArray = new DoubleCollection { 4, 2 },
                RenderTransformOrigin = new System.Windows.Point(0.5, 0.5),
                RenderTransform = rotation,
            };
            Content = ring;
            // The animation is started directly on the transform, with no storyboard or trigger,
            // so it runs from construction on; the 0.5,0.5 origin makes the ring turn about its
            // centre.
            rotation.BeginAnimation(RotateTransform.AngleProperty,
                new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });
        }
    }
}
