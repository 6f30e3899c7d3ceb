/*
 * Reads per-side axle load from the same serial electronics as the suspension driver, but without
 * relays or a timer. SetMesAndStart loads the channel, zero-offset and multiplier settings, then
 * sends the setup followed by "OE" and "MEB". Each "MEB" packet with a valid CRC is parsed,
 * optionally filtered and scaled, and raised through WeightDataReceived as SuspensionData. Enable
 * opens the port from COM_PORT, and Disable sends "STO", waits 200 ms and disables the base.
 */
using EldaTo.Toolbox;
using EldaTo.Log;
using System;  
using System.Windows.Forms;
using System.IO.Ports;
using System.Threading;

namespace EldaTo.Hardware.Drivers  
{  
    public class PveWeightTesterDriver: PveDriver, IWeightTesterDriver
    {        
        /// <summary>
        /// Created by EnableFilters on the first packet after Version is known; separate instances
        /// keep the left and right sample streams apart.
        /// </summary>
        private IButterworthFilter ButterworthFilterWeightLeftAnalog;
        private IButterworthFilter ButterworthFilterWeightRightAnalog;
        /// <summary>
        /// These zero offsets come from the TengelyTerhelésBal and TengelyTerhelésJobb keys, not
        /// from the ones the suspension driver uses.
        /// </summary>
        private int NullWeightLeft;
        private int NullWeightRight;
        private double MultiplierWeightLeft = 1;
        private double MultiplierWeightRight = 1;        
        
        
        public event SuspensionDataReceivedEventHandler WeightDataReceived;


        public PveWeightTesterDriver()
        {
            PacketReceived += new SerialDriver.PacketReceivedEventHandler(PveWeightTesterDriver_PacketReceived);
        }

        protected override void SetMesAndStart()
        {
            // The ini file is the executable path with its extension replaced by ".ini".
            IniFile MAindIni = new IniFile(System.IO.Path.ChangeExtension(Application.ExecutablePath, ".ini"));
            int AxleNum = 0;
            int ChannelTyresLeft = 0;
            int ChannelTyresRight = 1;

            // Only the exact text "true", in any letter case, sets X2; it becomes the first setup
            // field as 1 or 0.
            X2 = (Config.SelectSingleNode("X2/@ERTEK").Value.ToLower() == "true");            
            ChannelTyresLeft = Convert.ToInt32(Config.SelectSingleNode("ELEKTRONIKA/CSATORNA_TALPERO_BAL/@ERTEK").Value);
            ChannelTyresRight = Convert.ToInt32(Config.SelectSingleNode("ELEKTRONIKA/CSATORNA_TALPERO_JOBB/@ERTEK").Value);
            
            NullWeightLeft = MAindIni.GetInt32("Nullázás", "TengelyTerhelésBal", 0);
            NullWeightRight = MAindIni.GetInt32("Nullázás", "TengelyTerhelésJobb", 0);

            // A comma is replaced by a dot so "0,5" and "0.5" both parse as 0.5 under the
            // invariant culture.
            MultiplierWeightLeft = Convert.ToDouble(Config.SelectSingleNode("ELEKTRONIKA/SZORZO_TALPERO_BAL/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            MultiplierWeightRight = Convert.ToDouble(Config.SelectSingleNode("ELEKTRONIKA/SZORZO_TALPERO_JOBB/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);



            if (X2) AxleNum=1;
            else AxleNum=0;
            
            // The field order is axle, right channel, left channel, then two fixed values, each
            // formatted by IntToHexStr with width 1.
            Send(string.Format("MES({0},{1},{2},{3},{4})", 
                IntToHexStr(AxleNum, 1), 
                IntToHexStr(ChannelTyresRight, 1), 
                IntToHexStr(ChannelTyresLeft, 1), 
                IntToHexStr(8, 1), 
                IntToHexStr(0,1)));



            // These two sends follow the setup command, so the device receives its channel
            // settings first.
            Send("OE");
            Send("MEB"); 
        }
        
        
        public void Enable()
        {

            if (!IsEnabled)
            {
                // The IsEnabled guard makes a repeated Enable a no-op, and Initialize runs before
                // base.Enable.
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
                // The stop command is sent while the base is still enabled; the 200 ms sleep
                // blocks the calling thread.
                Send("STO");
                Thread.Sleep(200);
                base.Disable();
            }
        }        
        
        private void EnableFilters()
        {
            FiltersAreActive = true;

            // The filter class depends on Version.Major: 3 or more, exactly 2, or anything lower.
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



        private void PveWeightTesterDriver_PacketReceived(object sender, PacketReceivedEventArgs e)
        {
            // The filters are chosen once, on the first packet that arrives with FilteringEnabled
            // set and Version available.
            if (FilteringEnabled && Version != null && !FiltersAreActive) EnableFilters();
            SuspensionData D = new SuspensionData(DinData);
            // Any other packet type, or an "MEB" packet whose CRC fails, is dropped without an
            // event.
            if (e.Packet.StartsWith("MEB") && CRCOK(e.Packet))
            {                
                // Characters 3–5 carry the left raw value and 6–8 the right.
                int DeltaL = HexStrToInt(e.Packet.Substring(3, 3));
                int DeltaR = HexStrToInt(e.Packet.Substring(6, 3));

                if (FilteringEnabled && FiltersAreActive)
                {
                    // The filter output is rounded back to int, so the weight calculation below
                    // always starts from whole numbers.
                    DeltaL = Convert.ToInt32(ButterworthFilterWeightLeftAnalog.Filtered(DeltaL));
                    DeltaR = Convert.ToInt32(ButterworthFilterWeightRightAnalog.Filtered(DeltaR));
                }

                // A terhelés 0,1 kN-os súlypontban
                int WeightL = Convert.ToInt32((DeltaL - NullWeightLeft) * MultiplierWeightLeft);
                // Weight = (raw − offset) × multiplier, rounded, e.g. raw 420, offset 20 and
                // multiplier 1.5 give 600.
                int WeightR = Convert.ToInt32((DeltaR - NullWeightRight) * MultiplierWeightRight);                

                // fogadott adatot, mint Dinamikadatot visszaadja
                D.Side.Add(Side.Left, new SuspensionDataSide(WeightL, DeltaL)); 
                D.Side.Add(Side.Right, new SuspensionDataSide(WeightR, DeltaR));
                // The time is the moment the packet is handled, taken from App.TickCount.
                D.time = App.TickCount;
                
                // This event passes SuspensionData even though it carries weights.
                if (WeightDataReceived != null) WeightDataReceived(this, new SuspensionDataReceivedEventArgs(D));
            }            
        }
        
    }
}
