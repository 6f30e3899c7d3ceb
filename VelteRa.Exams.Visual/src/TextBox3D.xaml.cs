/*
 * TextBox whose look comes from its markup, adding a bindable BorderOpacity value that defaults to
 * 0.2.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace VelteRa.Exams.Visual
{
    /// <summary>
    /// Interaction logic for TextBox3D.xaml
    /// </summary>
    public partial class TextBox3D : TextBox
    {
        /// <summary>
        /// Has no change callback; the value affects the control only through bindings in the
        /// markup.
        /// </summary>
        public static readonly DependencyProperty BorderOpacityProperty =
          DependencyProperty.Register("BorderOpacity",
              typeof(double), typeof(TextBox3D),
              new PropertyMetadata(0.2));

        public double BorderOpacity
        {
            get { return (double)GetValue(BorderOpacityProperty); }
            set { SetValue(BorderOpacityProperty, value); }
        }

        public TextBox3D()
        {
            this.InitializeComponent();
        }
    }
}
