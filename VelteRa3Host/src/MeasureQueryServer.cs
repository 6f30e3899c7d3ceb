/*
 * Runs a small HTTP service that returns, as JSON, the vehicle measurements stored in the XML
 * database between two dates. Start creates the single instance. Its constructor loads two
 * code-to-name lookup tables plus the port and enable flag, then starts an HttpListener and a
 * background thread that serves one request at a time. ComposeResponseBody validates the tol and
 * ig parameters, allows one accepted query per 10 seconds, fills the query template and groups the
 * flat result rows into vehicles. Every failure path goes through ComposeResponseBodyWithError,
 * which sets the HTTP status and the error text.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Text;
using System.Xml;
using System.Threading;
using System.Linq;

using EldaTo.Log;
using EldaTo.Toolbox;
using EldaTo.DataBase;
using Newtonsoft.Json;

namespace VelteRa3Host
{
    public class MeasureQueryServer
    {
        /// <summary>
        /// XQuery template. {tol} and {ig} are replaced by plain string substitution, while the
        /// {$m/...} parts are XQuery expressions the database evaluates. Each MERES sits four
        /// levels below a VIZSGALAT, so ../../../.. reaches it and its JARMU child supplies the
        /// vehicle attributes. vfaj and vtip are the element names of the measurement's parent and
        /// grandparent. Only the first 10 characters of KELT are compared, with both bounds
        /// inclusive.
        /// </summary>
        readonly string query = @"
            for $m in ROOT/MUNKALAP/VIZSGALATOK/VIZSGALAT/MERESEK/*/*/MERES
            let $d := xs:date(fn:substring($m/@KELT, 1, 10))
            where $d >= xs:date('{tol}') and $d <= xs:date('{ig}')
            return
                <meres rsz=""{$m/../../../../JARMU/@RENDSZAM}""
                       asz="" {$m/../../../../JARMU/@ALVAZSZAM}""
                       gykod=""{$m/../../../../JARMU/@GYARTMANY_KOD}""
                       tip=""{$m/../../../../JARMU/@TIPUS}""
                       ker=""{$m/../../../../JARMU/@KERESKEDELMI_MEGNEVEZES}""
                       katkod=""{$m/../../../../JARMU/@JARMUKATEGORIA_KOD}""
                       hat=""{$m/@MERES_TIPUS}""
                       vfaj=""{$m/../name()}""
                       vtip=""{$m/../../name()}""
                       minos=""{$m/@MINOSITES}""
                       datum=""{$m/@KELT}"" />
        ";
        
        /// <summary>
        /// Filled once in the constructor; a code missing from these maps leaves the vehicle field
        /// null.
        /// </summary>
        Dictionary<int, string> gySzotar = new Dictionary<int, string>();
        Dictionary<int, string> katSzotar = new Dictionary<int, string>();

        /// <summary>
        /// Stays set after Stop, so a later Start logs the already-running error instead of
        /// starting again.
        /// </summary>
        static MeasureQueryServer singleton;

        HttpListener listener;
        bool enabled; // Engedélyezve van-e a szolgáltatás confgból
        /// <summary>
        /// Environment.TickCount of the last accepted query; Int32.MinValue means none, which turns
        /// the throttle off.
        /// </summary>
        int lastQueryTick = Int32.MinValue;

        Thread thred; // Kérések kezelése ezzel

        public static void Start()
        {
            try
            {
                Log.Add("[Mérés export szolgáltatás indítása...]");
                if (singleton != null) throw new Exception("A mérés export szolgáltatás már fut.");
                singleton = new MeasureQueryServer();
            }
            catch (Exception e)
            {
                // Any exception from the constructor is logged here and singleton stays null.
                Log.Add("[Mérés export szolgáltatás nem indul. Hiba: {0}]", e.Message, LogLabel.ERROR);
            }
        }


        public static void Stop()
        {
            // Stopping the listener makes the blocked GetContext on the worker thread throw; the
            // outer catch logs it and the loop ends.
            if (singleton != null && singleton.listener != null)
            {
                singleton.listener.Stop();
                Log.Add("Listener stopped.");
            }
        }

        private MeasureQueryServer()
        {
            IBaseX baseX = DatabaseHost.CreateBaseX();

            #region Szótárak lekérdezése és eltárolása
            // Only the first returned document is used; Add throws on a repeated ID, which aborts
            // construction.
            XmlDocument szotarok = baseX.QueryToXml("ROOT/SZOTAR")[0];

            foreach (XmlNode node in szotarok.SelectNodes("SZOTAR/GYARTMANY/ELEM"))
            {
                gySzotar.Add(node.GetValueAsInt32("@ID"), node.GetValueAsString("@MEGNEVEZES"));
            }
            foreach (XmlNode node in szotarok.SelectNodes("SZOTAR/JARMUKATEGORIA/ELEM"))
            {
                katSzotar.Add(node.GetValueAsInt32("@ID"), node.GetValueAsString("@LEIRAS"));
            }
            
            #endregion

            // Takes the first KONFIG whose AZONOSITO is not 'default' and reads port and enable
            // flag from its GLOBALIS/SYMBOL node.
            XmlNode config = baseX.QueryToXml(@"ROOT/KONFIG[@AZONOSITO != 'default']")[0].SelectSingleNode("KONFIG/GLOBALIS/SYMBOL");

            baseX.Close();

            // The listener starts even when this is false; every request then gets 503.
            enabled = config.GetValueAsBoolean("ADATCSERE_AKTIV/@ERTEK");
            int port = config.GetValueAsInt32("ADATCSERE_PORT/@ERTEK");

            #region Thread és listener indítása

            if (!HttpListener.IsSupported)
            {
                throw new Exception("Az Ön operációs rendszere nem támogatja a http figyelő szolgáltatás használatát.");
            }

            listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + port + "/meresek/");
            listener.Start();
            
            thred = new Thread(delegate ()
            {
                try
                {
                    Log.Add("Listener started (port {0}).", port);
                    // An exception inside one request is logged and the loop goes on; an exception
                    // from GetContext itself ends the thread.
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();

                        try
                        {
                            HttpListenerRequest request = context.Request;
                            HttpListenerResponse response = context.Response;

                            // Also sets the status code and Content-Type, so it must run before
                            // the body is written.
                            string responseBodyJson = ComposeResponseBody(request, response);

                            byte[] buffer = Encoding.UTF8.GetBytes(responseBodyJson);
                            // The length is the UTF-8 byte count, which differs from the string
                            // length for non-ASCII text.
                            response.ContentLength64 = buffer.Length;
                            Stream output = response.OutputStream;
                            output.Write(buffer, 0, buffer.Length);
                            Log.Add("Response sent to measure request (from {0}).", context.Request.RemoteEndPoint.Address);

                            output.Close();
                        }
                        catch (Exception requestEx)
                        {
                            Log.Add(requestEx);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Add(ex);
                }
            });
            thred.IsBackground = true;
            thred.Start();

            #endregion
        }

        /// <summary>
        /// Checks run in a fixed order: disabled (503), throttle (429), missing or unparsable tol
        /// or ig (400), interval out of range (422). Only then is the database queried; no rows
        /// gives 444 and any exception gives 500.
        /// </summary>
        string ComposeResponseBody(HttpListenerRequest request, HttpListenerResponse response)
        {
            // TickCount wraps to negative after about 24.9 days. When it falls below the stored
            // tick, the throttle resets instead of blocking until the counter catches up.
            if (Environment.TickCount < lastQueryTick) lastQueryTick = Int32.MinValue;
            response.AddHeader("Content-Type", "application/json;charset=utf-8");

            if (!enabled)
                return ComposeResponseBodyWithError(503, response);
            // Example: a query accepted at tick 5000 makes requests before tick 15000 get 429.
            // Because this check comes early, malformed requests in that window also get 429.
            if (Environment.TickCount < (lastQueryTick + 10000) && lastQueryTick != Int32.MinValue) // Csak egy időpont esetén várt, hogy ne sokszor hívogassák
                return ComposeResponseBodyWithError(429, response);

            string tol = request.QueryString.Get("tol");
            DateTime D1;
            if (tol == null || !DateTime.TryParse(tol, out D1))
                return ComposeResponseBodyWithError(400, response);

            string ig = request.QueryString.Get("ig");
            DateTime D2;
            if (ig == null || !DateTime.TryParse(ig, out D2))
                return ComposeResponseBodyWithError(400, response);

            // ig must not be before tol, the gap may be at most 92 days, tol at least 2010-01-01
            // and ig before 2050-01-01. Example: 2020-01-01 to 2020-04-02 is exactly 92 days and
            // passes; 2020-04-03 gets 422.
            if (D2 < D1 || (D2 - D1) > TimeSpan.FromDays(92) || D1 < DateTime.Parse("2010-01-01") || D2 >= DateTime.Parse("2050-01-01"))
                return ComposeResponseBodyWithError(422, response);

            try
            {
                string q = query.Replace("{tol}", D1.ToString("yyyy-MM-dd")).Replace("{ig}", D2.ToString("yyyy-MM-dd"));

                // Set only after validation, so rejected requests never start the cooldown, but
                // empty (444) or failed (500) queries do.
                lastQueryTick = Environment.TickCount; // Itt jelenti csak, hogy tényleg jó dátumokkal lett lekérdezés, azaz korrekt.

                IBaseX baseX = DatabaseHost.CreateBaseX();
                if (baseX.QueryResultCount(q) == 0)
                {
                    baseX.Close();
                    return ComposeResponseBodyWithError(444, response);
                }

                XmlDocument[] measuresXml = baseX.QueryToXml(q);

                baseX.Close();

                // Each returned document is one measurement row. A row joins the vehicle with the
                // same rendszam, else the one with the same alvazszam, else a new vehicle.
                // Example: row 1 has rsz ABC and no asz, creating A. Row 2 has only asz X1,
                // matches nothing and creates B. Row 3 has ABC and X1, joins A by rendszam and
                // fills A's empty alvazszam with X1.
                List<MeasureQueryResponse.Jarmu> jarmuvek = new List<MeasureQueryResponse.Jarmu>();
                foreach (XmlDocument measureXml in measuresXml)
                {
                    string rsz = NullIfEmpty(measureXml.DocumentElement.GetValueAsStringNullable("@rsz"));
                    // The template puts a space before the asz value; NullIfEmpty trims it away.
                    string asz = NullIfEmpty(measureXml.DocumentElement.GetValueAsStringNullable("@asz"));
                    MeasureQueryResponse.Jarmu jarmu = null;
                    if (!string.IsNullOrWhiteSpace(rsz))
                        jarmu = jarmuvek.Find(x => x.rendszam == rsz);
                    if (jarmu == null && !string.IsNullOrWhiteSpace(asz))
                        jarmu = jarmuvek.Find(x => x.alvazszam == asz);
                    if (jarmu == null)
                        jarmu = new MeasureQueryResponse.Jarmu() { meresek = new List<MeasureQueryResponse.Meres>() };
                    // Vehicle fields are filled only while blank, so the first non-blank value
                    // among a vehicle's rows wins.
                    if (string.IsNullOrWhiteSpace(jarmu.rendszam))
                        jarmu.rendszam = rsz;
                    if (string.IsNullOrWhiteSpace(jarmu.alvazszam))
                        jarmu.alvazszam = asz;

                    if (string.IsNullOrWhiteSpace(jarmu.gyartmany))
                    {
                        int? gykod = measureXml.DocumentElement.GetValueAsInt32Nullable("@gykod");
                        // An unknown code leaves gyartmany blank, so a later row of the same
                        // vehicle can still fill it.
                        if (gykod != null && gySzotar.ContainsKey((int)gykod))
                            jarmu.gyartmany = gySzotar[(int)gykod];
                    }
                    if (string.IsNullOrWhiteSpace(jarmu.tipus))
                        jarmu.tipus = NullIfEmpty(measureXml.DocumentElement.GetValueAsStringNullable("@tip"));
                    if (string.IsNullOrWhiteSpace(jarmu.kerMegnev))
                        jarmu.kerMegnev = NullIfEmpty(measureXml.DocumentElement.GetValueAsStringNullable("@ker"));
                    if (string.IsNullOrWhiteSpace(jarmu.kategoria))
                    {
                        int? katKod = measureXml.DocumentElement.GetValueAsInt32Nullable("@katkod");
                        if (katKod != null && katSzotar.ContainsKey((int)katKod))
                            jarmu.kategoria = katSzotar[(int)katKod];
                    }
                    if (!jarmuvek.Contains(jarmu))
                        jarmuvek.Add(jarmu);

                    // OK, most már létezik jarmu... lessünk a mérésre:
                    MeasureQueryResponse.Meres meres = new MeasureQueryResponse.Meres();
                    meres.hatosagi = NullIfEmpty(measureXml.DocumentElement.GetValueAsStringNullable("@hat"));
                    meres.fajta = NullIfEmpty(measureXml.DocumentElement.GetValueAsStringNullable("@vfaj"));
                    meres.tipus = NullIfEmpty(measureXml.DocumentElement.GetValueAsStringNullable("@vtip"));
                    meres.minosites = NullIfEmpty(measureXml.DocumentElement.GetValueAsStringNullable("@minos"));
                    meres.datum = NullIfEmpty(measureXml.DocumentElement.GetValueAsStringNullable("@datum"));

                    // Most meg hozzádjuk az aktuális járműhöz:
                    jarmu.meresek.Add(meres);
                }

                // Newtonsoft.Json writes null properties by default, so hiba appears as null.
                return JsonConvert.SerializeObject(new MeasureQueryResponse { jarmuvek = jarmuvek });
            }
            catch (Exception ex)
            {
                Log.Add(ex);
                return ComposeResponseBodyWithError(500, response);
            }
        }

        /// <summary>
        /// Returns null for null, empty or whitespace-only text; otherwise the text with
        /// surrounding whitespace removed.
        /// </summary>
        private string NullIfEmpty(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            return text.Trim();
        }

        /// <summary>
        /// Returns a body with only hiba set; a code without its own case gets the generic text.
        /// </summary>
        string ComposeResponseBodyWithError(int errorCode, HttpListenerResponse response)
        {
            response.StatusCode = errorCode;
            MeasureQueryResponse measureQueryResponse = new MeasureQueryResponse();
            switch(errorCode)
            {
                case 400: measureQueryResponse.hiba = "Hibás szintaktikájú dátum paraméterek."; break;
                case 422: measureQueryResponse.hiba = "A paraméterben megadott dátum-intervallum nem esik bele az engedélyezett tartományba (max. 3 hónap 2010 és 2049 között)."; break;
                case 429: measureQueryResponse.hiba = "Túl sok kérés. Csak egy kérést szolgálok ki minden 10 másodpercben."; break;
                case 444: measureQueryResponse.hiba = "Nincs válasz. A megadott dátum-intervallumban egyetlen mérés sem történt."; break; // Talán a 204-nek felelne meg leginkább, de nem lehet mivel opcionálisan várunk tartalmat.
                case 500: measureQueryResponse.hiba = "Szerver belső hiba miatt nem tudom kiszolgálni a kérést."; break;
                case 503: measureQueryResponse.hiba = "A mérés lekérdezés szolgáltatás nincs engedélyezve a szerveren."; break;
                default: measureQueryResponse.hiba = "Ismeretlen hiba."; break;
            }
            return JsonConvert.SerializeObject(measureQueryResponse);
        }
    }
}
