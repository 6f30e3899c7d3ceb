/*
 * Reads OBFCM consumption data from a vehicle through a serial diagnostic reader and shows it on
 * an exam panel. A click on the panel's read button starts a background Reader. The Reader opens
 * the port, identifies the device, searches for the vehicle's protocol and requests the VIN and
 * consumption frames, reporting progress and the outcome through events. Each stage is routed by
 * ObfcmType to one device-specific method family. All families share one byte FIFO, filled by an
 * asynchronous port read loop and emptied by polling read helpers. PortWrite empties that FIFO
 * before every command, and Status only returns to Idle after the worker finishes, so the next
 * Start is accepted.
 */
using VelteRa.Common;
using VelteRa.Exams.Visual;
using EldaTo.Devices;
using EldaTo.Log;
using EldaTo.Toolbox;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;

namespace VelteRa.Exams
{
	public class ObfcmExam : Exam
	{
		/// <summary>
		/// The one panel this exam adds in its constructor; every progress text, value and button
		/// state is shown through it.
		/// </summary>
		public IObfcmExamPanel Panel;
		/// <summary>
		/// Created on the first read-button click and reused for later clicks, so its event
		/// handlers are attached only once; Dispose stops it.
		/// </summary>
		private ObfcmExam.Reader reader;
		/// <summary>
		/// The device type, port name and baud rate are fixed at construction and passed unchanged
		/// to Reader.Start on every click.
		/// </summary>
		private ObfcmType deviceType;
		private string portName;
		private int baudRate;

		/// <summary>
		/// Builds the panel and picks the dataset from the vehicle's emission class code, then
		/// leaves the panel waiting for the read button with the throbber collapsed and the device
		/// panel hidden.
		/// </summary>
		public ObfcmExam(VelteRa.Common.Vehicle vehicle, ObfcmType deviceType, string portName, int baudRate) : base(vehicle)
		{
			this.deviceType = deviceType;
			this.portName = portName;
			this.baudRate = baudRate;
			ObfcmExam obfcmExam = this;
			ClassicObfcmExamPanel classicObfcmExamPanel = new ClassicObfcmExamPanel();
			IObfcmExamPanel panel = classicObfcmExamPanel;
			obfcmExam.Panel = classicObfcmExamPanel;
			AddPanel(panel);
			// Only "01326" selects PluginHybrid. Every other code, including an empty or unlisted
			// one, ends in NonHybridOrMildHybrid, either through this branch or the final else.
			if (vehicle.PowerUnit.EmissionClassCode == "01327" || vehicle.PowerUnit.EmissionClassCode == "01330")
			{
				Panel.Dataset = ObfcmDataset.NonHybridOrMildHybrid;
			}
			else if ((vehicle.PowerUnit.EmissionClassCode == "01326"))
			{
				Panel.Dataset = ObfcmDataset.PluginHybrid;
			}
			else
			{
				Panel.Dataset = ObfcmDataset.NonHybridOrMildHybrid;
			}
			Panel.ProgressText = "NYOMJA MEG A 'KIOLVASÁS' GOMBOT AZ OBFCM ADATOK KIOLVASÁSÁHOZ!";
			base.window.DevicePanelVisibility = Visibility.Hidden;
			Panel.ThrobberVisibility = Visibility.Collapsed;
			// The click handler is attached once here, so each click starts exactly one read.
			Panel.ReadButtonClick += new RoutedEventHandler(Panel_ReadButtonClick);
			Panel.IsReadButtonEnabled = true;
		}

		/// <summary>
		/// The result does not depend on the vehicle argument: the exam always declares an empty
		/// array of required device interfaces.
		/// </summary>
		public static Type[] GetRequiredInterfaces(VelteRa.Common.Vehicle vehicle = null)
		{
			return new Type[0];
		}

		/// <summary>
		/// Clearing Result first matters because Reader_StatusChanged only updates the progress
		/// text while Result is null. The button is disabled until MeasureEnded or an Idle status
		/// re-enables it, which keeps Start from seeing a non-Idle Status and throwing.
		/// </summary>
		private void Panel_ReadButtonClick(object sender, RoutedEventArgs e)
		{
			Result = null;
			SetButtonStates();
			Panel.IsReadButtonEnabled = false;
			// The reader and its three subscriptions are created only on the first click; later
			// clicks reuse them, so handlers are never attached twice.
			if (reader == null)
			{
				reader = new ObfcmExam.Reader();
				reader.StatusChanged += new EventHandler<ObfcmExam.StatusChangedEventArgs>(Reader_StatusChanged);
				reader.MeasureEnded += new EventHandler<ObfcmExam.ResultEventArgs>(Reader_MeasureEnded); 
				reader.Message += new EventHandler<TextEventArgs>(Reader_Message);
			}
			// Blanking every value before the read keeps figures from a previous read from staying
			// on screen while the new one runs.
			Panel.VIN = null;
			Panel.KWhSum = null;
			Panel.LiterCharge = null;
			Panel.KmCharge = null;
			Panel.LiterDischarge = null;
			Panel.KmDischargeEngineOff = null;
			Panel.KmDischargeEngineOn = null;
			Panel.LiterSum = null;
			Panel.KmSum = null;
			// Start only launches the worker thread and returns at once, so the progress text
			// below is set before any status event can arrive from that thread.
			reader.Start(deviceType, portName, baudRate, false);
			Panel.ProgressText = "CSATLAKOZÁS A KÉSZÜLÉKHEZ...";
			Panel.ThrobberVisibility = Visibility.Visible;
		}

		private void Reader_Message(object sender, TextEventArgs e)
		{
		}

		/// <summary>
		/// Runs on the reader's worker thread. Result is stored immediately, and the panel updates
		/// are queued to the UI through Util.RunUiAction.
		/// </summary>
		private void Reader_MeasureEnded(object sender, ObfcmExam.ResultEventArgs e)
		{
			Result = e.Result;
			Util.RunUiAction(new Action(() =>
			{
				Panel.ThrobberVisibility = Visibility.Collapsed;
				Panel.IsReadButtonEnabled = true;
				// A non-null result also arrives when no protocol was found, because MainCycle
				// then sends an empty ObfcmResult. That case is marked successful too, and shows
				// the "no data" text unless it has a VIN or a positive KmSum.
				if (e.Result != null)
				{
					(Result as VelteRa.Common.ObfcmResult).Successful = true;
					// For example, a result with a null VIN and KmSum 0 gets the "successful but
					// no data, result can be saved" message instead of the plain success message.
					if (!string.IsNullOrWhiteSpace(e.Result.VIN) || e.Result.KmSum > 0d || e.Result.KmSum > 0d)
					{
						Panel.ProgressText = "KIOLVASÁS SIKERES";
					}
					else
					{
						Panel.ProgressText = "KIOLVASÁS SIKERES, DE NINCS ADAT, AZ EREDMÉNY MENTHETŐ";
					}
					Panel.VIN = e.Result.VIN;
					Panel.KmSum = new double?(e.Result.KmSum);
					Panel.LiterSum = new double?(e.Result.LiterSum);
					Panel.KmDischargeEngineOn = new double?(e.Result.KmDischargeEngineOn);
					Panel.KmDischargeEngineOff = new double?(e.Result.KmDischargeEngineOff);
					Panel.LiterDischarge = new double?(e.Result.LiterDischarge);
					Panel.KmCharge = new double?(e.Result.KmCharge);
					Panel.LiterCharge = new double?(e.Result.LiterCharge);
					Panel.KWhSum = new double?(e.Result.KWhSum);
				}
				else
				{
					// A null result means the port could not be opened or the device did not
					// answer. A failed ObfcmResult is stored so the exam still has a savable
					// result, and all numeric fields show 0 instead of blank.
					Result = new VelteRa.Common.ObfcmResult()
					{
						Successful = false
					};
					Panel.ProgressText = "KIOLVASÁS SIKERTELEN, NINCS KAPCSOLAT A KÉSZÜLÉKKEL\r\nMENTSE AZ EREDMÉNYT, VAGY PRÓBÁLJA ÚJRA A KIOLVASÁST";
					Panel.VIN = null;
					Panel.KWhSum = 0d;
					Panel.LiterCharge = 0d;
					Panel.KmCharge = 0d;
					Panel.LiterDischarge = 0d;
					Panel.KmDischargeEngineOff = 0d;
					Panel.KmDischargeEngineOn = 0d;
					Panel.LiterSum = 0d;
					Panel.KmSum = 0d;
				}
				(Result as VelteRa.Common.ObfcmResult).Dataset = Panel.Dataset;
				SetButtonStates();
			}), null);
		}

		/// <summary>
		/// Raised on the worker thread. Once a result exists, status changes are ignored, so the
		/// final Idle transition that MainCycle makes after MeasureEnded does not replace the
		/// outcome text with the standby text.
		/// </summary>
		private void Reader_StatusChanged(object sender, ObfcmExam.StatusChangedEventArgs e)
		{
			if (Result == null)
			{
				Util.RunUiAction(new Action(() =>
				{
					switch (e.Status)
					{
						case ObfcmExam.ObfcmStatus.Idle:
						{
							Panel.IsReadButtonEnabled = true;
							Panel.ThrobberVisibility = Visibility.Hidden;
							Panel.ProgressText = "KÉSZENLÉT...";
							break;
						}
						case ObfcmExam.ObfcmStatus.Connecting:
						{
							Panel.ProgressText = "KAPCSOLÓDÁS...";
							break;
						}
						case ObfcmExam.ObfcmStatus.ProtocolSearching:
						{
							Panel.ProgressText = "PROTOKOLL KERESÉS...";
							break;
						}
						case ObfcmExam.ObfcmStatus.DataReading:
						{
							Panel.ProgressText = "ADAT KIOLVASÁS...";
							break;
						}
					}
				}), null);
			}
		}

		/// <summary>
		/// Disposing the reader stops its threads and closes the port before the base exam is
		/// disposed; if no read was ever started there is nothing to stop.
		/// </summary>
		public override void Dispose()
		{
			if (reader != null)
			{
				reader.Dispose();
			}
			base.Dispose();
		}

		/// <summary>
		/// Runs one read cycle per Start on a background thread. It talks to the device through a
		/// single SerialPort and a shared FIFO, and reports through StatusChanged, MeasureEnded and
		/// Message. MainCycle owns the sequence; the device-specific methods only write commands
		/// and poll the FIFO for replies.
		/// </summary>
		public class Reader: IDisposable
		{
			/// <summary>
			/// Backing field for Status; it starts at Idle (the enum's first value), which is the
			/// only state in which Start is accepted.
			/// </summary>
			private ObfcmExam.ObfcmStatus _Status;
			private string _Protocol;
			private ObfcmType obd;
			/// <summary>
			/// Runs PortReadCycle for the duration of one MainCycle; MainCycle's finally block
			/// aborts it.
			/// </summary>
			private Thread readThread;
			private Thread mainThread;
			private bool DtcDataNeeded;
			/// <summary>
			/// One port object is reused across reads; Start only changes its name and baud rate,
			/// and MainCycle opens it.
			/// </summary>
			private readonly SerialPort port = new SerialPort();
			/// <summary>
			/// Received bytes not yet consumed. The async read callback appends under fifoLock, the
			/// read helpers take everything out under the same lock, and PortWrite clears it before
			/// each command.
			/// </summary>
			private readonly List<byte> fifo = new List<byte>();
			private readonly object fifoLock = new object();
			/// <summary>
			/// Size of the buffer each asynchronous read fills; one callback moves at most this
			/// many bytes into the FIFO.
			/// </summary>
			private readonly int blockLimit = 1024;
			public event EventHandler<ObfcmExam.StatusChangedEventArgs> StatusChanged;

			public event EventHandler<ObfcmExam.ResultEventArgs> MeasureEnded;

			public event EventHandler<TextEventArgs> Message;

			/// <summary>
			/// Status changes only from inside the Reader, in MainCycle.
			/// </summary>
			public ObfcmExam.ObfcmStatus Status
			{
				get
				{
					return this._Status;
				}
				private set
				{
					// StatusChanged fires only on a real change, so setting the same state twice
					// raises no event.
					if (this._Status != value)
					{
						// The old value is read before the field is overwritten so the event can
						// carry both the new and the previous state.
						ObfcmExam.ObfcmStatus status = this.Status;
						this._Status = value;
						EventHandler<ObfcmExam.StatusChangedEventArgs> statusChanged = this.StatusChanged;
						if (statusChanged != null)
						{
							statusChanged(this, new ObfcmExam.StatusChangedEventArgs(this.Status, status));
						}
					}
				}
			}

			/// <summary>
			/// Set to null at the start of each cycle and to the protocol name found by
			/// SearchProtocol, or null if none was found; no event is raised.
			/// </summary>
			public string Protocol
			{
				get
				{
					return this._Protocol;
				}
				private set
				{
					if (this._Protocol != value)
					{
						this._Protocol = value;
					}
				}
			}

			public Reader()
			{
			}

			/// <summary>
			/// Validates all arguments before touching the port, then starts MainCycle on a
			/// background thread and returns at once. A second call while a cycle runs throws
			/// because Status is no longer Idle.
			/// </summary>
			public void Start(ObfcmType obdType, string portName, int baudRate, bool dtcDataNeeded = false)
			{
				Log.Add("[Start button pressed.]", new object[] { "LogLabel.OBFCM" });
				if (this.Status != ObfcmExam.ObfcmStatus.Idle)
				{
					throw new Exception("Measure already in progress.");
				}
				if (obdType == ObfcmType.None)
				{
					throw new Exception("Device type is not set.");
				}
				this.obd = obdType;
				if (string.IsNullOrWhiteSpace(portName))
				{
					throw new Exception("Serial port name is not set.");
				}
				// Any baud below 75, including zero from an unset setting, is treated as missing.
				if (baudRate < 75)
				{
					throw new Exception("Serial port baud is not set.");
				}
				this.port.PortName = portName;
				this.port.BaudRate = baudRate;
				this.DtcDataNeeded = dtcDataNeeded;
				// Emptying the FIFO makes sure bytes left over from an earlier cycle are not read
				// as the first reply.
				this.fifo.Clear();
				// A background thread does not keep the process alive if the application exits
				// during a read.
				this.mainThread = new Thread(new ThreadStart(this.MainCycle))
				{
					IsBackground = true
				};
				this.mainThread.Start();
			}

			/// <summary>
			/// Aborts the read thread, then the main thread, waiting for each one 99 ms and then at
			/// most another 99 ms of busy polling for it to reach Aborted or Stopped, and finally
			/// closes the port if it is still open. Threads that already ended are skipped.
			/// </summary>
			public void Stop()
			{
				if (this.readThread != null && this.readThread.ThreadState != ThreadState.Aborted && this.readThread.ThreadState != ThreadState.Stopped)
				{
					this.readThread.Abort();
					Thread.Sleep(99);
					int tickCount = Environment.TickCount;
					do
					{
					}
					while (this.readThread.ThreadState != ThreadState.Aborted && this.readThread.ThreadState != ThreadState.Stopped && Environment.TickCount < tickCount + 99);
				}
				if (this.mainThread != null && this.mainThread.ThreadState != ThreadState.Aborted && this.mainThread.ThreadState != ThreadState.Stopped)
				{
					this.mainThread.Abort();
					Thread.Sleep(99);
					int num = Environment.TickCount;
					do
					{
					}
					while (this.mainThread.ThreadState != ThreadState.Aborted && this.mainThread.ThreadState != ThreadState.Stopped && Environment.TickCount < num + 99);
				}
				if (this.port != null && this.port.IsOpen)
				{
					this.PortClose();
				}
			}
			/// <summary>
			/// Disposal is the same as Stop; the Reader keeps no other resources.
			/// </summary>
			public void Dispose()
			{
				this.Stop();
			}
			/// <summary>
			/// Runs the stages in order: open port, start the read loop, Connect, SearchProtocol,
			/// ReadAllData, setting Status before each stage. MeasureEnded is raised once with null
			/// when the port or device fails, with an empty ObfcmResult when no protocol is found,
			/// and with ReadAllData's result otherwise. An exception thrown elsewhere in the cycle
			/// is only logged and raises no MeasureEnded.
			/// </summary>
			private void MainCycle()
			{
				try
				{
					this.Protocol = null;
					this.Status = ObfcmExam.ObfcmStatus.Connecting;
					Log.Add("--------------------------------------------------------------------------------", new object[0]);
					Log.Add("Opening port {0} @ {1} for {2} OBD-reader...", new object[] { this.port.PortName, this.port.BaudRate, this.obd });
					try
					{
						// If opening fails, MeasureEnded gets null and the method returns. The
						// finally block still runs, so Status goes back to Idle.
						this.port.Open();
					}
					catch (Exception ex)
					{
						Log.Add("Unable to open serial port ({0}).", new object[] { this.port.PortName, LogLabel.Err });
						this.UserMessage("[UnableToOpenTheSerialPort]", new string[] { this.port.PortName, "err" });
						Log.Add(ex, new object[0]);
						EventHandler<ObfcmExam.ResultEventArgs> measureEnded = this.MeasureEnded;
						if (measureEnded != null)
						{
							measureEnded(this, new ObfcmExam.ResultEventArgs(null));
						}
						return;
					}
					Log.Add("Port opened.", new object[0]);
					// The read loop must run before Connect, because every device read helper only
					// polls the FIFO that this thread fills.
					this.readThread = new Thread(new ThreadStart(this.PortReadCycle))
					{
						IsBackground = true
					};
					this.readThread.Start();
					if (this.Connect())
					{
						this.Status = ObfcmExam.ObfcmStatus.ProtocolSearching;
						Log.Add("Connection established.", new object[0]);
						this.Protocol = this.SearchProtocol();
						if (this.Protocol != null)
						{
							Log.Add("Protocol found ({0}).", new object[] { this.Protocol });
							this.Status = ObfcmExam.ObfcmStatus.DataReading;
							// For the supported device types ReadAllData builds a new ObfcmResult
							// even when every frame fails, so the null branch below is reached
							// only for an unmatched device type.
							ObfcmResult obfcmResult = this.ReadAllData();
							if (obfcmResult == null)
							{
								Log.Add("Unable to read any data from the vehicle.", new object[] { LogLabel.Err });
								this.UserMessage("[UnableToReadAnyDataFromTheVehicle]", new string[] { "err" });
							}
							else
							{
								Log.Add("Data readed from the vehicle.", new object[0]);
							}
							EventHandler<ObfcmExam.ResultEventArgs> measureEnded1 = this.MeasureEnded;
							if (measureEnded1 != null)
							{
								measureEnded1(this, new ObfcmExam.ResultEventArgs(obfcmResult));
							}
						}
						else
						{
							Log.Add("Communication protocol cannot be found.", new object[] { LogLabel.Err });
							this.UserMessage("[CommunicationProtocolCannotBeFound]", new string[] { "err" });
							// A found device with no vehicle protocol gives an empty result
							// instead of null, which the exam shows as a successful read with no
							// data.
							EventHandler<ObfcmExam.ResultEventArgs> eventHandler = this.MeasureEnded;
							if (eventHandler != null)
							{
								eventHandler(this, new ObfcmExam.ResultEventArgs(new ObfcmResult()));
							}
						}
					}
					else
					{
						Log.Add("Unable to connect to the device.", new object[] { LogLabel.Err });
						this.UserMessage("[UnableToConnectToTheDevice]", new string[] { "err" });
						EventHandler<ObfcmExam.ResultEventArgs> measureEnded2 = this.MeasureEnded;
						if (measureEnded2 != null)
						{
							measureEnded2(this, new ObfcmExam.ResultEventArgs(null));
						}
					}
				}
				catch (Exception exception)
				{
					Log.Add(exception, new object[0]);
				}
				finally
				{
					// The read thread is aborted and then waited for without a time limit. Only
					// after that is Status set to Idle and the port closed, so a new Start cannot
					// overlap this cycle's reader.
					if (this.readThread != null)
					{
						this.readThread.Abort();
						do
						{
						}
						while (this.readThread.ThreadState != ThreadState.Aborted && this.readThread.ThreadState != ThreadState.Stopped);
					}
					Log.Add("Communication thread ended.", new object[0]);
					this.Status = ObfcmExam.ObfcmStatus.Idle;
					if (this.port != null && this.port.IsOpen)
					{
						this.PortClose();
					}
					Log.Add("Main thread ended.", new object[0]);
				}
			}
			/// <summary>
			/// Dispatches by device type; a type outside the four handled values counts as a failed
			/// connection.
			/// </summary>
			private bool Connect()
			{
				ObfcmType obfcmType = this.obd;
				if (obfcmType == ObfcmType.CapelecCAP4220orOlder)
				{
					return this.Cap4220Connect();
				}
				if (obfcmType == ObfcmType.CapelecCAP4250orNewer)
				{
					return this.Cap4250Connect();
				}
				if (obfcmType == ObfcmType.EldaToOBD)
				{
					return this.EldaToConnect();
				}
				if (obfcmType != ObfcmType.TexaRc3)
				{
					return false;
				}
				return this.TexaConnect();
			}
			/// <summary>
			/// Same dispatch as Connect; an unhandled type yields null, which MainCycle reports as
			/// protocol not found.
			/// </summary>
			private string SearchProtocol()
			{
				ObfcmType obfcmType = this.obd;
				if (obfcmType == ObfcmType.CapelecCAP4220orOlder)
				{
					return this.Cap4220SearchProtocol();
				}
				if (obfcmType == ObfcmType.CapelecCAP4250orNewer)
				{
					return this.Cap4250SearchProtocol();
				}
				if (obfcmType == ObfcmType.EldaToOBD)
				{
					return this.EldaToSearchProtocol();
				}
				if (obfcmType != ObfcmType.TexaRc3)
				{
					return null;
				}
				return this.TexaSearchProtocol();
			}
			/// <summary>
			/// Both Cap42x0 variants share one data reader because they answer the data requests in
			/// the same frame format.
			/// </summary>
			private ObfcmResult ReadAllData()
			{
				ObfcmType obfcmType = this.obd;
				if (obfcmType == ObfcmType.CapelecCAP4220orOlder || obfcmType == ObfcmType.CapelecCAP4250orNewer)
				{
					return this.CapelecReadAllData();
				}
				if (obfcmType == ObfcmType.EldaToOBD)
				{
					return this.EldaToReadAllData();
				}
				if (obfcmType != ObfcmType.TexaRc3)
				{
					return null;
				}
				return this.TexaReadAllData();
			}
			#region Capelec process
			/// <summary>
			/// Sends the opening commands with 500 ms checksum-verified reads whose replies are
			/// discarded. It then requests the version twice and accepts the device if either reply
			/// contains one of the two model strings. Those reads skip the checksum and pass no end
			/// pattern, so each waits its full 200 ms and returns whatever arrived.
			/// </summary>
			private bool Cap4220Connect()
			{
				this.PortWrite(this.CapelecAddCrc(new byte[] { 70, 83 }));
				this.CapelecPortRead(500, false, null);
				this.PortWrite(this.CapelecAddCrc(new byte[] { 70, 83 }));
				this.CapelecPortRead(500, false, null);
				// TYPE kérés
				this.PortWrite(this.CapelecAddCrc(new byte[] { 70, 84, 0 }));
				this.CapelecPortRead(500, false, null);
				this.PortWrite(this.CapelecAddCrc(new byte[] { 70, 83 }));
				this.CapelecPortRead(500, false, null);
				// VERZIÓ kérés
				this.PortWrite(this.CapelecAddCrc(new byte[] { 70, 84, 1 }));
				var response = this.CapelecPortRead(200, true).ToStr();
				if (response != null)
				{
					if (response.Contains("CAP4200") || response.Contains("CAP4220"))
					{
						return true;
					}
				}
				// Second attempt with a different command, used when the version reply did not
				// name a supported model.
				this.PortWrite(this.CapelecAddCrc(new byte[] { 70, 83 }));
				response = this.CapelecPortRead(200, true).ToStr();
				if (response != null)
				{
					if (response.Contains("CAP4200") || response.Contains("CAP4220"))
					{
						return true;
					}
				}
				return false;
			}
			/// <summary>
			/// Starts the device's protocol search and waits up to 40 s for one of three end
			/// markers. On "RUN" the protocol name is the last reply line before the line holding
			/// "RUN". For example, a reply split on CR into "x", "&gt; ABC ", "RUN" yields "ABC".
			/// Without "RUN" it sends a closing command, waits up to 7 s for the device's banner
			/// and returns null.
			/// </summary>
			private string Cap4220SearchProtocol()
			{
				string result;
				result = null;
				var endPatternRun = Util.ExtendedASCII.GetBytes("RUN").ToList();
				var endPatternErr = Util.ExtendedASCII.GetBytes("ERR").ToList();
				var endPatternEri = Util.ExtendedASCII.GetBytes("ERI").ToList();
				var endPatterns = new List<byte>[]
				{
					endPatternRun, endPatternErr, endPatternEri
				};
				this.PortWrite(this.CapelecAddCrc(new byte[] { 70, 82 }));
				var response = this.CapelecPortRead(40000, true, endPatterns).ToStr();
				if (response != null && response.Contains("RUN"))
				{
					Log.Add("Protocol found, packet to be processed is '{0}'.", new object[] { response, LogLabel.Rx_Bytes, LogLabel.Capelec });
					// If "RUN" is in the first line, the loop stops at once and result stays null,
					// which MainCycle treats as protocol not found.
					var packetParts = response.Split('\r');
					foreach (var packetPart in packetParts)
					{
						if (packetPart.Contains("RUN"))
						{
							Log.Add("{0} protocol found.", new object[] { result, LogLabel.Rx_Bytes, LogLabel.Capelec });
							break;
						}
						else
						{
							result = packetPart.Trim('>').Trim(' ');
							Log.Add("Temporary protocol during processing is {0}", new object[] { result, LogLabel.Rx_Bytes, LogLabel.Capelec });
							continue;
						}
					}
					return result;
				}
				this.PortWrite(this.CapelecAddCrc(new byte[] { 70, 83 }));
				this.CapelecPortRead(7000, true, new List<byte>[] { Util.ExtendedASCII.GetBytes("CAPELEC").ToList() });
				return null;
			}
			/// <summary>
			/// Accepts the device when the identification reply, read for up to 2222 ms without a
			/// checksum check, contains either model number from the check.
			/// </summary>
			private bool Cap4250Connect()
			{
				this.PortWrite(this.CapelecAddCrc(new byte[] { 70, 83 }));
				this.CapelecPortRead(500, false, null);
				this.PortWrite(this.CapelecAddCrc(new byte[] { 70, 83 }));
				this.CapelecPortRead(500, false, null);
				// Készülék azonosítása
				this.PortWrite(this.CapelecAddCrc(new byte[] { 70, 68 }));
				var response = this.CapelecPortRead(2222, true).ToStr();
				if (response != null)
				{
					if (response.Contains("4250") || response.Contains("4350"))
					{
						return true;
					}
				}
				return false;
			}
			/// <summary>
			/// Starts the search, then polls a status command about once a second for up to 40 s. A
			/// valid reply is exactly four characters whose third character has its lowest bit
			/// clear, meaning the search is finished. A non-zero third character is the found
			/// protocol; zero means finished with nothing found, and the whole search is run once
			/// more.
			/// </summary>
			private string Cap4250SearchProtocol()
			{
				string result;
				result = null;
				var endPatternRun = Util.ExtendedASCII.GetBytes("FH\u0080").ToList();
				var endPatterns = new List<byte>[]
				{
					endPatternRun
				};
				this.PortWrite(this.CapelecAddCrc("FH\u0080".ToBytes()));
				this.CapelecPortRead(9999, false, endPatterns);
				var result2 = false;
				string response;
				// This loop repeats every second until the finished status arrives or the time
				// limit passes.
				var deadline = Environment.TickCount + 40000;
				do
				{
					Thread.Sleep(999);
					this.PortWrite(this.CapelecAddCrc(new byte[] { 70, 72, 0 }));
					response = this.CapelecPortRead(4000, false, null).ToStr();
					// For example, a reply whose third character is 32 ends the loop and marks a
					// protocol found; 33 keeps polling because bit 0 is set; 0 ends the loop with
					// result still null.
					if (response != null && response.Length == 4 && (response[2] & 1) == 0)
					{
						result2 = true;
						if (response[2] > 0)
						{
							result = "unknown";
						}
					}
				}
				while (!result2 && Environment.TickCount < deadline);
				// Second and last round, entered when the first round timed out or finished with a
				// zero code; the start command's echo is read for only 100 ms this time.
				if (result == null)
				{
					result2 = false;
					deadline = Environment.TickCount + 40000;
					this.PortWrite(this.CapelecAddCrc("FH\u0080".ToBytes()));
					this.CapelecPortRead(100, false, null);
					do
					{
						Thread.Sleep(999);
						this.PortWrite(this.CapelecAddCrc(new byte[] { 70, 72, 0 }));
						response = this.CapelecPortRead(4000, false, null).ToStr();
						if (response != null && response.Length == 4 && (response[2] & 1) == 0)
						{
							result2 = true;
							if (response[2] > 0)
							{
								result = "unknown";
							}
						}
					}
					while (!result2 && Environment.TickCount < deadline);
				}
				if (result != null)
				{
					// Only single-bit codes map to a name, e.g. 32 becomes "ISO 15765 - CAN". A
					// combined value such as 34 matches no case and keeps "unknown".
					int protocolCode = response[2];
					switch (protocolCode)
					{
						case 2:
							result = "PWM";
							break;
						case 4:
							result = "VPWM";
							break;
						case 8:
							result = "ISO 9141";
							break;
						case 16:
							result = "ISO 14230 - KWP";
							break;
						case 32:
							result = "ISO 15765 - CAN";
							break;
						case 64:
							result = "SAE J1939";
							break;
						case 128:
							result = "ISO 27145 - WWH";
							break;
						default:
							break;
					}
				}
				return result;
			}
			/// <summary>
			/// Requests five frames in a fixed order. Each reply must start with "ZI", have a
			/// non-zero entry count and a valid checksum. A frame that fails is logged and reported
			/// by message, and its fields keep the values of the new ObfcmResult, so a partial
			/// result is still returned.
			/// </summary>
			private ObfcmResult CapelecReadAllData()
			{
				var result = new ObfcmResult();
				byte[] response;
				string[] parts;
				string data;
				try
				{
					// VIN kérés
					this.PortWrite(this.CapelecAddCrc(new byte[] { 90, 9, 2 }));
					response = this.CapelecPortRead(4444);
					var response_tmp = response.ToStr();
					if (response_tmp != null && response_tmp.Length > 2 && response_tmp.StartsWith("ZI") && response_tmp[2] > 0 && this.CapelecCheckCrc(response))
					{
						Log.Add("Vin data frame received.", new object[0]);
						// The VIN frame must split into five 4-character parts, 20 characters in
						// all, which leaves room for up to three leading zero characters before
						// the 17 VIN characters.
						parts = this.CapelecExtractData(response_tmp);
						if (parts != null && parts.Length == 5)
						{
							Log.Add("Vin data frame processed.", new object[0]);
							data = string.Concat(parts);
							// Leading zero characters are skipped, at most three. For example,
							// with two zero characters first, data[2] is the first non-zero one
							// and the VIN is characters 2 to 18.
							if (data[0] != 0x00)
							{
								result.VIN = data.Substring(0, 17);
							}
							else if (data[1] != 0x00)
							{
								result.VIN = data.Substring(1, 17);
							}
							else if (data[2] != 0x00)
							{
								result.VIN = data.Substring(2, 17);
							}
							else
							{
								result.VIN = data.Substring(3, 17);
							}
						}
						else
						{
							Log.Add("Error during processing VIN data frame.", new object[] { LogLabel.Err });
							this.UserMessage("[ErrorDuringProcessingVinDataFrame]", new string[] { "err" });
						}
					}
					else
					{
						Log.Add("No proper VIN data frame received.", new object[] { LogLabel.Err });
						this.UserMessage("[NoProperVinDataFrameReceived]", new string[] { "err" });
					}
					// 2322 kérés
					this.PortWrite(this.CapelecAddCrc(new byte[] { 90, 9, 23 }));
					response = this.CapelecPortRead(4444);
					response_tmp = response.ToStr();
					if (response_tmp != null && response_tmp.Length > 2 && response_tmp.StartsWith("ZI") && response_tmp[2] > 0 && this.CapelecCheckCrc(response))
					{
						Log.Add("Base data frame received.", new object[0]);
						parts = this.CapelecExtractData(response_tmp);
						if (parts != null && parts.Length == 4)
						{
							Log.Add("Base data frame processed.", new object[0]);
							// Parts are 1-based on the wire; index 1 and 3 here are the second and
							// fourth 4-character values. The distance uses one decimal and the
							// fuel uses two, e.g. a raw 12345 becomes 1234.5 and 123.45.
							result.KmSum = this.Str4ToDouble(parts[1], 1);
							result.LiterSum = this.Str4ToDouble(parts[3], 2);
						}
						else
						{
							Log.Add("Error during processing base data frame.", new object[] { LogLabel.Err });
							this.UserMessage("[ErrorDuringProcessingBaseDataFrame]", new string[] { "err" });
						}
					}
					else
					{
						Log.Add("No proper base data frame received.", new object[] { LogLabel.Err });
						this.UserMessage("[NoProperBaseDataFrameReceived]", new string[] { "err" });
					}
					// 261A kérés
					this.PortWrite(this.CapelecAddCrc(new byte[] { 90, 9, 26 }));
					response = this.CapelecPortRead(4444);
					response_tmp = response.ToStr();
					if (response_tmp != null && response_tmp.Length > 2 && response_tmp.StartsWith("ZI") && response_tmp[2] > 0 && this.CapelecCheckCrc(response))
					{
						Log.Add("Extended data frame #1 received.", new object[0]);
						parts = this.CapelecExtractData(response_tmp);
						if (parts != null && parts.Length == 6)
						{
							Log.Add("Extended data frame #1 processed.", new object[0]);
							// This frame must have six parts; the second, fourth and sixth are the
							// distance values, each with one decimal.
							result.KmDischargeEngineOff = this.Str4ToDouble(parts[1], 1);
							result.KmDischargeEngineOn = this.Str4ToDouble(parts[3], 1);
							result.KmCharge = this.Str4ToDouble(parts[5], 1);
						}
						else
						{
							Log.Add("Error during processing extended data frame #1.", new object[] { LogLabel.Err });
							this.UserMessage("[ErrorDuringProcessingExtendedDataFrame1]", new string[] { "err" });
						}
					}
					else
					{
						Log.Add("No proper extended data frame #1 received.", new object[0]);
						this.UserMessage("[NoProperExtendedDataFrame1Received]", new string[] { "err" });
					}
					// 261B kérés
					this.PortWrite(this.CapelecAddCrc(new byte[] { 90, 9, 27 }));
					response = this.CapelecPortRead(4444);
					response_tmp = response.ToStr();
					if (response_tmp != null && response_tmp.Length > 2 && response_tmp.StartsWith("ZI") && response_tmp[2] > 0 && this.CapelecCheckCrc(response))
					{
						Log.Add("Extended data frame #2 received.", new object[0]);
						parts = this.CapelecExtractData(response_tmp);
						if (parts != null && parts.Length == 4)
						{
							Log.Add("Extended data frame #2 processed.", new object[0]);
							result.LiterDischarge = this.Str4ToDouble(parts[1], 2);
							result.LiterCharge = this.Str4ToDouble(parts[3], 2);
						}
						else
						{
							Log.Add("Error during processing extended data frame #2.", new object[] { LogLabel.Err });
							this.UserMessage("[ErrorDuringProcessingExtendedDataFrame2]", new string[] { "err" });
						}
					}
					else
					{
						Log.Add("No proper extended data frame #2 received.", new object[0]);
						this.UserMessage("[NoProperExtendedDataFrame2Received]", new string[] { "err" });
					}
					// 261C kérés
					this.PortWrite(this.CapelecAddCrc(new byte[] { 90, 9, 28 }));
					response = this.CapelecPortRead(4444);
					response_tmp = response.ToStr();
					if (response_tmp != null && response_tmp.Length > 2 && response_tmp.StartsWith("ZI") && response_tmp[2] > 0 && this.CapelecCheckCrc(response))
					{
						Log.Add("Extended data frame #3 received.", new object[0]);
						parts = this.CapelecExtractData(response_tmp);
						if (parts != null && parts.Length == 6)
						{
							Log.Add("Extended data frame #3 processed.", new object[0]);
							// Only the sixth of the six parts is used, as the energy total with
							// one decimal.
							result.KWhSum = this.Str4ToDouble(parts[5], 1);
						}
						else
						{
							Log.Add("Error during processing extended data frame #3.", new object[] { LogLabel.Err });
							this.UserMessage("[ErrorDuringProcessingExtendedDataFrame3]", new string[] { "err" });
						}
					}
					else
					{
						Log.Add("No proper extended data frame #3 received.", new object[0]);
						this.UserMessage("[NoProperExtendedDataFrame3Received]", new string[] { "err" });
					}
				}
				catch (Exception ex)
				{
					Log.Add(ex, new object[0]);
				}
				finally
				{
					// Runs even after an exception, so the device always gets the closing command;
					// its reply is read for 100 ms and ignored.
					this.PortWrite(this.CapelecAddCrc(new byte[] { 70, 83 }));
					this.CapelecPortRead(100, false, null);
				}
				return result;
			}
			/// <summary>
			/// The frame holds a 3-character header, an entry count N in character 2, N 7-character
			/// entries and one checksum character, so it must be exactly N*7+4 long. In each entry,
			/// character 0 must match the first entry's first character, character 2 is a 1-based
			/// part number and characters 3 to 6 are the 4-character value.
			/// </summary>
			private string[] CapelecExtractData(string raw)
			{
				var len = (int)raw[2];
				var results = new List<string>();
				// For example, N = 4 requires a length of 32, with entries at offsets 3, 10, 17
				// and 24 and the checksum at 31; any other length returns null.
				if (raw.Length == len * 7 + 4)
				{
					var pid = raw[3];
					for (int i = 0; i < len; i++)
					{
						var offset = i * 7 + 3;
						var part = (int)raw[offset + 2];
						// The list is grown up to the highest part number seen. A part number that
						// never appears, or an entry whose first character does not match, leaves
						// a null slot that makes the whole extraction fail. A repeated part number
						// overwrites the earlier value.
						while (results.Count < part)
						{
							results.Add(null);
						}
						if (raw[offset + 0] == pid)
						{
							results[part - 1] = raw.Substring(offset + 3, 4);
						}
					}
					var res = true;
					foreach (var result in results)
					{
						if (result == null)
						{
							res = false;
						}
					}
					if (res)
					{
						return results.ToArray();
					}
					return null;
				}
				return null;
			}
			/// <summary>
			/// Appends the low byte of the plain sum of all bytes. For example, bytes 200 and 100
			/// sum to 300, and 300 &amp; 0xff gives 44 as the appended byte. The passed array
			/// itself is not modified; Array.Resize hands back a new, longer array.
			/// </summary>
			private byte[] CapelecAddCrc(byte[] data)
			{
				var length = data.Length;
				var crc = 0;
				foreach (var item in data)
				{
					crc += item;
				}
				Array.Resize(ref data, length + 1);
				data[length] = (byte)(crc & 0xff);
				return data;
			}
			/// <summary>
			/// Checks the same sum rule on a received frame: the last byte must equal the low byte
			/// of the sum of all bytes before it.
			/// </summary>
			private bool CapelecCheckCrc(byte[] data)
			{
				var crc = 0;
				for (int d = 0; d < data.Length - 1; d++)
				{
					crc += data[d];
				}
				if (data[data.Length - 1] == (byte)(crc & 0xff))
				{
					return true;
				}
				return false;
			}
			/// <summary>
			/// List version of the check, used on the growing receive buffer while a reply is still
			/// arriving; callers only use it on a non-empty list.
			/// </summary>
			private bool CapelecCheckCrc(List<byte> data)
			{
				var crc = 0;
				for (int d = 0; d < data.Count - 1; d++)
				{
					crc += data[d];
				}
				if (data[data.Count - 1] == (byte)(crc & 0xff))
				{
					return true;
				}
				return false;
			}
			/// <summary>
			/// Moves FIFO bytes into a local buffer until the reply is complete or the timeout
			/// passes. With skipCrcCheck and end patterns, it completes when any pattern appears in
			/// the buffer. Without skipCrcCheck, it completes when the whole buffer so far passes
			/// the checksum. With skipCrcCheck and no patterns, it only waits out the timeout.
			/// </summary>
			private byte[] CapelecPortRead(int timeout, bool skipCrcCheck = false, List<byte>[] endPatterns = null)
			{
				try
				{
					var resultList = new List<byte>();
					var count = 0;
					var timeChecker = Environment.TickCount;
					do
					{
						if (fifo.Count > 0)
						{
							lock (fifoLock)
							{
								resultList.AddRange(fifo);
								fifo.Clear();
							}
						}
						if (skipCrcCheck)
						{
							// Patterns are only searched again after new bytes arrive; otherwise
							// the thread sleeps 1 ms before polling again.
							if (endPatterns != null && resultList.Count > count)
							{
								count = resultList.Count;
								foreach (var endPattern in endPatterns)
								{
									if (resultList.ContainsList(endPattern))
									{
										var result1 = resultList.ToArray();
										Log.Add(result1, new object[] { LogLabel.Rx_Bytes, LogLabel.Capelec });
										return result1;
									}
								}
							}
							else
							{
								Thread.Sleep(1);
							}
						}
						else
						{
							// The checksum is retried after each new chunk, so a reply is returned
							// as soon as its collected bytes form a valid frame; a shorter prefix
							// that happens to match would also end the read.
							if (resultList.Count > count)
							{
								count = resultList.Count;
								if (this.CapelecCheckCrc(resultList))
								{
									var result1 = resultList.ToArray();
									Log.Add(result1, new object[] { LogLabel.Rx_Bytes, LogLabel.Capelec });
									return result1;
								}
							}
							else
							{
								Thread.Sleep(1);
							}
						}
					}
					while (Environment.TickCount <= timeChecker + timeout);
					// On timeout, collected bytes are returned only when the checksum check was
					// skipped. A checksum read that timed out returns null and logs the partial
					// bytes as incomplete.
					if (resultList.Count > 0)
					{
						var result1 = resultList.ToArray();
						if (skipCrcCheck)
						{
							Log.Add(result1, new object[] { LogLabel.Rx_Bytes, LogLabel.Capelec });
							return result1;
						}
						Log.Add(result1, new object[] { LogLabel.Rx_Bytes, LogLabel.Capelec, LogLabel.Incomplete });
					}
					return null;
				}
				catch
				{
					return null;
				}
			}
			#endregion
			#region Check One process
			/// <summary>
			/// Three steps must all succeed: the reset reply must contain the expected identifier,
			/// the serial-number reply must yield a 12-digit serial, and the device's answer to the
			/// final request must extract to exactly the password computed locally from that
			/// serial.
			/// </summary>
			private bool EldaToConnect()
			{
				this.PortWrite(this.EldaToAddCrc(new byte[] { 65, 84, 90 }));
				var response = this.EldaToPortRead(0x3e, 2000).ToStr();
				if (response != null && response.Contains("ELM327"))
				{
					this.PortWrite(this.EldaToAddCrc(new byte[] { 83, 84, 83, 78 }));
					response = this.EldaToPortRead(0x3e, 1000).ToStr();
					if (response != null && response.StartsWith("STSN"))
					{
						string sn;
						sn = this.EldaToExtractSn(response);
						if (sn != null)
						{
							var password = this.EldaToCalcPassword(sn);
							this.PortWrite(this.EldaToAddCrc(new byte[] { 65, 84, 64, 50 }));
							response = this.EldaToPortRead(0x3e, 1000).ToStr();
							// The device's answer is parsed by the same 12-digit extractor as the
							// serial, so it must also be 12 digits at the same position to match.
							if (response != null && response.StartsWith("AT@2") && this.EldaToExtractSn(response) == password)
							{
								return true;
							}
						}
					}
				}
				return false;
			}
			/// <summary>
			/// First tries a request with the device's current protocol setting for up to 6 s. If
			/// that gets no "41 01" reply, it sets each listed protocol in turn and repeats the
			/// request. After any "41 01" reply it asks for the protocol number and reduces the
			/// answer to one character for the name lookup.
			/// </summary>
			private string EldaToSearchProtocol()
			{
				string result;
				result = null;
				// The order sets which protocol is tried first; "1" appears twice, so it is tried
				// at the start and again after "9".
				var protocols = new List<string> { "1", "6", "7", "8", "9", "1", "2", "5", "4", "3" };
				// 0100 kérések küldése, első próbálkozás
				this.PortWrite(this.EldaToAddCrc(new byte[] { 48, 49, 32, 48, 49 }));
				var response = this.EldaToPortRead(62, 6000).ToStr();
				if (response != null && response.Contains("41 01"))
				{
					result = "unknown";
					// DPN kérés
					this.PortWrite(this.EldaToAddCrc(new byte[] { 65, 84, 32, 68, 80, 78 }));
					response = this.EldaToPortRead(62, 3000).ToStr();
					if (response != null && response.Contains("AT DPN"))
					{
						// The protocol number is taken from the second CR-separated line, the one
						// after the echoed command.
						result = response.Split('\r')[1];
					}
				}
				// Protokoll beállítása és 0100 kérés
				else foreach (var protocol in protocols)
				{
					// Each protocol gets a 1.2 s setting reply window and a 100 ms pause before
					// the test request. If a protocol answers but its number cannot be read,
					// result stays "unknown" and the loop continues with the next protocol.
					this.PortWrite(this.EldaToAddCrc(("AT TP " + protocol).ToBytes()));
					this.EldaToPortRead(0x3e, 1200);
					Thread.Sleep(100);
					this.PortWrite(this.EldaToAddCrc(new byte[] { 48, 49, 32, 48, 49 }));
					response = this.EldaToPortRead(62, 3000).ToStr();
					if (response != null && response.Contains("41 01"))
					{
						result = "unknown";
						// DPN kérés
						this.PortWrite(this.EldaToAddCrc(new byte[] { 65, 84, 32, 68, 80, 78 }));
						response = this.EldaToPortRead(62, 3000).ToStr();
						if (response != null && response.Contains("AT DPN"))
						{
							result = response.Split('\r')[1];
							break;
						}
						continue;
					}
					Thread.Sleep(100);
				}
				// Only the last character is kept. For example, "A6" becomes "6" and maps to "ISO
				// 15765 - CAN", while "A" maps to "SAE J1939"; a value with no matching case is
				// returned unchanged.
				if (result != null && result.Length > 0)
				{
					while (result.Length > 1)
					{
						result = result.Substring(1);
					}
					switch (result)
					{
						case "1":
							result = "PWM";
							break;
						case "2":
							result = "VPWM";
							break;
						case "3":
							result = "ISO 9141";
							break;
						case "4":
						case "5":
							result = "ISO 14230 - KWP";
							break;
						case "6":
						case "7":
						case "8":
						case "9":
							result = "ISO 15765 - CAN";
							break;
						case "A":
							result = "SAE J1939";
							break;
						case "B":
							result = "ISO 27145 - WWH";
							break;
						case "C":
							result = "ISO 27145 - WWH";
							break;
						default:
							break;
					}
				}
				return result;
			}
			/// <summary>
			/// Sends the same five data requests as the other readers in the same order, with 2 s
			/// reads. Each reply must echo the request, must not contain "NO DATA" and must end
			/// with the prompt byte. Failed frames are logged and skipped, so a partial result is
			/// returned.
			/// </summary>
			private ObfcmResult EldaToReadAllData()
			{
				var result = new ObfcmResult();
				try
				{
					// VIN kérés
					this.PortWrite(this.EldaToAddCrc(new byte[] { 48, 57, 32, 48, 50 }));
					var response = this.EldaToPortRead(0x3e, 2000);
					// The reply must start with the echoed request "09 02", and EldaToCheckCrc
					// here only checks that the reply ends with byte 62.
					if (response.ToStr() != null && response.ToStr().Length > 5 && response.ToStr().StartsWith("09 02") &&
						!response.ToStr().Contains("NO DATA") && this.EldaToCheckCrc(response))
					{
						Log.Add("Vin data frame received.", new object[0]);
						var data = this.EldaToExtractData(response.ToStr());
						if (data != null && data.Length >= 17)
						{
							Log.Add("Vin data frame processed.", new object[0]);
							// A 20-character payload still carries three leading bytes before the
							// VIN; any other length of 17 or more keeps the first 17 characters.
							if (data.Length == 20)
							{
								data = data.Substring(3);
							}
							result.VIN = data.Substring(0, 17);
						}
						else
						{
							Log.Add("Error during processing VIN data frame.", new object[] { LogLabel.Err });
							this.UserMessage("[ErrorDuringProcessingVinDataFrame]", new string[] { "err" });
						}
					}
					else
					{
						Log.Add("No proper VIN data frame received.", new object[] { LogLabel.Err });
						this.UserMessage("[NoProperVinDataFrameReceived]", new string[] { "err" });
					}
					// 2322 kérés
					this.PortWrite(this.EldaToAddCrc(new byte[] { 48, 57, 32, 49, 55 }));
					response = this.EldaToPortRead(0x3e, 2000);
					if (response.ToStr() != null && response.ToStr().Length > 5 && response.ToStr().StartsWith("09 17") &&
						!response.ToStr().Contains("NO DATA") && this.EldaToCheckCrc(response))
					{
						Log.Add("Base data frame received.", new object[0]);
						var data = this.EldaToExtractData(response.ToStr());
						// The 16-byte payload is four 4-byte values; the second and fourth hold
						// the distance and the lifetime fuel, at offsets 4 and 12.
						if (data != null && data.Length == 16)
						{
							Log.Add("Base data frame processed.", new object[0]);
							result.KmSum = this.Str4ToDouble(data.Substring(4, 4), 1);
							result.LiterSum = this.Str4ToDouble(data.Substring(12, 4), 2);
						}
						else if (data != null && data.Length == 12)
						{
							// A 12-byte payload lacks the lifetime fuel value, so the third 4-byte
							// value, at offset 8, is used as LiterSum instead, and the user is
							// told.
							Log.Add("Base data frame processed. Missing lifetime fuel consumption, recent fuel consumption have been used instead.", new object[0]);
							this.UserMessage("[BaseDataFrameProcessedMissingLifetimeFuel]");
							result.KmSum = this.Str4ToDouble(data.Substring(4, 4), 1);
							result.LiterSum = this.Str4ToDouble(data.Substring(8, 4), 2);
						}
						else
						{
							Log.Add("Error during processing base data frame.", new object[] { LogLabel.Err });
							this.UserMessage("[ErrorDuringProcessingBaseDataFrame]", new string[] { "err" });
						}
					}
					else
					{
						Log.Add("No proper base data frame received.", new object[] { LogLabel.Err });
						this.UserMessage("[NoProperBaseDataFrameReceived]", new string[] { "err" });
					}
					// 261A kérés
					this.PortWrite(this.EldaToAddCrc(new byte[] { 48, 57, 32, 49, 65 }));
					response = this.EldaToPortRead(0x3e, 2000);
					if (response.ToStr() != null && response.ToStr().Length > 5 && response.ToStr().StartsWith("09 1A") &&
						!response.ToStr().Contains("NO DATA") && this.EldaToCheckCrc(response))
					{
						Log.Add("Extended data frame #1 received.", new object[0]);
						var data = this.EldaToExtractData(response.ToStr());
						// Six 4-byte values; the second, fourth and sixth, at offsets 4, 12 and
						// 20, are the three distances.
						if (data != null && data.Length == 24)
						{
							Log.Add("Extended data frame #1 processed.", new object[0]);
							result.KmDischargeEngineOff = this.Str4ToDouble(data.Substring(4, 4), 1);
							result.KmDischargeEngineOn = this.Str4ToDouble(data.Substring(12, 4), 1);
							result.KmCharge = this.Str4ToDouble(data.Substring(20, 4), 1);
						}
						else
						{
							Log.Add("Error during processing extended data frame #1.", new object[] { LogLabel.Err });
							this.UserMessage("[ErrorDuringProcessingExtendedDataFrame1]", new string[] { "err" });
						}
					}
					else
					{
						Log.Add("No proper extended data frame #1 received.", new object[0]);
						this.UserMessage("[NoProperExtendedDataFrame1Received]", new string[] { "err" });
					}
					// 261B kérés
					this.PortWrite(this.EldaToAddCrc(new byte[] { 48, 57, 32, 49, 66 }));
					response = this.EldaToPortRead(0x3e, 2000);
					if (response.ToStr() != null && response.ToStr().Length > 5 && response.ToStr().StartsWith("09 1B") &&
						!response.ToStr().Contains("NO DATA") && this.EldaToCheckCrc(response))
					{
						Log.Add("Extended data frame #2 received.", new object[0]);
						var data = this.EldaToExtractData(response.ToStr());
						if (data != null && data.Length == 16)
						{
							Log.Add("Extended data frame #2 processed.", new object[0]);
							result.LiterDischarge = this.Str4ToDouble(data.Substring(4, 4), 2);
							result.LiterCharge = this.Str4ToDouble(data.Substring(12, 4), 2);
						}
						else
						{
							Log.Add("Error during processing extended data frame #2.", new object[] { LogLabel.Err });
							this.UserMessage("[ErrorDuringProcessingExtendedDataFrame2]", new string[] { "err" });
						}
					}
					else
					{
						Log.Add("No proper extended data frame #2 received.", new object[0]);
						this.UserMessage("[NoProperExtendedDataFrame2Received]", new string[] { "err" });
					}
					// 261C kérés
					this.PortWrite(this.EldaToAddCrc(new byte[] { 48, 57, 32, 49, 67 }));
					response = this.EldaToPortRead(0x3e, 2000);
					if (response.ToStr() != null && response.ToStr().Length > 5 && response.ToStr().StartsWith("09 1C") &&
						!response.ToStr().Contains("NO DATA") && this.EldaToCheckCrc(response))
					{
						Log.Add("Extended data frame #3 received.", new object[0]);
						var data = this.EldaToExtractData(response.ToStr());
						if (data != null && data.Length == 24)
						{
							Log.Add("Extended data frame #3 processed.", new object[0]);
							result.KWhSum = this.Str4ToDouble(data.Substring(20, 4), 1);
						}
						else
						{
							Log.Add("Error during processing extended data frame #3.", new object[] { LogLabel.Err });
							this.UserMessage("[ErrorDuringProcessingExtendedDataFrame3]", new string[] { "err" });
						}
					}
					else
					{
						Log.Add("No proper extended data frame #3 received.", new object[0]);
						this.UserMessage("[NoProperExtendedDataFrame3Received]", new string[] { "err" });
					}
				}
				catch (Exception ex)
				{
					Log.Add(ex, new object[0]);
				}
				finally
				{
					// Runs even after an exception, sending the same reset command used by
					// EldaToConnect and reading its reply for only 100 ms.
					this.PortWrite(this.EldaToAddCrc(new byte[] { 65, 84, 90 }));
					this.EldaToPortRead(0x3e, 100);
				}
				return result;
			}
			private string EldaToExtractData(string raw)
			{
				var packets = raw.Split('\r');
				if (packets.Length < 2)
				{
					return null;
				}
				// Multi line
				if (packets.Length > 1 && packets[1].Length == 4 && packets[1][3] == ' ')
				{
					// After the 4-character check on the second line, only a reply with fewer than
					// three lines can fail here.
					if (packets.Length < 3 || packets[1].Length < 3)
					{
						return null;
					}
					// In the multi-line form the second line is a hex byte count: "014 " gives
					// 0x14 = 20 bytes.
					var length = Convert.ToByte(packets[1].Trim(), 16);
					var h = "";
					for (int p = 2; p < packets.Length; p++)
					{
						// Only lines containing ':' carry data; the text after the colon is
						// appended, so the frames are joined in the order received.
						if (packets[p].Length > 3 && packets[p].Contains(":"))
						{
							var str = packets[p].Substring(packets[p].IndexOf(":") + 1);
							str = str.TrimStart();
							h += str;
						}
					}
					var hexedBytes = h.Trim().Split(' ');
					var unhexedBytes = new List<byte>();
					for (int p = 0; p < hexedBytes.Length; p++)
					{
						unhexedBytes.Add(Convert.ToByte(hexedBytes[p], 16));
					}
					// Fewer bytes than the declared count means the reply is incomplete; surplus
					// bytes, such as padding in the last frame, are cut off.
					if (unhexedBytes.Count < length)
					{
						return null;
					}
					if (unhexedBytes.Count > length)
					{
						// Extra data, cutting is needed
						unhexedBytes.RemoveRange(length, unhexedBytes.Count - length);
					}
					// Requests starting "01 01" drop their first two bytes; "09" requests drop
					// three, so a 20-byte VIN frame becomes 17 characters.
					if (packets[0].StartsWith("01 01"))
					{
						unhexedBytes.RemoveRange(0, 2);
						return Util.ExtendedASCII.GetString(unhexedBytes.ToArray());
					}
					if (packets[0].StartsWith("03"))
					{
						// Byte 1 gives the number of 2-byte items that follow from byte 2. For
						// example, a count of 2 needs at least 6 bytes; a count of 0 yields an
						// empty string.
						var num = unhexedBytes[1];
						if (num == 0)
						{
							return "";
						}
						if (unhexedBytes.Count < num * 2 + 2)
						{
							return null;
						}
						var result = "";
						for (int n = 0; n < num; n++)
						{
							result += Util.ExtendedASCII.GetString(
								new byte[] { unhexedBytes[n * 2 + 2], unhexedBytes[n * 2 + 3] });
						}
						return result;
					}
					if (packets[0].StartsWith("09"))
					{
						unhexedBytes.RemoveRange(0, 3);
						return Util.ExtendedASCII.GetString(unhexedBytes.ToArray());
					}
					return Util.ExtendedASCII.GetString(unhexedBytes.ToArray());
				}
				// Single line
				else
				{
					var h = "";
					// In the single-line form each data line repeats the request prefix: the echo
					// length plus one separator, plus three more characters for "09" requests. For
					// example, with echo "09 17", 9 characters are skipped on every line longer
					// than that.
					for (int p = 1; p < packets.Length; p++)
					{
						if (packets[p].Length > packets[0].Length + 1 +
							(packets[0].StartsWith("09") ? 3 : 0))
						{
							h += packets[p].Substring(
								packets[0].Length + 1 + (packets[0].StartsWith("09") ? 3 : 0));
						}
					}
					if (h == "")
					{
						return null;
					}
					var hexedBytes = h.Trim().Split(' ');
					var unhexedBytes = new List<byte>();
					for (int p = 0; p < hexedBytes.Length; p++)
					{
						unhexedBytes.Add(Convert.ToByte(hexedBytes[p], 16));
					}
					// Unlike the multi-line form, "01 01" data keeps every byte here.
					if (packets[0].StartsWith("01 01"))
					{
						return Util.ExtendedASCII.GetString(unhexedBytes.ToArray());
					}
					if (packets[0].StartsWith("03"))
					{
						var result = "";
						// Each pair becomes two characters, and pairs that have a zero byte in
						// either position are dropped.
						for (int n = 0; n < unhexedBytes.Count / 2; n++)
						{
							if (unhexedBytes[n * 2] != 0x00 && unhexedBytes[n * 2 + 1] != 0x00)
							{
								result += Util.ExtendedASCII.GetString(
									new byte[] { unhexedBytes[n * 2], unhexedBytes[n * 2 + 1] });
							}
						}
						return result;
					}
					if (packets[0].StartsWith("09"))
					{
						// VIN
						var removeLength = 0;
						// Only the VIN request drops three more bytes; other "09" payloads are
						// returned whole.
						if (packets[0] == "09 02")
						{
							removeLength = 3;
						}
						unhexedBytes.RemoveRange(0, removeLength);
						return Util.ExtendedASCII.GetString(unhexedBytes.ToArray());
					}
					return Util.ExtendedASCII.GetString(unhexedBytes.ToArray());
				}
			}
			/// <summary>
			/// Commands for this device end with a carriage return (byte 13), not with a checksum;
			/// the parameter array itself is not changed.
			/// </summary>
			private byte[] EldaToAddCrc(byte[] data)
			{
				var length = data.Length;
				Array.Resize(ref data, length + 1);
				data[length] = 13;
				return data;
			}
			/// <summary>
			/// The only frame check is that the reply's last byte is 62, the same byte
			/// EldaToPortRead waits for; an empty array would throw.
			/// </summary>
			private bool EldaToCheckCrc(byte[] data)
			{
				if (data[data.Length - 1] == (byte)62)
				{
					return true;
				}
				return false;
			}
			/// <summary>
			/// Takes 12 characters starting at index 5 and accepts them only if all are digits. The
			/// input must be longer than 18 characters, otherwise null is returned.
			/// </summary>
			private string EldaToExtractSn(string data)
			{
				var acceptableCharacters = "0123456789";
				if (data != null && data.Length > 18)
				{
					var sn = data.Substring(5, 12);
					foreach (var ch in sn)
					{
						if (!acceptableCharacters.Contains(ch))
						{
							return null;
						}
					}
					return sn;
				}
				return null;
			}
			/// <summary>
			/// The start position is (digit 10 + digit 11) / 20 * 12, rounded, so it always falls
			/// within 0 to 11. For example, digits 7 and 8 give 15/20*12 = 9, and 9 and 9 give
			/// 10.8, rounded to 11. The 12 digits are then rearranged in the fixed order below
			/// before shifting.
			/// </summary>
			private string EldaToCalcPassword(string sn)
			{
				string password;
				password = null;
				if (sn != null && sn.Length == 12 && long.TryParse(sn, out _))
				{
					var shiftStartIndex = (int)Math.Round((double.Parse(sn[10].ToString()) + double.Parse(sn[11].ToString())) / 20.0d * 12);
					password = this.EldaToShift(
						sn[9].ToString() + sn[8] + sn[5] + sn[10] +
						sn[1] + sn[11] + sn[6] + sn[4] +
						sn[0] + sn[7] + sn[3] + sn[2], shiftStartIndex);
				}
				return password;
			}
			/// <summary>
			/// Walks all 12 positions once, starting at shiftStartPos and wrapping from 11 to 0. At
			/// each position the digit is raised by that step's table value, and wrapped back by 10
			/// once it goes past the digit range.
			/// </summary>
			private string EldaToShift(string s, int shiftStartPos)
			{
				var positions = new byte[] {
					0x02, 0x07, 0x03, 0x08, 0x01, 0x04,
					0x00, 0x07, 0x05, 0x09, 0x06, 0x03
				};
				var charArray = Encoding.ASCII.GetBytes(s);
				for (int i = 0; i < 12; i++)
				{
					for (int j = 0; j < positions[i]; j++)
					{
						charArray[shiftStartPos]++;
					}
					// A single subtraction of 10 is enough because no table value exceeds 9, so a
					// digit never overshoots by more than one wrap.
					if (charArray[shiftStartPos] > 57)
					{
						charArray[shiftStartPos] = (byte)(charArray[shiftStartPos] - 10);
					}
					shiftStartPos++;
					if (shiftStartPos > 11)
					{
						shiftStartPos = 0;
					}
				}
				return Encoding.ASCII.GetString(charArray);
			}
			/// <summary>
			/// Polls the FIFO every millisecond and returns everything collected once any byte
			/// equals etx, not only the last one. On timeout it returns null and logs any partial
			/// bytes as incomplete.
			/// </summary>
			private byte[] EldaToPortRead(byte etx, int timeout)
			{
				try
				{
					var resultList = new List<byte>();
					var timeChecker = Environment.TickCount;
					do
					{
						if (fifo.Count > 0)
						{
							lock (fifoLock)
							{
								resultList.AddRange(fifo);
								fifo.Clear();
							}
						}
						if (resultList.Count > 0 && resultList.Contains(etx))
						{
							var result1 = resultList.ToArray();
							Log.Add(result1, new object[] { LogLabel.Rx_Bytes, LogLabel.CheckOne });
							return result1;
						}
						Thread.Sleep(1);
					}
					while (Environment.TickCount <= timeChecker + timeout);
					if (resultList.Count > 0)
					{
						Log.Add(resultList.ToArray(), new object[] { LogLabel.Rx_Bytes, LogLabel.CheckOne, LogLabel.Incomplete });
					}
					return null;
				}
				catch
				{
					return null;
				}
			}
			#endregion
			#region Texa process
			/// <summary>
			/// Asks the first target for its identity. If that reply has the expected identifier,
			/// it sends a change command and waits 2222 ms after the reply confirms it; a missing
			/// or unconfirmed reply fails. Whether or not the first query answered, the second
			/// identity query must then contain the identifier for the connection to count.
			/// </summary>
			private bool TexaConnect()
			{
				var encoding = Util.ExtendedASCII;
				// Fields are separated by the ETB character; TexaAddCrc adds the frame start, the
				// checksum and the frame end around this text.
				var command = "RPM" + ASCII._23_ETB.ToString() + 0 + ASCII._23_ETB.ToString() + "ID";
				this.PortWrite(encoding.GetBytes(this.TexaAddCrc(command)));
				var response = this.TexaPortRead(4444);
				if (response != null && response.Contains("TEXA"))
				{
					command = "RPM" + ASCII._23_ETB.ToString() + 0 + ASCII._23_ETB.ToString() + "CHANGE" + ASCII._23_ETB.ToString() + "REV";
					this.PortWrite(encoding.GetBytes(this.TexaAddCrc(command)));
					response = this.TexaPortRead(999);
					if (response is null)
					{
						return false;
					}
					else
					{
						if (!response.Contains("CHANGE"))
						{
							return false;
						}
						else
						{
							Thread.Sleep(2222);
						}
					}
				}
				command = "STL" + ASCII._23_ETB.ToString() + 0 + ASCII._23_ETB.ToString() + "ID";
				this.PortWrite(encoding.GetBytes(this.TexaAddCrc(command)));
				response = this.TexaPortRead(4444);
				if (response is null || !response.Contains("TEXA"))
				{
					return false;
				}
				return true;
			}
			/// <summary>
			/// Polls the protocol query about once a second for up to 20 s until a mapped code
			/// arrives; a code of "0" or an unmapped one keeps polling. A read that returns no
			/// valid frame ends the search at once with null.
			/// </summary>
			private string TexaSearchProtocol()
			{
				var timeChecker = Environment.TickCount + 20000;
				string result;
				result = null;
				while (result == null && Environment.TickCount < timeChecker)
				{
					var encoding = Util.ExtendedASCII;
					var command = "STL" + ASCII._23_ETB.ToString() + 0 + ASCII._23_ETB.ToString() + "RP";
					this.PortWrite(encoding.GetBytes(this.TexaAddCrc(command)));
					var response = this.TexaPortRead(999);
					if (response is null)
					{
						return null;
					}
					else if (!response.Contains(ASCII._23_ETB.ToString() + "-") && response.Length > 11
						&& response.Contains(ASCII._23_ETB.ToString() + "RP" + ASCII._23_ETB.ToString()))
					{
						// Character 10 of a positive reply holds the protocol digit. For example,
						// "5" maps to "ISO 15765 - CAN".
						switch (response[10].ToString())
						{
							case "0":
								result = null;
								break;
							case "1":
								result = "ISO 9141";
								break;
							case "2":
								result = "ISO 14230 - KWP";
								break;
							case "3":
								result = "PWM";
								break;
							case "4":
								result = "VPWM";
								break;
							case "5":
								result = "ISO 15765 - CAN";
								break;
							case "6":
								result = "SAE J1939";
								break;
							default:
								result = null;
								break;
						}
					}
					Thread.Sleep(999);
				}
				if (result == null)
				{
					Log.Add("Protocol not found.", new object[] { LogLabel.Texa, LogLabel.Err });
				}
				else
				{
					Log.Add("{0} protocol found.", new object[] { result, LogLabel.Texa });
				}
				return result;
			}
			/// <summary>
			/// Sends the same five requests as the other readers with 999 ms reads. TexaExtractData
			/// returns null for a missing, negative or bad-checksum frame, and the payload length
			/// then selects the fields as in the other readers. Unlike those readers it sends no
			/// closing command afterwards.
			/// </summary>
			private ObfcmResult TexaReadAllData()
			{
				var result = new ObfcmResult();
				try
				{
					// VIN kérés
					var request = "STL" + ASCII._23_ETB.ToString() + 0 + ASCII._23_ETB.ToString() + "SP" + ASCII._23_ETB.ToString() + "0902";
					this.PortWrite(Util.ExtendedASCII.GetBytes(this.TexaAddCrc(request)));
					// The VIN payload must be exactly 17 characters; longer or shorter payloads
					// are rejected.
					var data = this.TexaExtractData(this.TexaPortRead(999));
					if (data != null)
					{
						Log.Add("Vin data frame received.", new object[0]);
						if (data != null && data.Length == 17)
						{
							result.VIN = data;
							Log.Add("Vin data frame processed.", new object[0]);
						}
						else
						{
							Log.Add("Error during processing VIN data frame.", new object[] { LogLabel.Err });
							this.UserMessage("[ErrorDuringProcessingVinDataFrame]", new string[] { "err" });
						}
					}
					else
					{
						Log.Add("No proper VIN data frame received.", new object[] { LogLabel.Err });
						this.UserMessage("[NoProperVinDataFrameReceived]", new string[] { "err" });
					}
					// 2322 kérés
					request = "STL" + ASCII._23_ETB.ToString() + 0 + ASCII._23_ETB.ToString() + "SP" + ASCII._23_ETB.ToString() + "0917";
					this.PortWrite(Util.ExtendedASCII.GetBytes(this.TexaAddCrc(request)));
					data = this.TexaExtractData(this.TexaPortRead(999));
					if (data != null)
					{
						Log.Add("Base data frame received.", new object[0]);
						// The 12-byte fallback uses the third 4-byte value as LiterSum, as in the
						// other reader, when the lifetime fuel value is absent.
						if (data.Length == 16)
						{
							result.KmSum = this.Str4ToDouble(data.Substring(4, 4), 1);
							result.LiterSum = this.Str4ToDouble(data.Substring(12, 4), 2);
							Log.Add("Base data frame processed.", new object[0]);
						}
						else if (data.Length == 12)
						{
							result.KmSum = this.Str4ToDouble(data.Substring(4, 4), 1);
							result.LiterSum = this.Str4ToDouble(data.Substring(8, 4), 2);
							Log.Add("Base data frame processed. Missing lifetime fuel consumption, recent fuel consumption have been used instead.", new object[0]);
							this.UserMessage("[BaseDataFrameProcessedMissingLifetimeFuel]");
						}
						else
						{
							Log.Add("Error during processing base data frame.", new object[] { LogLabel.Err });
							this.UserMessage("[ErrorDuringProcessingBaseDataFrame]", new string[] { "err" });
						}
					}
					else
					{
						Log.Add("No proper base data frame received.", new object[] { LogLabel.Err });
						this.UserMessage("[NoProperBaseDataFrameReceived]", new string[] { "err" });
					}
					// 261A kérés
					request = "STL" + ASCII._23_ETB.ToString() + 0 + ASCII._23_ETB.ToString() + "SP" + ASCII._23_ETB.ToString() + "091A";
					this.PortWrite(Util.ExtendedASCII.GetBytes(this.TexaAddCrc(request)));
					data = this.TexaExtractData(this.TexaPortRead(999));
					if (data != null)
					{
						Log.Add("Extended data frame #1 received.", new object[0]);
						if (data.Length == 24)
						{
							result.KmDischargeEngineOff = this.Str4ToDouble(data.Substring(4, 4), 1);
							result.KmDischargeEngineOn = this.Str4ToDouble(data.Substring(12, 4), 1);
							result.KmCharge = this.Str4ToDouble(data.Substring(20, 4), 1);
							Log.Add("Extended data frame #1 processed.", new object[0]);
						}
						else
						{
							Log.Add("Error during processing extended data frame #1.", new object[] { LogLabel.Err });
							this.UserMessage("[ErrorDuringProcessingExtendedDataFrame1]", new string[] { "err" });
						}
					}
					else
					{
						Log.Add("No proper extended data frame #1 received.", new object[0]);
						this.UserMessage("[NoProperExtendedDataFrame1Received]", new string[] { "err" });
					}
					// 261B kérés
					request = "STL" + ASCII._23_ETB.ToString() + 0 + ASCII._23_ETB.ToString() + "SP" + ASCII._23_ETB.ToString() + "091B";
					this.PortWrite(Util.ExtendedASCII.GetBytes(this.TexaAddCrc(request)));
					data = this.TexaExtractData(this.TexaPortRead(999));
					if (data != null)
					{
						Log.Add("Extended data frame #2 received.", new object[0]);
						if (data.Length == 16)
						{
							result.LiterDischarge = this.Str4ToDouble(data.Substring(4, 4), 2);
							result.LiterCharge = this.Str4ToDouble(data.Substring(12, 4), 2);
							Log.Add("Extended data frame #2 processed.", new object[0]);
						}
						else
						{
							Log.Add("Error during processing extended data frame #2.", new object[] { LogLabel.Err });
							this.UserMessage("[ErrorDuringProcessingExtendedDataFrame2]", new string[] { "err" });
						}
					}
					else
					{
						Log.Add("No proper extended data frame #2 received.", new object[0]);
						this.UserMessage("[NoProperExtendedDataFrame2Received]", new string[] { "err" });
					}
					// 261C kérés
					request = "STL" + ASCII._23_ETB.ToString() + 0 + ASCII._23_ETB.ToString() + "SP" + ASCII._23_ETB.ToString() + "091C";
					this.PortWrite(Util.ExtendedASCII.GetBytes(this.TexaAddCrc(request)));
					data = this.TexaExtractData(this.TexaPortRead(999));
					if (data != null)
					{
						Log.Add("Extended data frame #3 received.", new object[0]);
						if (data.Length == 24)
						{
							result.KWhSum = this.Str4ToDouble(data.Substring(20, 4), 1);
							Log.Add("Extended data frame #3 processed.", new object[0]);
						}
						else
						{
							Log.Add("Error during processing extended data frame #3.", new object[] { LogLabel.Err });
							this.UserMessage("[ErrorDuringProcessingExtendedDataFrame3]", new string[] { "err" });
						}
					}
					else
					{
						Log.Add("No proper extended data frame #3 received.", new object[0]);
						this.UserMessage("[NoProperExtendedDataFrame3Received]", new string[] { "err" });
					}
				}
				catch (Exception ex)
				{
					Log.Add(ex, new object[0]);
				}
				return result;
			}
			/// <summary>
			/// A usable reply is longer than 21 characters, contains "SP", has no field starting
			/// with '-' after ETB, and has a valid checksum. Its payload is the hex text from index
			/// 18 up to the last three characters, the checksum and frame end. For example, a
			/// 41-character reply gives 20 hex characters and so a 10-character payload.
			/// </summary>
			private string TexaExtractData(string raw)
			{
				if (raw == null || raw.Length <= 21 || !raw.Contains("SP")
					|| raw.Contains(ASCII._23_ETB.ToString() + "-") ||
					!this.TexaCheckCrc(raw))
				{
					return null;
				}
				return Util.ExtendedASCII.GetString(raw.Substring(18, raw.Length - 21).ToBytesFromHex());
			}
			/// <summary>
			/// Frames the text as start character, text, two hex checksum digits and end character;
			/// the checksum covers the unframed text only.
			/// </summary>
			private string TexaAddCrc(string data)
			{
				var crc = this.TexaCalcCrc(data);
				if (crc != null)
				{
					data = ASCII._2_STX.ToString() + data + crc + ASCII._3_ETX.ToString();
				}
				return data;
			}
			/// <summary>
			/// Recomputes the checksum over the received frame without its first character and its
			/// last three, and compares it with the two digits just before the end character.
			/// </summary>
			private bool TexaCheckCrc(string data)
			{
				var crc = this.TexaCalcCrc(data, true);
				if (data[data.Length - 3] == crc[0] && data[data.Length - 2] == crc[1])
				{
					return true;
				}
				return false;
			}
			/// <summary>
			/// Sums the character codes and formats the low byte as two uppercase hex digits. For
			/// example, a sum of 0x1F4 gives "F4". With chop, the frame start and the trailing
			/// checksum and end character are excluded, so sender and receiver sum the same text.
			/// </summary>
			private string TexaCalcCrc(string data, bool chop = false)
			{
				if (data == null)
				{
					return null;
				}
				var result = 0;
				var st = 0;
				var ed = data.Length;
				if (chop)
				{
					st += 1;
					ed -= 3;
				}
				for (int d = st; d < ed; d++)
				{
					result += data[d];
				}
				// BitConverter.ToString on a single byte gives exactly two hex digits with no
				// separator, which TexaCheckCrc relies on when it compares two characters.
				return BitConverter.ToString(new byte[] { (byte)(result & 0xff) });
			}
			/// <summary>
			/// Collects text until it ends with the frame end character, then keeps it only if it
			/// starts with the frame start character and passes the checksum. Otherwise the text is
			/// dropped and collection starts over. It returns null when no valid frame completes
			/// before the timeout.
			/// </summary>
			private string TexaPortRead(int timeout)
			{
				try
				{
					var result = "";
					var timeChecker = Environment.TickCount;
					do
					{
						if (fifo.Count > 0)
						{
							lock (fifoLock)
							{
								result += Util.ExtendedASCII.GetString(fifo.ToArray());
								fifo.Clear();
							}
						}
						if (result.LastOrDefault() == (byte)ASCII._3_ETX)
						{
							if (result.First() == (byte)ASCII._2_STX)
							{
								if (this.TexaCheckCrc(result))
								{
									Log.Add(Util.ExtendedASCII.GetBytes(result), new object[] { LogLabel.Rx_Bytes, LogLabel.Texa });
									return result;
								}
								else
								{
									// A corrupt or partial frame is discarded whole, so only a
									// later complete frame can be returned within the same
									// timeout.
									result = "";
									Thread.Sleep(1);
								}
							}
							else
							{
								result = "";
								Thread.Sleep(1);
							}

						}
						else
						{
							Thread.Sleep(1);
						}
					}
					while (Environment.TickCount <= timeChecker + timeout);
					Log.Add("No valid incoming packet within {0} ms.", new object[] { timeout, LogLabel.Rx_Bytes, LogLabel.Texa, LogLabel.Wrn });
					return null;
				}
				catch
				{
					return null;
				}
			}
			#endregion
			#region General
			/// <summary>
			/// Every command goes through here. Exceptions during the write are swallowed, so a
			/// failed write surfaces only as a read timeout.
			/// </summary>
			private void PortWrite(byte[] data)
			{
				try
				{
					// Both port buffers and the FIFO are emptied before writing, so the read that
					// follows sees only bytes that arrived after this command. Without this, a
					// late reply to an earlier command could pass as the new reply.
					this.port.DiscardOutBuffer();
					this.port.DiscardInBuffer();
					// Clear input
					lock (this.fifoLock)
					{
						this.fifo.Clear();
					}
					this.port.Write(data, 0, data.Length);
					switch (this.obd)
					{
						case ObfcmType.CapelecCAP4220orOlder:
						case ObfcmType.CapelecCAP4250orNewer:
							Log.Add(data, new object[] { LogLabel.Tx_Bytes, LogLabel.Capelec });
							break;
						case ObfcmType.EldaToOBD:
							Log.Add(data, new object[] { LogLabel.Tx_Bytes, LogLabel.CheckOne });
							break;
						case ObfcmType.TexaRc3:
							Log.Add(data, new object[] { LogLabel.Tx_Bytes, LogLabel.Texa });
							break;
						default:
							Log.Add(data, new object[] { LogLabel.Tx_Bytes });
							break;
					}
				}
				catch
				{
				}
			}
			/// <summary>
			/// Starts one asynchronous read of up to blockLimit bytes. Its callback copies what
			/// arrived into the FIFO under the lock and starts the next read while the port stays
			/// open, so reading continues until the port closes.
			/// </summary>
			private void PortReadCycle()
			{
				byte[] buffer = new byte[this.blockLimit];
				if (this.port != null && this.port.IsOpen)
				{
					// Each call allocates its own buffer, so the copy in the callback cannot be
					// overwritten by the next read.
					this.port.BaseStream.BeginRead(buffer, 0, buffer.Length, (IAsyncResult ar) =>
					{
						try
						{
							int len = this.port.BaseStream.EndRead(ar);
							byte[] data = new byte[len];
							Buffer.BlockCopy(buffer, 0, data, 0, len);
							lock (this.fifoLock)
							{
								this.fifo.AddRange(data);
							}
						}
						catch
						{
						}
						// Errors from EndRead, for example after the port is closed, are
						// swallowed; the chain of reads ends once IsOpen is false.
						if (this.port != null && this.port.IsOpen)
						{
							try
							{
								this.PortReadCycle();
							}
							catch
							{
							}
						}
					}, null);
				}
			}
			/// <summary>
			/// Reads four characters as a big-endian unsigned 32-bit value and scales it. For
			/// example, characters giving bytes 00 00 04 D2 are reversed for the little-endian
			/// BitConverter, read as 1234, and with decimals 1 become 123.4. Null or a wrong length
			/// yields 0.
			/// </summary>
			private double Str4ToDouble(string data, int decimals)
			{
				if (data == null || data.Length != 4)
				{
					return 0;
				}
				var _data = data.ToBytes();
				// Endian correction
				Array.Reverse(_data);
				return BitConverter.ToUInt32(_data, 0) / Math.Pow(10, decimals);
			}
			/// <summary>
			/// Close runs on its own background thread, so the caller returns without waiting on
			/// it; errors are swallowed and "Port closed." is logged either way.
			/// </summary>
			private void PortClose()
			{
				var th = new Thread(() =>
				{
					try
					{
						this.port.Close();
					}
					catch
					{
					}
					Log.Add("Port closed.", new object[0]);
				})
				{
					IsBackground = true
				};
				th.Start();
			}

			/// <summary>
			/// Forwards a message key and its arguments to the Message event, if anything
			/// subscribes.
			/// </summary>
			private void UserMessage(string message, params string[] args)
			{
				this.Message?.Invoke(this, new TextEventArgs(message, args));
			}
			#endregion
		}

		private enum Severity
		{
			Exc,
			Err,
			Wrn,
			Inf,
			Deb,
			TX_,
			RX_,
		}

		/// <summary>
		/// Stages in the order MainCycle passes through them; Idle is both the initial state and
		/// the state after every cycle.
		/// </summary>
		public enum ObfcmStatus
		{
			Idle,
			Connecting,
			ProtocolSearching,
			DataReading,
		}

		/// <summary>
		/// Carries the new status in Status and the status it replaced in OldStatus.
		/// </summary>
		public class StatusChangedEventArgs : EventArgs
		{
			public ObfcmExam.ObfcmStatus Status { get; set; }
			public ObfcmExam.ObfcmStatus OldStatus { get; set; }

			public StatusChangedEventArgs(ObfcmExam.ObfcmStatus status, ObfcmExam.ObfcmStatus oldStatus)
			{
				this.Status = status;
				this.OldStatus = oldStatus;
			}
		}

		/// <summary>
		/// Carries the read outcome; Result is null when the device could not be reached.
		/// </summary>
		public class ResultEventArgs : EventArgs
		{
			public ObfcmResult Result { get; set; }

			public ResultEventArgs(ObfcmResult result)
			{
				this.Result = result;
			}
		}
	}
}
