/*
 * Checks the measurement export HTTP endpoint end to end against the database. A worksheet with
 * one ZOLDKARTYA measurement dated today is inserted first. ADATCSERE_AKTIV is then set to true in
 * the non-default KONFIG, and the port is read from the same KONFIG, both before
 * MeasureQueryServer.Start. The requests expect 400, 422, 200 with JSON, and then 429. The finally
 * block stops the server, clears the flag and deletes the worksheet.
 */
using System;
using System.Linq;
using System.Net.Http;
using EldaTo.DataBase;
using Newtonsoft.Json;
using VelteRa3.Utility;
using VelteRa3Host;
using Xunit;

namespace Host.Tests
{
    [Collection("Host")]
    public class MeasureQueryTests
    {
        [Fact]
        public void ExportAnswersJsonAndRefusesBadRequests()
        {
            IBaseX db = HostFixture.Db();
            // The fresh worksheet ID also builds the plate MQS{id}, so this vehicle can be picked
            // out of the export by rendszam.
            string id = AT3DB_Access.GenerateNewWorksheetID(db).ToString();
            // The same date is used as the measurement's KELT and as both tol and ig, so the
            // record falls inside the queried range.
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            db.Query("insert node <MUNKALAP AZONOSITO=\"{0}\"><VIZSGALATOK><VIZSGALAT><JARMU RENDSZAM=\"MQS{0}\" GYARTMANY_KOD=\"00101\" /><MERESEK><MUSZAKI_VIZSGA><ZOLDKARTYA>" +
                "<MERES MERES_TIPUS=\"Hatósági\" MINOSITES=\"Alkalmas\" KELT=\"{1}T10:00:00\" /></ZOLDKARTYA></MUSZAKI_VIZSGA></MERESEK></VIZSGALAT></VIZSGALATOK></MUNKALAP> into ROOT", id, today);
            const string active = "ROOT/KONFIG[@AZONOSITO != 'default']/GLOBALIS/SYMBOL/ADATCSERE_AKTIV/@ERTEK";
            db.Query("replace value of node " + active + " with 'true'");
            string url = "http://127.0.0.1:" + db.QueryToStr("data(ROOT/KONFIG[@AZONOSITO != 'default']/GLOBALIS/SYMBOL/ADATCSERE_PORT/@ERTEK)")[0] + "/meresek/";
            try
            {
                MeasureQueryServer.Start();
                using (HttpClient http = new HttpClient())
                {
                    Func<string, HttpResponseMessage> get = query => http.GetAsync(url + query).Result;
                    // A malformed date (month 13, day 45) gives 400, while a valid 2020 range
                    // gives 422.
                    Assert.Equal(400, (int)get("?tol=2025-13-45&ig=" + today).StatusCode);
                    Assert.Equal(422, (int)get("?tol=2020-01-01&ig=2020-12-31").StatusCode);

                    HttpResponseMessage answer = get("?tol=" + today + "&ig=" + today);
                    Assert.Equal(200, (int)answer.StatusCode);
                    MeasureQueryResponse response = JsonConvert.DeserializeObject<MeasureQueryResponse>(answer.Content.ReadAsStringAsync().Result);
                    // Single fails the test if this plate is missing or appears twice.
                    MeasureQueryResponse.Jarmu jarmu = response.jarmuvek.Single(j => j.rendszam == "MQS" + id);
                    Assert.Equal("VOLKSWAGEN", jarmu.gyartmany);
                    Assert.Equal("ZOLDKARTYA", jarmu.meresek.Single().fajta);
                    Assert.Equal("Alkalmas", jarmu.meresek.Single().minosites);

                    // One answered query per 10 s.
                    Assert.Equal(429, (int)get("?tol=" + today + "&ig=" + today).StatusCode);
                }
            }
            finally
            {
                MeasureQueryServer.Stop();
                db.Query("replace value of node " + active + " with 'false'");
                db.Query("delete node ROOT/MUNKALAP[@AZONOSITO = '{0}']", id);
                db.Close();
            }
        }
    }
}
