/*
 * Searches for another host instance over UDP. start runs a worker thread that sends one fixed
 * datagram to SearchAddress on port 10255 and begins an asynchronous receive. A reply of the form
 * "OK|name|…" sets otherHostName. The callback keeps listening until a name is found or stop is
 * called. stop sets a flag, closes the socket and aborts the thread.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;

using System.Threading;
using System.Data;

namespace VelteRa3Host
{
    public class MultiHostChecker
    {
        /// <summary>
        /// Reset to empty by each search; stays empty until a matching reply arrives.
        /// </summary>
        public string otherHostName = "";
        /// <summary>
        /// Where the question goes: the HostSearchAddress setting, e.g. 255.255.255.255 to search
        /// the whole lane network; without it the local machine.
        /// </summary>
        public static string SearchAddress = System.Configuration.ConfigurationManager.AppSettings["HostSearchAddress"] ?? "127.0.0.1";

        UdpClient udp = new UdpClient();
        Thread searchThread;
        /// <summary>
        /// Lets the receive callback that udp.Close completes return before calling EndReceive.
        /// </summary>
        bool stopped = false;

        public MultiHostChecker()
        {
        }


        public void start()
        {
            searchThread = new Thread(new ThreadStart(worker));
            searchThread.Start();
        }

        public void stop()
        {
            stopped = true;
            udp.Close();
            searchThread.Abort();
        }    
        
        void worker()
        {
            try
            {
                otherHostName = "";
                IPEndPoint end = new IPEndPoint(IPAddress.Parse(SearchAddress), 10255);
                byte[] send = System.Text.Encoding.UTF8.GetBytes("Certificate A|B");
                udp.Send(send, send.Length, end);
                // Any send or setup failure is swallowed, leaving otherHostName empty.
                udp.BeginReceive(Receive, new object());
            }
            catch
            { }
        }

        void Receive(IAsyncResult ar)
        {
            if (stopped)
                return;

            try
            {
                IPEndPoint ip = new IPEndPoint(IPAddress.Any, 0);
                byte[] bytes = udp.EndReceive(ar, ref ip);
                string message = Encoding.UTF8.GetString(bytes);

                // "OK|ABC|x" yields ABC; "OK|ABC" with no second bar leaves the name empty, so
                // receiving re-arms.
                if (message.StartsWith("OK|"))
                {
                    message = message.Substring(3);
                    if (message.Contains("|"))
                        otherHostName = message.Substring(0, message.IndexOf("|"));
                }
                
                if (otherHostName == "")
                {
                    udp.BeginReceive(Receive, new object());
                }
            }
            catch
            { }
        }
    }

}
