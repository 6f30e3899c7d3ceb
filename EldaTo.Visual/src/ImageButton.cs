/*
 * A button whose content is an Image bound to the button's own Source property, so setting Source
 * changes the picture shown, scaled uniformly to fit.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace EldaTo.Visual
{
    /// <summary>
    /// A Button that shows the picture in Source as its content.
    /// </summary>
    public class ImageButton : Button
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(null));

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public ImageButton()
        {
            Image image = new Image { Stretch = Stretch.Uniform };
            // The binding names this control as its source object, so the image follows every
            // later change of the Source property, not only its value at construction.
            image.SetBinding(Image.SourceProperty, new Binding("Source") { Source = this });
            Content = image;
        }
    }
}
