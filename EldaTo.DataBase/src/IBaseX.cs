using System.Xml;

namespace EldaTo.DataBase
{
    /// <summary>
    /// A session with a BaseX server, with one database opened. The queries are XQuery (with the
    /// Update Facility) relative to the opened database; string.Format is applied only when
    /// arguments are given, as the queries themselves may hold XQuery braces.
    /// </summary>
    public interface IBaseX
    {
        /// <summary>Runs a query (typically an update) and drops its result.</summary>
        void Query(string query, params object[] args);

        /// <summary>One XmlDocument per result item; null when the result is empty.</summary>
        XmlDocument[] QueryToXml(string query, params object[] args);

        /// <summary>The serialized result items; null when the result is empty.</summary>
        string[] QueryToStr(string query, params object[] args);

        /// <summary>The number of result items.</summary>
        int QueryResultCount(string query, params object[] args);

        /// <summary>Ends the session.</summary>
        void Close();
    }
}
