/*
 * Exercises the BaseX client classes against the AT3DB database on the fixture's server. The first
 * test runs a full insert, read, replace, count and delete cycle on rows keyed by a fresh GUID.
 * The second sends a malformed query that must throw without ending the session. The third logs in
 * with a wrong password, which must be refused.
 */
using System;
using System.IO;
using System.Xml;
using EldaTo.DataBase;
using Xunit;

namespace DataBase.Tests
{
    public class BaseXTests : IClassFixture<BaseXServer>
    {
        private static IBaseX Open()
        {
            // 1984 is the BaseX server's default port.
            return new OldBaseX(BaseXServer.Host, 1984, "AT3DB", BaseXServer.User, BaseXServer.Password);
        }

        [Fact]
        public void InsertQueryReplaceCountDelete()
        {
            // A GUID key without hyphens keeps rows from other runs out of every query here.
            string id = Guid.NewGuid().ToString("N");
            IBaseX db = Open();
            try
            {
                // With arguments, the {0} placeholders are replaced by the values.
                db.Query("insert node <TESZT AZONOSITO=\"{0}\" NEV=\"első\" /> into ROOT", id);
                XmlDocument[] docs = db.QueryToXml("ROOT/TESZT[@AZONOSITO = '{0}']", id);
                Assert.Single(docs);
                Assert.Equal("első", docs[0].DocumentElement.GetAttribute("NEV"));

                // Single quotes are doubled, as a single-quoted XQuery string literal requires;
                // the read-back shows one quote stored.
                db.Query("replace value of node ROOT/TESZT[@AZONOSITO = '{0}']/@NEV with '{1}'", id, "má'sik".Replace("'", "''"));
                Assert.Equal(new[] { "má'sik" }, db.QueryToStr("data(ROOT/TESZT[@AZONOSITO = '{0}']/@NEV)", id));

                db.Query("insert node <TESZT AZONOSITO=\"{0}\" /> into ROOT", id);
                // Two rows now share the key, and the query returns one @AZONOSITO per row, giving
                // 2.
                Assert.Equal(2, db.QueryResultCount("for $m in ROOT/TESZT[@AZONOSITO = '{0}'] return $m/@AZONOSITO", id));
                // Without arguments the query is sent as it is, XQuery braces included.
                Assert.Equal("2", db.QueryToXml("<DB>{ count(ROOT/TESZT[@AZONOSITO = '" + id + "']) }</DB>")[0].DocumentElement.InnerText);

                db.Query("delete node ROOT/TESZT[@AZONOSITO = '{0}']", id);
                // After deletion, the count is 0, and both QueryToXml and QueryToStr return null
                // rather than empty arrays.
                Assert.Equal(0, db.QueryResultCount("ROOT/TESZT[@AZONOSITO = '{0}']", id));
                Assert.Null(db.QueryToXml("ROOT/TESZT[@AZONOSITO = '{0}']", id));
                Assert.Null(db.QueryToStr("ROOT/TESZT[@AZONOSITO = '{0}']", id));
            }
            finally
            {
                db.Close();
            }
        }

        [Fact]
        public void FaultyQueryThrowsAndSessionGoesOn()
        {
            IBaseX db = Open();
            try
            {
                Assert.Throws<IOException>(() => db.Query("delete node ROOT/["));
                // A ROOT count of 1 shows the same session still answers after the error.
                Assert.Equal(1, db.QueryResultCount("ROOT"));
            }
            finally
            {
                db.Close();
            }
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            // NewBaseX must refuse the wrong password while the object is being constructed, with
            // UnauthorizedAccessException.
            Assert.Throws<UnauthorizedAccessException>(() => new NewBaseX(BaseXServer.Host, 1984, "PRSDB", BaseXServer.User, "wrong"));
        }
    }
}
