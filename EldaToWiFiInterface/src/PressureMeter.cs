using System;
using System.Net;

namespace EldaToWiFiInterface
{
    /// <summary>
    /// One configured WiFi pressure transducer ([PressureMeterN] of driver.eldatowifi.ini) and its last packet.
    /// </summary>
    public class PressureMeter
    {
        public int Number { get; set; }
        public int PacketID { get; set; }
        public double PressureAD { get; set; }
        public double Voltage { get; set; }
        public IPAddress IP { get; set; }
        public DateTime LastDataTime { get; set; }
        public DateTime PenultDataTime { get; set; }
        public DeviceStatus Status { get; set; }
    }
}
