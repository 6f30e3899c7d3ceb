/*
 * Talks to a serial decelerometer over framed text: each request is wrapped in start and stop
 * characters with a checksum, and replies are matched by prefix and then checksum-checked. The
 * port is opened at 9600 baud, and CheckConnectionAsync answers with a "G00" status request.
 * Listing and fetching measurements both read the stored-record count from that status reply. They
 * then pull each record as fixed-size hex chunks, which are concatenated and decoded to bytes. A
 * graph block is fetched only when the record flags one.
 */
using EldaTo.Toolbox;
using static EldaTo.Toolbox.Util;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EldaTo.Devices
{
	public class Capelec9500Decelerometer : SerialDevice, IDeceleroMeter
	{
		private bool _DecelerometerSupported;
		public bool DecelerometerSupported { get => _DecelerometerSupported; set => SetAndNotify(ref value, ref _DecelerometerSupported); }

		private Dictionary<string, double> measures = new()
        {
            {"first test measure", 1.1 },
            {"second test measure", 2.2 },
            {"third test measure", 3.3 }
        };

		public Capelec9500Decelerometer() : base()
		{
			Name = "str:Capelec9500decelerometer";
			ComPort = "COM1";
			DecelerometerSupported = true;
			StartChar = '\x02';
			StopChar = '\x03';
		}

		public override async Task ConnectAsync()
		{
			// Only a Disconnected device starts a connection, so repeated calls while connecting
			// or connected do nothing.
			if (ConnectionStatus != ConnectionStatus.Disconnected) return;

			InitPort(ComPort, 9600);

			await base.ConnectAsync();
		}

		public override async Task DisconnectAsync()
		{
			// Only a Connected device is marked Disconnecting before the base takes over; other
			// states pass through unchanged.
			if (ConnectionStatus == ConnectionStatus.Connected) ConnectionStatus = ConnectionStatus.Disconnecting;

			await base.DisconnectAsync();
		}

		/// <summary>
		/// Tries each Bluetooth serial port in turn and keeps the first that reaches Connected as
		/// ComPort; with no hit the previous port is restored and false returned.
		/// </summary>
		public override async Task<bool> OneClickSetupAsync()
		{
			bool found = false;
			string oldPortName = ComPort;
			await base.OneClickSetupAsync();

			var ports = await GetSerialPortNamesAsync(SerialPortMedium.Bluetooth);
			foreach (string portName in ports)
			{
				ComPort = portName;
				await ConnectAsync();
				if (ConnectionStatus == ConnectionStatus.Connected)
				{
					await DisconnectAsync();
					found = true;
					break;
				}
				else
				{
					// Both branches disconnect, because ConnectAsync only proceeds from
					// Disconnected.
					await DisconnectAsync();
				}
			}

			if (!found) ComPort = oldPortName;

			return found;
		}

		protected override async Task<bool> CheckConnectionAsync()
		{
			return await CanWeTalkAsync();
		}

		private async Task<bool> CanWeTalkAsync()
		{
			string? answer = await TalkAsync("G00", "G02", 300);

			if (answer == null) return false;

			return true;
		}

		/// <summary>
		/// Builds StartChar + message, appends the checksum, then StopChar; the expected reply is
		/// StartChar + answerPattern, and replies not matching it are dropped. A missing reply or
		/// failed checksum yields null.
		/// </summary>
		private async Task<string?> TalkAsync(string message, string answerPattern, int timeout)
		{
			var tp = new TalkParams() { timeout = timeout };
            tp.messageString = StartChar + message;
            tp.answerPatternString = StartChar + answerPattern;
			tp.dropNotMatching = true;

			Crc.OneByteSumHexNegated.Add(ref tp.messageString, 0, 0);

			tp.messageString += StopChar;

			string? res = await TalkStringAsync(tp);

			if (res != null && Crc.OneByteSumHexNegated.Check(ref res, 0, 1))
			{
				return res;
			}

			return null;
		}

		/// <summary>
		/// Requests blocks 1..3, or 1..5 when full, as "W04" plus the hex of the id and block
		/// bytes. Each reply gives 20 hex chars from offset 4, so 3 blocks make 60 chars, or 30
		/// bytes; full makes 50. Any failed block aborts the whole read.
		/// </summary>
		private async Task<byte[]?> GetMeasureBytesAsync(int id, bool full = false)
		{
			if (ConnectionStatus == ConnectionStatus.Connected)
			{
				string meaStr = "";

				for (int i = 1; i <= (full? 5 : 3); i++)
				{
					string? res = await TalkAsync($"W04{(new byte[2] { (byte)id, (byte)i}).ToHex()}", "W14", 300);
					if (res == null) return null;
					meaStr += res.Substring(4, 20);
				}

				return meaStr.ToBytesFromHex();
			}

			return null;
		}

		private async Task<byte[]?> GetMeasureGraphBytesAsync(int id)
		{
			if (ConnectionStatus == ConnectionStatus.Connected)
			{
				string meaStr = "";

				for (int i = 1; i <= 9; i++)
				{
					// Graph requests send id + 1 as the record byte; 9 blocks of 10 bytes give 90
					// bytes, enough for 45 two-byte samples.
					string? res = await TalkAsync($"J04{(new byte[2] { (byte)(id + 1), (byte)i }).ToHex()}", "J14", 300);
					if (res == null) return null;
					meaStr += res.Substring(4, 20);
				}

				return meaStr.ToBytesFromHex();
			}

			return null;
		}

		bool IDeceleroMeter.IsSupported => DecelerometerSupported;
		async Task<string?[]?> IDeceleroMeter.GetMeasureIdsAsync()
		{
			if (ConnectionStatus == ConnectionStatus.Connected)
			{
				string? str = await TalkAsync($"G00", "G02", 300);

				if (str == null || str.Length < 6) return null;
				
				// Hex chars 4–5 of the status reply give the record count; record ids run from 1
				// to maxId.
				int maxId = str.Substring(4, 2).ToBytesFromHex()[0];

				if (maxId == 0) return null;
				
				string?[] tRes = new string?[maxId];

				for (int i = 1; i <= maxId; i++)
				{
					byte[]? res2 = await GetMeasureBytesAsync(i);
					if (res2 == null) return null;

					// The record name is 10 bytes from offset 14, cut at the first NUL.
					string s = ExtendedASCII.GetString(res2, 14, 10);
					
					int pos = s.IndexOf("\0");
                    if (pos >= 0)
                        s = s.Substring(0, pos);
					
					// D2 pads record 3 to "03", which GetMeasureAsync later parses back as the id.
					string sRes = $"{i:D2}   " +
								$"{2000 + res2[1]:D4}.{res2[2]:D2}.{res2[3]:D2}. {res2[4]:D2}:{res2[5]:D2}:{res2[6]:D2}" +
								$"   {s}";

					tRes[i-1] = sRes;
				}

				return tRes;
			}

			// Only a lost connection throws; every other failure returns null.
			throw new System.Exception("Device not connected.");
		}

		async Task<DecelerationData?> IDeceleroMeter.GetMeasureAsync(string measureId)
		{
			// The id comes from the first two characters of a string produced by
			// GetMeasureIdsAsync.
			if (measureId == null || measureId.Length < 2 || !int.TryParse(measureId.Substring(0, 2), out int id)) return null;

			if (ConnectionStatus == ConnectionStatus.Connected)
			{
				string? str = await TalkAsync($"G00", "G02", 300);

				if (str == null || str.Length < 6) return null;

				int maxId = str.Substring(4, 2).ToBytesFromHex()[0];

				if (maxId < id) return null;

				byte[] tRes1 = await GetMeasureBytesAsync(id, true);
				if (tRes1 == null) return null;

				// Fields are big-endian: reversing the bytes lets BitConverter read them on a
				// little-endian host. DecelerationMax is stored in hundredths, so 523 becomes
				// 5.23.
				DecelerationData tRes = new()
				{
					TimeStamp = new(
								   2000 + tRes1[1],
								   tRes1[2],
								   tRes1[3],
								   tRes1[4],
								   tRes1[5],
								   tRes1[6]
							   ),

					DecelerationAvg = BitConverter.ToSingle(tRes1.SubArrayReversed(8, 4), 0),
					DecelerationMax = BitConverter.ToInt16(tRes1.SubArrayReversed(38, 2), 0) / 100f,
					SpeedKmPerHours = BitConverter.ToInt16(tRes1.SubArrayReversed(26, 2), 0),
					DistanceMeters = BitConverter.ToInt16(tRes1.SubArrayReversed(30, 2), 0),
				};

				// Byte 42 lies beyond the 30-byte short read, so this flag needs the full
				// five-block read above.
				if (tRes1[42] == 1)
				{
					byte[] tRes2 = await GetMeasureGraphBytesAsync(id);
					if (tRes2 == null) return null;

					tRes.DecelerationGraph = new double[45];

					for (int i = 0; i < 45; i++)
					{
						// Each sample is two bytes in hundredths, read in order from the start of
						// the graph bytes.
						tRes.DecelerationGraph[i] = BitConverter.ToInt16(tRes2.SubArrayReversed(i*2, 2), 0) / 100f;
					}
				}

				return tRes;
			}

			throw new Exception("Device not connected.");
		}
	}
}
