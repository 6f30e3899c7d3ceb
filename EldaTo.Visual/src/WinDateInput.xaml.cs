/*
 * Lets the user pick a calendar date in a small popup placed near the mouse pointer. The caller
 * sets the public Date, and on first activation the window saves it, clamps it to 1900–2100 and
 * draws a month grid. Each click changes the year, month or day fields and then calls reDrawAll,
 * which rebuilds Date from them and relabels the day buttons. On closing, the picked Date is kept
 * only if OK was clicked; otherwise the saved one comes back, and the outcome is reported through
 * DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cursor = System.Windows.Forms.Cursor;
using Screen = System.Windows.Forms.Screen;

namespace EldaTo.Visual
{
    public partial class WinDateInput : Window
    {
        public WinDateInput()
        {
            InitializeComponent();

            this.Width -= 16;

            // Puts the window 94 pixels left of the pointer, then keeps its left edge between 0
            // and 210 pixels short of the primary screen's right edge; for example, a pointer X of
            // 50 gives -44, which is clamped to 0.
            Left = System.Windows.Forms.Cursor.Position.X - 94;
            if (Left < 0)
                Left = 0;
            if (Left > Screen.PrimaryScreen.Bounds.Right - 210)
                Left = Screen.PrimaryScreen.Bounds.Right - 210;

            this.Height -= 5;

            // Same placement vertically: 137 pixels above the pointer, kept between 0 and 300
            // pixels short of the primary screen's bottom edge.
            Top = System.Windows.Forms.Cursor.Position.Y - 137;
            if (Top < 0)
                Top = 0;
            if (Top > Screen.PrimaryScreen.Bounds.Bottom - 300)
                Top = Screen.PrimaryScreen.Bounds.Bottom - 300;


        }

        /// <summary>
        /// These hold the working selection, which reDrawAll turns into Date, so year must stay
        /// within 1900–2100 and month within 1–12 before it runs.
        /// </summary>
        private int year, month, day;
        public DateTime Date;
        private DateTime OriginalDate;
        private bool OK;
        /// <summary>
        /// Makes the setup in winDateInput_Activated run only once, not each time the window
        /// regains focus.
        /// </summary>
        private bool activated;

        /// <summary>
        /// Setup happens here rather than in the constructor because the caller can only assign
        /// Date after construction.
        /// </summary>
        private void winDateInput_Activated(object sender, EventArgs e)
        {
            if (this.activated)
                return;
            this.activated = true;

            this.OriginalDate = this.Date;

            // An unset Date (DateTime.MinValue) starts the picker at 1 January 2010.
            if (this.Date == DateTime.MinValue)
                this.Date = DateTime.Parse("2010-01-01");

            this.year = this.Date.Year;
            if (this.year < 1900) 
                this.year = 1900;
            if (this.year > 2100) 
                this.year = 2100;

            this.month = this.Date.Month;
            if (this.month < 1) 
                this.month = 1;
            if (this.month > 12) 
                this.month = 12;

            this.day = this.Date.Day;
            if (this.day < 1) 
                this.day = 1;
            if (this.day > DateTime.DaysInMonth(this.year, this.month)) 
                this.day = DateTime.DaysInMonth(this.year, this.month);

            this.reDrawAll();
        }

        private void reDrawAll()
        {
            // Shortens day after a month or year change; for example, 31 January moved to February
            // becomes 28 or 29.
            int daysInCurrentMonth = DateTime.DaysInMonth(this.year, this.month);
            if (daysInCurrentMonth < this.day) 
                this.day = daysInCurrentMonth;

            this.Date = DateTime.Parse(this.year.ToString() + "." + this.month.ToString() + "." + this.day.ToString() + ".");

            // Monday counts as 1 and Sunday as 7, so each grid row starts on Monday.
            int firstDayOfWeek = 0;
            switch (DateTime.Parse(this.year.ToString() + "." + this.month.ToString() + ".1.").DayOfWeek)
            {
                case DayOfWeek.Monday: firstDayOfWeek = 1; break;
                case DayOfWeek.Tuesday: firstDayOfWeek = 2; break;
                case DayOfWeek.Wednesday: firstDayOfWeek = 3; break;
                case DayOfWeek.Thursday: firstDayOfWeek = 4; break;
                case DayOfWeek.Friday: firstDayOfWeek = 5; break;
                case DayOfWeek.Saturday: firstDayOfWeek = 6; break;
                case DayOfWeek.Sunday: firstDayOfWeek = 7; break;
                default: firstDayOfWeek = 1; break;
            }

            foreach (UIElement wpChild in wpDays.Children)
            {
                if (wpChild is Button && (wpChild as Button).Name.StartsWith("btnDay"))
                {
                    Button b = wpChild as Button;

                    // Day buttons are named btnDay followed by a row digit and a column digit,
                    // both counted from 0.
                    int row = Convert.ToInt32((wpChild as Button).Name.Substring(6, 1));
                    int column = Convert.ToInt32((wpChild as Button).Name.Substring(7, 1));

                    // Maps a grid cell to a day of the month. For a month starting on Wednesday
                    // (3), row 0 column 2 gives 0+2-3+2 = 1, while earlier cells give 0 or less
                    // and are hidden.
                    int thisDay = row * 7 + column - firstDayOfWeek + 2;

                    if (thisDay < 1 || thisDay > daysInCurrentMonth)
                        b.Visibility = Visibility.Hidden;
                    else
                    {
                        b.Visibility = Visibility.Visible;
                        b.Content = thisDay;
                        // Tag holds the day as an int, which btnDay_Click reads back.
                        b.Tag = thisDay;
                    }

                    if (thisDay == this.day)
                        b.FontWeight = FontWeights.Bold;
                    else
                        b.FontWeight = FontWeights.Normal;
                }
            }
            this.lYear.Content = this.year.ToString() + ".";
            // The year 2000 is a fixed placeholder here, since only the month name is formatted.
            this.lMonth.Content = DateTime.Parse("2000." + this.month.ToString() + ".1.").ToString("MMMM");
            this.lDay.Content = this.day.ToString() + ".";

        }

        private void btnDay_Click(object sender, RoutedEventArgs e)
        {
            this.day = (int)(sender as Button).Tag;
            this.reDrawAll();
        }

        /// <summary>
        /// Hovering over the year area brightens its arrow buttons, and leaving dims them back to
        /// 0.4.
        /// </summary>
        private void Year_MouseEnter(object sender, MouseEventArgs e)
        {
            this.btnDecrementYear.Opacity = 1.0;
            this.btnIncrementYear.Opacity = 1.0;
        }

        private void Year_MouseLeave(object sender, MouseEventArgs e)
        {
            this.btnDecrementYear.Opacity = 0.4;
            this.btnIncrementYear.Opacity = 0.4;
        }

        private void Month_MouseEnter(object sender, MouseEventArgs e)
        {
            this.btnDecrementMonth.Opacity = 1.0;
            this.btnIncrementMonth.Opacity = 1.0;
        }

        private void Month_MouseLeave(object sender, MouseEventArgs e)
        {
            this.btnDecrementMonth.Opacity = 0.4;
            this.btnIncrementMonth.Opacity = 0.4;
        }

        private void btnDecrementYear_Click(object sender, RoutedEventArgs e)
        {
            this.year--;
            if (this.year < 1900) 
                this.year = 1900;
            this.reDrawAll();
        }

        private void btnIncrementYear_Click(object sender, RoutedEventArgs e)
        {
            this.year++;
            if (this.year > 2100) 
                this.year = 2100;
            this.reDrawAll();
        }

        private void btnDecrementMonth_Click(object sender, RoutedEventArgs e)
        {
            // Going below January wraps to December of the previous year, except at 1900, where
            // the month stays at January.
            this.month--;
            if (this.month < 1)
            {
                if (this.year > 1900)
                {
                    this.year--;
                    month = 12;
                }
                else
                    this.month = 1;
            }
            this.reDrawAll();
        }

        private void btnIncrementMonth_Click(object sender, RoutedEventArgs e)
        {
            // Going past December wraps to January of the next year, except at 2100, where the
            // month stays at December.
            this.month++;
            if (this.month > 12)
            {
                if (this.year < 2100)
                {
                    this.year++;
                    this.month = 1;
                }
                else
                    this.month = 12;
            }
            this.reDrawAll();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // winDateInput_Closing checks this flag to decide whether the picked Date is kept.
            this.OK = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void winDateInput_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancel, Esc and the close box all end here without OK, so Date goes back to its
            // value at first activation.
            if (!this.OK)
                this.Date = this.OriginalDate;
            // A caller using ShowDialog gets true only when OK was clicked.
            DialogResult = OK;
        }



    }
}
