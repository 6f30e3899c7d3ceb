/*
 * User control that exposes Text and Alignment as dependency properties, so they can be bound and
 * styled from markup; Text defaults to null and Alignment to left. The constructor only loads the
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelteRa.Common
{
    public partial class UcText : UserControl
    {

        #region Text

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(UcText), new PropertyMetadata(null));

        #endregion

        #region Alignment

        public TextAlignment Alignment
        {
            get { return (TextAlignment)GetValue(AlignmentProperty); }
            set { SetValue(AlignmentProperty, value); }
        }

        /// <summary>
        /// The default must be a TextAlignment value, not an int, or WPF rejects the registration.
        /// </summary>
        public static readonly DependencyProperty AlignmentProperty = DependencyProperty.Register("Alignment", typeof(TextAlignment), typeof(UcText), new UIPropertyMetadata(TextAlignment.Left));

        #endregion

        public UcText()
        {
            InitializeComponent();
        }

    }
}
