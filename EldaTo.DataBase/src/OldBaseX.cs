/*
 * Speaks the BaseX client protocol over one TCP connection. The constructor logs in with an MD5
 * challenge answer and opens the database. Each public query call goes through Results, which
 * opens a query instance on the server, reads all its items and closes it. Every exchange is a run
 * of 0-terminated strings (Send, ReadString) followed by a status byte, which CheckStatus turns
 * into an IOException when it is non-zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace EldaTo.DataBase
{
    /// <summary>
    /// Client of the BaseX server protocol (TCP, port 1984 by default). The constructor logs in
    /// and opens the database, so the queries may address it relatively (ROOT/...).
    /// </summary>
    public class OldBaseX : IBaseX
    {
        private TcpClient client;
        /// <summary>
        /// Writes go straight to the network stream; reads use input, a buffer over the same
        /// stream, since replies are read byte by byte.
        /// </summary>
        private NetworkStream output;
        private BufferedStream input;

        public OldBaseX(string host, int port, string database, string user, string password)
        {
            client = new TcpClient(host, port);
            try
            {
                output = client.GetStream();
                input = new BufferedStream(output);

                // The greeting is "realm:nonce" from BaseX 8.0 on and a bare nonce before it.
                string greeting = ReadString();
                // LastIndexOf splits at the last colon: for a greeting "BaseX:123" the realm is
                // "BaseX" and the nonce "123"; with no colon the whole greeting is the nonce.
                int colon = greeting.LastIndexOf(':');
                string hash = colon < 0
                    ? Md5(Md5(password) + greeting)
                    : Md5(Md5(user + ":" + greeting.Substring(0, colon) + ":" + password) + greeting.Substring(colon + 1));
                // The login message has no command code: the user name, then the hash; the server
                // answers with a single status byte.
                Send(null, user, hash);
                if (input.ReadByte() != 0)
                {
                    throw new UnauthorizedAccessException("BaseX: access denied for " + user + ".");
                }

                Send(null, "OPEN " + database);
                // OPEN replies with a result string, which is dropped, and an info string, which
                // becomes the exception message when the status byte is non-zero.
                ReadString();
                string info = ReadString();
                if (input.ReadByte() != 0)
                {
                    throw new IOException("BaseX: " + info);
                }
            }
            catch
            {
                // Any failure during login or opening closes the socket before the exception goes
                // on.
                client.Close();
                throw;
            }
        }

        public void Query(string query, params object[] args)
        {
            Results(query, args);
        }

        public XmlDocument[] QueryToXml(string query, params object[] args)
        {
            List<string> items = Results(query, args);
            // An empty result gives null here and in QueryToStr, not an empty array, so callers
            // must check for null; QueryResultCount gives 0 instead.
            if (items.Count == 0)
            {
                return null;
            }

            XmlDocument[] result = new XmlDocument[items.Count];
            for (int i = 0; i < items.Count; i++)
            {
                result[i] = new XmlDocument();
                // Each item must be a well-formed XML document; LoadXml throws on anything else,
                // for instance a plain number.
                result[i].LoadXml(items[i]);
            }
            return result;
        }

        public string[] QueryToStr(string query, params object[] args)
        {
            List<string> items = Results(query, args);
            return items.Count == 0 ? null : items.ToArray();
        }

        public int QueryResultCount(string query, params object[] args)
        {
            return Results(query, args).Count;
        }

        public void Close()
        {
            if (client == null)
            {
                return;
            }

            try
            {
                Send(null, "EXIT");
            }
            catch (IOException)
            {
            }
            finally
            {
                client.Close();
                client = null;
            }
        }

        /// <summary>Runs the query as a query instance (QUERY, RESULTS, CLOSE) and returns its items.</summary>
        private List<string> Results(string query, object[] args)
        {
            if (args != null && args.Length > 0)
            {
                // Formatting only when there are arguments keeps XQuery braces literal otherwise;
                // with arguments, literal braces must be written {{ and }}.
                query = string.Format(query, args);
            }

            // Code 0 opens the query instance; the server answers with its id and then a status
            // byte.
            Send(0, query);
            string id = ReadString();
            CheckStatus();
            try
            {
                Send(4, id);
                List<string> items = new List<string>();
                // Each item comes as its type byte and its text; a 0 byte ends the list.
                while (input.ReadByte() > 0)
                {
                    items.Add(ReadString());
                }
                CheckStatus();
                return items;
            }
            finally
            {
                // Closing in finally frees the server-side instance even when reading the results
                // failed.
                Send(2, id);
                ReadString();
                CheckStatus();
            }
        }

        private void CheckStatus()
        {
            if (input.ReadByte() != 0)
            {
                throw new IOException("BaseX: " + ReadString());
            }
        }

        /// <summary>Sends the command code (if any) and the strings, each ended by a 0 byte.</summary>
        private void Send(byte? code, params string[] texts)
        {
            // For "a" the message is 61 00; a text holding a NUL character sends FF 00 before its
            // terminating 00.
            MemoryStream message = new MemoryStream();
            if (code.HasValue)
            {
                message.WriteByte(code.Value);
            }
            foreach (string text in texts)
            {
                foreach (byte b in Encoding.UTF8.GetBytes(text))
                {
                    // 0 and 255 are escaped by a preceding 255.
                    if (b == 0 || b == 255)
                    {
                        message.WriteByte(255);
                    }
                    message.WriteByte(b);
                }
                message.WriteByte(0);
            }
            output.Write(message.GetBuffer(), 0, (int)message.Length);
        }

        /// <summary>Reads a string ended by a 0 byte (255 escapes the next byte).</summary>
        private string ReadString()
        {
            MemoryStream text = new MemoryStream();
            int b;
            while ((b = input.ReadByte()) != 0)
            {
                if (b == 255)
                {
                    b = input.ReadByte();
                }
                if (b < 0)
                {
                    throw new IOException("BaseX: connection closed by the server.");
                }
                text.WriteByte((byte)b);
            }
            // Bytes are gathered first and decoded at the end, since one UTF-8 character can span
            // several bytes.
            return Encoding.UTF8.GetString(text.GetBuffer(), 0, (int)text.Length);
        }

        private static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder hex = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }
    }
}
