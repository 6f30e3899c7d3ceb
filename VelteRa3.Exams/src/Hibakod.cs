/*
 * Holds one verdict together with a code string and a text, both starting empty.
 */
using System.Windows;
using EldaTo.Xml;
using VelteRa3.Exams;

namespace VelteRa3.Exams
{
    public class Hibakod
    {
        public Minosites minosites;
        public string hibakod = "";
        public string szoveg = "";

        public Hibakod()
        {
        }
    }


}
