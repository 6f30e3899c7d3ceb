using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using VelteRa3.Utility;
using VelteRa3Host;
using Xunit;

namespace Host.Tests
{
    [Collection("Host")]
    public class UdpTests
    {
        /// <summary>
        /// The answers below treat this fingerprint as known (TRUE), unlike FFFF.
        /// </summary>
        const string SeedMachine = "00000000000000000000000000000001";

        /// <summary>
        /// The responder reopens its port after every answer, so a question sent meanwhile is lost: asked again.
        /// </summary>
        static string Ask(string question)
        {
            // Allows up to three tries: the filter swallows a timeout on the first two so the
            // question is sent again, and a third timeout throws out of the test.
            for (int attempt = 1; ; attempt++)
            {
                using (UdpClient udp = new UdpClient())
                {
                    // A lost question costs one second before the next try.
                    udp.Client.ReceiveTimeout = 1000;
                    byte[] data = Encoding.UTF8.GetBytes(question);
                    udp.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, 10255));
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    try
                    {
                        return Encoding.UTF8.GetString(udp.Receive(ref from));
                    }
                    catch (SocketException) when (attempt < 3)
                    {
                    }
                }
            }
        }

        [Fact]
        public void CertificateAnswersFindTheHostAndTheDuplicateCheck()
        {
            udpHostCertificate responder = new udpHostCertificate();
            try
            {
                SearchHost search = new SearchHost(null);
                search.FindHosts(SeedMachine, "", 1000);
                Assert.Contains("127.0.0.1", search.AllHost);

                MultiHostChecker checker = new MultiHostChecker();
                checker.start();
                // The checker is started and stopped around this wait, so a name must arrive
                // before stop is called.
                Assert.True(HostFixture.WaitFor(() => checker.otherHostName != ""));
                checker.stop();

                // The machines of the site KONFIG (LOKALIS/GEP) are looked up by fingerprint and product code.
                string name = Environment.GetEnvironmentVariable("COMPUTERNAME") ?? Environment.MachineName;
                Assert.Equal(name, checker.otherHostName);
                Assert.Equal("OK|" + name + "|TRUE", Ask("CertificateWithFP " + SeedMachine));
                Assert.Equal("OK|" + name + "|FALSE", Ask("CertificateWithFP FFFF"));
                // The Certificate form needs a field and a pipe before the fingerprint; without
                // them the answer begins with ERROR.
                Assert.Equal("OK|" + name + "|FALSE|TRUE", Ask("Certificate X|" + SeedMachine));
                Assert.StartsWith("ERROR|", Ask("Certificate " + SeedMachine));
            }
            finally
            {
                responder.Dispose();
            }
        }
    }
}
