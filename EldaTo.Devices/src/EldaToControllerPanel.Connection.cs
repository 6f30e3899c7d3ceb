/*
 * Sets up the serial controller panel and handles the low-level framing used to talk to it. The
 * constructor fills defaults for every tester role and wires the one-shot measure timer.
 * ConnectAsync probes the port at two baud rates and, only on success, starts the receive and
 * transmit worker threads, which DisconnectAsync later stops after disabling each role and sending
 * a stop command. The helpers build '<'…'>' framed commands: relay strings become two hex bitmask
 * bytes, Modbus writes become 12-digit hex strings, and CRCOK checks incoming packets.
 * StartSequence turns a user sequence string into normalized step lines under SequenceLock, and
 * ClearSequence empties them under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using EldaTo.Log;
using EldaTo.Toolbox;

namespace EldaTo.Devices
{
  public partial class EldaToControllerPanel : SerialDevice, IRemoteController, ICarBrakeTester, ITruckBrakeTester, IBikeBrakeTester, ISuspensionTester, ITrackTester, IWeightTester, IPedalPowerMeter, IAirPressureMeter
  {
    /// <summary>
    /// Binary semaphore: its initial and maximum count of 1 lets at most one caller hold it at a
    /// time.
    /// </summary>
    private readonly SemaphoreSlim SetMeasureLock = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Per-inverter timing values keyed by inverter id; InverterMotorSpeedUpTime and
    /// InverterMotorSlowDownTime hold separate single values.
    /// </summary>
    private readonly Dictionary<int, float> InverterSpeedUpTimeById = new Dictionary<int, float>();
    private readonly Dictionary<int, float> InverterSlowDownTimeById = new Dictionary<int, float>();
    private float InverterMotorSpeedUpTime = 3.0f;
    private float InverterMotorSlowDownTime = 0.5f;
    /// <summary>
    /// AutoReset is false, so each Start produces at most one Elapsed callback 100 ms later rather
    /// than a repeating tick.
    /// </summary>
    private readonly System.Timers.Timer SetMeasureTimer = new System.Timers.Timer(100) { AutoReset = false };
    private int PauseReceiverUntil = int.MinValue;

    private int __CircumferenceBetweenSlipSensorHoles = 60;
    private BrakeTesterWheelSensingMode __WheelSensingMode = BrakeTesterWheelSensingMode.Closing;
    private int __WheelSensorBitMaskLeft = 2;
    private int __WheelSensorBitMaskRight = 1;
    private float __OperatingPowerMultiplier = 1f;
    private float __BrakePowerOrWeightMultiplierLeft = 1f;
    private float __BrakePowerOrWeightMultiplierRight = 1f;

    public EldaToControllerPanel()
    {
      // Subscribed once here; with no SynchronizingObject, System.Timers.Timer raises Elapsed on a
      // thread-pool thread, not on the caller's thread.
      SetMeasureTimer.Elapsed += SetMeasureTimer_Elapsed;

      FirmwareVersion = null;
      SerialNumber = null;
      Name = "str:EldaToControllerPanel";
      ComPort = "COM1";

      // Every role starts unsupported and, further down, every status starts Disabled, so nothing
      // is active until configuration turns it on.
      RemoteControllerSupported = false;

      CarBrakeTesterSupported = false;
      CarBrakeTesterDriveMode = EldaToControllerPanelDriveMode.Inverter;
      CarBrakeTesterInverterIdLeft = 1;
      CarBrakeTesterInverterIdRight = 2;
      CarBrakeTesterInverterSafetyRelays = "R1";
      CarBrakeTesterInverterFrequency = 50;
      CarBrakeTesterInverterRotatingTorque = 100;
      CarBrakeTesterInverterBrakingTorque = 100;
      CarBrakeTesterInverterTorqueIncreasingTime = 5.0f;
      CarBrakeTesterInverterFreeStop = false;
      CarBrakeTesterReverseStartSupported = false;
      CarBrakeTesterChannels = EldaToControllerPanelChannels.ChannelPair01;
      CarBrakeTesterMultiplierLeft = 1f;
      CarBrakeTesterMultiplierRight = 1f;
      CarBrakeTesterZeroLeft = 0;
      CarBrakeTesterZeroRight = 0;
      CarBrakeTesterX2 = false;
      CarBrakeTesterWheelSensorsEnabled = true;
      CarBrakeTesterWheelSensingMode = BrakeTesterWheelSensingMode.Closing;
      CarBrakeTesterBrakingMode = BrakeTesterBrakingMode.StaticOnDrivenAxles;
      CarBrakeTesterCircumferenceBetweenSlipSensorHoles = 60;
      CarBrakeTesterMaxSlipTime = 3.0f;
      CarBrakeTesterSwapBrakePowers = false;
      CarBrakeTesterSwapTurnSignals = false;
      CarBrakeTesterSwapWheelSensors = false;
      CarBrakeTesterSpeed = 5f;
      CarBrakeTesterMaxPayload = 5000;
      CarBrakeTesterMaxWheelCircumference = 2.25f;
      CarBrakeTesterRelaysStart = null;
      CarBrakeTesterRelaysStartSperr = null;
      CarBrakeTesterRelaysStartLeftForward = null;
      CarBrakeTesterRelaysStartRightForward = null;
      CarBrakeTesterRelaysBraking = null;
      CarBrakeTesterCalibrationValidUntil = DateTime.MinValue;

      TruckBrakeTesterSupported = false;
      TruckBrakeTesterDriveMode = EldaToControllerPanelDriveMode.Inverter;
      TruckBrakeTesterInverterIdLeft = 1;
      TruckBrakeTesterInverterIdRight = 2;
      TruckBrakeTesterInverterSafetyRelays = "R01";
      TruckBrakeTesterInverterFrequency = 50;
      TruckBrakeTesterInverterRotatingTorque = 100;
      TruckBrakeTesterInverterBrakingTorque = 100;
      TruckBrakeTesterInverterTorqueIncreasingTime = 5.0f;
      TruckBrakeTesterInverterFreeStop = false;
      TruckBrakeTesterReverseStartSupported = false;
      TruckBrakeTesterChannels = EldaToControllerPanelChannels.ChannelPair23;
      TruckBrakeTesterMultiplierLeft = 1f;
      TruckBrakeTesterMultiplierRight = 1f;
      TruckBrakeTesterZeroLeft = 0;
      TruckBrakeTesterZeroRight = 0;
      TruckBrakeTesterX2 = false;
      TruckBrakeTesterWheelSensorsEnabled = true;
      TruckBrakeTesterWheelSensingMode = BrakeTesterWheelSensingMode.Closing;
      TruckBrakeTesterBrakingMode = BrakeTesterBrakingMode.StaticOnDrivenAxles;
      TruckBrakeTesterCircumferenceBetweenSlipSensorHoles = 80;
      TruckBrakeTesterMaxSlipTime = 1.5f;
      TruckBrakeTesterSwapBrakePowers = false;
      TruckBrakeTesterSwapTurnSignals = false;
      TruckBrakeTesterSwapWheelSensors = false;
      TruckBrakeTesterSpeed = 2.5f;
      TruckBrakeTesterMaxPayload = 30000;
      TruckBrakeTesterMaxWheelCircumference = 3.6f;
      TruckBrakeTesterRelaysStart = null;
      TruckBrakeTesterRelaysStartSperr = null;
      TruckBrakeTesterRelaysStartLeftForward = null;
      TruckBrakeTesterRelaysStartRightForward = null;
      TruckBrakeTesterRelaysBraking = null;
      TruckBrakeTesterCalibrationValidUntil = DateTime.MinValue;

      BikeBrakeTesterSupported = false;
      BikeBrakeTesterDriveMode = EldaToControllerPanelDriveMode.Inverter;
      BikeBrakeTesterInverterId = 1;
      BikeBrakeTesterInverterSafetyRelays = "R001";
      BikeBrakeTesterInverterFrequency = 50;
      BikeBrakeTesterInverterRotatingTorque = 100;
      BikeBrakeTesterInverterBrakingTorque = 100;
      BikeBrakeTesterInverterTorqueIncreasingTime = 5.0f;
      BikeBrakeTesterInverterFreeStop = false;
      BikeBrakeTesterUsingCarTester = true;
      BikeBrakeTesterSide = Side.Left;
      BikeBrakeTesterChannels = EldaToControllerPanelChannels.ChannelPair01;
      BikeBrakeTesterMultiplier = 1f;
      BikeBrakeTesterZero = 0;
      BikeBrakeTesterX2 = false;
      BikeBrakeTesterWheelSensorsEnabled = true;
      BikeBrakeTesterWheelSensingMode = BrakeTesterWheelSensingMode.Closing;
      BikeBrakeTesterBrakingMode = BrakeTesterBrakingMode.StaticOnDrivenAxles;
      BikeBrakeTesterCircumferenceBetweenSlipSensorHoles = 60;
      BikeBrakeTesterMaxSlipTime = 3.0f;
      BikeBrakeTesterSwapBrakePowers = false;
      BikeBrakeTesterSwapTurnSignals = false;
      BikeBrakeTesterSwapWheelSensors = false;
      BikeBrakeTesterSpeed = 5f;
      BikeBrakeTesterMaxPayload = 5000;
      BikeBrakeTesterMaxWheelCircumference = 2.25f;
      BikeBrakeTesterRelaysStart = null;
      BikeBrakeTesterRelaysBraking = null;
      BikeBrakeTesterCalibrationValidUntil = DateTime.MinValue;

      SuspensionTesterSupported = false;
      SuspensionTesterChannels = EldaToControllerPanelChannels.ChannelPair45;
      SuspensionTesterMultiplierLeft = 1f;
      SuspensionTesterMultiplierRight = 1f;
      SuspensionTesterZeroLeft = 0;
      SuspensionTesterZeroRight = 0;
      SuspensionTesterX2 = false;
      SuspensionTesterSwapWeights = false;
      SuspensionTesterMinimumPayload = 150;
      SuspensionTesterAutomaticStepping = true;
      SuspensionTesterFastFurier = false;
      SuspensionTesterWeightCorrection = 100.0f;
      SuspensionTesterRelaysStartLeft = null;
      SuspensionTesterRelaysStartRight = null;
      SuspensionTesterCalibrationValidUntil = DateTime.MinValue;

      TrackTesterSupported = false;
      TrackTesterMultiplier = 1f;
      TrackTesterZero = 0;
      TrackTesterPlateLength = 60;
      TrackTesterCalibrationValidUntil = DateTime.MinValue;

      WeightTesterSupported = false;
      WeightTesterIntegratedInto = BrakeBenchType.None;
      WeightTesterChannels = EldaToControllerPanelChannels.ChannelPair45;
      WeightTesterMultiplierLeft = 1f;
      WeightTesterMultiplierRight = 1f;
      WeightTesterZeroLeft = 0;
      WeightTesterZeroRight = 0;
      WeightTesterX2 = false;
      WeightTesterSwapWeights = false;
      WeightTesterMinimumPayload = 150;
      WeightTesterAutomaticStepping = true;
      WeightTesterWeightCorrection = 100.0f;
      WeightTesterCalibrationValidUntil = DateTime.MinValue;

      PedalPowerMeterSupported = false;
      PedalPowerMeterMultiplier = 1f;
      PedalPowerMeterZero = 0;
      PedalPowerMeterCalibrationValidUntil = DateTime.MinValue;

      AirPressureMeterSupported = false;
      AirPressureMeterMultiplier = 1.0f;
      AirPressureMeterZero = 0;
      AirPressureMeterCalibrationValidUntil = DateTime.MinValue;

      StatusRemote = DeviceStatus.Disabled;
      CarBrakeTesterStatus = DeviceStatus.Disabled;
      TruckBrakeTesterStatus = DeviceStatus.Disabled;
      BikeBrakeTesterStatus = DeviceStatus.Disabled;
      SuspensionTesterStatus = DeviceStatus.Disabled;
      TrackTesterStatus = DeviceStatus.Disabled;
      WeightTesterStatus = DeviceStatus.Disabled;
      PedalPowerStatus = DeviceStatus.Disabled;
      AirPressureStatus = DeviceStatus.Disabled;

      // These framing characters wrap every command built in this file, for example "<STO>" and
      // "<DOU(01,80)>".
      StartChar = '<';
      StopChar = '>';
    }

    public override async Task ConnectAsync()
    {
      // Only a fully disconnected device is opened; a call while connecting, connected or
      // disconnecting returns at once.
      if (ConnectionStatus != ConnectionStatus.Disconnected)
      {
        return;
      }

      // Tries 57600 baud, then 38400, then 57600 again; each later attempt runs only if the one
      // before it left the status short of Connected.
      InitPort(ComPort, 57_600);
      await base.ConnectAsync();
      if (ConnectionStatus != ConnectionStatus.Connected)
      {
        InitPort(ComPort, 38_400);
        await base.ConnectAsync();
      }
      if (ConnectionStatus != ConnectionStatus.Connected)
      {
        InitPort(ComPort, 57_600);
        await base.ConnectAsync();
      }

      // The worker threads start only after a successful connection; as background threads they do
      // not keep the process alive on exit.
      if (ConnectionStatus == ConnectionStatus.Connected)
      {
        ReceiveThread = new Thread(ReceiverWorker) { IsBackground = true };
        ReceiveThread.Start();
        TransmitThread = new Thread(TransmitterWorker) { IsBackground = true };
        TransmitThread.Start();
      }
    }

    public override async Task DisconnectAsync()
    {
      if (ConnectionStatus == ConnectionStatus.Connected)
      {
        // The status moves to Disconnecting before the roles are disabled, so a ConnectAsync
        // during this window returns without reopening.
        ConnectionStatus = ConnectionStatus.Disconnecting;
        await ((IRemoteController)this).DisableAsync();
        await ((ICarBrakeTester)this).DisableAsync();
        await ((ITruckBrakeTester)this).DisableAsync();
        await ((IBikeBrakeTester)this).DisableAsync();
        await ((ISuspensionTester)this).DisableAsync();
        await ((ITrackTester)this).DisableAsync();
        await ((IWeightTester)this).DisableAsync();
        await ((IPedalPowerMeter)this).DisableAsync();
        await ((IAirPressureMeter)this).DisableAsync();

        // After every role is disabled in a fixed order, a final stop command goes out with a
        // short 50 ms timeout.
        await TalkStringAsync(new TalkParams()
        {
          messageString = $"{StartChar}STO{StopChar}",
          timeout = 50
        });
      }

      await base.DisconnectAsync();
      // The 50 ms pause gives the worker threads a chance to end on their own before the checks
      // below fall back to Abort.
      await Task.Delay(50);

      if (ReceiveThread != null && ReceiveThread.ThreadState != ThreadState.Aborted && ReceiveThread.ThreadState != ThreadState.Stopped)
      {
        // After Abort the loop busy-waits for at most about 99 ms of tick count; the log line is
        // written whether or not the thread reached Stopped or Aborted in that time.
        ReceiveThread.Abort();
        var tick = Environment.TickCount;
        do
        {
        } while (
          ReceiveThread.ThreadState != ThreadState.Aborted &&
          ReceiveThread.ThreadState != ThreadState.Stopped &&
          Environment.TickCount < tick + 99);
        Log.Log.Add("Receive thread stopped by force.", $"LogLabel.{Name}");
      }

      if (TransmitThread != null && TransmitThread.ThreadState != ThreadState.Aborted && TransmitThread.ThreadState != ThreadState.Stopped)
      {
        TransmitThread.Abort();
        var tick = Environment.TickCount;
        do
        {
        } while (
          TransmitThread.ThreadState != ThreadState.Aborted &&
          TransmitThread.ThreadState != ThreadState.Stopped &&
          Environment.TickCount < tick + 99);
        Log.Log.Add("Transmit thread stopped by force.", $"LogLabel.{Name}");
      }
    }

    /// <summary>
    /// Walks every wired serial port in the order returned, connects, and keeps the first port that
    /// reaches Connected. The probe connection is closed again either way, so the device ends
    /// disconnected. With no port found, including an empty port list, ComPort is restored and
    /// false is returned.
    /// </summary>
    public override async Task<bool> OneClickSetupAsync()
    {
      var result = false;
      var tmpPortName = ComPort;

      await base.OneClickSetupAsync();

      var portNames = await GetSerialPortNamesAsync(SerialPortMedium.Wire);
      foreach (var portName in portNames)
      {
        ComPort = portName;
        await ConnectAsync();
        if (ConnectionStatus == ConnectionStatus.Connected)
        {
          await DisconnectAsync();
          result = true;
          break;
        }

        await DisconnectAsync();
      }

      if (!result)
      {
        ComPort = tmpPortName;
      }

      return result;
    }

    /// <summary>
    /// Checks a packet whose last three characters are a hex checksum. The loop adds the character
    /// codes of every earlier character into a byte, so the sum wraps modulo 256. Example: "AB083"
    /// sums 'A' 65 + 'B' 66 = 131 = 0x83, which matches "083", so it is accepted. Packets shorter
    /// than four characters, or with a non-hex tail, return false.
    /// </summary>
    private bool CRCOK(string Packet)
    {
      var result = false;
      if (Packet.Length < 4)
      {
        return result;
      }

      byte CRC = 0;
      for (var i = 0; i <= Packet.Length - 4; i++)
      {
        CRC += Convert.ToByte(Packet[i]);
      }

      try
      {
        result = CRC == int.Parse(Packet.Substring(Packet.Length - 3, 3), NumberStyles.AllowHexSpecifier);
      }
      catch
      {
      }

      return result;
    }

    /// <summary>
    /// Formats Value as uppercase hex left-padded with zeros to exactly Digits characters, e.g.
    /// (10, 2) gives "0A". A value needing more digits than allowed yields "0" instead, e.g. (300,
    /// 2) gives "12C", which is too long, so the result is "0"; a negative value formats as eight
    /// hex digits and is handled the same way.
    /// </summary>
    private string IntToHexStr(int Value, int Digits)
    {
      var result = "0";
      if (Digits < 1)
      {
        return result;
      }

      try
      {
        result = Value.ToString("X");
      }
      catch
      {
      }

      if (result.Length > Digits)
      {
        return "0";
      }

      while (result.Length < Digits)
      {
        result = "0" + result;
      }

      return result;
    }

    /// <summary>
    /// Turns a relay token into exactly 16 '0'/'1' characters, or null when blank or when any other
    /// character remains. Dashes are dropped and the first character is removed without checking
    /// what it is. The rest is cut to 16 or right-padded with '0'. Example: "r-0101" becomes
    /// "R0101", then "0101", then "0101000000000000"; "R" alone gives sixteen zeros.
    /// </summary>
    private string NormalizeRelayString(string relays)
    {
      if (string.IsNullOrWhiteSpace(relays))
      {
        return null;
      }

      relays = relays.ToUpper().Replace("-", "");
      relays = relays != "R" ? relays.Substring(1) : "";
      while (relays.Length > 16)
      {
        relays = relays.Substring(0, 16);
      }

      while (relays.Length < 16)
      {
        relays += "0";
      }

      if (Regex.IsMatch(relays, @"^[01]+$"))
      {
        return relays;
      }

      return null;
    }

    /// <summary>
    /// Character i of the 16-character string sets bit i of the first mask for positions 0–7 and
    /// bit i-8 of the second mask for 8–15, so the leftmost character is the lowest bit. Example:
    /// "1000000000000001" gives masks 0x01 and 0x80, sent as "&lt;DOU(01,80)&gt;". Any other length
    /// is ignored silently. RelaysChanged fires only after TalkAsync completes.
    /// </summary>
    private async Task SendRelaysCommandAsync(string relays)
    {
      if (relays.Length != 16)
      {
        return;
      }

      byte mask1 = 0;
      byte mask2 = 0;
      for (var i = 0; i < 16; i++)
      {
        if (relays[i] == '1')
        {
          if (i < 8)
          {
            mask1 += Convert.ToByte(Math.Pow(2, i));
          }
          else
          {
            mask2 += Convert.ToByte(Math.Pow(2, i - 8));
          }
        }
      }

      var command = $"{StartChar}DOU({IntToHexStr(mask1, 2)},{IntToHexStr(mask2, 2)}){StopChar}";
      await TalkAsync(command);
      RelaysChanged?.Invoke(this, new TextEventArgs(relays));
    }

    /// <summary>
    /// Expects the 12-digit form from MakeModbusCommand and splits it 2/2/8, e.g. "010600020005" is
    /// sent as "&lt;MOD(01,06,00020005)&gt;" and logged under the ModBus label; any other length is
    /// dropped.
    /// </summary>
    private async Task SendModbusCommandAsync(string command)
    {
      if (command.Length != 12)
      {
        return;
      }

      var cmd = $"{StartChar}MOD({command.Substring(0, 2)},{command.Substring(2, 2)},{command.Substring(4, 8)}){StopChar}";
      await TalkStringAsync(new TalkParams { messageString = cmd, labels = new[] { "LogLabel.ModBus" } });
    }

    private static string MakeModbusCommand(int id, ModCmd cmd, ModArg arg)
    {
      return MakeModbusCommand(id, cmd, (int)arg);
    }

    /// <summary>
    /// Builds id (2 hex digits), function code 06, which is the Modbus write-single-register code,
    /// the register from cmd (4 digits) and the value (4 digits). Any number wider than its field
    /// makes the string longer than 12, and SendModbusCommandAsync then drops it.
    /// </summary>
    private static string MakeModbusCommand(int id, ModCmd cmd, int arg)
    {
      return $"{id:X2}06{(int)cmd:X4}{arg:X4}";
    }

    /// <summary>
    /// Chooses the Butterworth filter variant by firmware major version: 1, 2, or any other value.
    /// The two weight channels get their own Butterworth variant and no median filter. Any
    /// exception, such as FirmwareVersion still being null, is swallowed before FiltersAreActive is
    /// set, so filters stay inactive.
    /// </summary>
    private void EnableFilters()
    {
      try
      {
        if (FirmwareVersion.Major == 1)
        {
          ButterworthFilterOperatingPowerAnalog = new ButterworthFilter_8_64_25();
          ButterworthFilterBrakePowerLeftAnalog = new ButterworthFilter_8_64_25();
          ButterworthFilterBrakePowerRightAnalog = new ButterworthFilter_8_64_25();
          ButterworthFilterWeightLeftAnalog = new ButterworthFilter_8_237_25();
          ButterworthFilterWeightRightAnalog = new ButterworthFilter_8_237_25();
        }
        else if (FirmwareVersion.Major == 2)
        {
          ButterworthFilterOperatingPowerAnalog = new ButterworthFilter_8_130_25();
          ButterworthFilterBrakePowerLeftAnalog = new ButterworthFilter_8_130_25();
          ButterworthFilterBrakePowerRightAnalog = new ButterworthFilter_8_130_25();
          ButterworthFilterWeightLeftAnalog = new ButterworthFilter_8_224_25();
          ButterworthFilterWeightRightAnalog = new ButterworthFilter_8_224_25();
        }
        else
        {
          ButterworthFilterOperatingPowerAnalog = new ButterworthFilter_8_200_25();
          ButterworthFilterBrakePowerLeftAnalog = new ButterworthFilter_8_200_25();
          ButterworthFilterBrakePowerRightAnalog = new ButterworthFilter_8_200_25();
          ButterworthFilterWeightLeftAnalog = new ButterworthFilter_8_200_25();
          ButterworthFilterWeightRightAnalog = new ButterworthFilter_8_200_25();
        }

        // Median windows of 12 samples are used for operating power, both brake powers and both
        // turn signals.
        MedianFilterOperatingPowerAnalog = new MedianFilter(10 + 2);
        MedianFilterBrakePowerLeftAnalog = new MedianFilter(10 + 2);
        MedianFilterBrakePowerRightAnalog = new MedianFilter(10 + 2);
        MedianFilterTurnSignalLeft = new MedianFilter(10 + 2);
        MedianFilterTurnSignalRight = new MedianFilter(10 + 2);

        FiltersAreActive = true;
      }
      catch
      {
      }
    }

    private List<Side> SequenceOperationSides = new List<Side>();
    private List<string> SequenceLines = new List<string>();
    /// <summary>
    /// StartSequence and ClearSequence replace the sequence lines and SequenceOperation only while
    /// holding this lock.
    /// </summary>
    private object SequenceLock = new object();

    /// <summary>
    /// Parses a sequence string into normalized steps and stores them with the operation and sides.
    /// Tokens are split on space, '|', ',' and ';' and uppercased, so lowercase input is accepted.
    /// Example at tick 1000: "R1 W500 W200 M010600020005 SL" becomes "R-1000000000000000",
    /// "W-1500", "W-1700", "M-010600020005", "S-L".
    /// </summary>
    private void StartSequence(string sequenceString, Operation operation, params Side[] sides)
    {
      if (string.IsNullOrWhiteSpace(sequenceString))
      {
        return;
      }

      lock (SequenceLock)
      {
        SequenceLines.Clear();

        SequenceOperation = operation;

        SequenceOperationSides = sides.ToList();

        // Cleared each time a sequence starts, so a new run begins with this flag false.
        RotatingEventSent = false;

        sequenceString = sequenceString.ToUpper().Replace("-", "");
        if (string.IsNullOrWhiteSpace(sequenceString))
        {
          // A string made only of dashes becomes "R0", which normalizes to a single step switching
          // all 16 relays off.
          sequenceString = "R0";
        }

        SequenceLines = sequenceString.Split(" |,;".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();

        var i = 0;
        // Wait steps accumulate from the current tick count, so each W or V step stores an
        // absolute deadline rather than its own duration.
        var wait = Environment.TickCount;

        while (i < SequenceLines.Count)
        {
          var replaced = false;
          var s1 = SequenceLines[i];

          if (!replaced)
          {
            if (s1.StartsWith("W") || s1.StartsWith("V"))
            {
              if (int.TryParse(s1.Substring(1), out var time))
              {
                wait += time;
                s1 = $"W-{wait}";
                replaced = true;
              }
            }
          }

          if (!replaced && s1.StartsWith("R"))
          {
            var relays = NormalizeRelayString(s1);
            if (relays != null)
            {
              s1 = $"R-{relays}";
              replaced = true;
            }
          }

          // A Modbus step must be 'M' followed by exactly 12 uppercase hex digits, the length
          // SendModbusCommandAsync accepts.
          if (!replaced && s1.StartsWith("M") && s1.Length == 13 && Regex.IsMatch(s1.Substring(1), @"^[A-F0-9]+$"))
          {
            s1 = $"M-{s1.Substring(1)}";
            replaced = true;
          }

          if (!replaced)
          {
            if (s1.StartsWith("S") || s1.StartsWith("E"))
            {
              replaced = true;
              // The S and E variants are reduced to "S-" with no side, "S-L" for SL, SB and EB, or
              // "S-R" for SR, SJ and EJ; other S or E tokens fall through and are dropped.
              switch (s1)
              {
                case "E":
                case "S":
                  s1 = "S-";
                  break;
                case "SL":
                case "SB":
                case "EB":
                  s1 = "S-L";
                  break;
                case "SR":
                case "SJ":
                case "EJ":
                  s1 = "S-R";
                  break;
                default:
                  replaced = false;
                  break;
              }
            }
          }

          if (!replaced)
          {
            // Unrecognized tokens are removed without advancing i, so the next token moves into
            // the same slot and is examined next.
            SequenceLines.RemoveAt(i);
            continue;
          }

          SequenceLines[i++] = s1;
        }
      }
    }

    /// <summary>
    /// Empties the steps and resets the operation to None; the sides list and RotatingEventSent are
    /// left unchanged.
    /// </summary>
    private void ClearSequence()
    {
      lock (SequenceLock)
      {
        SequenceLines.Clear();
        SequenceOperation = Operation.None;
      }
    }
  }
}
