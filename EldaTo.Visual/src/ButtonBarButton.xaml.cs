using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EldaTo.Visual
{
    /// <summary>
    /// A simple button used in the ButtonBar. It responds to standard mouse events and provides
    /// an event when clicked.
    /// </summary>
    public partial class ButtonBarButton : UserControl
    {
        /// <summary>
        /// A click event delegate, the action used upon a user's click.
        /// </summary>
        private taggedButtonClickDelegate buttonClick;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tag">A tag, used internally when a button is selected</param>
        /// <param name="captionOnTop">The top caption on the button</param>
        /// <param name="captionOnBottom">The bottom caption on the button</param>
        /// <param name="toolTip">A tool tip to inform the end user of this button's purpose</param>
        public ButtonBarButton( string tag, string captionOnTop, string captionOnBottom, string toolTip, taggedButtonClickDelegate buttonClick )
        {
            // InitializeComponent must run first; the named text blocks are null until it does.
            InitializeComponent();

            // set the tag
            this.Tag = tag;

            // set the caption and tool tip
            this.tbTop.Text = captionOnTop;
            // The tool tip is set on each caption so hovering the text also shows it;
            // ButtonBar.AddButton also sets it on the control itself.
            this.tbTop.ToolTip = toolTip;

            // A null caption leaves the bottom text block empty.
            this.tbBottom.Text = captionOnBottom;
            this.tbBottom.ToolTip = toolTip;

            // save the button click delegated action
            this.buttonClick = buttonClick;
        }

        /// <summary>
        /// An event which is registered to spring a mouse over effect when an end user hovers
        /// over this control.
        /// </summary>
        private void gButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // The overlay is shown and hidden rather than recreated, so it keeps its XAML brush
            // and layout.
            this.rMouseOverIndicator.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// An event which is registered to spring a mouse leave effect when an end user moves the
        /// cursor away from the control.
        /// </summary>
        private void gButton_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hidden, not Collapsed, so the grid's layout stays the same.
            this.rMouseOverIndicator.Visibility = System.Windows.Visibility.Hidden;
        }


        /// <summary>
        /// Event handler which will respond to mouse clicks.
        /// </summary>
        private void bButton_Click(object sender, RoutedEventArgs e)
        {
            // stimulate the click event
            buttonClick((string)this.Tag);
        }

        /// <summary>
        /// Event handler which will respond to mouse clicks.
        /// </summary>
        private void rMouseEvents_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // stimulate the click event
            buttonClick((string)this.Tag);
        }

        /// <summary>
        /// Wired to the lower glass path in the XAML, but it reads the background rectangle's
        /// IsEnabled, which follows this control's IsEnabled.
        /// </summary>
        private void rBackground_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Black when enabled and gray when disabled, so a locked bar shows its inactive
            // buttons.
            if (this.rBackground.IsEnabled == true)
                this.rBackground.Fill = new SolidColorBrush(Colors.Black);
            else
                this.rBackground.Fill = new SolidColorBrush(Colors.Gray);
        }
    }
    /// <summary>
    /// The delegate the owning bar passes in to receive the button's tag.
    /// </summary>
    public delegate void taggedButtonClickDelegate(string tag);
}
