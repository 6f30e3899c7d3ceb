/*
 * Builds a bordered list of buttons from the worksheet collection, skipping some entries, and
 * reports the clicked entry's ID through OnSelect; IsEmpty lets the caller tell whether any button
 * was made.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VelteRa3.Worksheet;

namespace VelteRa3
{
    /// <summary>
    /// The towing-vehicle choice of a trailer's tile: one button per other worksheet in the tray
    /// whose category is not a trailer (O, R, S). OnSelect passes the chosen worksheet's ID.
    /// </summary>
    public class UIWorksheetPopup : UserControl
    {
        public event StringEventHandler OnSelect;

        public bool IsEmpty { get; private set; }

        public UIWorksheetPopup(WorksheetCollection<Worksheetclass> worksheetCollection, Worksheetclass worksheet)
        {
            StackPanel lista = new StackPanel() { Margin = new Thickness(4) };
            lista.Children.Add(new TextBlock() { Text = "Vontató jármű:", FontWeight = FontWeights.Bold, Margin = new Thickness(2) });
            foreach (Worksheetclass ws in worksheetCollection.ToList())
            {
                string kategoria = ws.Kategoria ?? "";
                // A null category is treated as empty, so it passes the filter; for example "O2"
                // is skipped, while "N1" or "" gets a button.
                if (ws.ID == worksheet.ID || kategoria.StartsWith("O") || kategoria.StartsWith("R") || kategoria.StartsWith("S"))
                    continue;
                // The label is Rendszam, or Alvazszam when Rendszam is null or empty, followed by
                // the category in brackets.
                Button gomb = new Button()
                {
                    Content = (string.IsNullOrEmpty(ws.Rendszam) ? ws.Alvazszam : ws.Rendszam) + " (" + kategoria + ")",
                    Tag = ws.ID,
                    Margin = new Thickness(2),
                    Padding = new Thickness(8, 4, 8, 4)
                };
                // The ID is read back from the clicked button's Tag, so each handler sends its own
                // worksheet's ID.
                gomb.Click += (s, e) => OnSelect?.Invoke(this, new StringEventArgs((string)((Button)s).Tag));
                lista.Children.Add(gomb);
            }
            // The header TextBlock is always the first child, so exactly one child means no
            // worksheet qualified.
            IsEmpty = lista.Children.Count == 1;
            Content = new Border() { Child = lista, Background = Brushes.WhiteSmoke, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1) };
        }
    }
}
