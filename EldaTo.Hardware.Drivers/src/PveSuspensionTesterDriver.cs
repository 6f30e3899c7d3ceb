/*
 * Drives a serial suspension tester. Enable opens the port named by COM_PORT. SetMesAndStart loads
 * per-side zero offsets and multipliers, then sends the measurement setup followed by "OE" and
 * "MEB". Each incoming "MEB" packet with a valid CRC becomes a SuspensionData event. Start
 * switches on at most one of 16 relay positions for the chosen side and arms StartingTimer. When
 * that timer ticks, or Stop is called, every relay is cleared, RelaysChanged reports the all-zero
 * string and Stopped is raised. The filters are chosen on the first packet after Version is known,
 * and then keep running on every later sample.
 */
using EldaTo.Toolbox;
using EldaTo.Log;
using System;  
using System.Windows.Forms;
using System.IO.Ports;
using System.Threading;

namespace EldaTo.Hardware.Drivers  
{  
    public class PveSuspensionTesterDriver: PveDriver, ISuspensionTesterDriver
    {
        /// <summary>
        /// Created only in EnableFilters, so they stay null until then; each side has its own
        /// instance, so the samples of one side never pass through the other side's filter.
        /// </summary>
        private IButterworthFilter ButterworthFilterWeightLeftAnalog;
        private IButterworthFilter ButterworthFilterWeightRightAnalog;
        /// <summary>
        /// Relay indexes start at 0 and 1 but are overwritten in SetMesAndStart; Start uses them as
        /// positions in a 16-character relay string.
        /// </summary>
        private int RelayLeft;
        private int RelayRight = 1;
        /// <summary>
        /// Raw zero offsets that are subtracted from each reading before the multiplier is applied.
        /// </summary>
        private int NullWeightLeft;
        private int NullWeightRight;
        private double MultiplierWeightLeft = 1;
        private double MultiplierWeightRight = 1;
        
        /// <summary>
        /// A WinForms timer, so its Tick runs on the UI message loop; its interval is set in
        /// SetMesAndStart and it is armed by Start.
        /// </summary>
        private System.Windows.Forms.Timer StartingTimer;
        public event StoppedEventHandler Stopped;
        
        public delegate void RelaysChangedEventHandler(object sender, RelaysChangedEventArgs e);
        public event RelaysChangedEventHandler RelaysChanged;        
        public event SuspensionDataReceivedEventHandler SuspensionDataReceived;


        public PveSuspensionTesterDriver()
        {
            StartingTimer = new System.Windows.Forms.Timer();
            StartingTimer.Tick += new EventHandler(StartingTimer_Tick);
            
            PacketReceived += new SerialDriver.PacketReceivedEventHandler(PveSuspensionTesterDriver_PacketReceived);
        }

        protected override void SetMesAndStart()
        {
            // The ini file sits next to the executable with the extension swapped, e.g. a program
            // at C:\x\app.exe reads C:\x\app.ini.
            IniFile MAindIni = new IniFile(System.IO.Path.ChangeExtension(Application.ExecutablePath, ".ini"));
            int AxleNum = 0;
            int ChannelTyresLeft = 0;
            int ChannelTyresRight = 1;


            // The setting is in seconds and accepts either decimal separator, e.g. "2,5" becomes
            // "2.5", parses as 2.5 under the invariant culture and gives 2500 ms.
            StartingTimer.Interval = Convert.ToInt32(Convert.ToDouble(Config.SelectSingleNode("FELPORGESI_IDO/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture) * 1000);
            // Lower-casing first means "True" or "TRUE" also count; any other text gives false.
            X2 = (Config.SelectSingleNode("X2/@ERTEK").Value.ToLower() == "true");
            RelayLeft = Convert.ToInt32(Config.SelectSingleNode("ELEKTRONIKA/RELE_MOTOR_BAL/@ERTEK").Value);
            RelayRight = Convert.ToInt32(Config.SelectSingleNode("ELEKTRONIKA/RELE_MOTOR_JOBB/@ERTEK").Value);           
            ChannelTyresLeft = Convert.ToInt32(Config.SelectSingleNode("ELEKTRONIKA/CSATORNA_TALPERO_BAL/@ERTEK").Value);
            ChannelTyresRight = Convert.ToInt32(Config.SelectSingleNode("ELEKTRONIKA/CSATORNA_TALPERO_JOBB/@ERTEK").Value);
            
            NullWeightLeft = MAindIni.GetInt32("Nullázás", "LengésBal", 0);
            NullWeightRight = MAindIni.GetInt32("Nullázás", "LengésJobb", 0);

            MultiplierWeightLeft = Convert.ToDouble(Config.SelectSingleNode("ELEKTRONIKA/SZORZO_TALPERO_BAL/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            MultiplierWeightRight = Convert.ToDouble(Config.SelectSingleNode("ELEKTRONIKA/SZORZO_TALPERO_JOBB/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);



            if (X2) AxleNum=1;
            else AxleNum=0;
            
            // The setup fields go in this order: axle, right channel, left channel, then two fixed
            // values, each formatted by IntToHexStr with width 1; note that right precedes left.
            Send(string.Format("MES({0},{1},{2},{3},{4})", 
                IntToHexStr(AxleNum, 1), 
                IntToHexStr(ChannelTyresRight, 1), 
                IntToHexStr(ChannelTyresLeft, 1), 
                IntToHexStr(8, 1), 
                IntToHexStr(0,1)));



            // The setup command must go out before these two sends, because the three Send calls
            // run in sequence.
            Send("OE");
            Send("MEB"); 
        }
        
        
        public void Enable()
        {
            if (!IsEnabled)
            {
                // The port parameters go to Initialize before base.Enable; the IsEnabled guard
                // makes a repeated Enable do nothing.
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
                // The timer is stopped first so a pending tick cannot clear the relays and raise
                // Stopped after shutdown; unlike the timer path, Disable never raises Stopped.
                StartingTimer.Enabled = false;
                SendRelaySequence("0000000000000000");

                RelaysChangedData D = new RelaysChangedData();
                D.RelayStr = "0000000000000000";
                if (RelaysChanged != null) RelaysChanged(this, new RelaysChangedEventArgs(D));
                Send("STO");

                Thread.Sleep(200);
                base.Disable();
            }
        }        

        public void Start(Side Side)
        {
            if (IsEnabled)
            {
                int Relay;

                // Any Side value other than Left selects RelayRight.
                if (Side == Side.Left) Relay = RelayLeft; else Relay = RelayRight;
                
                string RelayString="";

                // Builds a 16-character string with a single "1" at the relay index, e.g.
                // RelayRight = 1 gives "0100000000000000"; an index outside 0–15 gives all zeros.
                for (int i = 0; i < 16; i++)
                    if (i == Relay) RelayString += "1"; else RelayString += "0";

                SendRelaySequence(RelayString);

                RelaysChangedData D = new RelaysChangedData();
                D.RelayStr = RelayString;
                if (RelaysChanged != null) RelaysChanged(this, new RelaysChangedEventArgs(D));

                // The timer is armed only after the relays are set, so its tick is what switches
                // them off again.
                StartingTimer.Enabled = true;
            }        
        }

        public void Stop()
        {
            // Stop reuses the tick handler, so a manual stop and a timeout clear the relays and
            // raise Stopped in the same way, whether or not the driver is enabled.
            StartingTimer_Tick(null, new EventArgs());
        }
        
        private void StartingTimer_Tick(object sender, EventArgs e)
        {
            // Disabling the timer first makes each Start produce a single tick.
            StartingTimer.Enabled = false;
            SendRelaySequence("0000000000000000");
            
            RelaysChangedData D = new RelaysChangedData();
            D.RelayStr = "0000000000000000";
            if (RelaysChanged != null) RelaysChanged(this, new RelaysChangedEventArgs(D));

            if (Stopped != null) Stopped(this, new EventArgs()); 
        }


        private void EnableFilters()
        {
            // The flag is set first so the packet handler calls this only once.
            FiltersAreActive = true;

            // The filter class depends on the firmware major version: 3 or more, exactly 2, or
            // anything lower.
            if (Version.Major >= 3)
            {
                ButterworthFilterWeightLeftAnalog = new ButterworthFilter_8_200_25();
                ButterworthFilterWeightRightAnalog = new ButterworthFilter_8_200_25();
            }
            else if (Version.Major == 2)
            {
                ButterworthFilterWeightLeftAnalog = new ButterworthFilter_8_224_25();
                ButterworthFilterWeightRightAnalog = new ButterworthFilter_8_224_25();
            }
            else
            {
                ButterworthFilterWeightLeftAnalog = new ButterworthFilter_8_237_25();
                ButterworthFilterWeightRightAnalog = new ButterworthFilter_8_237_25();
            }

        }



        private void PveSuspensionTesterDriver_PacketReceived(object sender, PacketReceivedEventArgs e)
        {
            // The filters are chosen only once Version is non-null; after FiltersAreActive is set
            // they are never replaced.
            if (FilteringEnabled && Version != null && !FiltersAreActive) EnableFilters();
            SuspensionData D = new SuspensionData(DinData);
            // Packets that are not "MEB", or whose CRC fails, are ignored and raise no event.
            if (e.Packet.StartsWith("MEB") && CRCOK(e.Packet))
            {
                
                // Characters 3–5 hold the left raw value and 6–8 the right, each converted by
                // HexStrToInt.
                int DeltaL = HexStrToInt(e.Packet.Substring(3, 3));
                int DeltaR = HexStrToInt(e.Packet.Substring(6, 3));                

                if (FilteringEnabled && FiltersAreActive)
                {
                    // The filtered output is a number converted back to int with Convert.ToInt32,
                    // which rounds halves to even.
                    DeltaL = Convert.ToInt32(ButterworthFilterWeightLeftAnalog.Filtered(DeltaL));
                    DeltaR = Convert.ToInt32(ButterworthFilterWeightRightAnalog.Filtered(DeltaR));
                }
                                             
                // A terhelés 0,1 kN-os súlypontban
                int WeightL = Convert.ToInt32((DeltaL - NullWeightLeft) * MultiplierWeightLeft);
                // Weight = (raw − zero offset) × multiplier, rounded, e.g. raw 600, offset 100 and
                // multiplier 0.5 give 250; a raw value below the offset gives a negative weight.
                int WeightR = Convert.ToInt32((DeltaR - NullWeightRight) * MultiplierWeightRight);               

                // fogadott adatot, mint Dinamikadatot visszaadja
                D.Side.Add(Side.Left, new SuspensionDataSide(WeightL, DeltaL)); 
                D.Side.Add(Side.Right, new SuspensionDataSide(WeightR, DeltaR));
                // The timestamp is taken when the packet is handled, not when the device sampled
                // it.
                D.time = App.TickCount;

                
                if (SuspensionDataReceived != null) SuspensionDataReceived(this, new SuspensionDataReceivedEventArgs(D));
            }
        }

    }
}
