/*
 * Holds a settable code and name pair; the parameterless constructor leaves both null.
 */
namespace VelteRa3
{
    public class GyartmanyItem
    {
        public GyartmanyItem() { }
        public GyartmanyItem(string kod, string nev)
        {
            Kod = kod;
            Nev = nev;
        }
        public string Kod { get; set; }
        public string Nev { get; set; }
    }
}
