/*
 * Connects to the AT3DB database and keeps one schema document per table there. Each schema is
 * stored as HTML-encoded XML in the SCHEMA attribute of a ROOT/SCHEMAS/<name> node. OpenAT3DB
 * returns the IBaseX handle that the other methods take. GetAT3Schema and SetAT3Schema use the
 * same enum-to-element mapping, so a schema written for a table is read back from the same node.
 * GenerateNewWorksheetID proposes the next worksheet number from the largest AZONOSITO attribute
 * under ROOT/MUNKALAP.
 */
using EldaTo.DataBase;
using EldaTo.Log;
using EldaTo.Toolbox;
using System;
using System.Text;
using System.Web;
using System.Xml;

namespace VelteRa3.Utility
{
    public class AT3DB_Access
    {
        public static IBaseX OpenAT3DB(string HostName)
        {
            Log.Add("Connecting database on {0}.", HostName, LogLabel.Information);
            var pwb1 = Encoding.ASCII.GetString(new byte[] { 115, 121, 115, 100, 98, 97 });
            string pwb2 = "<DB_PASSWORD>";
            // Port 1984 and the database name AT3DB are fixed, so only the host differs between
            // calls.
            IBaseX bdb = new EldaTo.DataBase.OldBaseX(HostName, 1984, "AT3DB", pwb1, pwb2);
            return bdb;
        }

        public static XmlDocument GetAT3Schema(IBaseX bdb, AT3DB_Table table)
        {
            // Every failure gives null rather than an exception: a null handle, an unmapped table,
            // a null query result, an empty result or text that fails to parse.
            if (bdb == null)
            {
                return null;
            }

            XmlDocument result = new XmlDocument();
            string at = "";
            // Any enum value not listed leaves at empty, and the check below then returns null.
            switch (table)
            {
                case AT3DB_Table.Konfig:
                    at = "KONFIG";
                    break;
                case AT3DB_Table.Munkalap:
                    at = "MUNKALAP";
                    break;
                case AT3DB_Table.Szotar:
                    at = "SZOTAR";
                    break;
                case AT3DB_Table.Kat:
                    at = "KAT";
                    break;
                case AT3DB_Table.Symbol:
                    at = "SYMBOL";
                    break;
                case AT3DB_Table.VelteRa3:
                    at = "VELTERA3";
                    break;
                case AT3DB_Table.KokirConv:
                    at = "KOKIRCONV";
                    break;
                default:
                    at = "";
                    break;
            }
            if (at == "")
            {
                return null;
            }
            // The query returns the SCHEMA text of every matching node, and only the first one is
            // used.
            var schema = bdb.QueryToStr("data(ROOT/SCHEMAS/" + at + "/@SCHEMA)");
            if (schema == null)
            {
                return null;
            }
            try
            {
                // SetAT3Schema stores the text HTML-encoded, so it is decoded before parsing. An
                // empty result makes schema[0] throw inside the try, which also gives null.
                result.LoadXml(HttpUtility.HtmlDecode(schema[0]));
            }
            catch
            {
                return null;
            }

            return result;
        }

        public static bool SetAT3Schema(IBaseX bdb, AT3DB_Table table, XmlDocument schema)
        {
            bool result = false;
            try
            {
                string at = "";
                switch (table)
                {
                    case AT3DB_Table.Konfig:
                        at = "KONFIG";
                        break;
                    case AT3DB_Table.Munkalap:
                        at = "MUNKALAP";
                        break;
                    case AT3DB_Table.Szotar:
                        at = "SZOTAR";
                        break;
                    case AT3DB_Table.Kat:
                        at = "KAT";
                        break;
                    case AT3DB_Table.Symbol:
                        at = "SYMBOL";
                        break;
                    case AT3DB_Table.VelteRa3:
                        at = "VELTERA3";
                        break;
                    case AT3DB_Table.KokirConv:
                        at = "KOKIRCONV";
                        break;
                    default:
                        at = "";
                        break;
                }
                if (at == "")
                {
                    return false;
                }
                // Deleting before inserting keeps at most one node per table, so GetAT3Schema's
                // schema[0] reads the new schema. If the insert then throws, the old node is
                // already gone and false is returned.
                bdb.Query("delete node ROOT/SCHEMAS/" + at);
                // HTML-encoding lets quotes and angle brackets sit inside the SCHEMA attribute
                // value.
                bdb.Query("insert node <{0} SCHEMA=\"{1}\" /> into ROOT/SCHEMAS", at, HttpUtility.HtmlEncode(schema.DocumentElement.OuterXml));
                result = true;
            }
            catch
            {
                return false;
            }
            return result;
        }

        public static int GenerateNewWorksheetID(IBaseX bdb)
        {
            int result = 0;
            try
            {
                // max() gives a numeric string, hence Double.Parse and then Convert.ToInt32. With
                // no worksheets the result is empty and indexing it throws.
                result = Convert.ToInt32(Double.Parse(bdb.QueryToStr("max(ROOT/MUNKALAP/@AZONOSITO)")[0]));
            }
            catch
            {
                result = 0;
            }
            // A failure leaves 0, so the first ID is 1. If the highest stored ID is 41, the method
            // returns 42. Nothing is written, so the number stays unreserved until a worksheet
            // with it is stored.
            return ++result;
        }
    }
}
