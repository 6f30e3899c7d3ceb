/*
 * Describes one site as an organization that owns lists of clients, users and features. It also
 * holds a hardware key ID, a product code, several boolean flags, a photo date format and an exam
 * result port. The two lookups scan the client list in order and return the first match, or null
 * when nothing matches.
 */
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    public class Site : Organization
    {
        public Site() : base()
        {
            // Only Clients is created here. Users and Features stay null until assigned, so code
            // that reads them must handle null.
            Clients = new System.ComponentModel.BindingList<Client>();
        }


        public System.ComponentModel.BindingList<Client> Clients { get => _Clients; set=> SetAndNotifyList(ref value, ref _Clients, nameof(Clients), ref ClientsChanged); }
        private System.ComponentModel.BindingList<Client> _Clients;
                private System.ComponentModel.ListChangedEventHandler ClientsChanged = null;

        public string HardwareKey_ID { get => _HardwareKey_ID; set => SetAndNotify(ref value, ref _HardwareKey_ID, nameof(HardwareKey_ID)); }
        private string _HardwareKey_ID;

        public string ProductCode { get => _ProductCode; set => SetAndNotify(ref value, ref _ProductCode, nameof(ProductCode)); }
        private string _ProductCode;

        public System.ComponentModel.BindingList<User> Users { get => _Users; set=> SetAndNotifyList(ref value, ref _Users, nameof(Users), ref UsersChanged); }
        private System.ComponentModel.BindingList<User> _Users;
                private System.ComponentModel.ListChangedEventHandler UsersChanged = null;

        public System.ComponentModel.BindingList<Feature> Features { get => _Features; set=> SetAndNotifyList(ref value, ref _Features, nameof(Features), ref FeaturesChanged); }
        private System.ComponentModel.BindingList<Feature> _Features;
                private System.ComponentModel.ListChangedEventHandler FeaturesChanged = null;

        public bool AutoPolling { get => _AutoPolling; set=> SetAndNotify(ref value, ref _AutoPolling, nameof(AutoPolling)); }
        private bool _AutoPolling;

        public bool SendOnePic { get => _SendOnePic; set=> SetAndNotify(ref value, ref _SendOnePic, nameof(SendOnePic)); }
        private bool _SendOnePic;

        public bool TimeOnCert { get => _TimeOnCert; set=> SetAndNotify(ref value, ref _TimeOnCert, nameof(TimeOnCert)); }
        private bool _TimeOnCert;

        public PhotoDateFormat PhotoDate { get => _PhotoDate; set=> SetAndNotify(ref value, ref _PhotoDate, nameof(PhotoDate)); }
        private PhotoDateFormat _PhotoDate;

        public bool TeamViewerCleanup { get => _TeamViewerCleanup; set=> SetAndNotify(ref value, ref _TeamViewerCleanup, nameof(TeamViewerCleanup)); }
        private bool _TeamViewerCleanup;

        public bool ExamResultExport { get => _ExamResultExport; set=> SetAndNotify(ref value, ref _ExamResultExport, nameof(ExamResultExport)); }
        private bool _ExamResultExport;

        public int ExamResultPort { get => _ExamResultPort; set=> SetAndNotify(ref value, ref _ExamResultPort, nameof(ExamResultPort)); }
        private int _ExamResultPort;



        /// <summary>
        /// Compares the id with each client's Code in list order and returns the first exact match.
        /// Later duplicates are never reached, and an unknown id gives null.
        /// </summary>
        public Client GetClientById(string id)
        {
            foreach (Client client in this.Clients)
            {
                if (client.Code == id)
                {
                    return client;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches on the last IP address recorded for each client, and the first match wins. A
        /// client whose address was never set holds null, so passing null returns the first such
        /// client.
        /// </summary>
        public Client GetClientByIp(string ip)
        {
            foreach (Client client in this.Clients)
            {
                if (client.LastIpAddress == ip)
                {
                    return client;
                }
            }
            return null;
        }
    }
}
