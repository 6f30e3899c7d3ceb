/*
 * TextBox that accepts typed ASCII letters and digits only, up to 17 characters, and consumes
 * Escape.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace EldaTo.OBFCM
{
    public class VinTextBox : TextBox
    {
        private static readonly Regex regex = new Regex("^[0-9a-zA-Z]+$");

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                e.Handled = true;

            base.OnKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Input is refused when it is not alphanumeric, or when 17 characters already exist.
            if (!regex.IsMatch(e.Text))
                e.Handled = true;
            else if (Text.Length >= 17)
                e.Handled = true;

            base.OnPreviewTextInput(e);
        }
    }
}
