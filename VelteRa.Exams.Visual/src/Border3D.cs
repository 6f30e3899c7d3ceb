/*
 * Draws a bevelled 3D frame around any content by giving every Border3D one shared control
 * template built in code. A single Grid cell stacks the ContentPresenter, an outer recessed bevel
 * and an inner raised bevel drawn on top. The two thickness properties set the bevels' stroke
 * widths through TemplatedParent bindings. They also push the content and the raised bevel inward,
 * so the frames nest.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace VelteRa.Exams.Visual
{
    /// <summary>
    /// 3D Borders control
    /// </summary>
    public class Border3D : ContentControl
    {
        #region Dependency Properties
        /// <summary>
        /// Stroke width of the recessed bevel, also used to inset the raised bevel.
        /// </summary>
        public static readonly DependencyProperty RecessedBevelThicknessProperty = DependencyProperty.Register("RecessedBevelThickness", typeof(double), typeof(Border3D), new PropertyMetadata(2.0));
        public double RecessedBevelThickness
        {
            get { return (double)GetValue(RecessedBevelThicknessProperty); }
            set { SetValue(RecessedBevelThicknessProperty, value); }
        }

        public static readonly DependencyProperty RaisedBevelThicknessProperty = DependencyProperty.Register("RaisedBevelThickness", typeof(double), typeof(Border3D), new PropertyMetadata(2.0));
        public double RaisedBevelThickness
        {
            get { return (double)GetValue(RaisedBevelThicknessProperty); }
            set { SetValue(RaisedBevelThicknessProperty, value); }
        }
        #endregion

        /// <summary>
        /// Built once and shared by every instance; it is sealed, so it can't be altered.
        /// </summary>
        static readonly ControlTemplate DefaultTemplate = CreateTemplate();

        #region Private Static Methods
        static Brush CreateBevelBrush(bool recessed)
        {
            // Create the LinearGradientBrush using the Transform to move it to the correct angle 
            var transformGroup = new TransformGroup();
            // Rotating the vertical axis (0,-0.5)-(0,0.5) by -45 about the origin and then
            // shifting it by 0.5 makes it run from about (0.15,0.15) to (0.85,0.85), top-left to
            // bottom-right.
            transformGroup.Children.Add(new RotateTransform(-45));
            transformGroup.Children.Add(new TranslateTransform(0.5, 0.5));
            var result = new LinearGradientBrush { StartPoint = new Point(0, -0.5), EndPoint = new Point(0, 0.5), RelativeTransform = transformGroup };
            // Stops at 0.48 and 0.52 give a near-hard switch on the diagonal: recessed is black
            // top-left and white bottom-right, and raised is the reverse.
            result.GradientStops.Add(new GradientStop(recessed ? Colors.Black : Colors.White, 0.48));
            result.GradientStops.Add(new GradientStop(recessed ? Colors.White : Colors.Black, 0.52));
            // Frozen so the one brush held by the shared template is read-only.
            result.Freeze();
            return result;
        }

        static Binding TemplatedParentBinding(string path)
        {
            return new Binding(path) { RelativeSource = RelativeSource.TemplatedParent };
        }

        static FrameworkElementFactory CreateBevel(bool recessed)
        {
            var result = new FrameworkElementFactory(typeof(Rectangle));
            result.SetValue(Rectangle.OpacityProperty, 0.6);
            result.SetValue(Rectangle.RadiusXProperty, recessed ? 5.0 : 3.0);
            result.SetValue(Rectangle.RadiusYProperty, recessed ? 5.0 : 3.0);
            result.SetValue(Rectangle.StrokeProperty, CreateBevelBrush(recessed));
            result.SetBinding(Rectangle.StrokeThicknessProperty, TemplatedParentBinding(recessed ? "RecessedBevelThickness" : "RaisedBevelThickness"));

            // Only the raised bevel is inset, by the recessed thickness, so it sits inside the
            // recessed stroke instead of over it.
            if (!recessed)
            {
                var binding = TemplatedParentBinding("RecessedBevelThickness");
                binding.Converter = new DoubleToThicknessConverter();
                result.SetBinding(Rectangle.MarginProperty, binding);
            }

            return result;
        }

        static ControlTemplate CreateTemplate()
        {
            // Both thicknesses go through SumOfDoublesToThicknessConverter so the content clears
            // both strokes.
            var marginBinding = new MultiBinding { Converter = new SumOfDoublesToThicknessConverter() };
            marginBinding.Bindings.Add(TemplatedParentBinding("RecessedBevelThickness"));
            marginBinding.Bindings.Add(TemplatedParentBinding("RaisedBevelThickness"));

            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetBinding(ContentPresenter.MarginProperty, marginBinding);

            // Children in one cell overlap in the order they are added, so the bevels paint over
            // the content's edges.
            var grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(presenter);
            grid.AppendChild(CreateBevel(true));
            grid.AppendChild(CreateBevel(false));

            var result = new ControlTemplate(typeof(Border3D)) { VisualTree = grid };
            result.Seal();
            return result;
        }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public Border3D()
        {
            // Set as a local value, so it wins over a Template set by a style.
            Template = DefaultTemplate;
        }
    }
}
