/*
 * Describes one client of an organization: its settings, its feature list, its product code and
 * fingerprint, and the last heartbeat tick and IP address it was seen with.
 */
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    public class Client : Organization
    {
        public Client() : base()
        {
            // The list starts empty rather than null, so features can be added right after
            // construction.
            Features = new System.ComponentModel.BindingList<Feature>();
        }

        public Settings Settings { get => _Settings; set=> SetAndNotify(ref value, ref _Settings, nameof(Settings)); }
        private Settings _Settings;

        public System.ComponentModel.BindingList<Feature> Features { get => _Features; set=> SetAndNotifyList(ref value, ref _Features, nameof(Features), ref FeaturesChanged); }
        private System.ComponentModel.BindingList<Feature> _Features;
                private System.ComponentModel.ListChangedEventHandler FeaturesChanged = null;

        /// <summary>
        /// LastHeartbeatTick and LastIpAddress are plain public fields, unlike the properties, so
        /// writes to them do not pass through SetAndNotify.
        /// </summary>
        public int LastHeartbeatTick = 0;

        public string LastIpAddress;

        public string ProductCode { get => _ProductCode; set=> SetAndNotify(ref value, ref _ProductCode, nameof(ProductCode)); }
        private string _ProductCode;

        public string Fingerprint { get => _Fingerprint; set=> SetAndNotify(ref value, ref _Fingerprint, nameof(Fingerprint)); }
        private string _Fingerprint;
    }
}
