/*
 * Reads and writes text packets on a serial port and raises PacketReceived for each complete one.
 * Initialize sets port settings and framing (optional start and stop chars, or a fixed
 * PacketSize); Enable opens the port and Send writes a framed string. Incoming bytes are appended
 * to a shared buffer and cut into packets either by fixed size or, with PacketSize 0, by the stop
 * char or by what a subclass's GetCompletePacket returns. Framing chars are stripped before the
 * event is raised.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using EldaTo.Log;
using System.Threading;
using System.Text;

namespace EldaTo.Hardware.Drivers
{
	public class PacketReceivedEventArgs : EventArgs
	{
		public string Packet;

		public PacketReceivedEventArgs(string Packet)
		{
			this.Packet = Packet;
		}
	}

	public class SerialDriver : Driver
	{
		public delegate void PacketReceivedEventHandler(object sender, PacketReceivedEventArgs e);

		protected SerialPort Port;

		public event PacketReceivedEventHandler PacketReceived;



		/// <summary>
		/// null means no start or stop char; PacketSize 0 means packets are variable-length.
		/// </summary>
		private char? StartChar, StopChar;
		private byte PacketSize;

		private bool trafficLog = true;
		/// <summary>
		/// Holds received chars that do not yet form a complete packet, across DataReceived calls.
		/// </summary>
		private StringBuilder Buffer = new StringBuilder();

		public SerialDriver()
		{
			this.Port = new SerialPort();
			this.Port.DataReceived += Port_DataReceived;
		}

		public SerialDriver(string PortName, int BaudRate, Parity Parity, int DataBits, StopBits StopBits, char? StartChar, char? StopChar, byte PacketSize)
			: this()
		{
			this.Initialize(PortName, BaudRate, Parity, DataBits, StopBits, StartChar, StopChar, PacketSize);
		}

		~SerialDriver()
		{
			this.Close();
		}

		public bool Initialize(string PortName, int BaudRate, Parity Parity, int DataBits, StopBits StopBits, char? StartChar, char? StopChar, byte PacketSize)
		{
			// The port is closed first, since SerialPort rejects a PortName change while open.
			Close();

			// An empty name is replaced so the PortName setter does not reject it.
			if (PortName == "") PortName = "EMPTY";

			try
			{
				this.Port.PortName = PortName; //Set the port's settings
				this.Port.BaudRate = BaudRate;
				this.Port.Parity = Parity;
				this.Port.DataBits = DataBits;
				this.Port.StopBits = StopBits;

				this.StartChar = StartChar;
				this.StopChar = StopChar;
				this.PacketSize = PacketSize;
			}
			catch
			{
				// Returns false if the port rejects any setting; framing fields set after that
				// point are left unchanged.
				return false;
			}

			return true;
		}

		/// <summary>
		/// Marks the driver enabled before opening; if the open fails it closes and disables again
		/// and returns false.
		/// </summary>
		public bool Enable()
		{
			base.Enable();
			if (Open())
				return true;

			this.Disable();

			return false;
		}

		public void Disable()
		{
			Close();
			base.Disable();
		}

		public void NoTrafficLog()
		{
			this.trafficLog = false;
		}

		protected bool Open()
		{
			// Returns false both when no port exists and when it is already open.
			if (this.Port == null || this.Port.IsOpen) return false;
			try
			{
				this.Port.Open();
				// Bytes left over from before the open are dropped.
				this.Port.DiscardInBuffer();
				this.Port.DiscardOutBuffer();
				EldaTo.Log.Log.Add("Port opened ({0} @ {1}).", this.Port.PortName, this.Port.BaudRate);
			}
			catch
			{
				EldaTo.Log.Log.Add("Port cannot be opened ({0} @ {1}).", Port.PortName, Port.BaudRate, LogLabel.Error);
				if (this.Port.IsOpen) this.Close();
				return false;
			}
			return true;
		}

		protected void Close()
		{
			if (this.Port == null || !this.Port.IsOpen) return;
			// The close runs on a background thread while the caller waits a fixed 200 ms; the
			// caller does not wait for the close to finish.
			new Thread(() =>
			{
				EldaTo.Log.Log.Add("Port closing ({0} @ {1})...", Port.PortName, Port.BaudRate);
				try
				{
					this.Port.Close();
				}
				catch
				{
				}
				EldaTo.Log.Log.Add("Port closed ({0} @ {1}).", Port.PortName, Port.BaudRate);
			})
			{ IsBackground = true }.Start();
			Thread.Sleep(200);
		}

		public bool Send(string Data)
		{
			// A null start or stop char adds nothing, e.g. stop '\r' turns "atz" into "atz\r".
			Data = this.StartChar + Data + this.StopChar;
			byte B;
			byte[] Out = new byte[Data.Length];
			for (int i = 0; i < Data.Length; i++)
			{
				// Each char is cast to a byte, keeping only its low eight bits.
				B = (byte)Data[i];
				Out[i] = B;
			}

			// Nothing is written unless the port is open and the driver enabled; both cases and
			// write errors return false.
			if (this.Port.IsOpen && this.IsEnabled)
			{
				if (trafficLog)
					EldaTo.Log.Log.Add(Out, LogLabel.SerialOut);
				try
				{
					this.Port.Write(Out, 0, Out.Length);
				}
				catch
				{
					return false;
				}

				return true;
			}
			return false;
		}

		/// <summary>
		/// Runs on the SerialPort's event thread; PacketReceived handlers run there too.
		/// </summary>
		private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			List<string> Ins = new List<string>();
			try
			{
				int bytes = this.Port.BytesToRead;
				if (bytes > 0)
				{
					byte[] Data = new byte[bytes];
					int read = this.Port.Read(Data, 0, bytes);
					string s = "";
					// One char per byte, with no text decoding.
					for (int i = 0; i < read; i++) s += ((char)Data[i]);
					this.Buffer.Append(s);
				}

				string Text = "";
				bool reading = true;
				// Extracts as many packets as the buffer holds; the loop ends when the buffer is
				// empty or more data is needed.
				while (reading)
				{
					Text = this.Buffer.ToString();
					if (PacketSize == 0)
					{
            // With a start char, a buffer not beginning with it is discarded whole.
            if (this.StartChar != null)
            {
              if (!Text.StartsWith(this.StartChar.ToString()))
              {
                Buffer.Remove(0, Buffer.Length);
                break;
              }
            }

            // Return values: "not implemented" falls back to stop-char splitting, "drop entire
            // packet" clears the buffer, "" waits for more data, anything else is one complete
            // packet including framing chars.
            string completePacket = GetCompletePacket(Text);
						switch (completePacket)
						{
							case "not implemented":
                // No stop char yet: the partial packet stays buffered for the next call.
                if (StopChar != null && Text.IndexOf((char)this.StopChar) < 0)
                {
                  reading = false;
                  goto exit;
                }
								break;
							case "drop entire packet":
								Buffer.Remove(0, Buffer.Length);
                reading = false;
                goto exit;
							case "":
                reading = false;
                goto exit;
							default:
                Text = completePacket;
                // If the subclass returns more than is buffered, the whole buffer is consumed.
                if (Text.Length > Buffer.Length)
                  Buffer.Remove(0, Buffer.Length);
                else
                  Buffer.Remove(0, Text.Length);
                bool go = true;

                // A packet whose framing chars are not where expected is dropped, not raised.
                if (this.StartChar != null)
                {
                  if (Text[0] == (char)this.StartChar)
                    Text = Text.Remove(0, 1);
                  else
                    go = false;
                }

								if (this.StopChar != null)
								{
									if (Text[Text.Length - 1] == (char)this.StopChar)
										Text = Text.Remove(Text.Length - 1);
									else
										go = false;
								}

                if (go) Ins.Add(Text);

								goto exit;
						}

						// not implemented
 						if (this.StopChar != null)
						{
							// Cuts at the first stop char and consumes it from the buffer too,
							// e.g. "OK\r>" yields "OK" and leaves ">".
							Text = Text.Remove(Text.IndexOf((char)this.StopChar));
							Buffer.Remove(0, Text.Length + 1);
						}
						else
							Buffer.Remove(0, Text.Length);

            if (this.StartChar != null)
						{
							// Drops everything up to and including the first start char, then any
							// repeated start chars.
							Text = Text.Remove(0, Text.IndexOf((char)this.StartChar) + 1);
              while (Text.Length > 0 && Text.StartsWith(this.StartChar.ToString()))
              {
                Text = Text.Remove(0, 1);
              }
						}

						Ins.Add(Text);
					}
					else
					{
						// Fixed-size mode: waits until PacketSize chars are buffered, then takes
						// exactly that many; if they are not framed as expected the packet is
						// dropped.
						if (Text.Length < this.PacketSize)
						{
							// A short buffer not starting with the start char is discarded.
							if (this.StartChar != null && !Text.StartsWith(this.StartChar.ToString()))
								this.Buffer.Remove(0, this.Buffer.Length);
							break;
						}

						this.Buffer.Remove(0, this.PacketSize);
						if (Text.Length > this.PacketSize)
							Text = Text.Remove(this.PacketSize);

						bool ok = true;
						if (Text.Length == this.PacketSize)
						{
							if (this.StartChar != null)
							{
								if (Text[0] == (char)this.StartChar)
									Text = Text.Remove(0, 1);
								else
									ok = false;
							}

							if (this.StopChar != null)
							{
								if (Text[Text.Length - 1] == (char)this.StopChar)
									Text = Text.Remove(Text.Length - 1);
								else
									ok = false;
							}
						}
						else
							ok = false;

						if (ok)
							Ins.Add(Text);
					}
				exit:;
					// Stops once everything buffered is consumed.
					if (this.Buffer.Length == 0)
						break;
				}

				// Events are raised only after parsing; an exception in one handler is ignored and
				// the remaining packets are still delivered.
				if (this.PacketReceived != null && Ins != null)
					foreach (string s in Ins)
						try
						{
							// The log gets the packet with its framing chars restored.
							string framed = (this.StartChar.HasValue ? this.StartChar.Value.ToString() : "") + s + (this.StopChar.HasValue ? this.StopChar.Value.ToString() : "");
							if (this.trafficLog)
								EldaTo.Log.Log.Add(Encoding.ASCII.GetBytes(framed), LogLabel.SerialIn);

							this.PacketReceived(this, new PacketReceivedEventArgs(s));
						}
						catch
						{
						}
			}
			catch (Exception ex)
			{
				// Any parsing error empties the buffer and is logged.
				this.Buffer.Remove(0, this.Buffer.Length);
				EldaTo.Log.Log.Add(ex);
			}
		}

		/// <summary>
		/// The default leaves framing to the stop char; subclasses override it to recognise packets
		/// by content.
		/// </summary>
		protected virtual string GetCompletePacket(string packet)
		{
			return "not implemented";
		}
	}
}
