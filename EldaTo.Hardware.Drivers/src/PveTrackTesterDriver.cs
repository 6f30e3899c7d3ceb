/*
 * Drives a serial track tester that reports a single shift value. Enable rereads the SZORZO
 * multiplier and opens the port. SetMesAndStart sends "OE" then "MEC". Each "MEC" packet with a
 * valid CRC is answered with "OE()" and raised as TrackData scaled by the multiplier, and Disable
 * sends "STO" and waits 200 ms before base.Disable.
 */
using EldaTo.Toolbox;
using EldaTo.Log;
using System;  
using System.Windows.Forms;
using System.IO.Ports;
using System.Threading;

namespace EldaTo.Hardware.Drivers  
{  
    public class PveTrackTesterDriver: PveDriver , ITrackTesterDriver
    {
        private double Multiplier = 1;
        
        public event TrackDataReceivedEventHandler TrackDataReceived;        
        
        public PveTrackTesterDriver()
        {
            PacketReceived += new SerialDriver.PacketReceivedEventHandler(PveTrackTesterDriver_PacketReceived);  
        }

        /// <summary>
        /// No setup command is sent here, only the two start commands in this order.
        /// </summary>
        protected override void SetMesAndStart()
        {
            Send("OE");
            Send("MEC"); 
        }
        
        
        public void Enable()
        {

            if (!IsEnabled)
            {
                // The multiplier is read again on every Enable, so config changes apply without
                // restarting. The dot is parsed with the invariant culture.
                Multiplier = Convert.ToDouble(Config.SelectSingleNode("SZORZO/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                Initialize(Config.SelectSingleNode("COM_PORT/@ERTEK").Value,
                            57600,
                            Parity.None,
                            8,
                            StopBits.One,
                            '<',
                            '>',
                            0);
                base.Enable();
            }
        }

        
        public void Disable()
        {
            if (IsEnabled)
            {
                Send("STO");
                Thread.Sleep(200);
                base.Disable();
            }
        }        

        
        private void PveTrackTesterDriver_PacketReceived(object sender, PacketReceivedEventArgs e)
        {
            // The TrackData object is built for every packet, but only "MEC" packets with a valid
            // CRC reach the event.
            TrackData D = new TrackData(DinData);
            if (e.Packet.StartsWith("MEC") && CRCOK(e.Packet))
            {
                // The reply goes out before the data is parsed and raised.
                Send("OE()");

                D.ShiftAnalog = HexStrToInt(e.Packet.Substring(3, 3));
                // Shift is the raw reading times the multiplier without rounding, e.g. raw 250
                // with multiplier 0.2 gives 50.
                D.Shift = D.ShiftAnalog * Multiplier; 
                D.time = App.TickCount;

                if (TrackDataReceived != null) TrackDataReceived(this, new TrackDataReceivedEventArgs(D));
            }
        }
    }
}
