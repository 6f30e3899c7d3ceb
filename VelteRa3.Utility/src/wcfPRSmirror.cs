/*
 * Opens a net.tcp client to the host's PRSmirror service when constructed and exposes it directly.
 * The binding has larger 999999-byte message limits and longer send and receive timeouts. Dispose
 * closes the client, ignoring errors.
 */
using VelteRa3.Utility.PRSmirrorGateway;
using System;
using System.ServiceModel;

namespace VelteRa3.Utility
{
    public class wcfPRSmirror : wcfBase
    {
        public wcfPRSmirror()
        {
            EndpointAddress AT3HostAddress = new EndpointAddress("net.tcp://" + HostIP + ":8000/PRSmirror");
            NetTcpBinding AT3Binding = new NetTcpBinding();

            AT3Binding.ReliableSession.Enabled = true;
            AT3Binding.Security.Mode = SecurityMode.None;
            AT3Binding.OpenTimeout = new TimeSpan(0, 0, 10);
            // TimeSpan(0, 1, 10) is 70 s, allowing slower and larger replies than the 10 s used by
            // the other clients.
            AT3Binding.ReceiveTimeout = new TimeSpan(0, 1, 10);
            AT3Binding.SendTimeout = new TimeSpan(0, 1, 10);
            AT3Binding.MaxBufferSize = 999999;

            AT3Binding.MaxReceivedMessageSize = 999999;
            AT3Binding.ReaderQuotas.MaxArrayLength = 999999;

            PRSmirrorService = new PRSmirrorServiceClient(AT3Binding, AT3HostAddress);
            PRSmirrorService.Open();
        }

        public PRSmirrorServiceClient PRSmirrorService { get; private set; }

        public override void Dispose()
        {
            try
            {
                PRSmirrorService.Close();
            }
            catch
            {
            }

            base.Dispose();
        }
    }
}
