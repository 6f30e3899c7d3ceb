/*
 * Shows a modal dialog that turns a four-digit code, typed against a random 5 by 5 digit grid,
 * into a user level. Each reset fills the grid with new digits and derives the admin and
 * distributor codes from fixed cells, so the codes change with every attempt. Key presses build
 * the code. At four digits, a 50 ms timer flashes the box and then either closes the window or
 * starts a new attempt. GetUserLevel maps the outcome to a UserLevel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace VelteRa3.Utility
{
    /// <summary>
    /// Interaction logic for WinPassword.xaml
    /// </summary>
    public partial class WinPassword : Window
    {
        /// <summary>
        /// These values are only initial: reset, called from the constructor, replaces both before
        /// any key is handled.
        /// </summary>
        private string adminPassword = "1234";
        private string distribPassword = "1234";

        /// <summary>
        /// null means no code matched, true means admin and false means distributor. GetUserLevel
        /// reads it after the dialog closes.
        /// </summary>
        private bool? admin = null;

        /// <summary>
        /// A Windows Forms timer that ticks every 50 ms while the result flashes. While it is
        /// running, key presses are ignored.
        /// </summary>
        private System.Windows.Forms.Timer flashTimer = new System.Windows.Forms.Timer();
        private int flashCount;

        private string word = "";
        private Random rnd = new Random();
        /// <summary>
        /// Indexed as [column, row]: in the constructor loop, j sets the left margin and i sets the
        /// top margin.
        /// </summary>
        private Label[,] grid = new Label[5, 5];
        public WinPassword()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;

            flashTimer.Interval = 50;
            flashTimer.Tick += new EventHandler(flashTimer_Tick);

            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    Label label = new Label { Content = "", FontSize = 14, Margin = new Thickness(22 + j * 25, 15 + i * 25, 0, 0) };
                    gMain.Children.Add(label);
                    grid[j, i] = label;
                }
            }

            reset();
        }

        public static UserLevel GetUserLevel()
        {
            WinPassword win = new WinPassword();
            win.ShowDialog();

            // Closing with Escape, or closing before any match, leaves admin null, so the caller
            // gets Guest.
            if (win.admin == null) return UserLevel.Guest;
            return win.admin.Value ? UserLevel.Admin : UserLevel.Distrib;           
        }
        
        private void reset()
        {
            flashTimer.Stop();
            flashCount = 0;

            admin = null;

            word = "";
            tbPass.Text = "";

            char[] adminArr = new char[4];
            char[] distribArr = new char[4];

            for (int i = 0; i < 5; i++)
                for (int j = 0; j < 5; j++)
                {
                    int number = rnd.Next(10);
                    grid[j, i].Content = number.ToString();

                    // Adding 48 turns a digit from 0 to 9 into its character; for example, 7
                    // becomes '7'. Column 0, row 2 feeds both codes, so the two codes can
                    // coincide.
                    if (j == 1 && i == 1) adminArr[0] = Convert.ToChar(number + 48);
                    if (j == 0 && i == 2) adminArr[1] = Convert.ToChar(number + 48);
                    if (j == 2 && i == 1) adminArr[2] = Convert.ToChar(number + 48);
                    if (j == 1 && i == 0) adminArr[3] = Convert.ToChar(number + 48);

                    if (j == 0 && i == 4) distribArr[0] = Convert.ToChar(number + 48);
                    if (j == 0 && i == 0) distribArr[1] = Convert.ToChar(number + 48);
                    if (j == 4 && i == 1) distribArr[2] = Convert.ToChar(number + 48);
                    if (j == 0 && i == 2) distribArr[3] = Convert.ToChar(number + 48);
                }

            adminPassword = new string(adminArr);
            distribPassword = new string(distribArr);
        }

        private void winPasswordMatrix_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (flashTimer.Enabled) return;

            if (e.Key == System.Windows.Input.Key.Escape)
            {
                e.Handled = true;
                this.Close();
                return;
            }

            string key = e.Key.ToString();
            // Key names such as NumPad7 and D7 both reduce to "7". Other keys fail the digit test,
            // including names that start with D, such as Down, which becomes "own".
            if (key.StartsWith("NumPad")) key = key.Remove(0, 6);
            if (key.StartsWith("D")) key = key.Remove(0, 1);
            if (key != "0" && key!="1" && key != "2" && key!="3" && key!="4" && key!="5" && key!="6" && key!="7" && key!="8" && key!="9") return;

            // Once the fourth digit arrives, the timer starts and blocks further keys until reset
            // clears the word.
            word += key;
            while (word.Length > 4) word = word.Remove(word.Length - 1);

            // The box shows one asterisk per typed digit, padded with spaces to four characters.
            string hiddenPass = "";
            
            for (int i = 0; i < 4; i++)
            {
                if (i < word.Length) hiddenPass += "*";
                else hiddenPass += " ";
            }
            
            tbPass.Text = hiddenPass;
            
            if (word.Length == 4)
            {
                // Because of this order, a code equal to both passwords ends as distributor. A
                // code matching neither leaves admin null.
                if (word == adminPassword) admin = true;
                if (word == distribPassword) admin = false;

                flashTimer.Start();
            }            
        }

        /// <summary>
        /// Each tick toggles the background between no brush and the result colour: red for no
        /// match, lime green for admin, sky blue for distributor. A count is taken each time the
        /// colour is cleared. At five counts, a failed code gets a fresh grid and a matched code
        /// closes the dialog.
        /// </summary>
        private void flashTimer_Tick(object sender, EventArgs e)
        {
            if (tbPass.Background != null)
            {
                tbPass.Background = null;

                flashCount++;
                
                if (flashCount == 5)
                {
                    if (admin == null) reset();
                    else this.Close();
                }
            }
            else
            {
                if (admin == null) tbPass.Background = new SolidColorBrush(Colors.Red);
                else if (admin.Value) tbPass.Background = new SolidColorBrush(Colors.LimeGreen);
                else tbPass.Background = new SolidColorBrush(Colors.SkyBlue);               
            }
        }

    }
}
