/*
 * Starts each host WCF service in-process on its own net.tcp port and exercises it through the
 * client proxies. The database and Common tests seed BaseX nodes under a unique key, then delete
 * them in finally after aborting client and host. The mutex test lets real time pass so that a
 * silent holder times out. The PRSmirror test only checks that licence calls come back refused
 * with an error code.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using EldaTo.DataBase;
using VelteRa3.Utility;
using VelteRa3.Utility.CommonGateway;
using VelteRa3.Utility.DatabaseGateway;
using VelteRa3.Utility.MutexGateway;
using VelteRa3.Utility.PRSmirrorGateway;
using VelteRa3Host;
using Xunit;

namespace Host.Tests
{
    /// <summary>
    /// The host's WCF services, each opened with frmMain's binding on a port of its own (Mono lets
    /// only one service listen on a port) and called through the VelteRa3 client contracts.
    /// Duplex clients are aborted: their Close hangs under Mono.
    /// </summary>
    [Collection("Host")]
    public class ServiceTests
    {
        /// <summary>
        /// One no-op callback object satisfies both duplex contracts, so the database and mutex
        /// clients can share it.
        /// </summary>
        class Callback : DatabaseServiceCallback, MutexServiceCallback
        {
            public void ConfigChanged() { }
            public void KokirDictionaryChanged() { }
            public void WorksheetAdded(VelteRa3.Utility.DatabaseGateway.Worksheet worksheet) { }
            public void WorksheetChanged(VelteRa3.Utility.DatabaseGateway.Worksheet worksheet) { }
            public void WorksheetRemoved(VelteRa3.Utility.DatabaseGateway.Worksheet worksheet) { }
            public void KOKIRListPollingStatusChanged(bool Active) { }
            public void MutexIsChanged(VelteRa3.Utility.MutexGateway.Mutex mutex) { }
            public string Ping() { return ""; }
        }

        /// <summary>
        /// Returns the host already opened, so a client created right after it can connect, and the
        /// caller must Abort it.
        /// </summary>
        static ServiceHost Open(Type service, Type contract, string address)
        {
            ServiceHost host = frmMain.CreateServiceHost(service, contract, address, 10);
            host.Open();
            return host;
        }

        [Fact]
        public void DatabaseHostTrayAddListStatusRemove()
        {
            IBaseX db = HostFixture.Db();
            string id = AT3DB_Access.GenerateNewWorksheetID(db).ToString();
            db.Query("insert node <MUNKALAP AZONOSITO=\"{0}\"/> into ROOT", id);
            ServiceHost host = Open(typeof(DatabaseHost), typeof(IDatabaseHost), "net.tcp://localhost:18000/Database");
            DatabaseServiceClient client = new DatabaseServiceClient(new InstanceContext(new Callback()), HostFixture.Binding(), new EndpointAddress("net.tcp://127.0.0.1:18000/Database"));
            try
            {
                // Connect is made before any worksheet call on this channel.
                client.Connect("teszt");
                Assert.Equal(id, client.WorksheetIDAdd(id).ID);
                Assert.Contains(client.WorksheetIDCollection(), w => w.ID == id);
                // A freshly added worksheet shows up in the status XML with VERSION 0.
                Assert.Contains("<WORKSHEET ID=\"" + id + "\" VERSION=\"0\"", client.GetStatus("<PARAMS/>"));

                // Removal returns true and must clear the ID from both the collection and the
                // status.
                Assert.True(client.WorksheetIDRemove(id));
                Assert.DoesNotContain(client.WorksheetIDCollection(), w => w.ID == id);
                Assert.DoesNotContain("ID=\"" + id + "\"", client.GetStatus("<PARAMS/>"));
            }
            finally
            {
                client.Abort();
                host.Abort();
                // The worksheet node is deleted even when an assert failed, so no test data stays
                // in the store.
                db.Query("delete node ROOT/MUNKALAP[@AZONOSITO = '{0}']", id);
                db.Close();
            }
        }

        [Fact]
        public void MutexHeldByOneStationRefusedToAnotherAndDroppedWhenSilent()
        {
            ServiceHost host = Open(typeof(MutexHost), typeof(IMutexHost), "net.tcp://localhost:18001/Mutex");
            MutexServiceClient client = new MutexServiceClient(new InstanceContext(new Callback()), HostFixture.Binding(), new EndpointAddress("net.tcp://127.0.0.1:18001/Mutex"));
            try
            {
                // Locking twice with the same station and client succeeds. A second station can
                // neither take nor release the lock, and the lock listing names the holder even
                // when that other station asks.
                Assert.True(client.LockMutex("MUNKALAP_1", "GEP_A", "1"));
                Assert.True(client.LockMutex("MUNKALAP_1", "GEP_A", "1"));
                Assert.False(client.LockMutex("MUNKALAP_1", "GEP_B", "1"));
                Assert.False(client.UnlockMutex("MUNKALAP_1", "GEP_B", "1"));
                Assert.Contains("WorkstationID=\"GEP_A\"", client.MutexXml("GEP_B"));
                // Station 1 with client 23 is not station 12 with client 3.
                Assert.True(client.LockMutex("MUNKALAP_2", "1", "23"));
                // Joined together, both pairs would read 123, so the holder must be matched on
                // station and client separately.
                Assert.False(client.LockMutex("MUNKALAP_2", "12", "3"));
                Assert.False(client.UnlockMutex("MUNKALAP_2", "12", "3"));

                // GEP_B keeps calling in, GEP_A is silent for more than 10 s.
                for (int i = 0; i < 12; i++)
                {
                    // Twelve one-second pauses add up to 12 s, past the 10 s limit, while GEP_B
                    // keeps calling MutexXml.
                    Thread.Sleep(1000);
                    client.MutexXml("GEP_B");
                }
                Assert.DoesNotContain("GEP_A", client.MutexXml("GEP_B"));
                // Once GEP_A's entry is gone, MUNKALAP_1 is free for GEP_B.
                Assert.True(client.LockMutex("MUNKALAP_1", "GEP_B", "1"));
            }
            finally
            {
                client.Abort();
                host.Abort();
            }
        }

        [Fact]
        public void CommonServesFileFromDatabase()
        {
            IBaseX db = HostFixture.Db();
            // A GUID in the name keeps the test FILE node from colliding with existing ones.
            string name = "Kliens/teszt-" + Guid.NewGuid().ToString("N") + ".txt";
            db.Query("insert node <FILE FILENAME=\"{0}\" DATA=\"QUJD\" CRC=\"3964322768\"/> into ROOT/FILES", name);
            // Common is resolved by name from frmMain's assembly and serves as both the service
            // and the contract type.
            Type common = typeof(frmMain).Assembly.GetType("VelteRa3Host.Common");
            ServiceHost host = Open(common, common, "net.tcp://localhost:18003/Common");
            ChannelFactory<CommonService> factory = new ChannelFactory<CommonService>(HostFixture.Binding(), new EndpointAddress("net.tcp://127.0.0.1:18003/Common"));
            try
            {
                CommonService channel = factory.CreateChannel();
                // The list carries FILENAME and CRC but not DATA, and GetFile returns DATA exactly
                // as stored.
                Assert.Contains("<FILE FILENAME=\"" + name + "\" CRC=\"3964322768\" />", channel.GetFileList());
                Assert.Equal("QUJD", channel.GetFile(name));
            }
            finally
            {
                factory.Abort();
                host.Abort();
                db.Query("delete node ROOT/FILES/FILE[@FILENAME = '{0}']", name);
                db.Close();
            }
        }

        [Fact]
        public void PRSmirrorForwardsLicenceRequestAndReturnsRefusal()
        {
            ServiceHost host = Open(typeof(PRSmirror), typeof(IPRSmirror), "net.tcp://localhost:18002/PRSmirror");
            PRSmirrorServiceClient client = new PRSmirrorServiceClient(HostFixture.Binding(), new EndpointAddress("net.tcp://127.0.0.1:18002/PRSmirror"));
            try
            {
                // Both licence calls must report a nonzero error code, and the licence request
                // also carries a fixed refusal text.
                ProductLicenseAnswer answer = client.GenerateProductLicense();
                Assert.NotEqual(0, answer.errorCodeField);
                Assert.Equal("Licenc nem adható ki.", answer.errorTextField);
                Assert.NotEqual(0, client.NewGlobalFunction(23, "admin", "admin").errorCodeField);
            }
            finally
            {
                client.Abort();
                host.Abort();
            }
        }
    }
}
