using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EldaTo.Visual
{
    /// <summary>
    /// A button bar to be inserted into the top of the project's main window. This button bar
    /// is a standardized mechanism to allow end users to provide feedback to the application
    /// regarding the constraints they'd like applied to the optimization routine.
    ///
    ///     [ ][ ][x][ ][ ]
    /// 
    ///     x - A special button that (a) scrolls different buttons into view and (b) serves
    ///         as the nexus for non-conformity messages to and from the end-user. For example,
    ///         when the user places the x over a button, a message describing the button that
    ///         was selected appears to the right.
    /// </summary>
    public partial class ButtonBar : UserControl
    {
        // the button presently in view (the center button)
        private ButtonBarButton buttonInBorder;

        // a flag indicating that the ButtonBar is locked (cannot be used)
        private bool locked = false;

        /// <summary>
        /// Read-only view of the lock flag; only Lock and Unlock change it, and while it is true
        /// the public scroll methods do nothing.
        /// </summary>
        public bool IsLocked
        {
            get { return locked; }
        }

        // the middle button click event delegate
        private MiddleButtonClick middleButtonClick;
        // the event used to signal a middle button click
        public event MiddleButtonClick Click
        {
            // add a delegate method to this delegate event
            add 
            {
                // Lock-free add: retry until the field still holds the delegate read at the start,
                // so a concurrent add or remove is never lost.
                MiddleButtonClick oldHandler, currentHandler;
                do
                {
                    oldHandler = middleButtonClick;
                    // Delegate.Combine copes with a null old handler, so the first subscriber
                    // needs no special case.
                    MiddleButtonClick newHandler = (MiddleButtonClick)Delegate.Combine(oldHandler, value);
                    // CompareExchange returns the value it found; a mismatch means another thread
                    // changed the field, and the loop runs again with the fresh value.
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref middleButtonClick, newHandler, oldHandler);
                } while (currentHandler != oldHandler);
            }
            // remove a delegate method from this delegate event
            remove 
            {
                // Same retry loop as add, so a concurrent add and remove cannot overwrite each
                // other.
                MiddleButtonClick oldHandler, currentHandler;
                do
                {
                    oldHandler = middleButtonClick;
                    // Delegate.Remove returns null once the last handler goes, which buttonClick
                    // checks before invoking.
                    MiddleButtonClick newHandler = (MiddleButtonClick)Delegate.Remove(oldHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref middleButtonClick, newHandler, oldHandler);
                } while (currentHandler != oldHandler);
            }
        }

        // a timer used to slide the buttons back and forth depending upon which button is
        // placed in the center border
        System.Windows.Forms.Timer scrollTimer = new System.Windows.Forms.Timer();

        public ButtonBar()
        {
            InitializeComponent();

            // initialize the button bar's scrolling timer
            scrollTimer.Interval = 50;
            // A Windows Forms timer ticks on the thread that runs the message loop, so the tick
            // handler can touch WPF elements directly.
            scrollTimer.Tick += new EventHandler(scrollTimer_Tick);
        }

        /// <summary>
        /// Adds a button to the bar.
        /// </summary>
        /// <param name="tag">A tag, used internally when a button is selected</param>
        /// <param name="captionOnTop">The top caption on the button</param>
        /// <param name="captionOnBottom">The bottom caption on the button</param>
        /// <param name="toolTip">A tool tip to inform the end user of this button's purpose</param>
        public void AddButton(string tag, string captionOnTop, string captionOnBottom, string toolTip )
        {
            // create a new button
            ButtonBarButton newButton = new ButtonBarButton(tag, captionOnTop, captionOnBottom, toolTip, buttonClick );
            // set the tool tip
            newButton.ToolTip = toolTip;
            // add the button to the panel
            this.spButtons.Children.Add(newButton );
        }

        /// <summary>
        /// Programmatically scrolls to a button using its tag. In this case, the the button
        /// will perform a mouse-entry animation and a tool tip for it will appear.
        /// </summary>
        /// <param name="tag"></param>
        public void ScrollToButton(string tag)
        {
            // The programmatic scroll skips buttonClick, so it never raises Click even when the
            // tag matches the centred button.
            if (locked == false)
            {
                scrollToButton(tag);
            }
        }

        /// <summary>
        /// Programmatically scrolls to the next button.
        /// </summary>
        public void ScrollToNextButton()
        {
            // bail if locked
            if (locked == true) { return;  }

            // attempt to locate the next button
            int nextButtonIndex = this.spButtons.Children.IndexOf(buttonInBorder) + 1;
            // IndexOf returns -1 when no button is centred, so the next index is 0 and the first
            // button gets selected.
            if (nextButtonIndex < this.spButtons.Children.Count)
            {
                // Going through buttonClick rather than scrollToButton keeps the path identical to
                // a user click on that button.
                buttonClick((this.spButtons.Children[nextButtonIndex] as ButtonBarButton).Tag as string);
            }
        }

        /// <summary>
        /// Programmatically scrolls to the previous button.
        /// </summary>
        public void ScrollToPreviousButton()
        {
            // bail if locked
            if (locked == true) { return; }

            // attempt to locate the previous button
            int previousButtonIndex = spButtons.Children.IndexOf(buttonInBorder) - 1;
            // With no centred button the index is -2 and nothing happens; at the first button the
            // index is -1 and nothing happens.
            if (previousButtonIndex >= 0)
            {
                buttonClick((this.spButtons.Children[previousButtonIndex] as ButtonBarButton).Tag as string);
            }
        }

        /// <summary>
        /// Programmatically "push" the button currently in the center border
        /// </summary>
        public void PushMiddleButton()
        {
            // mimic the *act* of clicking the button witht a "tagged" version of the clicking
            // method. This will simply fire the click event registered for handling the button
            // click event
            if (ReferenceEquals(buttonInBorder, null)) { return; }
            buttonClick(buttonInBorder.Tag as string);
        }

        /// <summary>
        /// Locks the button bar so it can no longer be clicked. This allows the user to
        /// watch and see how their input will affect the optimization function.
        /// </summary>
        public void Lock()
        {
            // flag as locked
            this.locked = true;

            // disable all buttons except the one in the center border
            foreach (ButtonBarButton btn in this.spButtons.Children)
            {
                // The centred button stays enabled during a lock so it can still be pushed and
                // raise Click.
                if (!ReferenceEquals(btn, buttonInBorder) )
                    btn.IsEnabled = false;
            }

            // colorize the central border
            this.rMarker.Stroke = new SolidColorBrush(Colors.Red);
            // Opacity is reset here so the marker looks the same whichever state it was in before.
            rMarker.Opacity = 0.5;
        }

        /// <summary>
        /// Unlocks the button bar when reset or finished called allowing the user to provide
        /// more input.
        /// </summary>
        public void Unlock()
        {
            // flag as unlocked
            this.locked = false;

            // Every button is re-enabled, including any disabled before the lock was taken.
            foreach (ButtonBarButton btn in this.spButtons.Children)
            {
                btn.IsEnabled = true;
            }

            // set the central border's color back to green
            this.rMarker.Stroke = new SolidColorBrush(Colors.Green);
            // Matches the opacity set in the XAML and in Lock.
            rMarker.Opacity = 0.5;
        }

       
        /// <summary>
        /// Indexes the first child without checking, so an empty bar throws here.
        /// </summary>
        public bool FirstInBorder
        {
            get
            {
                // With no centred button this is true only if child 0 is null, so an unselected
                // bar reports false.
                if (ReferenceEquals(this.spButtons.Children[0],buttonInBorder))
                   return true;
                return false;
            }
        }
        /// <summary>
        /// An empty bar gives index -1 and throws.
        /// </summary>
        public bool LastInBorder
        {
            get
            {
                if (ReferenceEquals(this.spButtons.Children[this.spButtons.Children.Count-1], buttonInBorder))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// The method used upon handling the middle button click. 
        /// </summary>
        /// <param name="tag"></param>
        private void buttonClick(string tag)
        {
            // stimulate the middle button click event
            if (ReferenceEquals(this.buttonInBorder, null) == false)
            {
                // Click fires only when the tag belongs to the button already centred; the first
                // click on another button just scrolls to it.
                if (((string)this.buttonInBorder.Tag == tag) && (middleButtonClick!=null))
                {
                    middleButtonClick(tag);
                }
            }

            // and scroll to the button
            scrollToButton(tag);
        }

        /// <summary>
        /// Locates the first GUI element with the specified tag value.
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        private ButtonBarButton findButtonByTag( string tag )
        {
            // Stays null when no child matches, including when the bar has no buttons.
            ButtonBarButton ret = null;
            foreach (object child in this.spButtons.Children)
            {
                // The as-string comparison lets a null tag match a button whose Tag is null.
                if (child is ButtonBarButton && (child as ButtonBarButton).Tag as string == tag)
                {
                    ret = child as ButtonBarButton;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// This method scrolls to the first button with the specified tag.
        /// </summary>
        /// <param name="tag"></param>
        private void scrollToButton(string tag)
        {
            // cast the element with the specified tag to a ButtonBarButton object
            ButtonBarButton btn = findButtonByTag(tag);

            // if the button bar button is not the current button in the border, scroll it into the center
            if (ReferenceEquals(this.buttonInBorder,btn) == false)
            {
                // assign the button in the border to the value returned from the button action
                this.buttonInBorder = btn;

                // write out the associated message for the button
                if (btn != null)
                    bmMessage.ShowMessage((btn as ButtonBarButton).ToolTip as string);

                // don't allow null calls to scrollButtonToCenter
                if (this.buttonInBorder!=null)
                {
                    // Each tick moves the strip half of the remaining distance; the timer stops
                    // itself once the gap is under one pixel.
                    scrollTimer.Start();
                }
            }
        }
        /// <summary>
        /// Stops only when the gap is under one pixel or an exception occurs; it never stops for a
        /// null button because scrollToButton never starts it for one.
        /// </summary>
        private void scrollTimer_Tick(object sender, EventArgs e)
        {
            if (! ReferenceEquals(buttonInBorder,null) )
            {
                // PointToScreen throws when an element is not connected to a presentation source,
                // for example before the window is shown; the catch stops the timer.
                try
                {
                    // evaluate the difference in position along the X-axis and use this to
                    // move the buttons over a fraction of that difference each "pass"
                    System.Windows.Point p = rMarker.PointToScreen(new System.Windows.Point(0, 0));
                    // Positive diff means the button's left edge is left of the marker's, so the
                    // strip has to move right.
                    double diff = p.X - buttonInBorder.PointToScreen(new System.Windows.Point(0, 0)).X;
                    
                    // A one-pixel window is used because halving the gap never reaches exactly
                    // zero.
                    if (diff < 1.0 && diff > -1.0)
                    {
                        // stop the timer
                        this.scrollTimer.Stop();
                    }
                    else
                    {
                        // Worked example: a gap of 40 shrinks to 20, 10, 5, 2.5, 1.25 and then
                        // 0.625, so the strip stops after six ticks at 50 ms each.
                        this.spButtons.Margin = new Thickness(this.spButtons.Margin.Left + diff/2.0, this.spButtons.Margin.Top, this.spButtons.Margin.Right, this.spButtons.Margin.Bottom);
                    }
                }
                catch { this.scrollTimer.Stop(); }
            }
        }

        /// <summary>
        /// An event handler that, when the button is resized, scrolls the child button to the center
        /// of the border.
        /// </summary>
        private void gMain_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // scrollToButton returns early when the button is already centred, so a resize starts
            // no re-scroll.
            if (! ReferenceEquals(this.buttonInBorder,null))
                this.scrollToButton(this.buttonInBorder.Tag as string);
        }
    }

    // defined middle button click delegate & implementation
    public delegate void MiddleButtonClick(string tag);
}
