using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EldaTo.Log;
using EldaTo.Toolbox;

namespace VelteRa3.Utility
{
    /// <summary>
    /// Client side of the host's UDP certificate responder (port 10255): sends
    /// "Certificate productlicense|fingerprint" and collects the addresses of the hosts that answer
    /// "OK|name|...".
    /// </summary>
    public class SearchHost
    {
        public const int Port = 10255;

        /// <summary>
        /// Where the request is sent: VelteRa3.ini [beallitasok] HostSearchAddress, e.g.
        /// 255.255.255.255 to search the whole lane network; without it the local machine.
        /// </summary>
        public static string SearchAddress
        {
            get
            {
                string IniFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VelteRa3.ini");
                return new IniFile(IniFilePath).GetString("beallitasok", "HostSearchAddress", "127.0.0.1");
            }
        }

        public List<string> AllHost { get; private set; }

        public SearchHost(SynchronizationContext Context)
        {
            AllHost = new List<string>();
        }

        /// <summary>
        /// Blocks for Time milliseconds, gathering every answering host once.
        /// </summary>
        public void FindHosts(string FingerPrint, string ProductLicense, int Time)
        {
            AllHost.Clear();
            using (UdpClient udp = new UdpClient())
            {
                udp.EnableBroadcast = true;
                IPEndPoint Target = new IPEndPoint(IPAddress.Parse(SearchAddress), Port);
                byte[] send = Encoding.UTF8.GetBytes("Certificate " + ProductLicense + "|" + FingerPrint);
                Log.Add("Searching host on {0}.", Target);
                udp.Send(send, send.Length, Target);
                DateTime End = DateTime.Now.AddMilliseconds(Time);
                while (DateTime.Now < End)
                {
                    udp.Client.ReceiveTimeout = Math.Max(1, (int)(End - DateTime.Now).TotalMilliseconds);
                    IPEndPoint From = new IPEndPoint(IPAddress.Any, 0);
                    string Answer;
                    try
                    {
                        Answer = Encoding.UTF8.GetString(udp.Receive(ref From));
                    }
                    catch (SocketException)
                    {
                        break;
                    }
                    if (Answer.StartsWith("OK|") && !AllHost.Contains(From.Address.ToString()))
                    {
                        Log.Add("Host found: {0} ({1}).", From.Address, Answer);
                        AllHost.Add(From.Address.ToString());
                    }
                }
            }
        }
    }
}
