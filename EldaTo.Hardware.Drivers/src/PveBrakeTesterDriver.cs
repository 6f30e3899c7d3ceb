/*
 * Drives a serial-connected brake tester. It reads per-machine settings from the XML Config and
 * from an .ini file next to the executable, then configures measurement with the MES, OE and MEA
 * commands. Incoming DIN and MEA packets become scaled brake, turn-signal and operating-power
 * values, raised through BrakeDataReceived. Start, Stop and Braking run a step sequence through
 * one WinForms timer. With inverters the steps are a queue of MOD command strings and millisecond
 * delays; otherwise they are SOR rows from the Config relay sequence tree. Each sequence ends by
 * raising Started, Stopped or BrakingFinished, and filters are built lazily once Version is known.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;
using System.Xml;
using EldaTo.Toolbox;
using EldaTo.Log;

namespace EldaTo.Hardware.Drivers
{
    /// <summary>
    /// Brake tester driver.
    /// </summary>
    public class PveBrakeTesterDriver : PveDriver, IBrakeTesterDriver
    {
        /// <summary>
        /// Selects the relay sequence branch in GetSequenceXPath and, with inverters, the commands
        /// queued by Start. Torque is used only on the inverter path; in relay sequences it falls
        /// to the NORMAL branch.
        /// </summary>
        public enum DriveModes
        {
            Normal,
            AllWheel,
            Sperr,
            Torque,
            Tacho,
        }

        /// <summary>
        /// Decides which address gets which command. For LeftForwardRightBackward, AllWheel start
        /// writes 1 to inverterBal and 2 to inverterJobb, and Torque start configures inverterJobb
        /// before ramping inverterBal. The other direction swaps the two addresses; in relay mode
        /// it picks the JOBB_ELORE branch instead of BAL_ELORE.
        /// </summary>
        public enum AllWheelDirections
        {
            LeftForwardRightBackward,
            RightForwardLeftBackward,
        }

        /// <summary>
        /// Picks the Config section (SZEMELY, TEHER or MOTOR) for every setting. PveLengesMero
        /// matches no case in SetMesAndStart or Enable, so those methods keep their defaults and
        /// Initialize is not called.
        /// </summary>
        public enum MechTypes
        {
            CarBrakeTester,
            TruckBrakeTester,
            BikeBrakeTester,
            PveLengesMero,
        }

        /// <summary>
        /// AirPressure sets AKT to 9, takes the zero offset from ini key Nyomás and yields a
        /// two-decimal value divided by 400. PedalPower sets AKT to 8 and yields an integer.
        /// </summary>
        public enum OperatingPowers
        {
            PedalPower,
            AirPressure,
        }

        /// <summary>
        /// Public settings read afresh by SetMesAndStart, Start, Braking and GetSequenceXPath, so a
        /// change takes effect at the next call of those methods.
        /// </summary>
        public DriveModes DriveMode;
        public MechTypes MechType;
        public OperatingPowers OperatingPower;
        public AllWheelDirections AllWheelDirection;
        /// <summary>
        /// Created in EnableFilters according to Version.Major; each analog value passes through
        /// its Butterworth filter before its median filter.
        /// </summary>
        IButterworthFilter ButterworthFilterOperatingPowerAnalog;
        IButterworthFilter ButterworthFilterBrakePowerLeftAnalog;
        IButterworthFilter ButterworthFilterBrakePowerRightAnalog;
        MedianFilter MedianFilterOperatingPowerAnalog;
        MedianFilter MedianFilterBrakePowerLeftAnalog;
        MedianFilter MedianFilterBrakePowerRightAnalog;
        /// <summary>
        /// Turn-signal inputs get only a median stage, with no Butterworth filter before it.
        /// </summary>
        MedianFilter MedianFilterTurnSignalLeft;
        MedianFilter MedianFilterTurnSignalRight;

        /// <summary>
        /// Scale factors applied after the matching Null offset is subtracted; read from Config
        /// with a comma accepted as decimal separator.
        /// </summary>
        double MultiplierBrakePowerLeft = 1.0f;
        double MultiplierBrakePowerRight = 1.0f;
        double MultiplierOperatingPower = 1.0f;
        /// <summary>
        /// Raw zero offsets from the Nullázás section of the .ini file, read with 0 passed as the
        /// default.
        /// </summary>
        int NullBrakePowerLeft;
        int NullBrakePowerRight;
        int NullOperatingPower;
        /// <summary>
        /// Bits tested in each DIN byte, where a sensor reads true when its bit is clear; set in
        /// SetMesAndStart from the DW/SEN channel pair.
        /// </summary>
        int BitMaskWheelSensorLeft;
        int BitMaskWheelSensorRight;

        /// <summary>
        /// Paces every sequence step. Each tick stops it first and restarts it only when another
        /// step is due, so Enabled being true means a step is still pending.
        /// </summary>
        private Timer SequenceTimer;
        /// <summary>
        /// Config path of the running relay sequence and the 1-based SOR row last read; used only
        /// when inverteres is false.
        /// </summary>
        private string SequenceXPath = "";
        private int SequenceCounter;
        /// <summary>
        /// Chosen by Start, Stop or Braking; decides which completion event fires when the sequence
        /// runs out.
        /// </summary>
        private Operations SequenceOperation = Operations.Stopping;
        public enum Operations
        {
            Starting,
            Stopping,
            Braking,
        }

        /// <summary>
        /// Becomes true only when a Starting sequence completes, and false when a Stopping or
        /// Braking sequence completes.
        /// </summary>
        public bool IsStarted { get; private set; }

        /// <summary>
        /// Chooses which side's raw value, force and turn signal the Bike entries copy; set from
        /// MOTOR/OLDAL only for the bike tester.
        /// </summary>
        EldaTo.Toolbox.Side BikeSide;
        // inverters
        bool inverteres;
        /// <summary>
        /// Inverter addresses, formatted as two hex digits in MOD commands; the bike tester uses
        /// one address for both.
        /// </summary>
        int inverterBal;
        int inverterJobb;
        /// <summary>
        /// Sent multiplied by 100 and truncated, so 50.0 becomes 5000, or 250 in speed-mode
        /// braking.
        /// </summary>
        double inverterFrekvencia;
        int nyomatekForgatas;
        /// <summary>
        /// Sent multiplied by 10 as param 11 of group 1 in torque start and non-speed-mode braking.
        /// </summary>
        int nyomatekBefekezes;
        /// <summary>
        /// Held in milliseconds (the Config value times 1000) and split into 20 equal ramp waits
        /// during torque start.
        /// </summary>
        int nyomatekFelfutasiIdo;
        /// <summary>
        /// Index 0–15 of the only relay switched on by SetMesAndStart in inverter mode; any other
        /// value produces an all-zero relay string.
        /// </summary>
        int safetyRele;
        /// <summary>
        /// True when inverters are present and the brake type contains "forg"; selects the
        /// reduced-frequency branch of Braking.
        /// </summary>
        bool inverterSpeedModeBefekezes;
        /// <summary>
        /// Pending inverter steps. An entry starting with MOD is a command; anything else is a
        /// delay in milliseconds, or 100 if it fails to parse. Filled by Start, Stop and Braking
        /// and drained one entry per SequenceTimer_Tick.
        /// </summary>
        List<string> modbusFIFO = new List<string>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public PveBrakeTesterDriver() : base()
        {
            // A WinForms timer raises Tick through the message loop, so timed sequence steps run
            // on that thread.
            SequenceTimer = new Timer();
            SequenceTimer.Tick += SequenceTimer_Tick;

            // Every received packet goes through this handler, including the MOD replies that can
            // advance an inverter sequence early.
            PacketReceived += PveBrakeTesterDriver_PacketReceived;
        }

        /// <summary>
        /// Sets the MES parameters and calls OE and MEA.
        /// </summary>
        protected override void SetMesAndStart()
        {
            // Zero offsets come from the .ini file beside the executable; scale factors, channels
            // and inverter settings come from the XML Config.
            IniFile iniFile = new IniFile(System.IO.Path.ChangeExtension(Application.ExecutablePath, ".ini"));
            // Starting values are kept when MechType matches no case: DW 0, SEN 1, and a brake
            // type "nincs" that does not contain "forg".
            int xx2 = 0;
            int AKT = 0;
            int DW = 0;
            int SEN = 1;

            int SEN_No = 0;

            string BefekTipus = "nincs";

            switch (MechType)
            {
                case MechTypes.CarBrakeTester:
                    // Car and truck read separate left and right channels, multipliers and
                    // inverter addresses from their own section, with machine-specific ini keys
                    // for the zero offsets.
                    X2 = Config.SelectSingleNode("SZEMELY/X2/@ERTEK").Value.ToLower() == "true";
                    BefekTipus = Config.SelectSingleNode("SZEMELY/BEFEKEZES_TIPUSA/@ERTEK").Value.ToLower();
                    DW = Convert.ToInt32(Config.SelectSingleNode("SZEMELY/ELEKTRONIKA/CSATORNA_FEKERO_BAL/@ERTEK").Value);
                    SEN = Convert.ToInt32(Config.SelectSingleNode("SZEMELY/ELEKTRONIKA/CSATORNA_FEKERO_JOBB/@ERTEK").Value);
                    NullBrakePowerLeft = iniFile.GetInt32("Nullázás", "FékSzemélyBal", 0);
                    NullBrakePowerRight = iniFile.GetInt32("Nullázás", "FékSzemélyJobb", 0);
                    // The configured decimals are parsed with the invariant culture, so the
                    // conversion does not depend on the current culture.
                    MultiplierBrakePowerLeft = Convert.ToDouble(Config.SelectSingleNode("SZEMELY/ELEKTRONIKA/SZORZO_FEKERO_BAL/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    MultiplierBrakePowerRight = Convert.ToDouble(Config.SelectSingleNode("SZEMELY/ELEKTRONIKA/SZORZO_FEKERO_JOBB/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);

                    inverteres = Config.SelectSingleNode("SZEMELY/ELEKTRONIKA/INVERTERES/@ERTEK").Value.ToLower() == "true";
                    inverterBal = Convert.ToInt32(Config.SelectSingleNode("SZEMELY/ELEKTRONIKA/INVERTER_ID_BAL/@ERTEK").Value);
                    inverterJobb = Convert.ToInt32(Config.SelectSingleNode("SZEMELY/ELEKTRONIKA/INVERTER_ID_JOBB/@ERTEK").Value);
                    inverterFrekvencia = Convert.ToDouble(Config.SelectSingleNode("SZEMELY/ELEKTRONIKA/INVERTER_FREKVENCIA/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    nyomatekForgatas = Convert.ToInt32(Config.SelectSingleNode("SZEMELY/ELEKTRONIKA/NYOMATEK_FORGATAS/@ERTEK").Value);
                    nyomatekBefekezes = Convert.ToInt32(Config.SelectSingleNode("SZEMELY/ELEKTRONIKA/NYOMATEK_BEFEKEZES/@ERTEK").Value);
                    // The ramp time is converted to milliseconds; for example "1,5" becomes 1.5 ×
                    // 1000 = 1500.
                    nyomatekFelfutasiIdo = (int)(Convert.ToDouble(Config.SelectSingleNode("SZEMELY/ELEKTRONIKA/NYOMATEK_FELFUTAS/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture) * 1000);
                    safetyRele = Convert.ToInt32(Config.SelectSingleNode("SZEMELY/ELEKTRONIKA/BIZTONSAGI_RELE/@ERTEK").Value);
                    break;

                case MechTypes.TruckBrakeTester:
                    X2 = Config.SelectSingleNode("TEHER/X2/@ERTEK").Value.ToLower() == "true";
                    BefekTipus = Config.SelectSingleNode("TEHER/BEFEKEZES_TIPUSA/@ERTEK").Value.ToLower();
                    DW = Convert.ToInt32(Config.SelectSingleNode("TEHER/ELEKTRONIKA/CSATORNA_FEKERO_BAL/@ERTEK").Value);
                    SEN = Convert.ToInt32(Config.SelectSingleNode("TEHER/ELEKTRONIKA/CSATORNA_FEKERO_JOBB/@ERTEK").Value);
                    NullBrakePowerLeft = iniFile.GetInt32("Nullázás", "FékTeherBal", 0);
                    NullBrakePowerRight = iniFile.GetInt32("Nullázás", "FékTeherJobb", 0);
                    MultiplierBrakePowerLeft = Convert.ToDouble(Config.SelectSingleNode("TEHER/ELEKTRONIKA/SZORZO_FEKERO_BAL/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    MultiplierBrakePowerRight = Convert.ToDouble(Config.SelectSingleNode("TEHER/ELEKTRONIKA/SZORZO_FEKERO_JOBB/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);

                    inverteres = Config.SelectSingleNode("TEHER/ELEKTRONIKA/INVERTERES/@ERTEK").Value.ToLower() == "true";
                    inverterBal = Convert.ToInt32(Config.SelectSingleNode("TEHER/ELEKTRONIKA/INVERTER_ID_BAL/@ERTEK").Value);
                    inverterJobb = Convert.ToInt32(Config.SelectSingleNode("TEHER/ELEKTRONIKA/INVERTER_ID_JOBB/@ERTEK").Value);
                    inverterFrekvencia = Convert.ToDouble(Config.SelectSingleNode("TEHER/ELEKTRONIKA/INVERTER_FREKVENCIA/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    nyomatekForgatas = Convert.ToInt32(Config.SelectSingleNode("TEHER/ELEKTRONIKA/NYOMATEK_FORGATAS/@ERTEK").Value);
                    nyomatekBefekezes = Convert.ToInt32(Config.SelectSingleNode("TEHER/ELEKTRONIKA/NYOMATEK_BEFEKEZES/@ERTEK").Value);
                    nyomatekFelfutasiIdo = (int)(Convert.ToDouble(Config.SelectSingleNode("TEHER/ELEKTRONIKA/NYOMATEK_FELFUTAS/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture) * 1000);
                    safetyRele = Convert.ToInt32(Config.SelectSingleNode("TEHER/ELEKTRONIKA/BIZTONSAGI_RELE/@ERTEK").Value);
                    break;

                case MechTypes.BikeBrakeTester:
                    X2 = Config.SelectSingleNode("MOTOR/X2/@ERTEK").Value.ToLower() == "true";

                    BefekTipus = Config.SelectSingleNode("MOTOR/BEFEKEZES_TIPUSA/@ERTEK").Value.ToLower();
                    DW = Convert.ToInt32(Config.SelectSingleNode("MOTOR/ELEKTRONIKA/CSATORNA_FEKERO/@ERTEK").Value);
                    // The bike tester has a single channel, so SEN equals DW and both sides share
                    // one offset and one multiplier; BikeSide later chooses which side feeds the
                    // Bike values.
                    SEN = DW;

                    NullBrakePowerLeft = iniFile.GetInt32("Nullázás", "FékMotor", 0);
                    NullBrakePowerRight = NullBrakePowerLeft;
                    MultiplierBrakePowerLeft = Convert.ToDouble(Config.SelectSingleNode("MOTOR/ELEKTRONIKA/SZORZO_FEKERO/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    MultiplierBrakePowerRight = MultiplierBrakePowerLeft;
                    if (Config.SelectSingleNode("MOTOR/OLDAL/@ERTEK").Value.ToLower() == "jobb")
                        BikeSide = EldaTo.Toolbox.Side.Right;
                    else
                        BikeSide = EldaTo.Toolbox.Side.Left;
                    inverteres = Config.SelectSingleNode("MOTOR/ELEKTRONIKA/INVERTERES/@ERTEK").Value.ToLower() == "true";
                    // One address serves both sides; the group SendMod overloads skip the second
                    // address for the bike tester.
                    inverterBal = inverterJobb = Convert.ToInt32(Config.SelectSingleNode("MOTOR/ELEKTRONIKA/INVERTER_ID/@ERTEK").Value);
                    inverterFrekvencia = Convert.ToDouble(Config.SelectSingleNode("MOTOR/ELEKTRONIKA/INVERTER_FREKVENCIA/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    nyomatekForgatas = Convert.ToInt32(Config.SelectSingleNode("MOTOR/ELEKTRONIKA/NYOMATEK_FORGATAS/@ERTEK").Value);
                    nyomatekBefekezes = Convert.ToInt32(Config.SelectSingleNode("MOTOR/ELEKTRONIKA/NYOMATEK_BEFEKEZES/@ERTEK").Value);
                    nyomatekFelfutasiIdo = (int)(Convert.ToDouble(Config.SelectSingleNode("MOTOR/ELEKTRONIKA/NYOMATEK_FELFUTAS/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture) * 1000);
                    safetyRele = Convert.ToInt32(Config.SelectSingleNode("MOTOR/ELEKTRONIKA/BIZTONSAGI_RELE/@ERTEK").Value);
                    break;
            }

            // Contains is checked on the lowercased brake type, so any value containing "forg"
            // enables speed-mode braking.
            if ((inverteres) && (BefekTipus.Contains("forg")))
                inverterSpeedModeBefekezes = true;
            else
                inverterSpeedModeBefekezes = false;

            if (X2) xx2 = 1;
            else xx2 = 0;

            // Maps the channel pair to SEN_No and DIN masks: both in 0–1 give 0 with masks 2/1,
            // both in 2–3 give 1 with 8/4, both in 4–5 give 2 with 8/4. A mixed pair such as DW 1
            // with SEN 3 matches none, so SEN_No stays 0 and the masks keep their previous values.
            if (((DW == 0) || (DW == 1)) && ((SEN == 0) || (SEN == 1)))
            {
                SEN_No = 0;
                BitMaskWheelSensorLeft = 2;
                BitMaskWheelSensorRight = 1;
            }
            if (((DW == 2) || (DW == 3)) && ((SEN == 2) || (SEN == 3)))
            {
                SEN_No = 1;
                BitMaskWheelSensorLeft = 8;
                BitMaskWheelSensorRight = 4;
            }
            if (((DW == 4) || (DW == 5)) && ((SEN == 4) || (SEN == 5)))
            {
                SEN_No = 2;
                BitMaskWheelSensorLeft = 8;
                BitMaskWheelSensorRight = 4;
            }

            // The pressure multiplier is always read from TEHER and the pedal multiplier from
            // SZEMELY, whatever MechType is.
            if (OperatingPower == OperatingPowers.AirPressure)
            {
                AKT = 9;
                NullOperatingPower = iniFile.GetInt32("Nullázás", "Nyomás", 0);
                MultiplierOperatingPower = Convert.ToDouble(Config.SelectSingleNode("TEHER/ELEKTRONIKA/SZORZO_NYOMAS/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                AKT = 8;
                NullOperatingPower = iniFile.GetInt32("Nullázás", "Pedálerő", 0);
                MultiplierOperatingPower = Convert.ToDouble(Config.SelectSingleNode("SZEMELY/ELEKTRONIKA/SZORZO_PEDALERO/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            }

            // Each argument goes through IntToHexStr with width 1. For example, X2 false, SEN 1,
            // DW 0, pedal power and SEN_No 0 pass 0, 1, 0, 8 and 0 in that order.
            Send(string.Format("MES({0},{1},{2},{3},{4})", IntToHexStr(xx2, 1), IntToHexStr(SEN, 1), IntToHexStr(DW, 1), IntToHexStr(AKT, 1), IntToHexStr(SEN_No, 1)));
            Send("OE");
            Send("MEA");
            if (inverteres)
            {
                string sequenceStr = "";

                // Relay strings hold 16 characters with relay 0 first; safetyRele 3 gives
                // 0001000000000000.
                for (int i = 0; i < 16; i++)
                    if (i == safetyRele) sequenceStr += "1";
                    else sequenceStr += "0";
                SendRelaySequence(sequenceStr);
            }
        }

        /// <summary>
        /// Enables brake tester driver by opening COM port.
        /// </summary>
        public void Enable()
        {
            // Calling Enable while already enabled does nothing.
            if (IsEnabled) return;

            switch (MechType)
            {
                case MechTypes.CarBrakeTester:
                    // The port name comes from the machine's section. Every machine uses 57600
                    // baud, 8 data bits, no parity and one stop bit, with '<', '>' and 0 passed to
                    // Initialize.
                    Initialize(Config.SelectSingleNode("SZEMELY/COM_PORT/@ERTEK").Value, 57600, Parity.None, 8, StopBits.One, '<', '>', 0);
                    break;

                case MechTypes.TruckBrakeTester:
                    Initialize(Config.SelectSingleNode("TEHER/COM_PORT/@ERTEK").Value, 57600, Parity.None, 8, StopBits.One, '<', '>', 0);
                    break;

                case MechTypes.BikeBrakeTester:
                    Initialize(Config.SelectSingleNode("MOTOR/COM_PORT/@ERTEK").Value, 57600, Parity.None, 8, StopBits.One, '<', '>', 0);
                    break;
            }
            // base.Enable runs even when MechType matched no case and Initialize was skipped.
            base.Enable();
        }

        /// <summary>
        /// Disables brake tester driver by closing COM port.
        /// </summary>
        public void Disable()
        {
            if (!IsEnabled) return;

            // The timer stops first so that no queued step can fire after STO.
            SequenceTimer.Stop();
            Send("STO");
            if (inverteres)
            {
                // With address 1 this formats as MOD(01,06,20000005): the address, 06, then group
                // 32 as 20, param 00 and value 0005. Each inverter receives it twice, with 50 ms
                // pauses between commands.
                Send(string.Format("MOD({0:X2},06,{1:X2}{2:X2}{3:X4})", inverterBal, 32, 0, 5));
                // Thread.Sleep blocks the calling thread; the pauses total 250 ms, or 200 ms for
                // the bike tester, before the relays are cleared.
                System.Threading.Thread.Sleep(50);
                if (MechType != MechTypes.BikeBrakeTester)
                {
                    Send(string.Format("MOD({0:X2},06,{1:X2}{2:X2}{3:X4})", inverterJobb, 32, 0, 5));
                    System.Threading.Thread.Sleep(50);
                }
                Send(string.Format("MOD({0:X2},06,{1:X2}{2:X2}{3:X4})", inverterBal, 32, 0, 5));
                System.Threading.Thread.Sleep(50);
                if (MechType != MechTypes.BikeBrakeTester)
                    Send(string.Format("MOD({0:X2},06,{1:X2}{2:X2}{3:X4})", inverterJobb, 32, 0, 5));
                System.Threading.Thread.Sleep(100);
                // All 16 relays are switched off, including the safety relay set in
                // SetMesAndStart.
                SendRelaySequence("0000000000000000");
            }
            else
            {
                System.Threading.Thread.Sleep(250);
                SendRelaySequence("0000000000000000");
            }

            // base.Disable runs last, after every shutdown command has been sent.
            base.Disable();
        }

        /// <summary>
        /// Starts test by running sequence.
        /// </summary>
        public void Start()
        {
            if (!IsEnabled) return;

            // Stopping the timer and clearing the queue cancels any sequence still running, so
            // that sequence's completion event never fires.
            SequenceTimer.Stop();
            modbusFIFO.Clear();
            SequenceOperation = Operations.Starting;
            if (inverteres)
            {
                // Group overload: writes the frequency to both inverters, or the single bike
                // address, with a 50 ms gap between them.
                SendMod(32, 1, inverterFrekvencia * 100);
                modbusFIFO.Add("50");
                // Torque mode fully configures one address first: param 11 of group 1 gets
                // nyomatekBefekezes × 10, then group 32 receives 9=4, 0=1, a 200 ms wait and 0=5
                // twice. The other address then gets 9=0, 4=0, 0=1 and a 20-step ramp on param 4.
                if (DriveMode == DriveModes.Torque)
                {
                    if (AllWheelDirection == AllWheelDirections.LeftForwardRightBackward)
                    {
                        SendMod(inverterJobb, 1, 11, nyomatekBefekezes * 10);
                        modbusFIFO.Add("50");
                        SendMod(inverterJobb, 32, 9, 4);
                        modbusFIFO.Add("50");
                        SendMod(inverterJobb, 32, 0, 1);
                        modbusFIFO.Add("200");      // main relay switch 200
                        SendMod(inverterJobb, 32, 0, 5);
                        modbusFIFO.Add("50");
                        SendMod(inverterJobb, 32, 0, 5);
                        modbusFIFO.Add("50");
                        SendMod(inverterBal, 32, 9, 0);
                        modbusFIFO.Add("50");
                        SendMod(inverterBal, 32, 4, 0);
                        modbusFIFO.Add("50");
                        SendMod(inverterBal, 32, 0, 1);
                        modbusFIFO.Add("50");
                        // The ramp writes 50, 100 and so on up to 1000 to param 4, waiting
                        // nyomatekFelfutasiIdo/20 ms after each write. A 1500 ms ramp gives 75 ms
                        // steps; the division is integer division.
                        for (int i = 1; i <= 20; i++)
                        {
                            SendMod(inverterBal, 32, 4, i * 50);
                            modbusFIFO.Add((nyomatekFelfutasiIdo / 20).ToString());
                        }
                    }
                    else
                    {
                        SendMod(inverterBal, 1, 11, nyomatekBefekezes * 10);
                        modbusFIFO.Add("50");
                        SendMod(inverterBal, 32, 9, 4);
                        modbusFIFO.Add("50");
                        SendMod(inverterBal, 32, 0, 1);
                        modbusFIFO.Add("200");      // main relay switch 200
                        SendMod(inverterBal, 32, 0, 5);
                        modbusFIFO.Add("50");
                        SendMod(inverterBal, 32, 0, 5);
                        modbusFIFO.Add("50");
                        SendMod(inverterJobb, 32, 9, 0);
                        modbusFIFO.Add("50");
                        SendMod(inverterJobb, 32, 4, 0);
                        modbusFIFO.Add("50");
                        SendMod(inverterJobb, 32, 0, 1);
                        modbusFIFO.Add("50");
                        for (int i = 1; i <= 20; i++)
                        {
                            SendMod(inverterJobb, 32, 4, i * 50);
                            modbusFIFO.Add((nyomatekFelfutasiIdo / 20).ToString());
                        }
                    }
                }
                else
                {
                    // Outside Torque mode, both addresses get 9=4. AllWheel then writes opposite
                    // values 1 and 2 to the two addresses; every other mode writes 1 to both.
                    SendMod(32, 9, 4);
                    modbusFIFO.Add("50");
                    if (DriveMode == DriveModes.AllWheel)
                    {
                        if (AllWheelDirection == AllWheelDirections.LeftForwardRightBackward)
                        {
                            SendMod(inverterBal, 32, 0, 1);
                            modbusFIFO.Add("50");
                            // No delay entry follows the last command; the tick's 100 ms interval
                            // after every MOD still spaces them.
                            SendMod(inverterJobb, 32, 0, 2);
                        }
                        else
                        {
                            SendMod(inverterBal, 32, 0, 2);
                            modbusFIFO.Add("50");
                            SendMod(inverterJobb, 32, 0, 1);
                        }
                    }
                    else
                    {
                        SendMod(32, 0, 1);
                    }
                }
            }
            else
            {
                // Relay path: restart from row 1 of the INDITAS branch chosen by GetSequenceXPath.
                SequenceCounter = 0;
                SequenceXPath = GetSequenceXPath(SequenceOperation);
            }
            // Runs the first step at once instead of waiting for a tick; in inverter mode this
            // sends the first queued command.
            SequenceTimer_Tick(null, null);
        }

        /// <summary>
        /// Stops test by running sequence.
        /// </summary>
        public void Stop()
        {
            if (!IsEnabled) return;

            SequenceTimer.Stop();
            modbusFIFO.Clear();
            SequenceOperation = Operations.Stopping;
            if (inverteres)
            {
                // Writes 0=5 to group 32 on each address, waits 100 ms, then writes it again.
                SendMod(32, 0, 5);
                modbusFIFO.Add("100");      // main relay switch off 100
                SendMod(32, 0, 5);
            }
            else
            {
                SequenceCounter = 0;
                SequenceXPath = GetSequenceXPath(SequenceOperation);
            }
            SequenceTimer_Tick(null, null);
        }

        /// <summary>
        /// Brakes by running sequence.
        /// </summary>
        public void Braking()
        {
            // The request is logged before the IsEnabled check, so a refused request still appears
            // in the log.
            EldaTo.Log.Log.Add("Braking request.");

            if (!IsEnabled) return;

            EldaTo.Log.Log.Add("Braking started.");

            SequenceTimer.Stop();
            modbusFIFO.Clear();
            SequenceOperation = Operations.Braking;
            if (inverteres)
            {
                EldaTo.Log.Log.Add("Braking with inverter.");
                // Speed-mode braking scales the frequency to 5 percent, so 50.0 sends 250 instead
                // of 5000.
                SendMod(32, 1, inverterFrekvencia * 100 * ((inverterSpeedModeBefekezes) ? 0.05 : 1));
                // Speed mode queues 9=4, 0=2, a 9000 ms wait, then 0=5 twice. The other branch
                // queues param 11 = nyomatekBefekezes × 10, then 9=4, 0=1, a 200 ms wait, 0=5
                // twice and a final 9000 ms wait before BrakingFinished fires.
                if (inverterSpeedModeBefekezes)
                {
                    SendMod(32, 9, 4);
                    SendMod(32, 0, 2);
                    modbusFIFO.Add("9000");               // end of brake 9000ms
                    SendMod(32, 0, 5);
                    SendMod(32, 0, 5);
                }
                else
                {
                    SendMod(1, 11, nyomatekBefekezes * 10);
                    SendMod(32, 9, 4);
                    SendMod(32, 0, 1);
                    modbusFIFO.Add("200");           // main relay switch 200ms
                    SendMod(32, 0, 5);
                    SendMod(32, 0, 5);
                    modbusFIFO.Add("9000");               // end of brake 9000ms
                }
            }
            else
            {
                EldaTo.Log.Log.Add("Braking with sequence.");
                // Relay braking; in AllWheel mode GetSequenceXPath substitutes the LEALLITAS
                // branch.
                SequenceCounter = 0;
                SequenceXPath = GetSequenceXPath(SequenceOperation);
            }
            SequenceTimer_Tick(null, null);
        }

        /// <summary>
        /// Sends a caller-given 16-character relay string and halts any running sequence by
        /// disabling the timer. The queue and row counter are left as they are, and no completion
        /// event fires. A later MOD reply cannot resume the sequence, because the packet handler
        /// requires the timer to be enabled.
        /// </summary>
        public void Relays(string RelayStr)
        {
            if (!IsEnabled) return;

            SequenceTimer.Enabled = false;
            this.SendRelaySequence(RelayStr);

            RelaysChangedData data = default(RelaysChangedData);
            data.RelayStr = RelayStr;
            RelaysChanged?.Invoke(this, new RelaysChangedEventArgs(data));
        }

        /// <summary>
        /// Completion events, raised from SequenceTimer_Tick on whichever thread runs the final
        /// step.
        /// </summary>
        public event StartedEventHandler Started;
        public event StoppedEventHandler Stopped;
        public event BrakingFinishedEventHandler BrakingFinished;
        public delegate void RelaysChangedEventHandler(object sender, RelaysChangedEventArgs e);
        public event RelaysChangedEventHandler RelaysChanged;
        public event BrakeDataReceivedEventHandler BrakeDataReceived;
        /// <summary>
        /// Group overloads address inverterBal and then inverterJobb with a 50 ms delay between
        /// them, except on the bike tester. Double values are truncated toward zero before
        /// formatting.
        /// </summary>
        private void SendMod(int group, int param, double value) {
            SendMod(group, param, (int)value);
        }

        private void SendMod(int group, int param, int value) {
            SendMod(inverterBal, group, param, value);
            if (MechType != MechTypes.BikeBrakeTester)
            {
                modbusFIFO.Add("50");
                SendMod(inverterJobb, group, param, value);
            }
        }

        private void SendMod(int inverter, int group, int param, double value)
        {
            SendMod(inverter, group, param, (int)value);
        }
        /// <summary>
        /// Only queues the command; nothing is sent until SequenceTimer_Tick reaches it. The value
        /// becomes four hex digits, so 1000 is written as 03E8.
        /// </summary>
        private void SendMod(int inverter, int group, int param, int value)
        {
            modbusFIFO.Add(string.Format("MOD({0:X2},06,{1:X2}{2:X2}{3:X4})", inverter, group, param, value));
        }

        /// <summary>
        /// Builds a path such as SZEMELY/ELEKTRONIKA/RELE_SZEKVENCIAK/NORMAL/INDITAS for a car
        /// starting in Normal mode. The bike tester skips the drive-mode level, giving
        /// MOTOR/ELEKTRONIKA/RELE_SZEKVENCIAK/BEFEKEZES for braking.
        /// </summary>
        private string GetSequenceXPath(PveBrakeTesterDriver.Operations operation)
        {
            string xpath = "";
            switch (MechType) {
                case MechTypes.CarBrakeTester:
                    xpath = "SZEMELY";
                    break;
                case MechTypes.TruckBrakeTester:
                    xpath = "TEHER";
                    break;
                case MechTypes.BikeBrakeTester:
                    xpath = "MOTOR";
                    break;
                default:
                    xpath = "SZEMELY";
                    break;
            }
            xpath += "/ELEKTRONIKA/RELE_SZEKVENCIAK";

            if (MechType != MechTypes.BikeBrakeTester)
            {
                switch (DriveMode)
                {
                    case DriveModes.Normal: xpath += "/NORMAL"; break;
                    case DriveModes.AllWheel:
                        switch (AllWheelDirection)
                        {
                            case AllWheelDirections.LeftForwardRightBackward: xpath += "/BAL_ELORE"; break;
                            case AllWheelDirections.RightForwardLeftBackward: xpath += "/JOBB_ELORE"; break;
                            default: xpath += "/BAL_ELORE"; break;
                        }
                        // AllWheel has no braking branch, so braking runs the LEALLITAS rows.
                        // SequenceOperation itself stays Braking, so BrakingFinished still fires
                        // at the end.
                        if (operation == Operations.Braking)
                            operation = Operations.Stopping;
                        break;
                    case DriveModes.Sperr: xpath += "/SPERR"; break;
                    case DriveModes.Tacho: xpath += "/TACHOGRAF"; break;
                    // Torque, and any mode not listed, uses the NORMAL branch.
                    default: xpath += "/NORMAL"; break;
                }
            }

            switch (operation)
            {
                case Operations.Starting: xpath += "/INDITAS"; break;
                case Operations.Stopping: xpath += "/LEALLITAS"; break;
                case Operations.Braking: xpath += "/BEFEKEZES"; break;
                default: xpath += "/LEALLITAS"; break;
            }

            return xpath;
        }

        private void SequenceTimer_Tick(object sender, EventArgs e)
        {
            // Stopped on entry, so each step decides for itself whether another tick is due.
            SequenceTimer.Stop();

            if (inverteres)
            {
                int fifo;
                if (modbusFIFO.Count > 0)
                {
                    // Sends one queued command and checks again in 100 ms; a valid MOD reply in
                    // the packet handler may advance the queue sooner.
                    if (modbusFIFO[0].StartsWith("MOD"))
                    {
                        Send(modbusFIFO[0]);
                        modbusFIFO.RemoveAt(0);
                        SequenceTimer.Interval = 100;
                        SequenceTimer.Start();
                    }
                    else
                    {
                        // A delay entry only sets the wait; for example, "9000" holds the next
                        // step for 9 seconds.
                        if (int.TryParse(modbusFIFO[0], out fifo))
                            SequenceTimer.Interval = fifo;
                        else SequenceTimer.Interval = 100;
                        modbusFIFO.RemoveAt(0);
                        SequenceTimer.Start();
                    }
                }
                else
                {
                    // An empty queue means the sequence has finished: the event matching
                    // SequenceOperation fires and the timer stays stopped.
                    switch (SequenceOperation)
                    {
                        case Operations.Starting:
                            IsStarted = true;
                            Started?.Invoke(this, new EventArgs());
                            break;
                        case Operations.Stopping:
                            IsStarted = false;
                            Stopped?.Invoke(this, new EventArgs());
                            break;
                        case Operations.Braking:
                            IsStarted = false;
                            BrakingFinished?.Invoke(this, new EventArgs());
                            EldaTo.Log.Log.Add("Braking finished.");
                            break;
                        default:
                            break;
                    }
                }
                // Inverter mode returns here, so the relay sequence code below never runs while
                // inverteres is true.
                return;
            }

            bool END = false;
            // Relay rows are applied back to back within one tick. The loop ends at the first row
            // with another command, which sets the wait before the next row, or at the end of the
            // sequence.
            while (!END)
            {
                // XPath positions are 1-based; the pre-increment makes the first read SOR[1] after
                // a reset to 0, and the counter keeps its place across ticks.
                XmlNode SOR = Config.SelectSingleNode(SequenceXPath + "/SOR[" + (++SequenceCounter).ToString() + "]");

                if (SOR == null)
                {
                    switch (SequenceOperation)
                    {
                        case Operations.Starting:
                            IsStarted = true;
                            Started?.Invoke(this, new EventArgs());
                            break;
                        case Operations.Stopping:
                            IsStarted = false;
                            Stopped?.Invoke(this, new EventArgs());
                            break;
                        case Operations.Braking:
                            IsStarted = false;
                            BrakingFinished?.Invoke(this, new EventArgs());
                            EldaTo.Log.Log.Add("Braking finished.");
                            break;
                        default:
                            break;
                    }
                    END = true;
                }
                else if (SOR.Attributes["PARANCS"].Value == "Relé állások")
                {
                    string sequenceStr = "";

                    for (int i = 0; i < 16; i++)
                        if (SOR.Attributes["RELE" + i.ToString("D2")].Value.ToLower() == "true") sequenceStr += "1";
                        else sequenceStr += "0";
                    SendRelaySequence(sequenceStr);

                    RelaysChangedData data = default(RelaysChangedData);
                    data.RelayStr = sequenceStr;
                    RelaysChanged?.Invoke(this, new RelaysChangedEventArgs(data));
                }
                else
                {
                    // Any PARANCS value other than "Relé állások" is treated as a wait row.
                    END = true;
                    // INTERVALLUM may carry a fraction, such as "150.5". It is parsed with the
                    // invariant culture and truncated to whole milliseconds, giving 150.
                    SequenceTimer.Interval = (int)Convert.ToDouble(SOR.Attributes["INTERVALLUM"].Value.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                    SequenceTimer.Start();
                }
            }
        }

        /// <summary>
        /// Enables filters after the first packet received.
        /// </summary>
        private void EnableFilters()
        {
            // Called from the packet handler once Version is known. Setting FiltersAreActive at
            // the end stops it from running again.
            EldaTo.Log.Log.Add("Setting filters...");

            IniFile iniFile = new IniFile(System.IO.Path.ChangeExtension(Application.ExecutablePath, ".ini"));

            // Version.Major picks one of three Butterworth variants: 3 or higher, exactly 2, or
            // anything lower.
            if (Version.Major >= 3)
            {
                ButterworthFilterOperatingPowerAnalog = new ButterworthFilter_8_200_25();
                ButterworthFilterBrakePowerLeftAnalog = new ButterworthFilter_8_200_25();
                ButterworthFilterBrakePowerRightAnalog = new ButterworthFilter_8_200_25();
                EldaTo.Log.Log.Add("Butterworth filter (8/200/25) enabled for operating power, left and right brake powers.");
            }
            else if (Version.Major == 2)
            {
                ButterworthFilterOperatingPowerAnalog = new ButterworthFilter_8_130_25();
                ButterworthFilterBrakePowerLeftAnalog = new ButterworthFilter_8_130_25();
                ButterworthFilterBrakePowerRightAnalog = new ButterworthFilter_8_130_25();
                EldaTo.Log.Log.Add("Butterworth filter (8/130/25) enabled for operating power, left and right brake powers.");
            }
            else
            {
                ButterworthFilterOperatingPowerAnalog = new ButterworthFilter_8_64_25();
                ButterworthFilterBrakePowerLeftAnalog = new ButterworthFilter_8_64_25();
                ButterworthFilterBrakePowerRightAnalog = new ButterworthFilter_8_64_25();
                EldaTo.Log.Log.Add("Butterworth filter (8/64/25) enabled for operating power, left and right brake powers.");
            }

            // operating power
            MedianFilterOperatingPowerAnalog = new MedianFilter(iniFile.GetInt32("Filter", "VezérlőErő", 12));
            EldaTo.Log.Log.Add("Median filter enabled for operating power with buffer size of {0} samples.", MedianFilterOperatingPowerAnalog.StackSize);

            // brake powers
            MedianFilterBrakePowerLeftAnalog = new MedianFilter(iniFile.GetInt32("Filter", "FékerőBal", 12));
            EldaTo.Log.Log.Add("Median filter enabled for left brake power with buffer size of {0} samples.", MedianFilterBrakePowerLeftAnalog.StackSize);
            // Each median buffer size comes from the Filter section of the .ini file, with 12
            // passed as the default.
            MedianFilterBrakePowerRightAnalog = new MedianFilter(iniFile.GetInt32("Filter", "FékerőJobb", 12));
            EldaTo.Log.Log.Add("Median filter enabled for right brake power with buffer size of {0} samples.", MedianFilterBrakePowerRightAnalog.StackSize);

            MedianFilterTurnSignalLeft = new MedianFilter(iniFile.GetInt32("Filter", "ForgásjelBal", 12));
            EldaTo.Log.Log.Add("Median filter enabled for left turn signal with buffer size of {0} samples.", MedianFilterTurnSignalLeft.StackSize);
            MedianFilterTurnSignalRight = new MedianFilter(iniFile.GetInt32("Filter", "ForgásjelJobb", 12));
            EldaTo.Log.Log.Add("Median filter enabled for right turn signal with buffer size of {0} samples.", MedianFilterTurnSignalRight.StackSize);

            // Set last, so the MEA branch filters only once every filter above exists.
            this.FiltersAreActive = true;
        }

        /// <summary>
        /// PacketReceived event handler.
        /// </summary>
        private void PveBrakeTesterDriver_PacketReceived(object sender, PacketReceivedEventArgs e)
        {
            // Any exception from parsing or from an event subscriber is logged and swallowed, so
            // later packets are still processed.
            try
            {
                // set filters if version has been received
                if (FilteringEnabled && (Version != null) && (!FiltersAreActive)) EnableFilters();

                // DIN message
                if (e.Packet.StartsWith("DIN") && CRCOK(e.Packet))
                {
                    // Three hex characters follow the DIN prefix, and the bits are active-low.
                    // With masks 2 and 1, a byte of 2 reads left false and right true.
                    byte bDin = Convert.ToByte(HexStrToInt(e.Packet.Substring(3, 3)));
                    bool sensorValueLeft = (bDin & BitMaskWheelSensorLeft) == 0;
                    bool sensorValueRight = (bDin & BitMaskWheelSensorRight) == 0;
                    // The Bike entry copies whichever side BikeSide names.
                    bool sensorValue = sensorValueLeft;
                    if (BikeSide == EldaTo.Toolbox.Side.Right)
                        sensorValue = sensorValueRight;

                    this.DinData.Side.Add(EldaTo.Toolbox.Side.Left, new DinDataSide(sensorValueLeft));
                    this.DinData.Side.Add(EldaTo.Toolbox.Side.Bike, new DinDataSide(sensorValue));
                    this.DinData.Side.Add(EldaTo.Toolbox.Side.Right, new DinDataSide(sensorValueRight));
                }
                // Built for every packet from the current DinData, but used only in the MEA
                // branch.
                BrakeData data = new BrakeData(this.DinData);

                // MEA message
                if (e.Packet.StartsWith("MEA") && CRCOK(e.Packet))
                {
                    // Fixed 3-hex-digit slots follow the MEA prefix: left raw at offset 3, right
                    // raw at 6, operating power at 9, and the turn signals at 12 and 15.
                    int a = HexStrToInt(e.Packet.Substring(3, 3));
                    int b = HexStrToInt(e.Packet.Substring(6, 3));
                    data.OperatingPowerAnalog = HexStrToInt(e.Packet.Substring(9, 3));
                    int turn_signal_left = HexStrToInt(e.Packet.Substring(12, 3));
                    int turn_signal_right = HexStrToInt(e.Packet.Substring(15, 3));

                    // Analog values pass through the Butterworth filter and then the median
                    // filter; turn signals pass through the median filter only.
                    if (FilteringEnabled && FiltersAreActive)
                    {
                        data.OperatingPowerAnalog = Convert.ToInt32(MedianFilterOperatingPowerAnalog.Filtered(ButterworthFilterOperatingPowerAnalog.Filtered(data.OperatingPowerAnalog)));
                        a = Convert.ToInt32(MedianFilterBrakePowerLeftAnalog.Filtered(ButterworthFilterBrakePowerLeftAnalog.Filtered(a)));
                        b = Convert.ToInt32(MedianFilterBrakePowerRightAnalog.Filtered(ButterworthFilterBrakePowerRightAnalog.Filtered(b)));
                        turn_signal_left = Convert.ToInt32(MedianFilterTurnSignalLeft.Filtered(turn_signal_left));
                        turn_signal_right = Convert.ToInt32(MedianFilterTurnSignalRight.Filtered(turn_signal_right));
                    }

                    int left, right;
                    // Truck readings get an extra factor of 5. Raw 600, zero 100 and multiplier 2
                    // give 1000 on a car and 5000 on a truck; Convert.ToInt32 rounds halves to
                    // even.
                    if (MechType == MechTypes.TruckBrakeTester)
                    {
                        left = Convert.ToInt32((a - NullBrakePowerLeft) * MultiplierBrakePowerLeft * 5);
                        right = Convert.ToInt32((b - NullBrakePowerRight) * MultiplierBrakePowerRight * 5);
                    }
                    else
                    {
                        left = Convert.ToInt32((a - NullBrakePowerLeft) * MultiplierBrakePowerLeft);
                        right = Convert.ToInt32((b - NullBrakePowerRight) * MultiplierBrakePowerRight);
                    }

                    // The Bike entry takes the left raw value, force and turn signal unless
                    // BikeSide is Right.
                    int bikeside = a;
                    int bikebrakedaN = left;
                    int biketurnsignal = turn_signal_left;

                    if (BikeSide == EldaTo.Toolbox.Side.Right)
                    {
                        bikeside = b;
                        bikebrakedaN = right;
                        biketurnsignal = turn_signal_right;
                    }

                    data.Side.Add(EldaTo.Toolbox.Side.Left, new BrakeDataSide(left, a, turn_signal_left));
                    data.Side.Add(EldaTo.Toolbox.Side.Bike, new BrakeDataSide(bikebrakedaN, bikeside, biketurnsignal));
                    data.Side.Add(EldaTo.Toolbox.Side.Right, new BrakeDataSide(right, b, turn_signal_right));

                    // For air pressure, raw 900, zero 100 and multiplier 1 give 800 / 400 = 2.0,
                    // kept to two decimals; pedal power stays an integer.
                    if (OperatingPower == OperatingPowers.AirPressure)
                        data.OperatingPower = Math.Round((data.OperatingPowerAnalog - NullOperatingPower) * MultiplierOperatingPower / 400.0, 2);
                    else // OperatingPowers.PedalPower
                        data.OperatingPower = Convert.ToInt32((data.OperatingPowerAnalog - NullOperatingPower) * MultiplierOperatingPower);

                    data.time = App.TickCount;
                    // Data is raised only when DinData holds three side entries, which the DIN
                    // branch adds, so MEA packets are not reported before that.
                    if (BrakeDataReceived != null && data.DinData != null && data.DinData.Side.Count == 3)
                        BrakeDataReceived.Invoke(this, new BrakeDataReceivedEventArgs(data));
                }

                // A valid MOD reply while a step is pending runs the next step at once, including
                // cutting short a pending delay.
                if (e.Packet.StartsWith("MOD") && CRCOK(e.Packet) && SequenceTimer.Enabled)
                {
                    SequenceTimer_Tick(null, null);
                }
            }
            catch (Exception ex)
            {
                EldaTo.Log.Log.Add(ex);
            }
        }
    }
}
