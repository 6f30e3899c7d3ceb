/*
 * Connects the host database to the remote measurement web service. The constructor reads the
 * first non-default KONFIG record, starts a background polling thread, builds a KokirToWorksheet
 * converter from the KOKIRCONV and SZOTAR documents, and subscribes to DatabaseHost events. A
 * WorksheetToKOKIREvent posts the worksheet ID to the captured SynchronizationContext, where
 * SendKOKIRMeasure converts the stored MUNKALAP record, SendMeasure posts it through
 * MIFSendClient, and the record is written back with KOKIR_HIBA removed on success or set to the
 * error text on failure. The converter is rebuilt on each dictionary-changed event, and is retried
 * at send time if it is null.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Xml;

using EldaTo.DataBase;
using EldaTo.Log;
using EldaTo.Xml;
using EldaTo.Toolbox;

using VelteRa3Host.KokirSendServiceGateway;
using System.Windows.Forms;
using System.IO;

namespace VelteRa3Host
{
    public class KokirModul : IDisposable
    {
        #region Statikus, csak olvasható megoldások

        public static string ELDATO_ID
        {
            get
            {
                return "XXXX-XXXX-XXXX-XXXX";
            }
        }

        #endregion

        #region Adattagok

        private int _ListPollingCounter;
        /// <summary>
        /// Runs KokirPollingThread.Execute; Dispose aborts it.
        /// </summary>
        Thread KokirPollinger;
        /// <summary>
        /// Captured once in the constructor; every send is posted to it, so a null context makes
        /// the send-event handler throw.
        /// </summary>
        SynchronizationContext Context;
        /// <summary>
        /// Null whenever CreateKokirToWorksheetClass failed; replaced on dictionary changes and
        /// retried in SendKOKIRMeasure.
        /// </summary>
        KokirToWorksheet kokirToWorksheet;

        #endregion

        #region Konstruktor

        public KokirModul(SynchronizationContext Context)
        {
            Log.Add("[KÖKIR kommunikációs modul indítása...]");

            this.Context = Context;

            IBaseX bx = DatabaseHost.CreateBaseX();
            try
            {
                XmlExtendedDocument xdocKonfig = new XmlExtendedDocument();
                // Only the first query result is used; its root is reloaded into an
                // XmlExtendedDocument so the KOKIR element can be read with GetAttributeValue.
                xdocKonfig.LoadXml(bx.QueryToXml("ROOT/KONFIG[@AZONOSITO != 'default']")[0].DocumentElement.OuterXml);
                XmlExtendedElement xeKokir = xdocKonfig.SelectSingleNode("KONFIG/GLOBALIS/KOKIR") as XmlExtendedElement;

                bool autopolling = false;

                // ToLower makes the check case-insensitive; a missing KOKIR element or any value
                // other than true leaves polling off.
                if (xeKokir != null && xeKokir.GetAttributeValue("AUTO_POLLING/@ERTEK").ToLower() == "true")
                    autopolling = true;

                // The static flag is only ever set to true here, never cleared.
                if (xeKokir != null && xeKokir.GetAttributeValue("SZELEKTIV_KEPKULDES/@ERTEK").ToLower() == "true")
                    frmMain.SkipEmiPhoto = true;

                KokirPollingThread mykpt = new KokirPollingThread(this, autopolling);
                // Runs one dictionary check synchronously on the calling thread before the polling
                // thread exists.
                mykpt.CheckKokirDictionary(null);

                DatabaseHost.KOKIRListPollingEvent += new DatabaseHost.dbhEventHandler(DatabaseHost_KOKIRListPollingEvent);

                KokirPollinger = new Thread(mykpt.Execute);
                // As a background thread, it does not keep the process alive after the foreground
                // threads end.
                KokirPollinger.IsBackground = true;
                KokirPollinger.Start();

                // The converter is built before the send and dictionary events are subscribed, so
                // the first handled send can already use it.
                kokirToWorksheet = CreateKokirToWorksheetClass();

                DatabaseHost.WorksheetToKOKIREvent += new DatabaseHost.WorksheetToKOKIREventHandler(DatabaseHost_WorksheetToKOKIREvent);
                DatabaseHost.KokirDictionaryChangedEvent += new DatabaseHost.dbhEventHandler(DatabaseHost_KokirDictionaryChangedEvent);
            }
            finally
            {
                // The database handle is closed on every path, but an exception from the steps
                // above is not caught and reaches the constructor's caller.
                if (bx != null)
                    bx.Close();
            }
        }
       
        #endregion

        #region Setter és Getter

        public int ListPollingCounter
        {
            get
            {
                lock (_ListPollingCounterLock)
                {
                    return _ListPollingCounter;
                }
            }
            set
            {
                lock (_ListPollingCounterLock)
                {
                    _ListPollingCounter = value;
                }
            }

        }

        #endregion

        #region Metódusok

        /// <summary>
        /// Guards both accessors of ListPollingCounter; being a field initializer, it exists before
        /// the constructor body runs.
        /// </summary>
        private object _ListPollingCounterLock = new object();

        void DatabaseHost_KOKIRListPollingEvent(EventArgs e)
        {
            // Each polling event adds one; nothing in this class resets the counter.
            this.ListPollingCounter++;
        }

        void DatabaseHost_KokirDictionaryChangedEvent(EventArgs e)
        {
            // A failed rebuild stores null, which SendKOKIRMeasure later retries.
            this.kokirToWorksheet = CreateKokirToWorksheetClass();
        }

        /// <summary>
        /// Logs and returns null when either the KOKIRCONV or the SZOTAR document can't be read;
        /// query exceptions are caught, but KokirToWorksheet's constructor runs outside any catch.
        /// </summary>
        public static KokirToWorksheet CreateKokirToWorksheetClass()
        {
            XmlDocument xdocKokirConv = null;
            IBaseX bx = DatabaseHost.CreateBaseX();
            try
            {
                try
                {
                    xdocKokirConv = bx.QueryToXml("ROOT/KOKIRCONV")[0];
                }
                catch (Exception ex)
                {
                    Log.Add(ex);
                }

                if (xdocKokirConv == null)
                {
                    Log.Add("[Nem sikerült beolvasni a konvertáló XML-t az adatbázisból.]", LogLabel.Error);
                    return null;
                }

                XmlDocument xdocKokirDicitionary = null;
                try
                {
                    xdocKokirDicitionary = new XmlDocument();
                    xdocKokirDicitionary = bx.QueryToXml("ROOT/SZOTAR")[0];
                }
                catch (Exception ex)
                {
                    // A throwing query leaves null here so the check below logs the failure and
                    // returns.
                    xdocKokirDicitionary = null;
                    Log.Add(ex);
                }

                if (xdocKokirDicitionary == null)
                {
                    Log.Add("[Nem sikerült beolvasni a szótár XML-t az adatbázisból.]", LogLabel.Error);
                    return null;
                }

                return new KokirToWorksheet(xdocKokirConv, xdocKokirDicitionary);
            }
            finally
            {
                if (bx != null)
                    bx.Close();
            }
        }

        void DatabaseHost_WorksheetToKOKIREvent(DatabaseHost.WorksheetToKOKIREventArgs e)
        {
            SendOrPostCallback callback = delegate(object o)
            {
                this.SendKOKIRMeasure(o.ToString());
            };
            // Post returns at once; the send runs later on the context's thread with the ID passed
            // as state and recovered by ToString.
            this.Context.Post(callback, e.WorksheetID);
        }

        /// <summary>
        /// KÖKÍR Measure XML rekord postázása.
        /// </summary>
        /// <param name="WorksheetID">Munkalap azonosító.</param>
        private void SendKOKIRMeasure(string WorksheetID)
        {
            // Doubling apostrophes keeps the ID inside the quoted query literal, e.g. ab'c becomes
            // ab''c; a null ID becomes empty.
            string queryID = (WorksheetID ?? "").Replace("'", "''");

            IBaseX bx = DatabaseHost.CreateBaseX();
            try
            {
                // Queries use the escaped ID while the log shows the raw one.
                if (bx.QueryResultCount("ROOT/MUNKALAP[@AZONOSITO = '{0}']", queryID) == 0)
                {
                    Log.Add("[Ismeretlen munkalap azonosító ({0}). Nem sikerült a mérési eredmények küldése.]", WorksheetID, LogLabel.Error);
                    return;
                }

                // If the retry also fails, the send ends silently here without touching the
                // record; the failure was already logged.
                if (this.kokirToWorksheet == null)
                {
                    this.kokirToWorksheet = CreateKokirToWorksheetClass();
                    if (this.kokirToWorksheet == null)
                        return;
                }

                // xdoc is the raw record and xmlMunkalap a copy used for conversion; success
                // writes back the copy, failure writes back xdoc.
                XmlDocument xdoc = bx.QueryToXml("ROOT/MUNKALAP[@AZONOSITO = '{0}']", queryID)[0];
                XmlExtendedDocument xmlMunkalap = new XmlExtendedDocument();
                xmlMunkalap.LoadXml(xdoc.DocumentElement.OuterXml);

                XmlDocument xMeasure = this.kokirToWorksheet.WorksheetToMeasure(xmlMunkalap);
                
                // In this mode nothing is written to the database: an existing file replaces the
                // generated measure and is sent with its result ignored, otherwise the generated
                // measure is saved to that file and not sent.
                if (frmMain.HandMeasure)
                {
                    if (System.IO.File.Exists("c:\\Measure.xml"))
                    {
                        xMeasure.Load("c:\\Measure.xml");
                        SendMeasure(xMeasure);
                    }
                    else
                    {
                        xMeasure.Save("c:\\Measure.xml");
                        Log.Add("[Mérési eredmények mentve!]");
                    }
                }
                else
                {
                    string retStr = this.SendMeasure(xMeasure);
                    // Null from SendMeasure means success; any other value is the error text.
                    if (retStr == null)
                    {
                        // Nincs hiba
                        xmlMunkalap.DocumentElement.RemoveAttribute("KOKIR_HIBA");
                        bx.Query("replace node ROOT/MUNKALAP[@AZONOSITO = '{0}'] with {1}", queryID, xmlMunkalap.DocumentElement.OuterXml);
                        DatabaseHost.stWorksheetIDChange(WorksheetID);
                    }
                    else
                    {
                        // Hiba
                        xdoc.DocumentElement.AddAttribute("KOKIR_HIBA", retStr.Replace("{", "{{").Replace("}", "}}"), true);
                        // The whole MUNKALAP node is replaced with the copy carrying KOKIR_HIBA,
                        // and the change is announced exactly as on success.
                        bx.Query("replace node ROOT/MUNKALAP[@AZONOSITO = '{0}'] with {1}", queryID, xdoc.DocumentElement.OuterXml);
                        DatabaseHost.stWorksheetIDChange(WorksheetID);
                    }
                }
            }
            finally
            {
                if (bx != null)
                    bx.Close();
            }
        }

        /// <summary>
        /// Méréeredmények küldése szervernek
        /// </summary>
        /// <param name="Measure">Mérési eredmények</param>
        /// <returns></returns>
        private string SendMeasure(XmlDocument Measure)
        {
            // Returns null for success or the error text. Sending requires a FUNKCIO with SORSZAM
            // 23 in the non-default KONFIG. Reply errors are joined with "|".
            XmlDocument xdocKonfig = null;

            IBaseX bx = DatabaseHost.CreateBaseX();
            try
            {
                // Any read failure is swallowed and leaves xdocKonfig null, which both logs and
                // fails the function check below.
                xdocKonfig = bx.QueryToXml("ROOT/KONFIG[@AZONOSITO != 'default']")[0];
            }
            catch { }
            finally
            {
                if (bx != null)
                    bx.Close();
            }
          
            bool OK = false;

            if (xdocKonfig == null)
            {
                Log.Add("[Nincs engedélyezve az adatküldés, ellenőrizze a funkciókat.]", LogLabel.Error);
            }
            else
            {
                foreach (XmlNode n in xdocKonfig.SelectNodes("KONFIG/GLOBALIS/FUNKCIOK/FUNKCIO"))
                {
                    try
                    {
                        // Entries with a missing or non-numeric SORSZAM throw inside the try and
                        // are skipped.
                        if (Convert.ToInt32(n.Attributes["SORSZAM"].Value) == 23)
                            OK = true;
                    }
                    catch { }
                }
            }

            if (!OK)
            {
                Log.Add("[Nincs engedélyezve az adatküldés, ellenőrizze a funkciókat!]", LogLabel.Error);
                return "Nincs engedélyezve az adatküldés, ellenőrizze a funkciókat!";
            }

            MIFSendClient mifSendclient;

            // stIsHKRtest picks the test or the live endpoint configuration name.
            if(DatabaseHost.stIsHKRtest())
                mifSendclient = new MIFSendClient("MIFSendWSteszt2026");
            else
                mifSendclient = new MIFSendClient("MIFSendWS2026");


            String UzlemSzam = "";
            try
            {
                // The case number only appears in log messages; it stays empty if the path is
                // missing.
                UzlemSzam = Measure.SelectSingleNode("kokirmeroxmlmereskeres/azon/ugyszam").InnerText;
            }
            catch { }

            string sendRetStr = null;

            try
            {
                mifSendclient.Open();
                string ret = mifSendclient.getData(Measure.OuterXml);
                Log.Add("MIF send done.");

                // The answer overwrites one file under the exe's temp folder; if that folder is
                // missing, the write throws and the exception message is returned although the
                // service call already completed.
                System.IO.File.WriteAllText(App.ExeDir + "\\temp\\mif_send_answer.xml", ret);
                Log.Add("MIF log done.");

                XmlDocument retXmlDoc = new XmlDocument();
                retXmlDoc.LoadXml(ret);
                Log.Add("MIF load doc done.");

                // A reply with no hiba elements, or only ones with kod 0, leaves sendRetStr null,
                // meaning success.
                foreach (XmlNode errLst in retXmlDoc.SelectNodes("kokirmeroxmlmeresvalasz/hiba"))
                {
                    if (errLst["kod"].InnerText != "0")
                    {
                        Log.Add("MIF error: {0}", errLst["szoveg"].InnerText);

                        string errText = errLst["szoveg"].InnerText.Replace("<![CDATA[", "").Replace("]]", "");
                        if (errLst["kod"].InnerText == "90001")
                        {
                            Log.Add("MIF error 90001.");

                            // Cuts through each colon in turn, keeping only the text after the
                            // last one: "A: B: c" gives "B: c", then "c".
                            while (errText.Contains(":"))
                                errText = errText.Substring(errText.IndexOf(":") + 1).Trim();

                            // The first error has no prefix and later ones are joined with "|",
                            // e.g. "x|Hiba a felküldött adatokban. y".
                            sendRetStr += (sendRetStr == null ? "" : "|") + "Hiba a felküldött adatokban. " + errText;
                        }
                        else
                        {
                            sendRetStr += (sendRetStr == null ? "" : "|") + errText;
                        }
                        Log.Add("[Hiba lépett fel a {0} ügyszám mérési adatainak küldése közben: ({1}) {2}]", UzlemSzam, errLst["kod"].InnerText, errText);
                    }
                    else
                    {
                        Log.Add("[Mérési eredmények továbbítva, ügyszám: {0}.]", UzlemSzam);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Add("[Hiba lépett fel a mérési adatok küldése közben, ügyszám: {0}.]", UzlemSzam);
                Log.Add(ex);
                // The exception message becomes the KOKIR_HIBA text stored by the caller.
                return ex.Message;
            }
            finally
            {
                // A faulted WCF channel is aborted, because Close on a faulted channel throws.
                if (mifSendclient.State == CommunicationState.Faulted)
                    mifSendclient.Abort();
                else
                    mifSendclient.Close();
            }
            return sendRetStr;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            try
            {
                // Any exception from stopping the thread is logged instead of rethrown.
                KokirPollinger.Abort();
            }
            catch ( Exception ex )
            {
                Log.Add( "Hiba a szál leállítása közben: " + ex.Message );
            }
        }

        #endregion
    }
}
