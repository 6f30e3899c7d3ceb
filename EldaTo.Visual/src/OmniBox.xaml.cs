/*
 * A WPF input control that pairs a text box with a suggestion dropdown and a delayed tooltip
 * popup. The Text dependency property and the inner tbxText mirror each other, and the
 * TextChangingInternally flag marks updates made by the control itself so they do not raise
 * SearchItems. Typing raises TextChanged and SearchItems; the host answers with SetFoundedItems,
 * which rebuilds spDropdown and opens pDropdown. Arrow keys move a keyboard highlight that is
 * tracked only through item background brushes, and clicking an item or pressing Escape, Tab or
 * Return closes the list. Gaining focus starts a one-second timer that opens the tooltip, which
 * placePopup positions.
 */
using EldaTo.Toolbox;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace EldaTo.Visual
{
    public partial class OmniBox : UserControl
    {
        public OmniBox()
        {
            InitializeComponent();
            // Interval is in milliseconds, so the tooltip opens one second after the timer starts;
            // it is a Windows Forms timer, which ticks on the thread that created it.
            PopupTimer.Interval = 1000;
            PopupTimer.Tick += PopupTimer_Tick;
            // WPF calls placePopup whenever it positions the tooltip, if the popup's placement
            // mode is set to Custom.
            popToolTip.CustomPopupPlacementCallback = placePopup;
        }

        /// <summary>
        /// Two-way by default with PropertyChanged updates, so a bound source receives every
        /// keystroke rather than waiting for focus loss.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
            typeof(string),
            typeof(OmniBox),
            new FrameworkPropertyMetadata
            {
                DefaultValue = "",
                BindsTwoWayByDefault = true,
                PropertyChangedCallback = TextChangedHandler,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            }
        );
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
        	set { SetValue(TextProperty, value); }
        }

        public event TextChangedEventHandler TextChanged;
        /// <summary>
        /// True while the control itself writes tbxText.Text; it stops the write from echoing back
        /// through TextChangedHandler and stops tbText_TextChanged from raising SearchItems.
        /// </summary>
        protected bool TextChangingInternally = false;
        /// <summary>
        /// Runs when Text changes from outside, such as through a binding, and copies the value
        /// into the inner box. The resulting tbText_TextChanged finds Text already equal and does
        /// nothing more.
        /// </summary>
        public static void TextChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var omnibox = (OmniBox)sender;
            string newvalue = (string)e.NewValue;
            // An internal change has already put this value into tbxText, so writing it again
            // would only cause re-entry.
            if (omnibox.TextChangingInternally)
                return;
            omnibox.TextChangingInternally = true;
            omnibox.tbxText.Text = newvalue;
            omnibox.TextChangingInternally = false;
        }

        public static readonly DependencyProperty IsWarningVisibleProperty = DependencyProperty.Register("IsWarningVisible",
            typeof(bool),
            typeof(OmniBox),
            new UIPropertyMetadata(
                false,
                IsWarningVisibleChangedHandler
            )
        );
        public bool IsWarningVisible
        {
            get { return (bool)GetValue(IsWarningVisibleProperty); }
        	set { SetValue(IsWarningVisibleProperty, value); }
        }
        /// <summary>
        /// Turning the warning off clears the local value instead of setting another colour, so the
        /// border goes back to whatever the style or theme supplies.
        /// </summary>
        public static void IsWarningVisibleChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            OmniBox omnibox = (OmniBox)sender;
            bool newvalue = (bool)e.NewValue;
            if (newvalue)
            {
                omnibox.tbxText.BorderBrush = new SolidColorBrush(Colors.Red);
            }
            else
            {
                omnibox.tbxText.ClearValue(TextBox.BorderBrushProperty);
            }
        }

        public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.Register("Placeholder",
            typeof(string),
            typeof(OmniBox),
            new UIPropertyMetadata(
                null
            )
        );
        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
        	set { SetValue(PlaceholderProperty, value); }
        }

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly",
            typeof(bool),
            typeof(OmniBox),
            new UIPropertyMetadata(
                false,
                IsReadOnlyChangedHandler
            )
        );
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
        	set { SetValue(IsReadOnlyProperty, value); }
        }
        public static void IsReadOnlyChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            OmniBox omnibox = (OmniBox)sender;
            bool newvalue = (bool)e.NewValue;
            omnibox.tbxText.IsReadOnly = newvalue;
        }

        public static readonly DependencyProperty CharacterCasingProperty = DependencyProperty.Register("CharacterCasing",
            typeof(CharacterCasing),
            typeof(OmniBox),
            new UIPropertyMetadata(
                CharacterCasing.Normal,
                CharacterCasingChangedHandler
            )
        );
        public CharacterCasing CharacterCasing
        {
            get { return (CharacterCasing)GetValue(CharacterCasingProperty); }
        	set { SetValue(CharacterCasingProperty, value); }
        }
        public static void CharacterCasingChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            OmniBox omnibox = (OmniBox)sender;
            CharacterCasing newvalue = (CharacterCasing)e.NewValue;
            omnibox.tbxText.CharacterCasing = newvalue;
        }

        public event EventHandler SearchItemClicked;

        /// <summary>
        /// The keyboard highlight is found by comparing brush references, so the selected item is
        /// the one whose Background is this exact shared instance; the mouse brush must stay a
        /// different instance.
        /// </summary>
        readonly Brush KeyboadrHighlightBrush = Brushes.DarkGray;
        readonly Brush MouseHighlightBrush = Brushes.LightGray;

        /// <summary>
        /// Each call discards the old items and builds one TextBlock per string. A null or empty
        /// array closes the dropdown, raising DropdownClosed only if it was open, instead of
        /// showing an empty list.
        /// </summary>
        public void SetFoundedItems(string[] Items)
        {
            if (Items == null || Items.Length == 0)
            {
                CloseDropdown();
                return;
            }

            //Clear exist items
            spDropdown.Children.Clear();

            //Add new
            foreach (var item in Items)
            {
                var newItem = new TextBlock();
                newItem.MouseEnter += this.newItem_MouseEnter;
                newItem.MouseLeave += this.newItem_MouseLeave;
                newItem.MouseDown += this.newItem_MouseDown;

                newItem.Text = item;
                newItem.Padding = new Thickness(4, 2, 4, 2);
                spDropdown.Children.Add(newItem);
            }

            //Open
            pDropdown.IsOpen = true;
        }

        /// <summary>
        /// Each row becomes a horizontal StackPanel with one TextBlock per column, and columns are
        /// made the same width across rows. Items.Length counts all cells, so zero rows or zero
        /// columns both count as empty.
        /// </summary>
        public void SetFoundedItems(string[,] Items)
        {
            if (Items == null || Items.Length == 0)
            {
                CloseDropdown();
                return;
            }

            // Holds the widest measured cell for each column, starting at 0.
            var width = new double[Items.GetLength(1)];

            //Clear exist items
            spDropdown.Children.Clear();

            //Add new
            for (int y = 0; y < Items.GetLength(0); y++)
            {
                var newItem = new StackPanel {
                    Orientation = Orientation.Horizontal
                };
                newItem.MouseEnter += this.newItem_MouseEnter;
                newItem.MouseLeave += this.newItem_MouseLeave;
                newItem.MouseDown += this.newItem_MouseDown;

                for (int x = 0; x < Items.GetLength(1); x++)
                {
                    var newItemText = new TextBlock {
                        Text = Items[y, x],
                        Padding = new Thickness(4, 2, 4, 2)
                    };

                    newItem.Children.Add(newItemText);

                    // The measured text width is scaled by 1.3 and the maximum is kept. For
                    // example, cells measuring 50 and 80 in one column give 65 and 104, so 104 is
                    // kept.
                    var itemWidth = TextWidthInTextBlock(newItemText) * 1.3;
                    if (itemWidth > width[x])
                        width[x] = itemWidth;
                }
                spDropdown.Children.Add(newItem);
            }

            //Set Widht
            for (int y = 0; y < Items.GetLength(0); y++)
            {
                // Second pass, run after every row is built so that all widths are known; each
                // cell gets its column maximum plus 8, which matches the 4 left and 4 right
                // padding. Continuing the example, every cell in that column gets a width of 112.
                for (int x = 0; x < Items.GetLength(1); x++)
                {
                    ((spDropdown.Children[y] as StackPanel).Children[x] as TextBlock).Width = width[x] + 8;
                }
            }

            //Open
            pDropdown.IsOpen = true;
        }

        public void ShowProgressWheel()
        {
            trbProgress.Visibility = Visibility.Visible;
        }
        public void HideProgressWheel()
        {
            trbProgress.Visibility = Visibility.Hidden;
        }
        public void SetCaretToEnd()
        {
            // Places the caret after the last character.
            tbxText.CaretIndex = tbxText.Text.Length;
        }

        /// <summary>
        /// Measures the block's text in its own font, size and DPI scaling; padding is not included
        /// in the result.
        /// </summary>
        private double TextWidthInTextBlock(TextBlock textBlock)
        {
            var ft = new FormattedText(
                textBlock.Text,
                CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
                textBlock.FontSize,
                textBlock.Foreground,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
            return ft.Width;
        }

        public event EventHandler EnterPressed;

        public event EventHandler SearchItems;
        public event EventHandler DropdownClosed;

        /// <summary>
        /// Returns true only when the dropdown was open, and raises DropdownClosed only in that
        /// case, so callers can tell whether the key closed something.
        /// </summary>
        protected bool CloseDropdown()
        {
            if (pDropdown.IsOpen)
            {
                pDropdown.IsOpen = false;
                DropdownClosed?.Invoke(this, new EventArgs());
                return true;
            }
            return false;
        }

        #region Handlers
        private void tbText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit hides the tooltip; it reappears only after the focus timer fires again.
            popToolTip.IsOpen = false;
            if (String.IsNullOrEmpty(tbxText.Text))
            {
                tblPlaceholder.Visibility = Visibility.Visible;
            }
            else
            {
                tblPlaceholder.Visibility = Visibility.Hidden;
            }
            // The inequality check is what ends the round trip with TextChangedHandler: an
            // external Text change arrives here with the two values already equal.
            if (Text != tbxText.Text)
            {
                Text = tbxText.Text;
                TextChanged?.Invoke(this, e);
                // Keyboard navigation and item clicks set the flag, so TextChanged is still raised
                // but no new search is requested for a value taken from the list.
                if (TextChangingInternally)
                    return;
                SearchItems?.Invoke(this, new EventArgs());
            }
        }
        /// <summary>
        /// Copies the clicked item into the box, using the first column for a row item, under the
        /// internal flag so no new search starts; then closes the list and raises
        /// SearchItemClicked.
        /// </summary>
        private void newItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TextChangingInternally = true;
            if (sender is TextBlock)
                tbxText.Text = (sender as TextBlock).Text;
            if (sender is StackPanel && (sender as StackPanel).Children.Count > 0 && (sender as StackPanel).Children[0] is TextBlock)
                tbxText.Text = ((sender as StackPanel).Children[0] as TextBlock).Text;
            tbxText.CaretIndex = tbxText.Text.Length + 1;
            TextChangingInternally = false;

            CloseDropdown();

            SearchItemClicked?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// A hover never clears or replaces the keyboard highlight, so an item picked with the
        /// arrows keeps its darker background.
        /// </summary>
        private void newItem_MouseLeave(object sender, MouseEventArgs e)
        {
            if (getItemBackground(sender) != KeyboadrHighlightBrush)
                setItemBackground(sender, null);
        }
        private void newItem_MouseEnter(object sender, MouseEventArgs e)
        {
            if (getItemBackground(sender) != KeyboadrHighlightBrush)
                setItemBackground(sender, MouseHighlightBrush);
        }
        /// <summary>
        /// Escape, Tab and Return all close the dropdown. The key is marked handled only if the
        /// list was open and the key is not Tab, so Tab still moves focus. EnterPressed is raised
        /// for Return whether or not a list was open.
        /// </summary>
        private void tbText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape || e.Key == Key.Tab || e.Key == Key.Return)
            {
                if (CloseDropdown() && e.Key != Key.Tab)
                {
                    e.Handled = true;
                }

                if (e.Key == Key.Return && EnterPressed != null)
                {
                    EnterPressed(this, new EventArgs());
                }
            }
        }
        /// <summary>
        /// Handled in the preview phase, before the TextBox acts on the arrow keys. The current
        /// index is the last item carrying the keyboard brush.
        /// </summary>
        private void tbText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //Down
            if (e.Key == Key.Down && pDropdown.IsOpen)
            {
                // -1 means nothing is highlighted, so the first Down selects item 0. With three
                // items and item 2 highlighted, the check below fails and the highlight stays put.
                var currentIndex = -1;
                //Get index
                for (int i = 0; i < spDropdown.Children.Count; i++)
                    if (getItemBackground(spDropdown.Children[i]) == KeyboadrHighlightBrush)
                        currentIndex = i;

                if (currentIndex < spDropdown.Children.Count - 1)
                {
                    //Clear last
                    if (currentIndex >= 0)
                        setItemBackground(spDropdown.Children[currentIndex], null);

                    //Select new
                    currentIndex++;
                    setItemBackground(spDropdown.Children[currentIndex], KeyboadrHighlightBrush);

                    //Set text
                    TextChangingInternally = true;
                    tbxText.Text = getItemText(spDropdown.Children[currentIndex]);
                    tbxText.CaretIndex = tbxText.Text.Length + 1;
                    TextChangingInternally = false;
                }
            }
            //Up
            if (e.Key == Key.Up && pDropdown.IsOpen)
            {
                // Starting at Count means that with nothing highlighted, Up selects the last item.
                // For example, with three items the index goes from 3 to 2; at index 0 nothing
                // moves.
                var currentIndex = spDropdown.Children.Count;
                //Get index
                for (int i = 0; i < spDropdown.Children.Count; i++)
                    if (getItemBackground(spDropdown.Children[i]) == KeyboadrHighlightBrush)
                        currentIndex = i;

                if (currentIndex > 0)
                {
                    //Clear last
                    if (currentIndex < spDropdown.Children.Count)
                        setItemBackground(spDropdown.Children[currentIndex], null);

                    //Select new
                    currentIndex--;
                    setItemBackground(spDropdown.Children[currentIndex], KeyboadrHighlightBrush);

                    //Set text
                    TextChangingInternally = true;
                    tbxText.Text = getItemText(spDropdown.Children[currentIndex]);
                    tbxText.CaretIndex = tbxText.Text.Length + 1;
                    TextChangingInternally = false;
                }
            }
        }

        /// <summary>
        /// Returns the text of a plain item or of the first column of a row item; for any other
        /// element it returns null.
        /// </summary>
        private String getItemText(Object item)
        {
            if (item is TextBlock)
                return (item as TextBlock).Text;
            else if (item is StackPanel && (item as StackPanel).Children.Count > 0 && (item as StackPanel).Children[0] is TextBlock)
                return ((item as StackPanel).Children[0] as TextBlock).Text;
            else
                return null;
        }

        /// <summary>
        /// Works for both item kinds that SetFoundedItems creates; for anything else it returns
        /// null, which never equals the keyboard brush.
        /// </summary>
        private Brush getItemBackground(Object item)
        {
            if (item is TextBlock)
                return (item as TextBlock).Background;
            else if (item is StackPanel)
                return (item as StackPanel).Background;
            else
                return null;
        }

        private void setItemBackground(Object item, Brush brush)
        {
            if (item is TextBlock)
                (item as TextBlock).Background = brush;
            else if (item is StackPanel)
                (item as StackPanel).Background = brush;
        }
        #endregion

        /// <summary>
        /// Keeps the dropdown border at least as wide as the control.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            bDropdown.MinWidth = ActualWidth;
        }

        /// <summary>
        /// Leaving the control stops any pending tooltip and closes both popups.
        /// </summary>
        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            PopupTimer.Stop();
            popToolTip.IsOpen = false;
            CloseDropdown();
        }

        /// <summary>
        /// Moves the caret to the start so the beginning of long text is shown after focus leaves;
        /// any exception from setting it is ignored.
        /// </summary>
        private void tbText_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                tbxText.CaretIndex = 0;
            }
            catch { }
        }


        /// <summary>
        /// Focus is passed to the inner box, and the timer is restarted so the tooltip opens one
        /// second after the most recent focus.
        /// </summary>
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            tbxText.Focus();
            PopupTimer.Stop();
            PopupTimer.Start();
        }

        private readonly System.Windows.Forms.Timer PopupTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Fires once per start because it stops itself, and it opens the tooltip only when there
        /// is text.
        /// </summary>
        private void PopupTimer_Tick(object sender, EventArgs e)
        {
            PopupTimer.Stop();
            if (!String.IsNullOrEmpty(tbxText.Text))
            {
                popToolTip.IsOpen = true;
            }
        }

        /// <summary>
        /// Scales the offsets by the ScaleTransform on the first child of the nearest Viewbox
        /// ancestor. The first placement puts the tooltip's right edge 2 units inside the box's
        /// right edge, and the second puts it 2 units from the left edge; both sit 6 units up. WPF
        /// tries them in order. Any failure, such as having no Viewbox ancestor, returns null.
        /// </summary>
        public CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, System.Windows.Point offset)
        {
            try
            {
                var Viewbox = Toolbox.Util.FindParent<Viewbox>(this);
                var ScaleTransform = (((VisualTreeHelper.GetChild(Viewbox, 0)) as ContainerVisual).Transform as ScaleTransform);

                CustomPopupPlacement place1 = new CustomPopupPlacement(new System.Windows.Point(tbxText.ActualWidth * ScaleTransform.ScaleX - tblToolTip.ActualWidth * ScaleTransform.ScaleX - 2, -6), PopupPrimaryAxis.None);
                CustomPopupPlacement place2 = new CustomPopupPlacement(new System.Windows.Point(2, -6), PopupPrimaryAxis.None);

                return new CustomPopupPlacement[] { place1, place2 };
            }
            catch { return null; }
        }
    }
}
