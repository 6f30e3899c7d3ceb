/*
 * Talks to the controller panel over its serial link: it checks that the panel answers, reads the
 * firmware version and serial number, and runs two background loops for as long as the connection
 * is not Disconnected. The receiver loop takes raw packets from RxPacketFifo under
 * RxPacketFifoLock, strips their framing, and turns DIN, MEA, MEB and MEC packets into button,
 * wheel-sensor, brake, pedal, air-pressure, suspension, weight and track events for whichever
 * testers are enabled. A tester moves from StandBy to Enabled when its first matching packet
 * arrives. The transmitter loop plays the queued SequenceLines under SequenceLock, updates roller
 * and motor rotation status when a sequence ends, and polls the panel with OE and DIN requests.
 * The interface members at the end enable and disable the remote controller and car brake tester
 * under SetMeasureLock, which the receiver then completes.
 */
using EldaTo.Log;
using EldaTo.Toolbox;
using static EldaTo.Toolbox.Util;
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EldaTo.Devices
{
    /// <summary>
    /// Vezérlő panel
    /// </summary>
    public partial class EldaToControllerPanel : SerialDevice, IRemoteController, ICarBrakeTester, ITruckBrakeTester, IBikeBrakeTester, ISuspensionTester, ITrackTester, IWeightTester, IPedalPowerMeter, IAirPressureMeter
    {
        /// <summary>
        /// Várhatunk-e válaszokat a panelről?
        /// </summary>
        private async Task<bool> CanWeTalkAsync()
        {
            // Sends "<STO>" with a timeout of 200 and accepts any reply that contains the same
            // text.
            TalkParams talkParams = new TalkParams()
            {
                timeout = 200,
                messageString = "<STO>",
                answerPatternString = "<STO>",
                patternCheck = PatternCheck.Contains
            };
            talkParams.dropNotMatching = true;

            // Any non-null reply counts as "the panel answers"; null is taken as no usable answer
            // within the timeout.
            if (await TalkStringAsync(talkParams) != null) return true;
            return false;
        }

        /// <summary>
        /// versiószám lekérdezése
        /// </summary>        
        private async Task<bool> GetVersionAsync()
        {
            // Uses a short timeout of 50, so a slow panel makes version detection fail rather than
            // block.
            string s = await TalkStringAsync(new TalkParams() { messageString = "<VER>", timeout = 50 });
            if ((s is object) && s.StartsWith("<VER"))
            {
                // The reply carries the version as three characters starting at index 5, parsed by
                // System.Version. For example, "3.1" gives major 3 and minor 1. A reply shorter
                // than 8 characters makes Substring throw, and text that Version cannot parse also
                // throws. Either exception leaves this method uncaught.
                FirmwareVersion = new Version(s.Substring(5, 3));

                if (FirmwareVersion is null) return false;

                // Only firmware with major version 3 or above carries a serial number: 9
                // characters from index 12, so such a reply must be at least 21 characters long or
                // Substring throws.
                if (FirmwareVersion.Major >= 3)
                {
                    s = s.Substring(12, 9);
                    SerialNumber = s;
                }

                EldaTo.Log.Log.Add("Version {0}.{1} detected.", FirmwareVersion.Major, FirmwareVersion.Minor);
                return true;
            }

            // Reached both when there was no reply (null) and when the reply does not start with
            // "<VER".
            EldaTo.Log.Log.Add("Version detection failed.");
            return false;
        }

        /// <summary>
        /// DIN és MEx válaszok fogadása
        /// </summary>
        private void ReceiverWorker()
        {
            // Parses a field of hex digits and returns 0 on any parse failure (empty, non-hex or
            // too large), so a corrupt field reads as zero instead of throwing. For example, "1F4"
            // gives 500 and "XYZ" gives 0.
            int HexStrToInt(string HexStr)
            {
                int result = 0;
                try
                {
                    result = int.Parse(HexStr, System.Globalization.NumberStyles.AllowHexSpecifier);
                }
                catch { }
                return result;
            }

            // Starts 555 ms ahead of now, so the 999 ms silence watchdog below can fire no earlier
            // than about 1554 ms after the thread starts if no packets arrive.
            int myTickLastReceived = Environment.TickCount + 555;

            EldaTo.Log.Log.Add("Receiver thread started.", "LogLabel." + Name);

            /////////////////////
            // Receivng loop
            while (ConnectionStatus != ConnectionStatus.Disconnected)
            {
                int myTickNow = Environment.TickCount;

                // PauseReceiverUntil is a tick deadline, and int.MinValue means "not paused". A
                // deadline already passed, or one more than 1000 ms ahead (which also covers a
                // deadline left over across a TickCount wrap), is cleared. While paused, the loop
                // sleeps 2 ms and leaves packets queued.
                if (PauseReceiverUntil > myTickNow + 1000 || myTickNow > PauseReceiverUntil)
                {
                    PauseReceiverUntil = int.MinValue;
                }

                if (PauseReceiverUntil == int.MinValue)
                {
                    // This Count read is only a quick check outside the lock; the real dequeue is
                    // repeated under RxPacketFifoLock.
                    if (RxPacketFifo.Count > 0)
                    {
                        try
                        {

                            // Any non-empty queue, even one holding only null entries, refreshes
                            // the watchdog tick.
                            myTickLastReceived = Environment.TickCount;

                            byte[] buf = null;

                            // Under the lock, leading null entries are thrown away and then the
                            // oldest real packet is taken, so packets are handled in arrival
                            // order, one per loop pass.
                            lock (RxPacketFifoLock)
                            {
                                while (RxPacketFifo.Count > 0 && RxPacketFifo.FirstOrDefault() is null)
                                {
                                    RxPacketFifo.RemoveAt(0);
                                }

                                if (RxPacketFifo.Count > 0)
                                {
                                    buf = RxPacketFifo.FirstOrDefault();
                                    RxPacketFifo.RemoveAt(0);
                                }
                            }

                            // If the queue held only null entries, buf stays null and the else
                            // branch sleeps 2 ms.
                            if (buf is object)
                            {
                                string s = null;
                                // Packets shorter than 3 bytes become an empty string that matches
                                // no prefix, so they raise no events. Otherwise the first and last
                                // bytes are stripped; for example, the bytes of "<ABC>" become
                                // "ABC".
                                if ((buf is null) || buf.Length < 3)
                                {
                                    s = "";
                                    EldaTo.Log.Log.Add("Null packet detected.", LogLabel.Warning, "LogLabel." + Name);
                                }
                                else s = ExtendedASCII.GetString(buf).Substring(1, buf.Length - 2);

                                // The remote controller reads only DIN packets that pass CRCOK.
                                // The first such packet after EnableAsync moves it from StandBy to
                                // Enabled.
                                if ((StatusRemote != DeviceStatus.Disabled) && s.StartsWith("DIN") && CRCOK(s))
                                {
                                    if (StatusRemote == DeviceStatus.StandBy)
                                    {
                                        SetDeviceStatus(ref StatusRemote, RemoteControllerStatusChanged, DeviceStatus.Enabled);
                                    }

                                    // The three hex characters after "DIN" are the input byte. A
                                    // value above 255 (for example "1FF" = 511) makes
                                    // Convert.ToByte throw. The outer catch logs it and the rest
                                    // of this packet is skipped.
                                    byte x = Convert.ToByte(HexStrToInt(s.Substring(3, 3)));

                                    // Inputs are active-low: a cleared bit means pressed. Bit 5 is
                                    // Left, bit 4 is Right, bit 6 is Start and bit 7 is Accept.
                                    // For example, x = 0xB0 (1011 0000) has only bit 6 clear, so
                                    // only Start is raised. Events repeat on every DIN packet for
                                    // as long as the bit stays cleared.
                                    var ch1 = (x & 0b0000_0010_0000) == 0;
                                    var ch2 = (x & 0b0000_0001_0000) == 0;
                                    var ch3 = (x & 0b0100_0000) == 0;
                                    var ch4 = (x & 0b1000_0000) == 0;

                                    if (ch3) RemoteButtonPressed?.Invoke(this, new RemoteControllerButtonPressedEventArgs(RemoteControllerButton.Start));
                                    if (ch4) RemoteButtonPressed?.Invoke(this, new RemoteControllerButtonPressedEventArgs(RemoteControllerButton.Accept));

                                    if (ch1) RemoteButtonPressed?.Invoke(this, new RemoteControllerButtonPressedEventArgs(RemoteControllerButton.Left));
                                    if (ch2) RemoteButtonPressed?.Invoke(this, new RemoteControllerButtonPressedEventArgs(RemoteControllerButton.Right));
                                }

                                // Filters are switched on lazily, on the first packet after
                                // FirmwareVersion is known. This check repeats on every packet
                                // until FiltersAreActive becomes true.
                                if ((FirmwareVersion is object) && !FiltersAreActive)
                                    EnableFilters();

                                // Wheel sensors
                                if ((CarBrakeTesterStatus == DeviceStatus.Enabled) || (TruckBrakeTesterStatus == DeviceStatus.Enabled) || (BikeBrakeTesterStatus == DeviceStatus.Enabled))
                                {
                                    if (s.StartsWith("DIN") && CRCOK(s))
                                    {
                                        byte x = Convert.ToByte(HexStrToInt(s.Substring(3, 3)));

                                        // The bit masks are configurable, and a cleared bit gives
                                        // true. The optional swap comes before the inversion for
                                        // Opening mode, after which a set bit means pressed.
                                        var ch1 = (x & __WheelSensorBitMaskLeft) == 0;
                                        var ch2 = (x & __WheelSensorBitMaskRight) == 0;

                                        if (__SwapWheelSensors)
                                        {
                                            (ch2, ch1) = (ch1, ch2);
                                        }

                                        // Normal opening mode
                                        if (__WheelSensingMode == BrakeTesterWheelSensingMode.Opening)
                                        {
                                            ch1 = !ch1;
                                            ch2 = !ch2;
                                        }

                                        // Car and truck each keep their own left and right sensor
                                        // status, computed from the same two channels.
                                        if (CarBrakeTesterStatus == DeviceStatus.Enabled)
                                        {
                                            SetWheelSensorStatus(ref CarBrakeTesterWheelSensorStatusLeft, CarBrakeTesterWheelSensorStatusChanged, Side.Left, ch1 ? WheelSensorStatus.Pressed : WheelSensorStatus.Released);
                                            SetWheelSensorStatus(ref CarBrakeTesterWheelSensorStatusRight, CarBrakeTesterWheelSensorStatusChanged, Side.Right, ch2 ? WheelSensorStatus.Pressed : WheelSensorStatus.Released);
                                        }

                                        if (TruckBrakeTesterStatus == DeviceStatus.Enabled)
                                        {
                                            SetWheelSensorStatus(ref TruckBrakeTesterWheelSensorStatusLeft, TruckBrakeTesterWheelSensorStatusChanged, Side.Left, ch1 ? WheelSensorStatus.Pressed : WheelSensorStatus.Released);
                                            SetWheelSensorStatus(ref TruckBrakeTesterWheelSensorStatusRight, TruckBrakeTesterWheelSensorStatusChanged, Side.Right, ch2 ? WheelSensorStatus.Pressed : WheelSensorStatus.Released);
                                        }

                                        if (BikeBrakeTesterStatus == DeviceStatus.Enabled)
                                        {
                                            var wheelSensorStatus = WheelSensorStatus.Released;

                                            // The bike tester follows only the channel on its
                                            // configured side (&& binds tighter than ||) and
                                            // reports it as Center.
                                            if (BikeBrakeTesterSide == Side.Left && ch1 || BikeBrakeTesterSide == Side.Right && ch2)
                                                wheelSensorStatus = WheelSensorStatus.Pressed;

                                            SetWheelSensorStatus(ref BikeBrakeTesterWheelSensorStatus, BikeBrakeTesterWheelSensorStatusChanged, Side.Center, wheelSensorStatus);
                                        }

                                        // Stores the final values, after both the swap and the
                                        // Opening-mode inversion.
                                        LastWheelSensorActiveLeft = ch1;
                                        LastWheelSensorActiveRight = ch2;
                                    }
                                }

                                // Pedal power, air pressure
                                if ((PedalPowerStatus != DeviceStatus.Disabled) || (AirPressureStatus != DeviceStatus.Disabled))
                                {
                                    // MEA packets feed pedal power and air pressure from the
                                    // 3-character field at index 9. The brake section below parses
                                    // the same packet separately.
                                    if (s.StartsWith("MEA") && CRCOK(s))
                                    {
                                        var intValueBrakePowerLeft = HexStrToInt(s.Substring(9, 3));

                                        // The operating-power channel is always filtered,
                                        // Butterworth first and then median, whether or not
                                        // FiltersAreActive is set. The filter state advances once
                                        // per MEA packet handled here.
                                        intValueBrakePowerLeft = Convert.ToInt32(MedianFilterOperatingPowerAnalog.Filtered(ButterworthFilterOperatingPowerAnalog.Filtered(intValueBrakePowerLeft)));

                                        // SENDING PEDAL POWER EVENT

                                        if (PedalPowerStatus != DeviceStatus.Disabled)
                                        {
                                            if (PedalPowerStatus == DeviceStatus.StandBy)
                                            {
                                                SetDeviceStatus(ref PedalPowerStatus, PedalPowerMeterStatusChanged, DeviceStatus.Enabled);
                                            }

                                            // Calibrated value = (filtered raw - zero) *
                                            // multiplier. For example, raw 600, zero 100 and
                                            // multiplier 0.5 give 250. The event carries both the
                                            // calibrated and the filtered raw value, with index 0.
                                            int intOperatingPowerEvent = Convert.ToInt32((intValueBrakePowerLeft - __OperatingPowerZero) * __OperatingPowerMultiplier);
                                            PedalDataReceived?.Invoke(this, new PedalPowerDataReceivedEventArgs(0, new PedalPowerData(myTickNow, intOperatingPowerEvent, intValueBrakePowerLeft)));
                                        }

                                        // SENDING AIR PRESSURE EVENT

                                        if (AirPressureStatus != DeviceStatus.Disabled)
                                        {
                                            if (AirPressureStatus == DeviceStatus.StandBy)
                                            {
                                                SetDeviceStatus(ref AirPressureStatus, AirPressureMeterStatusChanged, DeviceStatus.Enabled);
                                            }

                                            // Uses the same zero and multiplier, then divides by
                                            // 400 and rounds to 2 decimals. For example, raw 900,
                                            // zero 100 and multiplier 1 give 800 / 400 = 2.00. It
                                            // is sent with index 1.
                                            float floatValue = (float)Math.Round(((intValueBrakePowerLeft - __OperatingPowerZero) / 400f * __OperatingPowerMultiplier), 2);

                                            PressureDataReceived?.Invoke(this, new AirPressureDataReceivedEventArgs(1, new AirPressureData(myTickNow, floatValue, intValueBrakePowerLeft)));
                                        }
                                    }
                                }

                                // Brake power
                                if ((CarBrakeTesterStatus != DeviceStatus.Disabled) || (TruckBrakeTesterStatus != DeviceStatus.Disabled || BikeBrakeTesterStatus != DeviceStatus.Disabled))
                                {
                                    if (s.StartsWith("MEA") && CRCOK(s))
                                    {
                                        // MEA layout: characters 3–5 are left force, 6–8 are right
                                        // force, 12–14 and 15–17 are the left and right
                                        // slip-sensor readings. A packet shorter than 18
                                        // characters throws in Substring and is logged and
                                        // skipped.
                                        var intValueBrakePowerLeft = HexStrToInt(s.Substring(3, 3));
                                        var intValueBrakePowerRight = HexStrToInt(s.Substring(6, 3));
                                        if (__SwapBrakePowersOrWeights)
                                        {
                                            (intValueBrakePowerLeft, intValueBrakePowerRight) = (intValueBrakePowerRight, intValueBrakePowerLeft);
                                        }
                                        var intValueTurnSignalLeft = HexStrToInt(s.Substring(12, 3));
                                        var intValueTurnSignalRight = HexStrToInt(s.Substring(15, 3));
                                        if (__SwapTurnSignals)
                                        {
                                            (intValueTurnSignalRight, intValueTurnSignalLeft) = (intValueTurnSignalLeft, intValueTurnSignalRight);
                                        }

                                        // Filtering starts only after EnableFilters has run. Each
                                        // channel has its own filter instance, but the brake left
                                        // and right instances are also used by the MEB and MEC
                                        // sections below.
                                        if (FiltersAreActive)
                                        {
                                            intValueBrakePowerLeft = Convert.ToInt32(MedianFilterBrakePowerLeftAnalog.Filtered(ButterworthFilterBrakePowerLeftAnalog.Filtered(intValueBrakePowerLeft)));
                                            intValueBrakePowerRight = Convert.ToInt32(MedianFilterBrakePowerRightAnalog.Filtered(ButterworthFilterBrakePowerRightAnalog.Filtered(intValueBrakePowerRight)));
                                            intValueTurnSignalLeft = Convert.ToInt32(MedianFilterTurnSignalLeft.Filtered(intValueTurnSignalLeft));
                                            intValueTurnSignalRight = Convert.ToInt32(MedianFilterTurnSignalRight.Filtered(intValueTurnSignalRight));
                                        }

                                        // The weights stay 0 unless one of the following blocks
                                        // computes them. The blocks run car, truck, bike in that
                                        // order, so if several testers are not Disabled, the last
                                        // one overwrites the others.
                                        int intValueWeightLeft = 0;
                                        int intValueWeightRight = 0;

                                        // SENDING BrakeDataReceivedCar EVENT

                                        if (CarBrakeTesterStatus != DeviceStatus.Disabled)
                                        {
                                            if (CarBrakeTesterStatus == DeviceStatus.StandBy)
                                            {
                                                SetDeviceStatus(ref CarBrakeTesterStatus, CarBrakeTesterStatusChanged, DeviceStatus.Enabled);
                                            }

                                            intValueWeightLeft = Convert.ToInt32((intValueBrakePowerLeft - __BrakePowerOrWeightZeroLeft) * __BrakePowerOrWeightMultiplierLeft);
                                            intValueWeightRight = Convert.ToInt32((intValueBrakePowerRight - __BrakePowerOrWeightZeroRight) * __BrakePowerOrWeightMultiplierRight);
                                        }

                                        // SENDING BrakeDataReceivedTruck EVENT

                                        if (TruckBrakeTesterStatus != DeviceStatus.Disabled)
                                        {
                                            if (TruckBrakeTesterStatus == DeviceStatus.StandBy)
                                            {
                                                SetDeviceStatus(ref TruckBrakeTesterStatus, TruckBrakeTesterStatusChanged, DeviceStatus.Enabled);
                                            }

                                            // The truck scale is five times the car scale. For
                                            // example, raw 600, zero 100 and multiplier 2 give
                                            // 1000 for car and bike but 5000 for truck.
                                            intValueWeightLeft = Convert.ToInt32((intValueBrakePowerLeft - __BrakePowerOrWeightZeroLeft) * __BrakePowerOrWeightMultiplierLeft * 5);
                                            intValueWeightRight = Convert.ToInt32((intValueBrakePowerRight - __BrakePowerOrWeightZeroRight) * __BrakePowerOrWeightMultiplierRight * 5);
                                        }

                                        // SENDING BrakeDataReceivedBike EVENT

                                        if (BikeBrakeTesterStatus != DeviceStatus.Disabled)
                                        {
                                            if (BikeBrakeTesterStatus == DeviceStatus.StandBy)
                                            {
                                                SetDeviceStatus(ref BikeBrakeTesterStatus, BikeBrakeTesterStatusChanged, DeviceStatus.Enabled);
                                            }

                                            intValueWeightLeft = Convert.ToInt32((intValueBrakePowerLeft - __BrakePowerOrWeightZeroLeft) * __BrakePowerOrWeightMultiplierLeft);
                                            intValueWeightRight = Convert.ToInt32((intValueBrakePowerRight - __BrakePowerOrWeightZeroRight) * __BrakePowerOrWeightMultiplierRight);
                                        }

                                        // A slip-sensor reading above 4090 is treated as standing
                                        // still and gives 0. Otherwise the speed is the hole
                                        // spacing divided by 1000, divided by the reading divided
                                        // by 1000, divided by 3.6, so a larger reading means a
                                        // slower roller.
                                        float floatTurnSignalLeft = intValueTurnSignalLeft > 4090 ? 0 : __CircumferenceBetweenSlipSensorHoles / 1000 / (intValueTurnSignalLeft / 1000f) / 3.6f;
                                        float floatTurnSignalRight = intValueTurnSignalRight > 4090 ? 0 : __CircumferenceBetweenSlipSensorHoles / 1000 / (intValueTurnSignalRight / 1000f) / 3.6f;

                                        // Events fire only when a tester is Enabled. Because
                                        // StandBy was promoted above in the same pass, the very
                                        // first MEA packet already produces an event.
                                        if (CarBrakeTesterStatus == DeviceStatus.Enabled)
                                        {
                                            BrakeDataReceivedCar?.Invoke(this, new BrakeDataReceivedEventArgs(
                                                new BrakeData(myTickNow, intValueWeightLeft, intValueBrakePowerLeft, floatTurnSignalLeft),
                                                new BrakeData(myTickNow, intValueWeightRight, intValueBrakePowerRight, floatTurnSignalRight))
                                                );
                                        }

                                        if (TruckBrakeTesterStatus == DeviceStatus.Enabled)
                                        {
                                            TruckBrakeDataReceived?.Invoke(this, new BrakeDataReceivedEventArgs(
                                                new BrakeData(myTickNow, intValueWeightLeft, intValueBrakePowerLeft, floatTurnSignalLeft),
                                                new BrakeData(myTickNow, intValueWeightRight, intValueBrakePowerRight, floatTurnSignalRight)));
                                        }

                                        if (BikeBrakeTesterStatus == DeviceStatus.Enabled)
                                        {
                                            // The bike event carries only the side the bike tester
                                            // is configured for.
                                            if (BikeBrakeTesterSide == Side.Left)
                                            {
                                                BrakeDataReceivedBike?.Invoke(this, new BrakeDataReceivedEventArgs(
                                                new BrakeData(myTickNow, intValueWeightLeft, intValueBrakePowerLeft, floatTurnSignalLeft)));
                                            }
                                            else
                                            {
                                                BrakeDataReceivedBike?.Invoke(this, new BrakeDataReceivedEventArgs(
                                                new BrakeData(myTickNow, intValueWeightRight, intValueBrakePowerRight, floatTurnSignalRight)));
                                            }
                                        }
                                    }
                                }

                                // Suspension
                                if ((SuspensionTesterStatus != DeviceStatus.Disabled) || (WeightTesterStatus != DeviceStatus.Disabled))
                                {
                                    // MEB packets give left and right force at characters 3–5 and
                                    // 6–8, swapped by the same setting as brake power.
                                    if (s.StartsWith("MEB") && CRCOK(s))
                                    {
                                        var intValueForceLeft = HexStrToInt(s.Substring(3, 3));
                                        var intValueForceRight = HexStrToInt(s.Substring(6, 3));
                                        if (__SwapBrakePowersOrWeights)
                                        {
                                            (intValueForceRight, intValueForceLeft) = (intValueForceLeft, intValueForceRight);
                                        }

                                        // Filtering here applies only when the weight tester is
                                        // not Disabled, so a suspension tester running alone gets
                                        // unfiltered values. It shares filter state with the brake
                                        // power channels.
                                        if (FiltersAreActive && (WeightTesterStatus != DeviceStatus.Disabled))
                                        {
                                            intValueForceLeft = Convert.ToInt32(MedianFilterBrakePowerLeftAnalog.Filtered(ButterworthFilterBrakePowerLeftAnalog.Filtered(intValueForceLeft)));
                                            intValueForceRight = Convert.ToInt32(MedianFilterBrakePowerRightAnalog.Filtered(ButterworthFilterBrakePowerRightAnalog.Filtered(intValueForceRight)));
                                        }

                                        // Both testers are promoted from StandBy here,
                                        // independently of each other.
                                        int intSuntensionForceLeft = 0;
                                        int intSuntensionForceRight = 0;

                                        // SENDING SuspensionDataReceived EVENT

                                        if (SuspensionTesterStatus == DeviceStatus.StandBy)
                                        {
                                            SetDeviceStatus(ref SuspensionTesterStatus, SuspensionTesterStatusChanged, DeviceStatus.Enabled);
                                        }

                                        if (WeightTesterStatus == DeviceStatus.StandBy)
                                        {
                                            SetDeviceStatus(ref WeightTesterStatus, WeightTesterStatusChanged, DeviceStatus.Enabled);
                                        }

                                        // Uses the same per-side zero and multiplier as brake
                                        // power, with no truck factor.
                                        intSuntensionForceLeft = Convert.ToInt32((intValueForceLeft - __BrakePowerOrWeightZeroLeft) * __BrakePowerOrWeightMultiplierLeft);
                                        intSuntensionForceRight = Convert.ToInt32((intValueForceRight - __BrakePowerOrWeightZeroRight) * __BrakePowerOrWeightMultiplierRight);

                                        if (SuspensionTesterStatus == DeviceStatus.Enabled)
                                        {
                                            SuspensionDataReceived?.Invoke(this, new SuspensionDataReceivedEventArgs(
                                            new SuspensionData(myTickNow, intSuntensionForceLeft, intValueForceLeft),
                                            new SuspensionData(myTickNow, intSuntensionForceRight, intValueForceRight))
                                        );
                                        }

                                        if (WeightTesterStatus == DeviceStatus.Enabled)
                                        {
                                            // The weight event reuses the suspension event-args
                                            // type and carries exactly the same values as the
                                            // suspension event.
                                            WeightDataReceived?.Invoke(this, new SuspensionDataReceivedEventArgs(
                                            new SuspensionData(myTickNow, intSuntensionForceLeft, intValueForceLeft),
                                            new SuspensionData(myTickNow, intSuntensionForceRight, intValueForceRight))
                                        );
                                        }
                                    }
                                }

                                // Track
                                if (TrackTesterStatus != DeviceStatus.Disabled)
                                {
                                    // An MEC packet has a single force field at characters 3–5,
                                    // which is filtered through the left brake-power filters.
                                    if (s.StartsWith("MEC") && CRCOK(s))
                                    {
                                        var intValueTraceForce = HexStrToInt(s.Substring(3, 3));
                                        if (FiltersAreActive && (TrackTesterStatus != DeviceStatus.Disabled))
                                        {
                                            intValueTraceForce = Convert.ToInt32(MedianFilterBrakePowerLeftAnalog.Filtered(ButterworthFilterBrakePowerLeftAnalog.Filtered(intValueTraceForce)));
                                        }

                                        int intValueWeight = 0;

                                        // SENDING TrackDataReceived EVENT

                                        if (TrackTesterStatus == DeviceStatus.StandBy)
                                        {
                                            SetDeviceStatus(ref TrackTesterStatus, TrackTesterStatusChanged, DeviceStatus.Enabled);
                                        }

                                        // The track value is calibrated with the left-side zero
                                        // and multiplier.
                                        intValueWeight = Convert.ToInt32((intValueTraceForce - __BrakePowerOrWeightZeroLeft) * __BrakePowerOrWeightMultiplierLeft);

                                        if (TrackTesterStatus == DeviceStatus.Enabled)
                                        {
                                            TrackDataReceived?.Invoke(this, new Devices.TrackDataReceivedEventArgs(new TrackData(myTickNow, intValueWeight, intValueTraceForce)));
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Reached when only null entries were dequeued.
                                Thread.Sleep(2);
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception while handling a packet is logged and the loop carries
                            // on. The packet has already been removed, so it is not retried.
                            EldaTo.Log.Log.Add(e);
                        }
                    }
                    else
                    {
                        // Empty queue: sleep briefly, then check the silence watchdog.
                        Thread.Sleep(2);

                        // Environment.TickCount wraps from positive to negative after about 24.9
                        // days. A stored tick that appears to be in the future is reset to now, so
                        // the watchdog does not misfire.
                        if (myTickLastReceived > Environment.TickCount)
                        {
                            myTickLastReceived = Environment.TickCount;
                        }

                        // If no packet has been queued for more than 999 ms while Connected, a
                        // disconnect is started. It is not awaited, so this thread keeps looping
                        // until the status leaves Connected and reaches Disconnected.
                        if (ConnectionStatus == ConnectionStatus.Connected && Environment.TickCount > myTickLastReceived + 999)
                        {
                            DisconnectAsync();
                        }
                    }
                }
                else
                {
                    // Receiver is paused; queued packets wait until the pause ends.
                    Thread.Sleep(2);
                }
            }
            EldaTo.Log.Log.Add("Receiver thread stopped smoothly.", "LogLabel." + Name);
        }

        /// <summary>
        /// OE() és DIN() kiküldése
        /// </summary>
        private void TransmitterWorker()
        {
            // The loop runs until ConnectionStatus is Disconnected. Each pass handles at most one
            // sequence line, then does the OE and DIN polling.
            EldaTo.Log.Log.Add("Transmitter thread started.", "LogLabel." + Name);

            /////////////////////
            // Transmitting loop
            while (ConnectionStatus != ConnectionStatus.Disconnected)
            {
                var myTickNow = Environment.TickCount;

                // Process command lines from SequenceLines
                if (SequenceLines is object && SequenceLines.Count > 0)
                {
                    // Sequence line prefixes: "R-" sends relays, "M-" sends a Modbus command, "S-"
                    // with an optional L or R marks rotation start, and "W-<tick>" waits. Any
                    // other line is removed without action.
                    var relayActionString = "";
                    bool sequenceReady = false;
                    Side rotateSide = Side.None;

                    lock (SequenceLock)
                    {
                        if (SequenceLines.Count > 0)
                        {
                            relayActionString = SequenceLines.FirstOrDefault();

                            // Command lines leave the queue at once. A "W-" line stays at the head
                            // until TickCount passes its number, or is dropped at once if the
                            // number does not parse. For example, "W-123456" holds the queue until
                            // TickCount exceeds 123456, and meanwhile it matches no action prefix
                            // below.
                            if (!relayActionString.StartsWith("W-"))
                            {
                                SequenceLines.RemoveAt(0); // Command line
                            }
                            else
                            {
                                if (!int.TryParse(relayActionString.Substring(2), out int intArg) || myTickNow > intArg)
                                {
                                    SequenceLines.RemoveAt(0); // pause line
                                }
                            }

                            // The sequence counts as finished in the pass that removes its last
                            // line, whether that line is a command or a wait.
                            if (SequenceLines.Count == 0)
                            {
                                sequenceReady = true;
                            }
                        }
                    }

                    // Commands are sent outside SequenceLock and block this thread through Wait()
                    // until they complete, so polling pauses meanwhile.
                    if (relayActionString.StartsWith("R-"))
                    {
                        SendRelaysCommandAsync(relayActionString.Substring(2)).Wait();
                    }

                    if (relayActionString.StartsWith("M-"))
                    {
                        SendModbusCommandAsync(relayActionString.Substring(2)).Wait();
                    }

                    // "S-L" selects Left, "S-R" selects Right, and "S-" or any other third
                    // character selects Center. The marker has effect only while SequenceOperation
                    // is Starting; otherwise rotateSide returns to None.
                    if (relayActionString.StartsWith("S-"))
                    {
                        rotateSide = Side.Center;
                        if (relayActionString.Length > 2)
                        {
                            if (relayActionString[2] == 'L') rotateSide = Side.Left;
                            if (relayActionString[2] == 'R') rotateSide = Side.Right;
                        }

                        if (SequenceOperation is not Operation.Starting)
                        {
                            rotateSide = Side.None;
                        }
                    }

                    // Marks rollers Rotating as soon as the S- line is processed.
                    // RotatingEventSent is OR-ed with each SetRotationStatus result, so it stays
                    // true once any call returns true. Car and truck respond only to Left and
                    // Right, bike only to Center; for example, "S-L" with only the bike tester
                    // enabled changes nothing.
                    if (rotateSide != Side.None)
                    {
                        if (CarBrakeTesterStatus == DeviceStatus.Enabled)
                        {
                            if (rotateSide == Side.Left) RotatingEventSent |= SetRotationStatus(ref CarBrakeTesterRollerStatusLeft, CarBrakeTesterRollerStatusChanged, Side.Left, RotationStatus.Rotating);
                            if (rotateSide == Side.Right) RotatingEventSent |= SetRotationStatus(ref CarBrakeTesterRollerStatusRight, CarBrakeTesterRollerStatusChanged, Side.Right, RotationStatus.Rotating);
                        }

                        if (TruckBrakeTesterStatus == DeviceStatus.Enabled)
                        {
                            if (rotateSide == Side.Left) RotatingEventSent |= SetRotationStatus(ref TruckBrakeTesterRollerStatusLeft, TruckBrakeTesterRollerStatusChanged, Side.Left, RotationStatus.Rotating);
                            if (rotateSide == Side.Right) RotatingEventSent |= SetRotationStatus(ref TruckBrakeTesterRollerStatusRight, TruckBrakeTesterRollerStatusChanged, Side.Right, RotationStatus.Rotating);
                        }

                        if (BikeBrakeTesterStatus == DeviceStatus.Enabled)
                        {
                            if (rotateSide == Side.Center) RotatingEventSent |= SetRotationStatus(ref BikeBrakeTesterRollerStatus, BikeBrakeTesterRollerStatusChanged, Side.Center, RotationStatus.Rotating);
                        }
                    }

                    if (sequenceReady)
                    {
                        // If an S- line already reported rotation during a Starting sequence, the
                        // final status is not sent again. Braking and Stopping set Stopped,
                        // Starting sets Rotating, and any other operation sets None.
                        if (!RotatingEventSent || SequenceOperation is not Operation.Starting)
                        {
                            var rotationStatusToSet = RotationStatus.None;

                            if (SequenceOperation is Operation.Starting)
                                rotationStatusToSet = RotationStatus.Rotating;
                            else if (SequenceOperation is
                                    Operation.Braking or
                                    Operation.Stopping)
                                rotationStatusToSet = RotationStatus.Stopped;

                            // rotateSide comes from this pass only. If the final line was an S-
                            // line, only that side is set; otherwise SequenceOperationSides
                            // decides which sides are set.
                            if (CarBrakeTesterStatus == DeviceStatus.Enabled)
                            {
                                if ((rotateSide == Side.None && SequenceOperationSides.Contains(Side.Left)) || rotateSide == Side.Left) SetRotationStatus(ref CarBrakeTesterRollerStatusLeft, CarBrakeTesterRollerStatusChanged, Side.Left, rotationStatusToSet);
                                if (rotateSide == Side.None && SequenceOperationSides.Contains(Side.Right) || rotateSide == Side.Right) SetRotationStatus(ref CarBrakeTesterRollerStatusRight, CarBrakeTesterRollerStatusChanged, Side.Right, rotationStatusToSet);
                            }

                            if (TruckBrakeTesterStatus == DeviceStatus.Enabled)
                            {
                                if ((rotateSide == Side.None && SequenceOperationSides.Contains(Side.Left)) || rotateSide == Side.Left) SetRotationStatus(ref TruckBrakeTesterRollerStatusLeft, TruckBrakeTesterRollerStatusChanged, Side.Left, rotationStatusToSet);
                                if (rotateSide == Side.None && SequenceOperationSides.Contains(Side.Right) || rotateSide == Side.Right) SetRotationStatus(ref TruckBrakeTesterRollerStatusRight, TruckBrakeTesterRollerStatusChanged, Side.Right, rotationStatusToSet);
                            }

                            if (BikeBrakeTesterStatus == DeviceStatus.Enabled)
                            {
                                // The bike roller is set regardless of SequenceOperationSides.
                                SetRotationStatus(ref BikeBrakeTesterRollerStatus, BikeBrakeTesterRollerStatusChanged, Side.Center, rotationStatusToSet);
                            }

                            // Suspension motors ignore rotateSide and follow
                            // SequenceOperationSides alone.
                            if (SuspensionTesterStatus == DeviceStatus.Enabled)
                            {
                                if (SequenceOperationSides.Contains(Side.Left))
                                    SetRotationStatus(ref SuspensionTesterMotorStatusLeft, SuspensionTesterMotorStatusChanged, Side.Left, rotationStatusToSet);
                                if (SequenceOperationSides.Contains(Side.Right))
                                    SetRotationStatus(ref SuspensionTesterMotorStatusRight, SuspensionTesterMotorStatusChanged, Side.Right, rotationStatusToSet);
                            }
                        }

                        // Reset after every finished sequence, even when no status was sent, so
                        // the next sequence starts from None with no sides.
                        SequenceOperation = Operation.None;
                        SequenceOperationSides.Clear();
                    }

                }
                else
                {
                    // The loop sleeps only when no sequence lines are pending.
                    Thread.Sleep(1);
                }




                // Send OE
                if (LastOeTick > myTickNow) LastOeTick = myTickNow;
                // Clamps the stored ticks if they appear to be in the future after a TickCount
                // wrap; otherwise polling would stop until the clock caught up again.
                if (LastDinTick > myTickNow) LastDinTick = myTickNow;


                // OE is polled every 20 ms while the track tester is not Disabled, and every 500
                // ms otherwise. Each request blocks through Wait().
                if (TrackTesterStatus != DeviceStatus.Disabled)
                {
                    if (myTickNow >= LastOeTick + 20)
                    {
                        TalkAsync("<OE()>").Wait();
                        LastOeTick = myTickNow;
                    }
                }
                else
                {
                    if (myTickNow >= LastOeTick + 500)
                    {
                        TalkAsync("<OE()>").Wait();
                        LastOeTick = myTickNow;
                    }
                }

                // Send DIN
                if (myTickNow > LastDinTick + 100)
                {
                    // DIN is polled when more than 100 ms have passed, which feeds the
                    // wheel-sensor and remote-button handling in the receiver.
                    TalkAsync("<DIN()>").Wait();
                    LastDinTick = myTickNow;
                }
            }

            EldaTo.Log.Log.Add("Transmitter thread stopped smoothly.", "LogLabel." + Name);
        }


        #region Remote controller

        /// <summary>
        /// Is supported?
        /// </summary>
        bool IRemoteController.IsSupported => RemoteControllerSupported;

        /// <summary>
        /// Status of remote controller module
        /// </summary>
        DeviceStatus IRemoteController.Status => StatusRemote;

        /// <summary>
        /// Remote controller devce status change event
        /// </summary>
        private event DeviceStatusChangedEventHandler RemoteControllerStatusChanged;
        /// <summary>
        /// The explicit interface event forwards to the private event, so the receiver thread can
        /// raise it directly.
        /// </summary>
        event DeviceStatusChangedEventHandler IRemoteController.StatusChanged
        {
            add { RemoteControllerStatusChanged += value; }
            remove { RemoteControllerStatusChanged -= value; }
        }

        /// <summary>
        /// Remote controller device pressed event
        /// </summary>
        private event RemoteControllerButtonPressedEventHandler RemoteButtonPressed;
        event RemoteControllerButtonPressedEventHandler IRemoteController.ButtonPressed
        {
            add { RemoteButtonPressed += value; }
            remove { RemoteButtonPressed -= value; }
        }

        /// <summary>
        /// Enables the remote controller
        /// </summary>
        async Task IRemoteController.EnableAsync()
        {
            // Only moves the remote controller to StandBy; the receiver promotes it to Enabled on
            // the first valid DIN packet. It does nothing if not Connected, already not Disabled,
            // or not supported.
            if (ConnectionStatus == ConnectionStatus.Connected && StatusRemote == DeviceStatus.Disabled && RemoteControllerSupported)
            {
                // SetMeasureLock keeps this status change from interleaving with other enable or
                // disable calls.
                await SetMeasureLock.WaitAsync();
                try
                {
                    SetDeviceStatus(ref StatusRemote, RemoteControllerStatusChanged, DeviceStatus.StandBy);
                }
                finally
                {
                    SetMeasureLock.Release();
                }
            }
        }

        /// <summary>
        /// Disables the remote controller
        /// </summary>
        async Task IRemoteController.DisableAsync()
        {
            // Unlike EnableAsync, this does not take SetMeasureLock. The status goes straight to
            // Disabled, and the receiver stops raising button events from the next packet.
            if (StatusRemote != DeviceStatus.Disabled)
            {
                SetDeviceStatus(ref StatusRemote, RemoteControllerStatusChanged, DeviceStatus.Disabled);
                await Task.CompletedTask;
            }
        }

        #endregion

        #region Brake tester
        /// <summary>
        /// Is supported?
        /// </summary>
        bool ICarBrakeTester.IsSupported => CarBrakeTesterSupported;

        /// <summary>
        /// Is reverse supported?
        /// </summary>
        bool ICarBrakeTester.IsReverseSupported => CarBrakeTesterReverseStartSupported;

        /// <summary>
        /// Static braking counts as supported only for these four braking modes.
        /// </summary>
        bool ICarBrakeTester.IsBrakingSupported =>
            new[]{
                    BrakeTesterBrakingMode.StaticOnDrivenAxles,
                    BrakeTesterBrakingMode.StaticOnDrivenAxlesOnAwdAlso,
                    BrakeTesterBrakingMode.StaticOnAllAxles,
                    BrakeTesterBrakingMode.StaticOnAllAxlesOnAwdAlso}.Contains(CarBrakeTesterBrakingMode);

        /// <summary>
        /// Status of brake tester module
        /// </summary>
        DeviceStatus ICarBrakeTester.Status => CarBrakeTesterStatus;

        /// <summary>
        /// Status of left roller/motor
        /// </summary>
        RotationStatus ICarBrakeTester.RollerStatusLeft => CarBrakeTesterRollerStatusLeft;

        /// <summary>
        /// Status of right roller/motor
        /// </summary>
        RotationStatus ICarBrakeTester.RollerStatusRight => CarBrakeTesterRollerStatusRight;

        /// <summary>
        /// Wheel sensor status
        /// </summary>
        WheelSensorStatus ICarBrakeTester.WheelSensorStatusLeft => CarBrakeTesterWheelSensorStatusLeft;

        /// <summary>
        /// Wheel sensor status
        /// </summary>
        WheelSensorStatus ICarBrakeTester.WheelSensorStatusRight => CarBrakeTesterWheelSensorStatusRight;

        /// <summary>
        /// Enables brake tester
        /// </summary>
        async Task ICarBrakeTester.EnableAsync()
        {
            // Does nothing unless Connected, currently Disabled and supported. Other benches are
            // disabled before SetMeasureLock is taken.
            if (ConnectionStatus == ConnectionStatus.Connected && CarBrakeTesterStatus == DeviceStatus.Disabled && CarBrakeTesterSupported)
            {
                await DisableEnabledBenches(false);
                await SetMeasureLock.WaitAsync();
                try
                {
                    // StandBy is set first, and the receiver later promotes it to Enabled when MEA
                    // packets arrive.
                    SetDeviceStatus(ref CarBrakeTesterStatus, CarBrakeTesterStatusChanged, DeviceStatus.StandBy);

                    if (CarBrakeTesterDriveMode == EldaToControllerPanelDriveMode.Inverter)
                    {
                        // Both inverters must report the same speed-up and slow-down times, or
                        // enabling throws and the status goes back to Disabled.
                        InverterMotorSpeedUpTime = GetSpeedUpTime(CarBrakeTesterInverterIdLeft);
                        // The speed-up and slow-down times are read once from each inverter and
                        // compared; the left inverter's value is the one kept.
                        if (GetSpeedUpTime(CarBrakeTesterInverterIdRight) != InverterMotorSpeedUpTime)
                        {
                            throw new Exception("A két inverteren azonosnak kell lennie a motor felpörgési időnek.");
                        }

                        InverterMotorSlowDownTime = GetSlowDownTime(CarBrakeTesterInverterIdLeft);
                        if (GetSlowDownTime(CarBrakeTesterInverterIdRight) != InverterMotorSlowDownTime)
                        {
                            throw new Exception("A két inverteren azonosnak kell lennie a motor leállítási időnek.");
                        }

                        // Ready to get started. Send ON message to PLC.
                        await SendRelaysCommandAsync(NormalizeRelayString(CarBrakeTesterInverterSafetyRelays));
                    }

                    // Set only after the inverter checks and relay command have succeeded, just
                    // before the measure-config timer is restarted.
                    CarBrakeTesterEnableRequest = true;

                    RestartMeasureConfigTimer();
                }
                catch
                {
                    // Any failure, including the inverter mismatches above, returns the status to
                    // Disabled and rethrows to the caller. The lock is still released in finally.
                    SetDeviceStatus(ref CarBrakeTesterStatus, CarBrakeTesterStatusChanged, DeviceStatus.Disabled);
                    throw;
                }
                finally
                {
                    SetMeasureLock.Release();
                }
            }
        }

        /// <summary>
        /// Disables brake tester
        /// </summary>
        async Task ICarBrakeTester.DisableAsync()
        {
            if (CarBrakeTesterStatus != DeviceStatus.Disabled)
            {
                await SetMeasureLock.WaitAsync();
                try
                {
                    // The MEx stream is stopped only when pedal power and air pressure are both
                    // Disabled, since they also read MEA packets.
                    if (PedalPowerStatus == DeviceStatus.Disabled && AirPressureStatus == DeviceStatus.Disabled)
                    {
                        await StopMexAsync();
                    }
                    await ((ICarBrakeTester)this).StopAsync();

                    // Sensors are forced to Released before the status goes to Disabled, because
                    // the receiver stops updating them once no brake tester is Enabled.
                    SetWheelSensorStatus(ref CarBrakeTesterWheelSensorStatusLeft, CarBrakeTesterWheelSensorStatusChanged, Side.Left, WheelSensorStatus.Released);
                    SetWheelSensorStatus(ref CarBrakeTesterWheelSensorStatusRight, CarBrakeTesterWheelSensorStatusChanged, Side.Right, WheelSensorStatus.Released);

                    SetDeviceStatus(ref CarBrakeTesterStatus, CarBrakeTesterStatusChanged, DeviceStatus.Disabled);

                    // Turn off the emergency chain
                    if (CarBrakeTesterDriveMode == EldaToControllerPanelDriveMode.Inverter)
                    {
                        // In inverter mode this relay command is sent last, after the status
                        // change.
                        await SendRelaysCommandAsync(NormalizeRelayString("R0"));
                    }
                }
                finally
                {
                    SetMeasureLock.Release();
                }
            }
        }
        #endregion
    }
}
