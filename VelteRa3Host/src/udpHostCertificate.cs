/*
 * Answers UDP queries on port 10255 asking whether the local configuration has a GEP entry with a
 * given AZONOSITO or TERMEKKOD value. It replies to the sender with the computer name and
 * TRUE/FALSE flags. The constructor binds the port and starts one asynchronous receive.
 * ReceiveMessage handles a datagram and passes its text to AnswerData. Unless Dispose has run, it
 * then closes the socket and binds a new one for the next receive, retrying every two seconds
 * until binding succeeds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using EldaTo.Xml;
using VelteRa3Host;
using EldaTo.Log;

namespace VelteRa3Host
{
	public class udpHostCertificate : IDisposable
	{
        public List<string> WorkstationIDs { get; private set; }
		private UdpClient udp;
        private int Port;
		private string ComputerName = "";
        /// <summary>
        /// Marked volatile because Dispose and the receive callback run on different threads.
        /// </summary>
        private volatile bool Disposed;

		public udpHostCertificate()
		{
            WorkstationIDs = new List<string>();
			ComputerName = Environment.GetEnvironmentVariable("COMPUTERNAME") ?? Environment.MachineName;
			Port = 10255;
			try
			{
				udp = new UdpClient(Port);
			}
			catch (Exception ex)
			{
                // If the port cannot be bound, udp stays null and no receive starts, so this
                // instance never answers and Dispose does nothing.
                Log.Add(ex);
                return;
			}
			Log.Add("[UDP port ({0}) megnyitása sikeres.]", Port);
			udp.BeginReceive(new AsyncCallback(ReceiveMessage), this);
		}
		private void ReceiveMessage(IAsyncResult ar)
		{
			udpHostCertificate me = (udpHostCertificate)ar.AsyncState;
			try
			{
				IPEndPoint EndPoint = new IPEndPoint(IPAddress.Broadcast, 0);
                // Lehet Dispose-nak hívnak, akkor eldobja
                if (me.udp != null)
                {
                    // EndReceive replaces the broadcast placeholder with the sender's address, so
                    // the reply goes back to the machine that asked.
                    byte[] data = me.udp.EndReceive(ar, ref EndPoint);

                    string TextData = Encoding.UTF8.GetString(data);
                    Log.Add(data, LogLabel.OT, LogLabel.UDP);
                    string SendData = AnswerData(TextData);
                    // A null answer means an unknown command or a failed lookup, and no reply is
                    // sent.
                    if (SendData != null) 
                    {
                        Log.Add(Encoding.UTF8.GetBytes(SendData), LogLabel.IN, LogLabel.UDP);
                        data = Encoding.UTF8.GetBytes(SendData);
                        me.udp.Send(data, data.Length, EndPoint);
                    }
                }
			}
			catch (Exception ex)
			{
				// Dispose can set udp to null on another thread after the check above; that
				// NullReferenceException is dropped without logging.
				if (!(ex is NullReferenceException))
                    Log.Add(ex);
			}
            if (me.Disposed)
                return;
            // The socket is rebuilt after every datagram or error, not only after failures.
            // FirstTime only keeps the first attempt from logging a reconnect message.
            bool FirstTime = true;
            do
            {
                try
                {
                    if (me.udp != null)
                    {
                        try
                        {
                            me.udp.Close();
                        }
                        catch
                        {
                        }
                    }
                    me.udp = new UdpClient(me.Port);
                    me.udp.BeginReceive(new AsyncCallback(ReceiveMessage), this);
                    if (!FirstTime)
                        Log.Add("[Újra kapcsolódás a {0} UDP porthoz sikeres.]", Port);
                }
                catch (Exception ex) 
                {
                    Log.Add(ex);
                    me.udp = null;
                    // Waits two seconds between attempts, blocking this callback thread until the
                    // port binds again.
                    Thread.Sleep(2000);
                    FirstTime = false;
                }
            } while (me.udp == null);
		}
		private string AnswerData(string Command)
		{
            try
            {
                Command = Command.Trim();
                string Param = "";
                // Splits at the first space: "Certificate AB|CD" gives the command Certificate and
                // the parameter "AB|CD"; with no space the parameter stays empty. Command names
                // are case-sensitive, while parameters are upper-cased before being compared.
                int i = Command.IndexOf(' ');
                if (i > 0)
                {
                    Param = Command.Substring(i + 1);
                    Command = Command.Substring(0, i);
                }
                switch (Command)
                {
                    case "CertificateWithFP":
                        {
                            XmlElement LocalNode = DatabaseHost.LoadConfig().SelectSingleNode(string.Format("KONFIG/LOKALIS/GEP[AZONOSITO/@ERTEK = {0}]", XPathLiteral(Param.ToUpper()))) as XmlElement;
                            if(LocalNode != null)
                                return "OK|" + ComputerName + "|TRUE";
    						// A command with no match leaves the switch and gets the
    						// "OK|name|FALSE" reply.
    						break;
                        }
                    case "CertificateWithPL":
                        {
                            XmlElement LocalNode = DatabaseHost.LoadConfig().SelectSingleNode(string.Format("KONFIG/LOKALIS/GEP[TERMEKKOD/@ERTEK = {0}]", XPathLiteral(Param.ToUpper()))) as XmlElement;
                            if (LocalNode != null)
                                return "OK|" + ComputerName + "|TRUE";
                            break; 
                        }
                    case "Certificate":
                        {
                            XmlDocument config = DatabaseHost.LoadConfig();
                            string[] p = Param.Split('|');
                            // Both values are required; a parameter without exactly one pipe gets
                            // an error reply instead.
                            if (p.Length != 2)
                                return "ERROR|Nem megfelelő paraméter";
                            XmlElement LocalNodeTK = config.SelectSingleNode(string.Format("KONFIG/LOKALIS/GEP[TERMEKKOD/@ERTEK = {0}]", XPathLiteral(p[0].ToUpper()))) as XmlElement;
                            XmlElement LocalNodeFP = config.SelectSingleNode(string.Format("KONFIG/LOKALIS/GEP[AZONOSITO/@ERTEK = {0}]", XPathLiteral(p[1].ToUpper()))) as XmlElement;
                            // The product-code flag comes first, then the AZONOSITO flag, so a
                            // match on only the first value gives "OK|name|TRUE|FALSE".
                            return "OK|" + ComputerName + (LocalNodeTK != null ? "|TRUE" : "|FALSE") + (LocalNodeFP != null ? "|TRUE" : "|FALSE");
                        }
                    default:
                        return null;
                }
				return "OK|" + ComputerName + "|FALSE";
            }
            catch
            {
                // Any exception, such as a failed configuration load, means no reply is sent.
                return null;
            }
		}

        /// <summary>
        /// Turns a value into an XPath string literal that matches it exactly. With no double quote
        /// it is wrapped in double quotes; otherwise, with no single quote, in single quotes. A
        /// value containing both, like a"b'c, becomes concat("a", '"', "b'c").
        /// </summary>
        private static string XPathLiteral(string value)
        {
            if (value.IndexOf('"') < 0)
                return "\"" + value + "\"";
            if (value.IndexOf('\'') < 0)
                return "'" + value + "'";
            return "concat(\"" + value.Replace("\"", "\", '\"', \"") + "\")";
        }

		#region IDisposable Members

		public void Dispose()
		{
            // Set before closing, so a callback woken by the close returns instead of reopening
            // the port.
            Disposed = true;
            try
            {
                if (udp != null)
                {
                    udp.Close();
			        udp = null;
                    Log.Add("[UDP port ({0}) lezárva.]", Port);
                }
            }
            catch { }
		}

		#endregion
    }
}
