/*
 * Keeps locally stored MUNKALAP worksheets in step with the vehicle list from the KÖKIR web
 * services. Execute loops forever and runs polling_kokir either every minute or whenever the
 * owning module's ListPollingCounter changes. Each poll fetches the list and refreshes the local
 * dictionary through CheckKokirDictionary when the versions differ. Then, for each listed vehicle,
 * it finds or creates a worksheet with GetWorksheet, fills it through kokirToWorksheet from
 * GetKokirJarmu data, and writes it back. Open worksheets with a case number that the list no
 * longer contains are dropped from the open-ID collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EldaTo.DataBase;
using System.Xml;
using System.Threading;
using System.Text;
using VelteRa3.Utility;
using EldaTo.Log;
using EldaTo.Toolbox;
using KokirModul = VelteRa3Host.KokirModul;

namespace VelteRa3Host
{
    using EldaTo.Xml;
    /// <summary>
    /// Execute never returns normally, so the thread that calls it is given over to polling until
    /// it is aborted.
    /// </summary>
    public class KokirPollingThread
    {
        /// <summary>
        /// Converter shared by every poll; Execute creates it first and polling_kokir rebuilds it
        /// after a dictionary update, so each later vehicle is converted by a converter created
        /// after the new dictionary was stored.
        /// </summary>
        KokirToWorksheet kokirToWorksheet;
        KokirModul OwnerKokirModul;
        /// <summary>
        /// True selects timed polling every minute; false makes Execute poll only when
        /// OwnerKokirModul.ListPollingCounter changes.
        /// </summary>
        bool autoPolling;

        public KokirPollingThread(KokirModul OwnerKokirModul, bool AutoPolling)
        {
            autoPolling = AutoPolling;
            this.OwnerKokirModul = OwnerKokirModul;

            try
            {
                // SecurityProtocol is a process-wide static, so this affects every
                // ServicePointManager-based connection in the process; if assigning TLS 1.2
                // throws, it falls back to TLS 1.0 and logs a warning.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                Log.Add(@"[TLS 1.2 beállítva.]");
            }
            catch
            {
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls;
                Log.Add(@"[TLS 1.0 beállítva.]");
                Log.Add(@"TLS 1.0-val a jövőben a KÖKIR kommunikáció nem fog működni Windows XP és Windows 7 alatt, ha a hatóság kikapcsolja az 1.0-ás biztonsági protokollt.");
            }
        }

        public void Execute()
        {
            // Both values are milliseconds, so 60000 is one minute.
            int PollingInterval = 60000;
            int LastSecond = 60000;

            // Without a converter no vehicle could be turned into a worksheet, so polling is not
            // started at all.
            kokirToWorksheet = KokirModul.CreateKokirToWorksheetClass();
            if (kokirToWorksheet == null)
                return;

            try
            {
                // Starts at 0, so a counter that is already nonzero when the loop begins triggers
                // one poll at once; for example, 0 then 1 polls once, and 1 staying 1 polls no
                // more.
                int oldCounter = 0;

                while (true)
                {
                    if (autoPolling)
                    {
                        if (polling_kokir())
                        {
                            PollingInterval = LastSecond;
                        }
                        else
                        {
                            PollingInterval += LastSecond;
                        }

                        // Whatever polling_kokir returned, the interval is set back to LastSecond
                        // here, so each automatic cycle sleeps 60 000 ms.
                        PollingInterval = LastSecond;

                        Thread.Sleep(PollingInterval);
                    }
                    else
                    {
                        // In manual mode the counter is checked once a second, and a poll runs
                        // only when its value differs from the last one seen.
                        int pollingCounter = OwnerKokirModul.ListPollingCounter;
                        if (pollingCounter != oldCounter)
                        {
                            oldCounter = pollingCounter;
                            polling_kokir();
                        }
                        Thread.Sleep(1000);
                    }
                }
            }
            catch (ThreadAbortException ex)
            {
                // The loop has no exit condition and ends when the thread is aborted; the runtime
                // raises ThreadAbortException again at the end of this catch unless the abort is
                // reset.
                string s = ex.Message;
            }
        }

        private static string EscapeXQueryString(string value)
        {
            // Prepares a value for a single-quoted XQuery string literal. Quotes are doubled and &
            // becomes an entity reference, for example O'Neil & Co becomes O''Neil &amp; Co. A
            // null input returns null.
            return value == null ? null : value.Replace("&", "&amp;").Replace("'", "''");
        }

        /// <summary>
        /// Loads the MUNKALAP schema from the database and validates the worksheet against it. Any
        /// failure, whether fetching the schema or a validation error, is swallowed, so processing
        /// continues with an unvalidated worksheet.
        /// </summary>
        private void AttachSchema(XmlDocument ws)
        {
            var dbx = DatabaseHost.CreateBaseX();
            try
            {
                XmlDocument schema = AT3DB_Access.GetAT3Schema(dbx, AT3DB_Table.Munkalap);
                ws.Schemas.Add(string.Empty, new XmlNodeReader(schema));
                // With a null handler, XmlDocument.Validate throws on the first schema error; the
                // empty catch below absorbs it.
                ws.Validate(null);
            }
            catch
            {

            }
            finally
            {
                if (dbx != null)
                    dbx.Close();
            }
        }

        /// <summary>
        /// Runs one full synchronisation cycle and returns true when it reaches the end. It returns
        /// false when the list request fails or anything outside the per-vehicle block throws. A
        /// failing vehicle is logged inside its own catch, so the other vehicles are still
        /// processed.
        /// </summary>
        private bool polling_kokir()
        {
            var dbx = DatabaseHost.CreateBaseX();
            try
            {
                XmlDocument KokirList = GetKokirList();
                if (KokirList == null)
                {
                    Log.Add(@"[Hiba lépett fel a KÖKIR pollingolás közben: Nincs válasz!]", LogLabel.Trace);
                    return false;
                }

                // A true result means a new dictionary was stored, so the converter is rebuilt and
                // listeners are notified before any vehicle is converted.
                if (CheckKokirDictionary(KokirList))
                {
                    kokirToWorksheet = KokirModul.CreateKokirToWorksheetClass();
                    DatabaseHost.RaiseKokirDictionaryChanged();
                }

                XmlExtendedDocument worksheet;
                bool Changed;
                List<string> JarmuList = new List<string>();
                // Snapshot of the open worksheet IDs taken before the loop; GetWorksheet and the
                // removal pass below both use it, so IDs added during this loop are not checked
                // for removal.
                var wcfWorksheets = DatabaseHost.stWorksheetIDCollection();
                foreach (XmlNode Jarmu in KokirList.SelectNodes("kokirmeroxmllistavalasz/jarmu"))
                {
                    worksheet = new XmlExtendedDocument();
                    try
                    {
                        // Changed is true when GetWorksheet created or replaced a worksheet, or
                        // found one outside the open-ID collection.
                        Changed = GetWorksheet(Jarmu, wcfWorksheets, out worksheet);

                        //XML séma hozzákapcsolása a munkalaphoz (érvényesítésre használjuk)
                        AttachSchema(worksheet);

                        // The vehicle's details are fetched only when the receipt ID differs. For
                        // example, a stored FOGADASID of 17 against 18 in the list triggers a
                        // fetch, while 18 against 18 skips the service call.
                        if (worksheet.GetAttributeValue(@"MUNKALAP/@FOGADASID") != Jarmu["fogadasid"].InnerText)
                        {
                            XmlExtendedDocument KokirJarmu = GetKokirJarmu(Jarmu[@"ugyszam"].InnerText);
                            Changed |= kokirToWorksheet.VehicleToWorksheet(KokirJarmu, worksheet);
                        }

                        string azonosito = worksheet.GetAttributeValue(@"MUNKALAP/@AZONOSITO");

                        // Every processed vehicle is recorded here so that the removal pass does
                        // not drop its worksheet.
                        JarmuList.Add(azonosito);

                        if (Changed)
                        {
                            MunkalapDataValidator.IsValid(worksheet);

                            string rendszam = worksheet.GetAttributeValue(@"MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@RENDSZAM");
                            // The stored node with the same AZONOSITO is replaced, so the
                            // worksheet must already exist in ROOT; CreateWorksheet inserts new
                            // ones for this reason.
                            dbx.Query(@"replace node ROOT/MUNKALAP[@AZONOSITO = '{0}'] with {1}", azonosito, worksheet.DocumentElement.OuterXml);
                            EldaTo.Log.Log.Add(@"[Jármű adatok érkeztek (ügyszám: {0}, rendszám: {1}).]", worksheet.GetAttributeValue(@"MUNKALAP/@KOKIR_UGYSZAM"), string.IsNullOrEmpty(rendszam) ? "nincs" : rendszam);
                            
                            DatabaseHost.stWorksheetIDAdd(azonosito);
                        }                        
                    }
                    catch (Exception ex)
                    {
                        Log.Add(@"[Jármű adatok érkeztek (ügyszám: {0}), de nem sikerült beolvasni a következő hiba miatt: {1}]", Jarmu["ugyszam"] != null ? Jarmu["ugyszam"].InnerText : "", ex.Message);
                        Log.Add(ex);
                        // On failure, the stored worksheet still gets the list's receipt ID and
                        // case number and is kept in the open collection. Any error in this
                        // recovery, such as a null worksheet, is silently ignored.
                        try
                        {
                            // evvel a cselekedettel a Munkalapot ugynevezett "piszkos"-nak jelöljük, azaz a kövctező pollingolásnál 100%, hogy a table válaszban a munkalapot "modified"-nak jelöli.
                            string azonosito = worksheet.GetAttributeValue(@"MUNKALAP/@AZONOSITO");
                            dbx.Query(@"replace value of node ROOT/MUNKALAP[@AZONOSITO = '{0}']/@FOGADASID with '{1}'", azonosito, EscapeXQueryString(Jarmu["fogadasid"].InnerText));
                            dbx.Query(@"replace value of node ROOT/MUNKALAP[@AZONOSITO = '{0}']/@KOKIR_UGYSZAM with '{1}'", azonosito, EscapeXQueryString(Jarmu["ugyszam"].InnerText));
                            JarmuList.Add(azonosito);
                            DatabaseHost.stWorksheetIDAdd(azonosito);                            
                        }
                        catch
                        {

                        }
                    }
                }
                // Open worksheets with a non-empty KOKIR_UGYSZAM that this list did not contain
                // are logged as removed and dropped from the open collection. For example, with
                // open IDs 5 and 7 and only 5 seen in this poll, 7 is removed.
                if (wcfWorksheets.Length > 0)
                {
                    XmlDocument[] kokirWorksheets = dbx.QueryToXml(@"ROOT/MUNKALAP[@AZONOSITO = ({0}) and @KOKIR_UGYSZAM != '']", wcfWorksheets.IDlist());
                    if (kokirWorksheets != null)
                    {
                        foreach (XmlDocument kokirWorksheet in kokirWorksheets)
                        {
                            XmlExtendedDocument WorksheetModified = new XmlExtendedDocument();
                            WorksheetModified.LoadXml(kokirWorksheet.DocumentElement.OuterXml);
                            string azonosito = WorksheetModified.GetAttributeValue(@"MUNKALAP/@AZONOSITO");

                            if (!JarmuList.Contains(azonosito))
                            {
                                EldaTo.Log.Log.Add(@"[Jármű le lett véve a KÖKIR-ben. (ügyszám: {0}, rendszám: {1} )]", WorksheetModified.GetAttributeValue(@"MUNKALAP/@KOKIR_UGYSZAM"), WorksheetModified.GetAttributeValue(@"MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@RENDSZAM"));
                                DatabaseHost.stWorksheetIDRemove(azonosito);
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Add(@"[Hiba lépett fel a KÖKIR pollingolás közben: {0}]", ex.Message);
                Log.Add(ex);
                return false;
            }
            finally
            {
                if (dbx != null)
                    dbx.Close();
            }
        }

        /// <summary>
        /// Requests the vehicle list for this station ID with an empty category filter. It returns
        /// the parsed response, or null when the call fails or any hiba element has a kod other
        /// than "0".
        /// </summary>
        public XmlDocument GetKokirList()
        {

            KokirListServiceGateway.ListClient Mifws;

            // The test flag selects the client configuration entry, which picks between the test
            // and production endpoints.
            if (DatabaseHost.stIsHKRtest())
                Mifws = new KokirListServiceGateway.ListClient(@"MIFListWSteszt");
            else
                Mifws = new KokirListServiceGateway.ListClient(@"MIFListWS");

            try
            {
                Mifws.Open();
                string jarmuNotfound =
                    @"<kokirmeroxmllistakeres><sdid>" + KokirModul.ELDATO_ID + @"</sdid>" +
                    @"<szuro><kategoriak/></szuro></kokirmeroxmllistakeres>";

                string mififsz3ero = Mifws.getList(jarmuNotfound);

                Log.Add(Encoding.UTF8.GetBytes(mififsz3ero), LogLabel.MIFList);

                XmlDocument xml = new XmlDocument();
                xml.LoadXml(mififsz3ero);
                bool isError = false;
                // Every error entry is logged before giving up. A hiba without kod throws here and
                // ends in the catch below, which also returns null.
                foreach (XmlNode err in xml.SelectNodes(@"kokirmeroxmllistavalasz/hiba"))
                {
                    if (err[@"kod"].InnerText != "0")
                    {
                        isError = true;
                        EldaTo.Log.Log.Add(@"[Hiba lépett fel a lista lekérdezése közben: ({0}) {1}]", err[@"kod"].InnerText, err[@"szoveg"].InnerText, LogLabel.Trace);
                    }
                }

                if (isError)
                    return null;
                else                
                    Log.Add(@"MIF lista lekérdezés kész. Nincs hibakód.");
                return xml;
            }
            catch (Exception ex)
            {
                Log.Add(@"[Hiba lépett fel a lista lekérdezése közben.]");
                Log.Add(ex);
            }
            finally
            {
                // Closing a faulted WCF client throws, so a faulted client is aborted and any
                // other is closed.
                if (Mifws.State == System.ServiceModel.CommunicationState.Faulted)
                    Mifws.Abort();
                else
                    Mifws.Close();
            }
            return null;
        }

        /// <summary>
        /// Fetches one vehicle's details by case number. It follows the same open, send, check hiba
        /// and close-or-abort steps as GetKokirList, returning null on a service error or
        /// exception.
        /// </summary>
        private XmlExtendedDocument GetKokirJarmu(string Ugyszam)
        {
            KokirParamServiceGateway.VHLParamClient Mifws;

            if (DatabaseHost.stIsHKRtest())
                Mifws = new KokirParamServiceGateway.VHLParamClient(@"MIFParamWSteszt2026");
            else
                Mifws = new KokirParamServiceGateway.VHLParamClient(@"MIFParamWS2026");

            try
            {
                Mifws.Open();
                Log.Add(@"MIF param");
                string vhl =
                    @"<kokirmeroxmljarmukeres><sdid>" + KokirModul.ELDATO_ID + @"</sdid>" +
                    @"<ugyszam>" + Ugyszam + @"</ugyszam></kokirmeroxmljarmukeres>";
                string k = Mifws.get(vhl);
                Log.Add(Encoding.UTF8.GetBytes(k), LogLabel.MIFParam);
                XmlExtendedDocument xml = new XmlExtendedDocument();
                xml.LoadXml(k);
                bool isError = false;
                foreach (XmlNode err in xml.SelectNodes(@"kokirmeroxmljarmuvalasz/hiba"))
                {
                    if (err[@"kod"].InnerText != "0")
                    {
                        isError = true;
                        EldaTo.Log.Log.Add(@"[Hiba lépett fel a {0} ügyszámú jármű lekérdezése közben: ({1}) {2}]", Ugyszam, err[@"kod"].InnerText, err[@"szoveg"].InnerText);
                    }
                }
                if (isError)
                    return null;
                else
                    return xml;
            }
            catch (Exception ex)
            {
                Log.Add(@"[Hiba lépett fel a {0} ügyszámú jármű lekérdezése közben.]", Ugyszam);
                Log.Add(ex);
            }
            finally
            {
                if (Mifws.State == System.ServiceModel.CommunicationState.Faulted)
                    Mifws.Abort();
                else
                    Mifws.Close();
            }
            return null;
        }

        /// <summary>
        /// Picks the worksheet a listed vehicle belongs to and returns whether it must be written
        /// back. It first looks for a stored worksheet with the same case number. Next it searches
        /// open worksheets by chassis number, then by plate. If neither finds one, it creates a new
        /// worksheet.
        /// </summary>
        private bool GetWorksheet(XmlNode Jarmu, Worksheet[] wcfWorksheets, out XmlExtendedDocument worksheet)
        {
            var dbx = DatabaseHost.CreateBaseX();
            try
            {
                //Különböző munkalapok lekérdezése
                XmlDocument[] existingWorksheet = dbx.QueryToXml(@"ROOT/MUNKALAP[@KOKIR_UGYSZAM = '{0}']", EscapeXQueryString(Jarmu[@"ugyszam"].InnerText));

                // On a case-number match, the first result is used, and it is reported unchanged
                // only if its AZONOSITO is already in the open collection; otherwise true makes
                // the caller save it and add its ID.
                if (existingWorksheet != null)
                {
                    worksheet = new XmlExtendedDocument();
                    try
                    {
                        worksheet.LoadXml(existingWorksheet[0].DocumentElement.OuterXml);

                        string azonosito = worksheet.SelectSingleNode("MUNKALAP/@AZONOSITO").Value;
                        foreach (Worksheet ws in wcfWorksheets)
                        {
                            if (ws.ID == azonosito)
                                return false;
                        }
                        return true;
                    }
                    catch (Exception)
                    {
                        // A worksheet that cannot be loaded is treated as not found, and the
                        // search moves on to the open worksheets.
                        worksheet = null;
                    }
                }

                //Ha a munkalap kérdezése az ügyszám alapján nem volt sikeres
                //Elöször összeszedi az összes munkalapot amit a megnyitott vizslaatok között talál
                //Majd ha talált ilyet és van vagy Alvázszám vagy rendszám adat akkor lekérdezi azt a munkalapot.
                if (wcfWorksheets.Length > 0)
                {
                    // The chassis number is tried before the plate, and the plate is queried only
                    // when the chassis search found nothing. Both compare against the JARMU of the
                    // last VIZSGALAT.
                    if (!string.IsNullOrEmpty(Jarmu[@"alvazszam"].InnerText))
                    {
                        existingWorksheet = dbx.QueryToXml(@"ROOT/MUNKALAP[@AZONOSITO = ({0}) and VIZSGALATOK/VIZSGALAT[last()]/JARMU/@ALVAZSZAM = '{1}']", wcfWorksheets.IDlist(), EscapeXQueryString(Jarmu["alvazszam"].InnerText));
                    }
                    if (existingWorksheet == null && !string.IsNullOrEmpty(Jarmu[@"rendszam"].InnerText))
                    {
                        existingWorksheet = dbx.QueryToXml(@"ROOT/MUNKALAP[@AZONOSITO = ({0}) and VIZSGALATOK/VIZSGALAT[last()]/JARMU/@RENDSZAM = '{1}']", wcfWorksheets.IDlist(), EscapeXQueryString(Jarmu["rendszam"].InnerText));
                    }
                    if (existingWorksheet != null)
                    {
                        worksheet = new XmlExtendedDocument();
                        try
                        {
                            worksheet.LoadXml(existingWorksheet[0].DocumentElement.OuterXml);

                            // An open worksheet without a case number is adopted as it is.
                            // Returning false here leaves the update to the caller, which sees the
                            // FOGADASID mismatch and fills it from KÖKIR.
                            if (string.IsNullOrWhiteSpace(worksheet.GetValueAsStringNullable(@"MUNKALAP/@KOKIR_UGYSZAM")))
                                return false;

                            // An open worksheet already tied to another case is not overwritten.
                            // Its content is copied under a freshly inserted AZONOSITO, and the
                            // case number and receipt ID are removed, so the caller refetches the
                            // vehicle and replaces the new empty node with this copy.
                            XmlExtendedDocument OldWorksheetModified = CreateWorksheet();
                            worksheet.DocumentElement.AddAttribute(@"AZONOSITO", OldWorksheetModified.GetValueAsString(@"MUNKALAP/@AZONOSITO"), true);

                            worksheet.DocumentElement.RemoveAttribute(@"KOKIR_UGYSZAM");
                            worksheet.DocumentElement.RemoveAttribute(@"FOGADASID");

                            return true;
                        }
                        catch (Exception)
                        {
                            worksheet = null;
                        }
                    }
                }

                //Ha egy sem volt akkor létrehoz egy újat
                worksheet = CreateWorksheet();
            }
            finally
            {
                if (dbx != null)
                    dbx.Close();
            }

            // Reached after a new worksheet was created, which must be saved.
            return true;
        }

        /// <summary>
        /// Creates an empty MUNKALAP with a newly generated AZONOSITO and inserts it into ROOT at
        /// once. This reserves the ID and lets the caller's later replace find the node; for
        /// example, ID 1234 gives &lt;MUNKALAP AZONOSITO="1234"/&gt;.
        /// </summary>
        private XmlExtendedDocument CreateWorksheet()
        {
            XmlExtendedDocument doc = new XmlExtendedDocument();
            var dbx = DatabaseHost.CreateBaseX();
            try
            {
                XmlElement root = doc.CreateElement(@"MUNKALAP");
                doc.AppendChild(root);
                XmlAttribute attr = doc.CreateAttribute(@"AZONOSITO");
                root.Attributes.Append(attr);
                int id = AT3DB_Access.GenerateNewWorksheetID(dbx);
                attr.Value = id.ToString();

                dbx.Query(@"insert node {0} into ROOT", doc.DocumentElement.OuterXml);
            }
            finally
            {
                if (dbx != null)
                    dbx.Close();
            }

            return doc;
        }

        /// <summary>
        /// Compares the dictionary versions in the list response with those stored in ROOT/SZOTAR,
        /// and downloads, converts and stores a new dictionary when they differ. Returns true only
        /// when a new dictionary was stored.
        /// </summary>
        public bool CheckKokirDictionary(XmlDocument kokirvalasz)
        {            
            var dbx = DatabaseHost.CreateBaseX();
            try
            {
                string VERZIO = "";
                string EFT_VERZIO = "";
                if (kokirvalasz != null)
                {
                    try
                    {
                        // Versions are looked up anywhere in the response; if either node is
                        // missing the exception is logged and the value stays empty, which then
                        // cannot match a stored version.
                        VERZIO = kokirvalasz.SelectSingleNode("//szotarver").InnerText;
                        EFT_VERZIO = kokirvalasz.SelectSingleNode("//eftszotarver").InnerText;

                        EldaTo.Log.Log.Add(@"Kökir szótár verziók: " + VERZIO + @" (kokir), " + EFT_VERZIO + " (eft)");
                    }
                    catch
                    {
                        EldaTo.Log.Log.Add(@"[Szótár verzió kiolvasási hiba.]");
                    }
                }

                XmlDocument[] SzotarVerzio = null;
                SzotarVerzio = dbx.QueryToXml(@"ROOT/SZOTAR");
                try
                {
                    // When no local dictionary exists, this line throws. The empty catch then
                    // falls through to a download even if the list response was null.
                    EldaTo.Log.Log.Add(@"Helyi szótár verziók: " + SzotarVerzio[0].SelectSingleNode(@"SZOTAR/@VERZIO").Value + @" (kokir), " + SzotarVerzio[0].SelectSingleNode(@"SZOTAR/@EFT_VERZIO").Value + @" (eft)");
                    if (SzotarVerzio != null && kokirvalasz == null)
                        return false;

                    if (SzotarVerzio[0].SelectSingleNode(@"SZOTAR/@VERZIO").Value == VERZIO && SzotarVerzio[0].SelectSingleNode(@"SZOTAR/@EFT_VERZIO").Value == EFT_VERZIO)
                    {
                        EldaTo.Log.Log.Add(@"A szótár verziók egyeznek, nincs frissítés.");
                        return false;
                    }
                }
                catch
                {

                }

                // Reached on a version mismatch, a missing local dictionary, or a failed
                // comparison.
                XmlDocument k = GetKokirDictionary();
                if (k != null)
                {
                    //SZÓTÁR FRISSÍTÉSE
                    try
                    {
                        XmlDocument d = new KokirSzotarConverter().konvertal(k);
                        EldaTo.Log.Log.Add(@"[Szótár konvertálása sikeresen megtörtént. Tárolás folyamatban...]");
                        // The old dictionary is deleted before the new one is inserted, so ROOT
                        // holds at most the one just written.
                        dbx.Query(@"delete node ROOT/SZOTAR");
                        XmlDocument doc_Settings = new XmlDocument();
                        // The stored versions are taken from the downloaded dictionary itself, and
                        // the next poll compares them with the list response.
                        doc_Settings.LoadXml(String.Format(@"<SZOTAR VERZIO=""{0}"" EFT_VERZIO=""{1}"">{2}</SZOTAR>", k.SelectSingleNode(@"//szotarver").InnerText, k.SelectSingleNode(@"//eftszotarver").InnerText, d.DocumentElement.InnerXml));
                        dbx.Query(@"insert node {0} into ROOT", doc_Settings.DocumentElement.OuterXml);
                        EldaTo.Log.Log.Add(@"[Szótár frissítése sikeresen megtörtént. Az új szótár verzió: " + d.SelectSingleNode(@"SZOTAR/@KOKIR_ID").Value + @"]");

                        return true;
                    }
                    catch (Exception ex)
                    {
                        EldaTo.Log.Log.Add(ex);
                    }
                }
            }
            finally
            {
                if (dbx != null)
                    dbx.Close();
            }
            return false;
        }

        /// <summary>
        /// Downloads the full dictionary, with the EFT part requested through eft='true'. Returns
        /// null on a service error code or exception, and closes or aborts the client like the
        /// other gateway calls.
        /// </summary>
        private XmlDocument GetKokirDictionary()
        {                        
            EldaTo.Log.Log.Add(@"[Szótár frissítése folyamatban...]");

            KokirDictionaryServiceGateway.GetDictClient Mifws;

            if (DatabaseHost.stIsHKRtest())
                Mifws = new KokirDictionaryServiceGateway.GetDictClient(@"MIFDictWSteszt");
            else
                Mifws = new KokirDictionaryServiceGateway.GetDictClient(@"MIFDictWS");

            try
            {
                Mifws.Open();

                Log.Add(@"MIF dict");
                string gift = Mifws.get(@"<kokirmeroxmlszotarkeres eft='true'><sdid>" + KokirModul.ELDATO_ID + @"</sdid></kokirmeroxmlszotarkeres>");

                XmlDocument xml = new XmlDocument();
                xml.LoadXml(gift);
                bool isError = false;
                foreach (XmlNode err in xml.SelectNodes(@"kokirmeroxmlszotarvalasz/hiba"))
                {
                    if (err[@"kod"].InnerText != "0")
                    {
                        isError = true;
                        EldaTo.Log.Log.Add("[Hiba lépett fel a szótár lekérdezése közben: ({0}) {1}]", err[@"kod"].InnerText, err[@"szoveg"].InnerText);
                    }
                }

                if (isError)
                    return null;
                else
                    return xml;
            }
            catch (Exception ex)
            {
                EldaTo.Log.Log.Add(@"[Hiba lépett fel a szótár lekérdezése közben.]");
                EldaTo.Log.Log.Add(ex);
            }
            finally
            {
                if (Mifws.State == System.ServiceModel.CommunicationState.Faulted)
                    Mifws.Abort();
                else
                    Mifws.Close();
            }
            return null;
        }
    }
}
