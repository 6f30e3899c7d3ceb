/*
 * Drives an OBD adapter over a serial line with a state machine paced by a Windows Forms timer.
 * Enable builds a port list and starts the timer; while Connecting, each tick opens the next port
 * and baud rate and sends a reset, and a reply beginning "ELM327" moves to Connected, where ATTP
 * commands step through protocolOrder until an RPM reply arrives. In Communicating, each prompt or
 * timeout queues the next request: RPM mostly, temperature every tenth time, or a pending DTC read
 * or erase. Replies arrive on the serial thread and are posted to the captured
 * SynchronizationContext, where drv_PacketReceived stops the timer, handles the reply and restarts
 * it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace EldaTo.Hardware.Drivers
{
	public class ObdDriverELM327 : SerialDriver
	{
		/// <summary>
		/// Captured at construction; received packets are posted here so reply handling runs on the
		/// same context as the Forms timer.
		/// </summary>
		SynchronizationContext Context = SynchronizationContext.Current;
		public enum States { Disconnected, Connecting, Connected, Communicating }

		public event EventHandler StatusChanged;
		States _State;
		public States State
		{
			get { return _State; }
			set
			{
				// Only real changes raise StatusChanged.
				if (_State == value) return;
				_State = value;
				if (StatusChanged != null) StatusChanged(this, new EventArgs());
			}
		}
		public string Version { get; private set; }
		/// <summary>
		/// Index into protocolOrder, not a protocol code; Enable resets it to 1, so the first entry
		/// tried is protocolOrder[1] = 1, matching the ATTP1 sent after connecting.
		/// </summary>
		int _ProtocolNumber = 1;
		public int ProtocolNumber { get { return protocolOrder[_ProtocolNumber]; } }
		public string Protocol { get; private set; }
		public event EventHandler RpmTmpChanged;
		public int Rpm { get; private set; }
		public int Tmp { get; private set; }
		public bool MIL { get; private set; }
		public string DiagSupport { get; private set; }
		public string DiagStatus { get; private set; }
		int GetRpmTmpCounter = 0;
		/// <summary>
		/// Steps left in a DTC read: 3 means status request, then code request, then finish.
		/// </summary>
		int GetDTCsCounter = 0;
		int EraseDTCsCounter = 0;
		public List<string> DTCs { get; private set; }
		public event EventHandler DTCsReaded;
		/// <summary>
		/// Index into ports for the next attempt; advances every Connecting tick and wraps to 0.
		/// </summary>
		int portSearchCount = 0;
		/// <summary>
		/// 0 or 1, selecting 9600 or 38400 baud; flips after each full pass over ports.
		/// </summary>
		int portSearchRoundCount = 0;
		/// <summary>
		/// Full passes over protocolOrder; reaching 2 restarts the connection search.
		/// </summary>
		int protocolSearchRoundCount = 0;
		int noDataCounter = 0;
		List<string> ports;
		public bool PacketLogging = true;
		public int Frequency { get; private set; }

		public ObdDriverELM327()
		{
			Version = "";
			Rpm = 0;
			Tmp = 0;
			DTCs = new List<string>();
			PacketReceived += drv_PacketReceived;
			// The timer starts at 200 ms; sendWithTimeout and timer_Tick change the interval as
			// the exchange proceeds.
			Port.WriteTimeout = 100;
			timer.Interval = 200;
			timer.Tick += timer_Tick;
		}

		/// <summary>
		/// Keeps only characters found in "COM0123456789"; used to strip stray characters from
		/// reported port names.
		/// </summary>
		bool alphaNumCom(char c)
		{
			if ("COM0123456789".IndexOf(c) >= 0)
				return true;
			return false;
		}

		/// <summary>
		/// Hides the base Enable: the port is not opened here but on the first Connecting tick, and
		/// the result is always true.
		/// </summary>
		public new bool Enable()
		{
			Enable("Auto detect");
      return true;
		}

    public void Enable(string PortName)
    {
			// Names are sorted, then cleaned character by character, e.g. "COM12a" becomes
			// "COM12".
			ports = SerialPort.GetPortNames().OrderBy(x => x).ToList();
			for (int i = 0; i < ports.Count; i++)
			{
				int p = 0;
				while (p < ports[i].Length)
				{
					if (alphaNumCom(ports[i][p]))
						p++;
					else
						ports[i] = ports[i].Remove(p, 1);
				}
			}

			// A name starting with COM restricts the search to that one port; any other text, such
			// as "Auto detect", keeps the full list.
			if (PortName.StartsWith("COM"))
				ports = new List<string> { PortName };

			// Resets all search, timing and request state, so the search begins again at the first
			// port and 9600 baud.
			protocolSearchRoundCount = 0;
			State = States.Connecting;
			portSearchRoundCount = 0;
			defaultTimeout = 3000;
			timer.Interval = 200;
			lastSentMessage = "";
			portSearchCount = 0;
			_ProtocolNumber = 1;
			timestack.Clear();
			noDataCounter = 0;
			nextInterval = 0;
			nextMessage = "";
			Protocol = "";
			Frequency = 0;
			timer.Start();
    }

		/// <summary>
		/// Hides the base Disable; Disconnected makes timer_Tick and drv_PacketReceived return at
		/// once, then the timer stops and the port closes.
		/// </summary>
		public new void Disable()
		{
			State = States.Disconnected;
			timer.Stop();
			base.Disable();
		}

		/// <summary>
		/// Only queues the read: the next idle step in handleEventsAndData sends the status
		/// request. DiagSupport and DiagStatus hold placeholder strings until a status reply
		/// overwrites them.
		/// </summary>
		public void ReadDTCs()
		{
			GetDTCsCounter = 3;
			CanDTCs.Clear();
			DTCs.Clear();
			MIL = false;
			DiagSupport = "111 11111111";
			DiagStatus = "000 00000000";
		}

		/// <summary>
		/// Queues an erase; the next idle step sends "04", and a reply starting "44 " starts a
		/// fresh DTC read.
		/// </summary>
		public void EraseDTCs()
		{
			EraseDTCsCounter = 1;
		}

		void log(string message)
		{
		}

		void send(string message)
		{
			if (PacketLogging)
				log(DateTime.Now.ToString("HH:mm:ss.fff") + ": Tx: " + message);

			this.Send(message);
		}

		/// <summary>
		/// Splits on single spaces and parses each token as a hex byte; tokens that fail, including
		/// empty ones from repeated spaces, are skipped. Example: "1A F8" gives [26, 248].
		/// </summary>
		List<byte> HexToInts(string hexStr)
		{
			var xx = new List<byte>();
			foreach (string s in hexStr.Split(' '))
			{
				try
				{
					var x = byte.Parse(s, NumberStyles.HexNumber);
					xx.Add(x);
				}
				catch { }
			}
			return xx;
		}

		/// <summary>
		/// Does not send now: stores the message and wait time and shortens the timer to 50 ms; the
		/// next tick sends it, then waits interval ms before acting on its own if no prompt
		/// arrives.
		/// </summary>
		void sendWithTimeout(string message, int interval)
		{
			nextMessage = message;
			nextInterval = interval;
			timer.Interval = 50;
		}

		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
    string nextMessage = "";
    int nextInterval;
		string lastSentMessage = "";
    int defaultTimeout = 3000;
    List<int> timestack = new List<int>();
    /// <summary>
    /// Search order of ATTP protocol codes; index 0 is never reached by nextProtocolLetter, which
    /// wraps from 10 back to 1.
    /// </summary>
    List<int> protocolOrder = new List<int> { 0, 1, 2, 6, 7, 8, 9, 10, 5, 4, 3 };
    // 0 HOMO
    // 1 PWM
    // 2 VPWM
    // 3 ISO
    // 4 KWP slow
    // 5 KWP fast
    // 6 CAN 11/500
    // 7 CAN 29/500
    // 8 CAN 11/250
    // 9 CAN 29/250
    // A TEHER

		void timer_Tick(object sender, EventArgs e)
		{
			// The timer is stopped on entry and restarted on exit unless the driver is
			// Disconnected.
			timer.Stop();
			if (State == States.Disconnected) return;

			// A queued message takes priority: it is sent, kept in lastSentMessage for the CAN DTC
			// check, and the timer then waits nextInterval ms.
			if (nextInterval > 0)
			{
        send(nextMessage);
				lastSentMessage = nextMessage;
        nextMessage = "";
				timer.Interval = nextInterval;
				nextInterval = 0;
				timer.Start();
				return;
			}

			switch (this.State)
			{
				case States.Connecting:
					// Closes any port opened on the previous attempt before trying the next port
					// or speed.
					base.Disable();
					// portSearchRoundCount is 0 or 1, giving 9600 or 38400 baud.
					int baudRate = 9600 + portSearchRoundCount * 28800;
					if (ports.Count == 0)
					{
						log("No serial port found");
						break;
					}
					log("Searching device on " + ports[portSearchCount] + " (" + baudRate + ")...");
					// No start char and '\r' as stop char: packets are split on carriage return
					// unless GetCompletePacket recognises a prompt.
					this.Initialize(ports[portSearchCount], baudRate, Parity.None, 8, StopBits.One, (char?)null, '\r', 0);
					if (base.Enable())
					{
						sendWithTimeout("atz", 500);
					}
					else
					{
						log("Unable to open " + ports[portSearchCount]);
						timer.Interval = 50;
					}
					// After the last port, wrap to the first and switch baud rate; after both
					// rates the search starts over at 9600.
					if (++portSearchCount == ports.Count)
					{
						portSearchCount = 0;
						if (++portSearchRoundCount == 2)
							portSearchRoundCount = 0;
					}
					break;
				case States.Connected:
					// Reached when a prompt or timeout follows a protocol attempt without an RPM
					// reply, so the next protocol is tried.
					this.sendWithTimeout("ATTP" + nextProtocolLetter(), defaultTimeout);
          // After two full passes over the protocol list the whole connection search restarts.
          if (protocolSearchRoundCount == 2)
          {
            this.Disable();
            this.Enable();
          }
          break;
				case States.Communicating:
					// A prompt or timeout while communicating queues the next request.
					this.handleEventsAndData();
					break;
			}
			timer.Start();
		}

		void drv_PacketReceived(object sender, PacketReceivedEventArgs e)
		{
			if (this.State == States.Disconnected) return;

					// Everything below runs on the captured context, not on the serial receive
					// thread.
					SendOrPostCallback callback = new SendOrPostCallback(o =>
          {
            timer.Stop();
            if (PacketLogging)
              log(DateTime.Now.ToString("HH:mm:ss.fff") + ": Rx: " + e.Packet);

            // The ">" prompt means the adapter is ready: while connecting it answers the reset
            // with an identity request, otherwise the tick logic runs at once instead of waiting
            // for the timeout.
            if (e.Packet.StartsWith(">"))
            {
              if (this.State == States.Connecting)
              {
                sendWithTimeout("ATI", 500);
              }
              else
              {
                timer_Tick(this, null);
              }
              goto exit;
            }

            switch (this.State)
            {
              case States.Connecting:
                if (e.Packet.StartsWith("ELM327"))
                {
                  // Version is the text after " V", upper-cased: "ELM327 v1.5" gives "V1.5";
                  // without " V" the whole packet is kept.
                  this.Version = e.Packet.Substring(e.Packet.ToUpper().IndexOf(" V") + 1).ToUpper();
                  this.State = States.Connected;
                  // Protocol search starts with code 1, matching _ProtocolNumber = 1.
                  sendWithTimeout("ATTP1", defaultTimeout);
                }
                break;
              case States.Connected:
                // An RPM reply shows the current protocol works; its name is taken from
                // protocolOrder and the driver starts communicating.
                if (e.Packet.StartsWith("41 0C "))
                {
                  switch (protocolOrder[_ProtocolNumber])
                  {
                    case 1: this.Protocol = "PWM"; break;
                    case 2: this.Protocol = "VPWM"; break;
                    case 3: this.Protocol = "ISO"; break;
                    case 4: this.Protocol = "KWP slow"; break;
                    case 5: this.Protocol = "KWP fast"; break;
                    case 6: this.Protocol = "CAN 11/500"; break;
                    case 7: this.Protocol = "CAN 29/500"; break;
                    case 8: this.Protocol = "CAN 11/250"; break;
                    case 9: this.Protocol = "CAN 29/250"; break;
                    case 10: this.Protocol = "TEHER"; break;
                  }
                  this.State = States.Communicating;
                }
								// OK acknowledges ATTP; the RPM request then tests that protocol.
								if (e.Packet == "OK")
								{
									this.sendWithTimeout("010C", defaultTimeout);
								} break;
							case States.Communicating:
								// Empty lines between replies are ignored.
								if (e.Packet != "")
								{
									switch (e.Packet)
									{
										case "NO DATA":
                    case "BUS BUSY":
											if (++noDataCounter == 5)
											{
												this.Disable();
												this.Enable();
											}
											else
												this.handleEventsAndData(e.Packet);
											break;
										default:
											this.handleEventsAndData(e.Packet);
                      break;
                  }
                }
                break;
            }
          exit:;
            timer.Start();
          }
          );


					Context.Post(callback, e);
		}

		/// <summary>
		/// Numbered reply lines to "03", keyed by the frame number before the colon.
		/// </summary>
		Dictionary<int, string> CanDTCs = new Dictionary<int, string>();

		/// <summary>
		/// Joins frames 0..Count-1 in order. Frame 0 starts with two bytes, the second being the
		/// code count; after that up to count*2 bytes are kept and read in pairs. Example: frame 0
		/// "43 02 01 33 02 20" gives count 2 and bytes 01 33 02 20, so P0133 and P0220.
		/// </summary>
		void CanDTCsToDTCs()
		{
			List<byte> all = new List<byte>();
			int total = 0;
			for (int i = 0; i < CanDTCs.Count; i++)
			{
				// Missing frame numbers are skipped; keys at or above Count are never read.
				if (CanDTCs.Keys.Contains(i))
				{
					List<byte> ints = HexToInts(CanDTCs[i]);
					if (i == 0 && ints.Count > 1)
					{
						total = ints[1];
						ints.RemoveAt(0);
						ints.RemoveAt(0);
					}

					for (int x = 0; x < ints.Count; x++)
					{
						if (all.Count < total * 2)
						{
							all.Add(ints[x]);
						}
					}
				}
			}

			CanDTCs.Clear();

			// An odd byte count yields no codes.
			if (all.Count > 0 && all.Count % 2 == 0)
			{
				do
				{
					DTCs.Add(GetDTCtext(all[0].ToString("X2") + all[1].ToString("X2")));
					all.RemoveAt(0);
					all.RemoveAt(0);
				} while (all.Count > 0);
			}
		}

		/// <summary>
		/// Keeps the last 20 gaps between RPM or temperature replies; once 20 are stored, Frequency
		/// is 1000 divided by their mean in ms, e.g. a mean of 50 ms gives 20.
		/// </summary>
		void CalcFreq()
		{
			while (timestack.Count >= 20)
				timestack.RemoveAt(0);

			timestack.Add(App.TickCount - LastRpmTmpTick);
			LastRpmTmpTick = App.TickCount;
			if (timestack.Count == 20)
			{
				int avt = 0;
				foreach (int i in timestack)
					avt += i;
				avt = avt / 20;
				Frequency = 1000 / avt;
			}
		}

		/// <summary>
		/// Overload with no data: called on a prompt or timeout to queue the next request.
		/// </summary>
		void handleEventsAndData()
		{
			handleEventsAndData("");
		}

    int LastRpmTmpTick;

		/// <summary>
		/// With empty data, chooses and queues the next request; otherwise parses one reply line.
		/// Any exception, such as from a reply too short to index, is swallowed.
		/// </summary>
		void handleEventsAndData(string data)
		{
      try
			{
				if (data == "")
				{
					// A pending DTC read comes first: counter 3 to 2 sends "0101", 2 to 1 sends
					// "03", 1 to 0 converts collected CAN frames and raises DTCsReaded.
					if (this.GetDTCsCounter > 0)
					{
						this.GetDTCsCounter--;
						if (this.GetDTCsCounter > 1)
							this.sendWithTimeout("0101", defaultTimeout);
						else if(this.GetDTCsCounter > 0)
							this.sendWithTimeout("03", defaultTimeout);
						else
						{
							if (CanDTCs.Count > 0)
								CanDTCsToDTCs();
							if (this.DTCsReaded != null)
								this.DTCsReaded(this, null);
						}
					}

					else if (this.EraseDTCsCounter > 0)
					{
						// Decrements first, so a counter of 1 sends "04" on this same step.
						this.EraseDTCsCounter--;
						if (EraseDTCsCounter == 0)
						{
							this.sendWithTimeout("04", defaultTimeout);
						}
					}

					else
					{
						// Idle polling: the counter starts at 0, so the first request is "0105";
						// it is then set to 10, giving nine "010C" requests between temperature
						// requests.
						if (--this.GetRpmTmpCounter <= 0)
						{
							this.GetRpmTmpCounter = 10;
							this.sendWithTimeout("0105", defaultTimeout);
						}
						else
							this.sendWithTimeout("010C", defaultTimeout);
					}
				}
				else
				{
					// Any reply handled here clears the no-data count.
					noDataCounter = 0;

					if (data.StartsWith("41 0C "))
					{
						var ints = this.HexToInts(data.Substring(6));
						// Two bytes A, B: rpm = (A*256+B)/4, e.g. "41 0C 1A F8" gives
						// (26*256+248)/4 = 1726.
						this.Rpm = (ints[0] * 256 + ints[1]) / 4;
						if (this.RpmTmpChanged != null)
							this.RpmTmpChanged(this, new EventArgs());

            CalcFreq();
          }

					if (data.StartsWith("41 05 "))
					{
						var ints = HexToInts(data.Substring(6));
						// One byte with an offset of 40: "41 05 7B" gives 123-40 = 83.
						this.Tmp = ints[0] - 40;
						if (this.RpmTmpChanged != null)
							this.RpmTmpChanged(this, new EventArgs());
                        CalcFreq();
                    }

					if (data.StartsWith("41 01 "))
					{
						var ints = HexToInts(data.Substring(6));
						// Needs exactly four bytes A B C D; MIL is the top bit of A.
						if (ints.Count == 4)
						{
							this.MIL = ints[0] > 127;
							// Built from C's eight bits plus B's low three bits, then reversed, so
							// the string reads B bit 0 first in the "xxx xxxxxxxx" layout of the
							// placeholder.
							this.DiagSupport = Convert.ToString(ints[2], 2).PadLeft(8, '0') + " " +
								Convert.ToString(ints[1], 2).PadLeft(8, '0').Substring(5, 3);
							this.DiagSupport = new string(this.DiagSupport.ToCharArray().Reverse().ToArray());

							// Same layout from D and B bits 4 to 6.
							this.DiagStatus = Convert.ToString(ints[3], 2).PadLeft(8, '0') + " " +
								Convert.ToString(ints[1], 2).PadLeft(8, '0').Substring(1, 3);
							this.DiagStatus = new string(this.DiagStatus.ToCharArray().Reverse().ToArray());
						}
					}

					// Single-frame code reply: exactly six bytes hold three two-byte codes;
					// all-zero pairs are skipped, e.g. "43 01 33 00 00 00 00" adds P0133.
					if (data.StartsWith("43 "))
					{
						var ints = HexToInts(data.Substring(3));
						if (ints.Count() == 6)
						{
							for (int i = 0; i < 3; i++)
							{
								if (ints[i * 2] != 0 || ints[i * 2 + 1] != 0)
								{
									this.DTCs.Add(GetDTCtext(ints[i * 2].ToString("X2") + ints[i * 2 + 1].ToString("X2")));
								}
							}
						}
					}

					// Numbered lines answering "03" are collected for CanDTCsToDTCs; a repeated
					// frame number makes Add throw and the catch drops the line.
					if (data.Contains(":") && lastSentMessage == "03")
					{
						CanDTCs.Add(int.Parse(data.Substring(0, data.IndexOf(":"))), data.Substring(data.IndexOf(":") + 1));
					}

					// Erase acknowledged: starts a DTC read and queues its first request at once.
					if (data.StartsWith("44 "))
					{
						ReadDTCs();
						this.handleEventsAndData();
					}
				}
			}
			catch
			{
			}
		}

		#region Protocols

		/// <summary>
		/// Only the "&gt;" prompt is framed here: it is returned up to and including its first
		/// '\r', with '\r' added if none arrived, so the base class emits "&gt;" alone. Anything
		/// else returns "not implemented" and is split on the stop char.
		/// </summary>
		protected override string GetCompletePacket(string packet)
		{
			if (packet.StartsWith(">"))
			{
				if (packet.IndexOf("\r") < 0)
					return packet + "\r";
				else
					return packet.Substring(0, packet.IndexOf("\r") + 1);
			}
			return "not implemented";
		}

		/// <summary>
		/// Advances to the next index, wrapping from 10 to 1 and counting a full pass; protocol
		/// code 10 is sent as "A".
		/// </summary>
		string nextProtocolLetter()
		{
			if (++_ProtocolNumber == 11)
			{
				_ProtocolNumber = 1;
				protocolSearchRoundCount++;
			}
			if (protocolOrder[_ProtocolNumber] == 10) // TEHER
				return "A";
			return protocolOrder[_ProtocolNumber].ToString();
		}

		/// <summary>
		/// Turns four hex digits into a code: the first digit picks the letter and second
		/// character, 0-3 P, 4-7 C, 8-B B, C-F U, e.g. "0133" becomes "P0133" and "C123" becomes
		/// "U0123". Other lengths are returned unchanged.
		/// </summary>
		string GetDTCtext(string code)
		{
      string ret = code;
      if (ret.Length != 4) return ret;
			switch (ret[0])
			{
				case '0': ret = "P0" + ret.Substring(1); break;
				case '1': ret = "P1" + ret.Substring(1); break;
				case '2': ret = "P2" + ret.Substring(1); break;
				case '3': ret = "P3" + ret.Substring(1); break;

				case '4': ret = "C0" + ret.Substring(1); break;
				case '5': ret = "C1" + ret.Substring(1); break;
				case '6': ret = "C2" + ret.Substring(1); break;
				case '7': ret = "C3" + ret.Substring(1); break;

				case '8': ret = "B0" + ret.Substring(1); break;
				case '9': ret = "B1" + ret.Substring(1); break;
				case 'A': ret = "B2" + ret.Substring(1); break;
				case 'B': ret = "B3" + ret.Substring(1); break;

				case 'C': ret = "U0" + ret.Substring(1); break;
				case 'D': ret = "U1" + ret.Substring(1); break;
				case 'E': ret = "U2" + ret.Substring(1); break;
				case 'F': ret = "U3" + ret.Substring(1); break;
			}

			return ret;

		}

		#endregion
	}
}
