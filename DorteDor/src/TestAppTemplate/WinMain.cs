/*
 * Test window: each button's click handler calls one static method of WinLeakTest, so each pop-up
 * or close behaviour can be set off by hand.
 */
using System.Windows;
using DorteDor;

namespace TestAppTemplate
{
    /// <summary>
    /// Sets the leak-test pop-ups of DorteDor going: one button per public call of WinLeakTest.
    /// </summary>
    public partial class WinMain : Window
    {
        public WinMain()
        {
            InitializeComponent();
        }

        private void btnSealProbe_Click(object sender, RoutedEventArgs e) => WinLeakTest.LeakTestSealProbe();

        private void btnSuccessful_Click(object sender, RoutedEventArgs e) => WinLeakTest.LeakTestSuccessful();

        /// <summary>
        /// The text is read at the moment of the click, so the message shows whatever tbMessage
        /// holds then.
        /// </summary>
        private void btnShowMessage_Click(object sender, RoutedEventArgs e) => WinLeakTest.ShowMessage(tbMessage.Text);

        private void btnCloseImmediately_Click(object sender, RoutedEventArgs e) => WinLeakTest.CloseImmediately();

        private void btnCloseWhenPossible_Click(object sender, RoutedEventArgs e) => WinLeakTest.CloseWhenPossible();
    }
}
