using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EldaTo.Visual
{
    /// <summary>
    /// Interaction logic for OmniSelectBox.xaml
    /// </summary>
    public partial class OmniSelectBox : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// True while the control itself writes tbText.Text. The Text callback then skips echoing
        /// the value back, and tbText_TextChanged skips raising SearchItems, so code-driven text
        /// does not start a new search.
        /// </summary>
        protected bool TextChangingInternally = false;


        /// <summary>
        /// Text value. Can be bound.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Text.
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(OmniSelectBox),
                new UIPropertyMetadata(null,
                new PropertyChangedCallback(TextChangedHandler)));

        /// <summary>
        /// Handle the text changed event of the text box.
        /// </summary>
        /// <param name="sender">Control invoking this method.</param>
        /// <param name="e">Arguments associated with the text changed event.</param>
        public static void TextChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            OmniSelectBox omiBox = (OmniSelectBox)sender;
            string val = (string)e.NewValue;

            // This is set while the control writes tbText itself. The write back into Text then
            // does not echo into the TextBox again.
            if (omiBox.TextChangingInternally)
                return;
            omiBox.TextChangingInternally = true;

            // Pushes an external Text value into the TextBox. The flag stops tbText_TextChanged
            // from writing back a value that is already in place.
            omiBox.tbText.Text = val;

            omiBox.TextChangingInternally = false;
        }

        /// <summary>
        /// Warning visibility value. Can be bound.
        /// </summary>
        public bool IsWarningVisible
        {
            get { return (bool)GetValue(IsWarningVisibleProperty); }
            set { SetValue(IsWarningVisibleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsWarningVisible.
        public static readonly DependencyProperty IsWarningVisibleProperty =
            DependencyProperty.Register("IsWarningVisible", typeof(bool), typeof(OmniSelectBox),
                new UIPropertyMetadata(false,
                new PropertyChangedCallback(IsWarningVisibleChangedHandler)));

        /// <summary>
        /// Handle the warning visibility changed event of the text box.
        /// </summary>
        /// <param name="sender">Control invoking this method.</param>
        /// <param name="e">Arguments associated with the warning visibility changed event.</param>
        public static void IsWarningVisibleChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            OmniSelectBox omiBox = (OmniSelectBox)sender;

            if ((bool)e.NewValue)     // Warning will be visible
            {
                omiBox.tbText.BorderBrush = new SolidColorBrush(Colors.Red);
            }
            else
            {
                // This clears the local value set for the warning, so the TextBox returns to its
                // normal border brush.
                omiBox.tbText.ClearValue(BorderBrushProperty);
            }
        }

        /// <summary>
        /// Placeholder value that will be displayed is there's no user input. Can be bound.
        /// </summary>
        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set
            {
                SetValue(PlaceholderProperty, value);
                // PropertyChanged is raised only through this CLR setter. A binding or a direct
                // SetValue on PlaceholderProperty changes the value without raising it.
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Placeholder"));
            }
        }

        // Using a DependencyProperty as the backing store for Placeholder.
        public static readonly DependencyProperty PlaceholderProperty =
            DependencyProperty.Register("Placeholder", typeof(string), typeof(OmniSelectBox), new UIPropertyMetadata(null));

        /// <summary>
        /// Read-only value. Can be bound.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsReadOnly.
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(OmniSelectBox),
                new UIPropertyMetadata(false,
                new PropertyChangedCallback(IsReadOnlyChangedHandler)));

        /// <summary>
        /// Handle the read-only changed event of the text box.
        /// </summary>
        /// <param name="sender">Control invoking this method.</param>
        /// <param name="e">Arguments associated with the read-only changed event.</param>
        public static void IsReadOnlyChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            OmniSelectBox omiBox = (OmniSelectBox)sender;
            bool val = (bool)e.NewValue;

            omiBox.tbText.IsReadOnly = val;
        }

        /// <summary>
        /// Selected items. Can be bound.
        /// </summary>
        public BindingList<string> SelectedItems
        {
            get { return (BindingList<string>)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SelectedItems.
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register("SelectedItems", typeof(BindingList<string>), typeof(OmniSelectBox), new UIPropertyMetadata(null));

        private Brush KeyboadrHighlightBrush = Brushes.DarkGray;
        private Brush MouseHighlightBrush = Brushes.LightGray;
        DataTemplate SelectedItemTemplate;

        /// <summary>
        /// OmniSelectBox constructor. Initializes the base component and events.
        /// </summary>
        public OmniSelectBox()
        {
            // Created per instance before InitializeComponent. The property's default is null, so
            // every control gets its own list rather than a shared one.
            SelectedItems = new BindingList<string>();
            InitializeComponent();
            // The template is looked up once. AddItem calls LoadContent on it for each chip, so
            // every chip is a separate StackPanel.
            SelectedItemTemplate = FindResource("SelectedItemTemplate") as DataTemplate;
        }

        /// <summary>
        /// Shows up the collection of found items.
        /// </summary>
        /// <param name="Items">Items to show up.</param>
        public void SetFoundedItems(string[] Items)
        {
            // A null or empty result closes the dropdown instead of showing an empty popup.
            if (Items == null || Items.Length == 0)
            {
                CloseDropdown();
                return;
            }

            // Rebuilding the items also drops any keyboard or mouse highlight.
            spDropdown.Children.Clear();

            foreach (string item in Items)
            {
                TextBlock newItem = new TextBlock();

                newItem.MouseEnter += newItem_MouseEnter;
                newItem.MouseLeave += newItem_MouseLeave;
                newItem.MouseDown += newItem_MouseDown;



                newItem.Text = item;
                newItem.Padding = new Thickness(4, 2, 4, 2);

                spDropdown.Children.Add(newItem);
            }
            pDropdown.IsOpen = true;
        }

        /// <summary>
        /// Close the dropdown with founded items.
        /// </summary>
        /// <returns>True if the dropdown was open and has been closed.</returns>
        protected bool CloseDropdown()
        {
            // Returns true only when this call closed the popup. Key handling uses that result to
            // decide whether to swallow the key. DropdownClosed is raised only in that case.
            if (pDropdown.IsOpen)
            {
                pDropdown.IsOpen = false;
                if (DropdownClosed != null)
                    DropdownClosed(this, new EventArgs());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Event raised when text has been changed.
        /// </summary>
        public event TextChangedEventHandler TextChanged;
        /// <summary>
        /// Event raised when items selection changed.
        /// </summary>
        public event EventHandler SelectionChanged;
        /// <summary>
        /// Event raised when enter been pressed.
        /// </summary>
        public event EventHandler EnterPressed;
        /// <summary>
        /// Event raised when a search action is required.
        /// </summary>
        public event EventHandler SearchItems;
        /// <summary>
        /// Event raised when dropdown with details closed.
        /// </summary>
        public event EventHandler DropdownClosed;
        /// <summary>
        /// Event raised when a property value changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Check if TextChanged needs to get raised and pass the floar up the line.
        /// </summary>
        private void tbText_TextChanged(object sender, TextChangedEventArgs e)
        {

            if (Text != tbText.Text)
            {
                // Text is assigned before TextChanged is raised, so handlers already read the new
                // value.
                Text = tbText.Text;
                if (TextChanged != null)
                    TextChanged(this, e);


                // Keyboard navigation and item selection set the flag, so they still raise
                // TextChanged but never SearchItems. A search here would replace the dropdown list
                // being navigated.
                if (TextChangingInternally)
                    return;

                if (SearchItems != null)
                    SearchItems(this, new EventArgs());
            }
        }

        /// <summary>
        /// Chose a text from the founded items dropdown.
        /// </summary>
        /// <param name="sender">Control invoking the event.</param>
        /// <param name="e">Argument with details of the mouse state.</param>
        void newItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TextChangingInternally = true;

            // A dropdown item may be a TextBlock or a StackPanel whose first child is a TextBlock.
            // Both give the item's text.
            if (sender is TextBlock)
                tbText.Text = (sender as TextBlock).Text;
            if (sender is StackPanel && (sender as StackPanel).Children.Count > 0 && (sender as StackPanel).Children[0] is TextBlock)
                tbText.Text = ((sender as StackPanel).Children[0] as TextBlock).Text;

            // Puts the caret after the chosen text so further typing appends to it.
            tbText.CaretIndex = tbText.Text.Length + 1;       // move text cursor to end of text
            this.CloseDropdown();

            // When AddItem accepts the text it clears tbText. That runs while the flag is still
            // set, so clearing the box does not trigger a search.
            AddItem(tbText.Text);

            if (EnterPressed != null)
                EnterPressed(this, new EventArgs());

            TextChangingInternally = false;
        }

        /// <summary>
        /// Item in dropdown'd stopped to have mouse nearby it,
        /// so we can clear the highlight.
        /// </summary>
        /// <param name="sender">Control invoking the event.</param>
        /// <param name="e">Argument with details of the mouse state.</param>
        void newItem_MouseLeave(object sender, MouseEventArgs e)
        {
            // An item highlighted by the keyboard keeps its darker brush when the mouse leaves it.
            if (getItemBackground(sender) != KeyboadrHighlightBrush)         // clear highlight only if it's not keyboard
                setItemBackground(sender, null);
        }

        /// <summary>
        /// Mouse hovered an item in founded items dropdown,
        /// we use this event to highlight item.
        /// </summary>
        /// <param name="sender">Control invoking the event.</param>
        /// <param name="e">Argument with details of the mouse state.</param>
        void newItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // The mouse brush never overwrites the keyboard highlight. Otherwise Up/Down would
            // lose track of the current item.
            if (getItemBackground(sender) != KeyboadrHighlightBrush)         // set highlight only if it's not keyboard
                setItemBackground(sender, MouseHighlightBrush);
        }

        /// <summary>
        /// Called when a key has been pressed inside omnibox.
        /// </summary>
        private void tbText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape || e.Key == Key.Tab || e.Key == Key.Return)     // handle keys
            {
                TextChangingInternally = true;

                // Escape and Return are marked handled only if a dropdown was actually open. Tab
                // is never handled, so focus still moves.
                if (CloseDropdown() && e.Key != Key.Tab)      // if dropdown was closed, interupt the event
                    e.Handled = true;

                if (e.Key == Key.Return)        // enter key requires additional event
                {
                    // Return adds the typed text even when no dropdown was open.
                    AddItem(tbText.Text);
                    if (EnterPressed != null)
                        EnterPressed(this, new EventArgs());
                }

                TextChangingInternally = false;
            }
        }

        /// <summary>
        /// Event for registering up/down keys.
        /// </summary>
        private void tbText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // move down
            if (e.Key == Key.Down && bDropdown.Visibility == Visibility.Visible && pDropdown.IsOpen)
            {
                // -1 means nothing is highlighted, so the first Down highlights item 0. With 3
                // items and item 2 highlighted, 2 < 2 fails and the highlight stays on the last
                // item.
                int ind = -1;
                for (int i = 0; i < spDropdown.Children.Count; i++)
                {
                    // The highlight exists only as a background brush, compared by reference to
                    // KeyboadrHighlightBrush. The loop does not break, so if several items match,
                    // the last one wins.
                    if (getItemBackground(spDropdown.Children[i]) == KeyboadrHighlightBrush)     // find current highlighted item
                    {
                        ind = i;
                    }
                }

                if (ind < spDropdown.Children.Count - 1)        // chose item object
                {
                    if (ind >= 0)           // clear previous highlight
                        setItemBackground(spDropdown.Children[ind], null);
                    ind++;
                    setItemBackground(spDropdown.Children[ind], KeyboadrHighlightBrush);   // set new highlight

                    TextChangingInternally = true;

                    // Previewing the highlighted item replaces the typed text without starting a
                    // search.
                    tbText.Text = getItemText(spDropdown.Children[ind]);       // set new text
                    tbText.CaretIndex = tbText.Text.Length + 1;       // move text cursor to end of text

                    TextChangingInternally = false;
                }
            }

            // move up
            if (e.Key == Key.Up && bDropdown.Visibility == Visibility.Visible && pDropdown.IsOpen)
            {
                // Count serves as the "no highlight" value, so the first Up lands on the last
                // item. With 3 items, ind goes from 3 to 2.
                int ind = spDropdown.Children.Count;
                for (int i = 0; i < spDropdown.Children.Count; i++)
                {
                    if (getItemBackground(spDropdown.Children[i]) == KeyboadrHighlightBrush)     // find current highlighted item
                    {
                        ind = i;
                    }
                }

                // At item 0, Up does nothing, so the highlight never wraps around.
                if (ind > 0)        // index equals the item count if there's no highlight, update backward
                {
                    // This is false only in the no-highlight case, where ind equals Count and is
                    // not a valid child index.
                    if (ind < spDropdown.Children.Count)    // clear previous highlight
                        setItemBackground(spDropdown.Children[ind], null);
                    ind--;
                    setItemBackground(spDropdown.Children[ind], KeyboadrHighlightBrush);   // set new highlight

                    TextChangingInternally = true;

                    tbText.Text = getItemText(spDropdown.Children[ind]);       // set new text
                    tbText.CaretIndex = tbText.Text.Length + 1;       // move text cursor to end of text

                    TextChangingInternally = false;
                }
            }
        }

        /// <summary>
        /// Get the text out of item object (base on object type).
        /// </summary>
        private string getItemText(object item)
        {
            if (item is TextBlock)
                return (item as TextBlock).Text;
            if (item is StackPanel && (item as StackPanel).Children.Count > 0 && (item as StackPanel).Children[0] is TextBlock)
                return ((item as StackPanel).Children[0] as TextBlock).Text;
            return null;
        }

        /// <summary>
        /// Get background brush out of item object (base on object type).
        /// </summary>
        private Brush getItemBackground(object item)
        {
            if (item is TextBlock)
                return (item as TextBlock).Background;
            if (item is StackPanel)
                return (item as StackPanel).Background;
            return null;
        }

        /// <summary>
        /// Set background brush out of item object (base on object type).
        /// </summary>
        private void setItemBackground(object item, Brush brush)
        {
            if (item is TextBlock)
                (item as TextBlock).Background = brush;
            if (item is StackPanel)
                (item as StackPanel).Background = brush;
        }

        /// <summary>
        /// Define dropdown box width based on control size.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The dropdown is at least as wide as the control.
            bDropdown.MinWidth = this.ActualWidth;
        }

        /// <summary>
        /// Close founded-items diropdown when user lost control.
        /// </summary>
        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            CloseDropdown();
        }

       

        private void tbText_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the box loses focus, the caret moves to the start so long text is shown
                // from its beginning.
                tbText.CaretIndex = 0;
            }
            catch (Exception)
            {
            }
        }

        private void btnLabelRelation_Click(object sender, RoutedEventArgs e)
        {
            // Raises SelectionChanged without changing SelectedItems.
            if (SelectionChanged != null)
                SelectionChanged(this, new EventArgs());
        }

        private void RemoveItem_Click(object sender, RoutedEventArgs e)
        {
            // The remove button's Tag is bound to its chip's Tag, which holds the item text.
            if (sender is Button && (sender as Button).Tag is string)
            {
                RemoveItem((sender as Button).Tag as string);
            }
        }

        private void AddItem(string text)
        {
            // Blank, whitespace-only and already-selected texts are ignored, and SelectionChanged
            // is not raised for them. The duplicate check uses ordinary, case-sensitive string
            // equality.
            if (!string.IsNullOrWhiteSpace(text) && !SelectedItems.Contains(text))
            {
                tbText.Text = "";
                // The chip's Tag holds the item text. Its label and its remove button both bind to
                // that Tag.
                StackPanel newItem = SelectedItemTemplate.LoadContent() as StackPanel;
                newItem.Tag = text;

                // The last two children are the "..." button and the text Grid, so chips go just
                // before them and after earlier chips. With 2 children the first chip goes in at
                // 0; with 3 chips (5 children) the next goes in at 3.
                wrpSelectedItems.Children.Insert(wrpSelectedItems.Children.Count - 2, newItem);
                SelectedItems.Add(text);

                if (SelectionChanged != null)
                    SelectionChanged(this, new EventArgs());
            }
        }

        private void RemoveItem(string text)
        {
            if (!string.IsNullOrWhiteSpace(text) && SelectedItems.Contains(text))
            {
                // Matching chips are gathered first because removing children while enumerating
                // the collection would break the enumeration.
                List<StackPanel> buttonList = new List<StackPanel>();
                foreach (object child in wrpSelectedItems.Children)
                {
                    if (child is StackPanel && (child as StackPanel).Tag is string && (child as StackPanel).Tag as string == text)
                    {
                        buttonList.Add(child as StackPanel);
                    }
                }

                foreach (StackPanel button in buttonList)
                {
                    wrpSelectedItems.Children.Remove(button);
                }

                // Removes the first equal entry. AddItem keeps entries unique, so this removes
                // that entry.
                SelectedItems.Remove(text);

                if (SelectionChanged != null)
                    SelectionChanged(this, new EventArgs());
            }
        }
    }
}
