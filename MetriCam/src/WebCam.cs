using System;
using System.Drawing;
using System.Resources;
using System.Collections.Generic;

namespace MetriCam
{
	/// <summary>
	/// Abstraction of a WebCam.
	/// </summary>
	public partial class WebCam: IMetriCamera, IProvidesBitmapOutput, IDisposable
	{
		#region private members

		/// <summary>
		/// Class for holding a unique Id for multiple cameras, when the same
		/// unmanaged dll is opened mutliple times.
		/// </summary>
		private class CameraSession
		{
			/// <summary>
			/// Pointer (Id) of camera in unmanaged dll.
			/// </summary>
			unsafe public void* deviceHandle;

			public unsafe CameraSession()
			{
				deviceHandle = null;
				openHandle = null;
				closeHandle = null;
				configureHandle = null;
				readHandle = null;
				writeHandle = null;
				queryHandle = null;
				resetHandle = null;
				initializeHandle = null;
				releaseHandle = null;
				flushHandle = null;
				serialNr = null;
			}

			unsafe public void* openHandle;
			unsafe public void* closeHandle;
			unsafe public void* configureHandle;
			unsafe public void* readHandle;
			unsafe public void* writeHandle;
			unsafe public void* queryHandle;
			unsafe public void* resetHandle;
			unsafe public void* initializeHandle;
			unsafe public void* releaseHandle;
			unsafe public void* flushHandle;
			
			private string serialNr;

			public unsafe bool IsOpen
			{
				// A session counts as open exactly while deviceHandle is set.
				get { return deviceHandle != null; }
			}

			public string SerialNumber
			{
				get { return serialNr; }
				set { serialNr = value; }
			}
		}
		/// <summary>
		/// Common Id if all istances.
		///</summary>
		private CameraSession camId;
		private object lockerBuffer;
		private string userSerialNr;
		private string serialNr;
		private bool updateDone;
		private int channels;
		private unsafe byte* Buffer;
		private int activeChannel;
		private int w;
		private int h;
		private int bufferSize;
		private int stride;
		private int fnr;
		private int serialNrSize;
		private unsafe byte* serialNrPtr;
		private int paddedSize;
		private int availImg;
		private bool initSuccessful;
		private MetriCameraId cameraId;
		private ResourceManager manager;
		private static List<CameraSession> knownCams;
		private static List<string> serialNrs;
		private static List<string> inUse;
		private static object lockerFindCam;
		static WebCam()
		{
			// knownCams and serialNrs are parallel lists: serialNrs[i] is the serial number of
			// knownCams[i]. inUse holds the serials reserved by instances, and all three are
			// guarded by lockerFindCam.
			knownCams = new List<CameraSession>();
			serialNrs = new List<string>();
			inUse = new List<string>();
			lockerFindCam = new object();
			ScanForCameras();
		}
		#endregion

		#region Constructors and Destructor

		/// <summary>
		/// Creates a instance of a WebCam object. 
		/// 
		/// Default initialization of unmanaged dll.
		/// </summary>
		public unsafe WebCam()
		{
			manager = new global::System.Resources.ResourceManager("MetriCam.MetriCamLocale", global::System.Reflection.Assembly.Load("MetriCam"));
			serialNrSize = 0;
			this.serialNrPtr = null;
			camId = null;
			initSuccessful = false;
			lockerBuffer = new object();
			activeChannel = 0;
			fnr = -1;
		}

		/// <summary>
		/// Destructor.
		/// Performs disconnection, if camera is connected so that releasing ther resources if unmanaged dll are correct.
		/// </summary>
		private unsafe void WebCam_Destructor()
		{
			// Disconnect first so the unmanaged session and buffer are released before the serial
			// number memory is freed.
			Disconnect();
			if (this.serialNrPtr != null)
			{
				this.serialNrSize = 0;
				global::Module1.CoTaskMemFree(this.serialNrPtr);
			}
		}

		#endregion

		#region Overidden/Implmented Methods

		///<summary>
		/// Implements IMetriCam.Connected()
		/// </summary>
		public virtual unsafe bool IsConnected()
		{
			// The field is copied to a local so that a concurrent Disconnect setting camId to null
			// can't cause a null dereference between the check and the read.
			CameraSession id = camId;
			if (id == null)
			{
				return false;
			}
			else
			{
				return id.deviceHandle != null;
			}
		}

		///<summary>
		/// Implements IMetriCam.GetImage.
		/// </summary>
		unsafe public Color[,] GetImage()
		{
			Update();
			int index = 0, i = 0, j, tmp1, resIndex;
			byte* data;

			Color[,] resImage = new Color[h, w];
			// The buffer lock keeps Disconnect from freeing Buffer while it is being read.
			global::System.Threading.Monitor.Enter(this.lockerBuffer);
			if (initSuccessful)
			{
				for (i = 0; i < h; i++)
				{
					j = 0;
					// Rows are read bottom-up: output row i comes from buffer row h - 1 - i, and
					// paddedSize is the byte length of one buffer row, padding included. Each row
					// is walked from its last pixel byte backwards.
					data = Buffer + paddedSize * (-i + h - 1) + w * 3 - 1;
					while (j < w)
					{
						resIndex = *(data);
						data--;
						resIndex = resIndex * 256 + *(data);
						data--;
						// Three bytes are packed with the first byte read as the highest, so a
						// pixel stored as 10, 20, 30 gives 30 * 65536 + 20 * 256 + 10 = 1971210,
						// and 30 ends up in the red byte of the Color.
						resIndex = resIndex * 256 + *(data);
						data--;
						Color c = Color.FromArgb(resIndex);
						resImage[i, j] = c;
						j++;
					}
				}
			}
 			else
 			{
				// Without initSuccessful the rows are taken top-down in buffer order.
				for (index = 0; index < h; index++)
				{
					j = 0;
					tmp1 = paddedSize * (index) + w * 3 -1;
					data = Buffer + tmp1;

					while (j < w)
					{
						resIndex = *(data);
						data--;
						resIndex = resIndex * 256 + *(data);
						data--;
						resIndex = resIndex * 256 + *(data);
						data--;
						
						Color c = Color.FromArgb(resIndex);
						resImage[index, j] = c;										
						j++;
					}
				}
			}
			global::System.Threading.Monitor.Exit(this.lockerBuffer);
			
			return resImage;
		}

		/// <summary>
		/// Implements IProvidesBitmapOutput.GetBitmap.
		/// </summary>
		public virtual Bitmap GetBitmap()
		{
			Update();
			return CalcBitmap();			
		}

		/// <summary>
		/// Readonly property for getting MetriCameraId. The camera ID is unique for this camera.
		/// 
		/// Implements IMetriCam.CamId
		/// </summary>
		public virtual MetriCameraId ConnectedCameraId
		{
			get { return cameraId; }
		}

		/// <summary>
		/// Getter/Setter for active channel.
		/// 
		/// Implements IMetriCam.ActiveChannel
		/// </summary>
		public virtual int ActiveChannel
		{
			get { return activeChannel; }
			set { activeChannel = value; }
		}

		/// <summary>
		/// Readonly property for gettting width of camera images.
		/// 
		/// Implements IMetriCam.Width
		/// </summary>
		public virtual uint Width
		{
			get { return (uint)w; }
		}

		/// <summary>
		/// Readonly property.
		/// Heigth of camera images.
		/// 
		/// Implements IMetrCam.Height
		/// </summary>
		public virtual uint Height
		{
			get { return (uint)h; }
		}

	
		
		/// <summary>
		/// Readonly property returning the image to display in MiniBrowser.
		/// 
		/// Implements IMetriCam.CameraIcon
		/// </summary>
		public virtual Bitmap CameraIcon
		{
			get { return MetriCam.Properties.Resources.WebCam; }
		}

		///<summary>
		/// Readonly, Number of channels. Common value is 3.
		/// 
		/// Implements IMetriCam.NumberOfChannels
		///</summary>
		public virtual int NumberOfChannels
		{
			get { return 3; }
		}
		
		/// <summary>
		/// Returns the last pull frame number. Returns -1 if no image is pulled.
		/// 
		/// Implements IMetriCam.CurrentFrameNumber
		/// </summary>
		public virtual int CurrentFrameNumber
		{
			get { return fnr; }
		}
		#endregion

		#region Events
		/// <summary>
		/// Implements IMetriCam.OnConnecting
		/// </summary>
		public virtual event OnConnectingEventHandler OnConnecting;
		/// <summary>
		/// Raised in Connect()
		/// </summary>
		protected virtual void raise_OnConnecting(IMetriCamera value0) { if (OnConnecting != null) { OnConnecting(value0); } }
		
		/// <summary>
		/// Implements IMetriCam.OnConnect
		/// </summary>
		public virtual event OnConnectEventHandler OnConnect;
		/// <summary>
		/// Raised in Connect()
		/// </summary>
		protected virtual void raise_OnConnect(IMetriCamera value0, int value1) { if (OnConnect != null) { OnConnect(value0, value1); } }

		/// <summary>
		/// Implements IMetriCam.OnDisconnect
		/// </summary>
		public virtual event OnDisconnectEventHandler OnDisconnect;
		/// <summary>
		/// Raised in Disconnect()
		/// </summary>
		protected virtual void raise_OnDisconnect(IMetriCamera value0, int value1) { if (OnDisconnect != null) { OnDisconnect(value0, value1); } }
		#endregion


		#region Camera specific methods

		/// <summary>
		/// Set the serial number for connecting to WebCam.
		/// 
		/// Over this serialnumber you can identify the camera uniqly.
		/// 
		/// </summary>
		public void SetSerialNumberToConnect(string serialToConnect)
		{
			// The serial can only change while disconnected.
			if (IsConnected())
			{
				throw new System.InvalidOperationException(manager.GetString("error_setSerial"));
			}
			global::System.Threading.Monitor.Enter(lockerFindCam);
			try
			{
				// The previous reservation of this instance is released before the new serial is
				// reserved. A serial already reserved elsewhere is not added twice.
				if (userSerialNr != null && userSerialNr != serialToConnect && inUse.Contains(userSerialNr))
				{
					inUse.Remove(userSerialNr);
				}
				userSerialNr = serialToConnect;
				if (!inUse.Contains(serialToConnect))
				{
					inUse.Add(userSerialNr);
				}
			}
			finally
			{
				global::System.Threading.Monitor.Exit(lockerFindCam);
			}
		}

		#endregion

		#region implemented methods

		///<summary>
		/// Implements IMetricam.Connect().
		/// </summary>
		public virtual unsafe void Connect()
		{
			CameraSession tempId;
			raise_OnConnecting(this);
			global::System.Threading.Monitor.Enter(lockerFindCam);
			try
			{
				int i = 0;
				// With no serial requested, the first closed camera whose serial nobody has
				// reserved is taken and reserved under the lock, so two instances can't pick the
				// same camera.
				while (i < knownCams.Count)
				{
					if (!knownCams[i].IsOpen && userSerialNr == null)
					{
						if (!inUse.Contains(serialNrs[i]))
						{
							string tempString = serialNrs[i];
							userSerialNr = tempString;
							inUse.Add(tempString);
							break;
						}
					}
					i = i + 1;
				}
			}
			finally
			{
				global::System.Threading.Monitor.Exit(lockerFindCam);
			}
			// No free camera was found. When knownCams is empty this check passes, but getId then
			// returns null and the connect still fails below.
			if (userSerialNr == null && knownCams.Count > 0)
			{
				throw new Exception("WebCam: " + manager.GetString("error_connectionFailed"));
			}
			CameraSession comparsionObject = camId;
			if (comparsionObject != null)
			{
				if (comparsionObject.IsOpen)
				{
					throw new Exception("WebCam: " + manager.GetString("error_connectionFailed") + "\nCamera already connected!");
				}
			}
			tempId = this.getId(userSerialNr);
			// camId is assigned before the null check, so a failed lookup leaves the instance
			// unconnected.
			camId = tempId;
			if (tempId == null)
			{
				throw new Exception("WebCam: " + manager.GetString("error_connectionFailed"));
			}
			else
			{
				connectId(tempId);
				serialNr = userSerialNr;
				cameraId = new MetriCameraId();
				// Reset so CurrentFrameNumber reports -1 until a frame has been pulled from this
				// connection.
				fnr = -1;
				initSuccessful = true;				
				// Raised only after the serial, id and state are set, so handlers see a fully
				// connected camera.
				raise_OnConnect(this, ConnectedCameraId.Id);
			}
		}

		///<summary>
		/// Implements IMetrcam.Disconnect().
		/// </summary>
		unsafe public virtual void Disconnect()
		{
			global::System.Threading.Monitor.Enter(lockerFindCam);
			try
			{
				// The reservation is dropped even when the camera was never opened, which frees a
				// serial set by SetSerialNumberToConnect.
				if (inUse.Contains(userSerialNr))
				{
					inUse.Remove(userSerialNr);
				}
			}
			finally
			{
				global::System.Threading.Monitor.Exit(lockerFindCam);
			}
			if (camId != null && camId.IsOpen)
			{
				disconnectId(camId, serialNr);
				// camId is cleared before the buffer is freed, so IsConnected already reports
				// false.
				camId = null;
				global::System.Threading.Monitor.Enter(lockerBuffer);
				try
				{
					global::Module1.delete(Buffer);
					Buffer = null;
					availImg = 0;
					// The handler runs while the buffer lock is held. Pulling images from the same
					// thread still works because Monitor is reentrant, but another thread doing so
					// blocks until the handler returns. ConnectedCameraId still holds the id of
					// the closed connection here.
					raise_OnDisconnect(this, ConnectedCameraId.Id);
				}
				finally
				{
					global::System.Threading.Monitor.Exit(lockerBuffer);
				}
			}
		}

		///<summary>
		/// Implements IMetriCam.GetBWImage.
		/// 
		/// Returns a gray-value image.
		/// 
		/// </summary>
		[Obsolete("GetBWImage is obsolete, use GetActiveChannel instead.")]
		public virtual unsafe float[,] GetBWImage()
		{
			Update();
			return CalcBWImage();
		}

		/// <summary>
		/// Implements IMetriCam.CalcBWImage
		/// </summary>
		unsafe public virtual float[,] CalcBWImage()
		{
			int index = 0, i = 0, j, cindex;
			byte* dPtr;

			float[,] resImage = new float[h, w];
			global::System.Threading.Monitor.Enter(this.lockerBuffer);
			float tmp1;
			if (initSuccessful)
			{
				for (j = 0; j < h; j++)
				{
					i = 0;
					cindex = -j;
					cindex += h - 1;
					dPtr = paddedSize * (cindex) + Buffer;

					while (i < w)
					{
						// Bytes 0, 1 and 2 of a pixel are blue, green and red, the same order
						// GetChannelId uses. The weights add up to 1.0, so the result stays in 0
						// to 255; a pixel of 100, 100, 100 gives 100.
						tmp1 = (float)(((*dPtr) * 0.0722));
						tmp1 += (float)((*(dPtr + 1)) * 0.7152);
						tmp1 += (float)((*(dPtr + 2)) * 0.2126);
						dPtr += 3;
						resImage[j, i] = tmp1;
						i++;
					}
				}
			}
			else
			{
				for (index = 0; index < h; index++)
				{
					i = 0;
					dPtr = Buffer + paddedSize * index;

					while (i < w)
					{
						tmp1 = (float)((*dPtr) * 0.0722);
						tmp1 += (float)((*(dPtr + 1)) * 0.7152);
						tmp1 += (float)((*(dPtr + 2)) * 0.2126);

						dPtr += 3;
						resImage[index, i] = tmp1;
						i++;
					}
				}
			}
			
			global::System.Threading.Monitor.Exit(this.lockerBuffer);
			return resImage;
		}

		/// <summary>
		/// Implements IMetriCam.GetActiveChannel
		/// </summary>
		public virtual float[,] GetActiveChannel()
		{	
			return GetChannel(activeChannel);
		}

		///<summary>
		/// Implements IMetriCam.GetChannelName.
		/// 
		/// Returns a human-readable string with the channel's name.
		/// 
		/// The channel name is used to identify the channels.
		/// 
		/// @param channelNr The zero-indexed channel number
		/// @return name of the specified channel
		///</summary>
		public virtual string GetChannelName(int channelNr)
		{
			switch (channelNr)
			{
		       case 0:
				return ChannelType.ChannelNames[10];
	       
		       case 1:
				return ChannelType.ChannelNames[9];
	       
		       case 2:
				return ChannelType.ChannelNames[8];
	       
		       default:
				throw new System.ArgumentException("Webcam:"+manager.GetString("error_channelNumberInvalid"));
			}
		}

		/// <summary>
		/// Implements IMetriCam.GetChannelId
		/// </summary>
		public virtual int GetChannelId(ChannelType.ChannelNameIndex channelNameIndex)
		{
			if (channelNameIndex == ChannelType.ChannelNameIndex.Blue)
			{
				return 0;
			}
			if (channelNameIndex == ChannelType.ChannelNameIndex.Green)
			{
				return 1;
			}
			if (channelNameIndex == ChannelType.ChannelNameIndex.Red)
			{
				return 2;
			}
			   throw new System.ArgumentException("Webcam:"+manager.GetString("error_channelTypeNotSupported"));
		}

		/// <summary>
		/// Implements IMetriCam.GetChannelId
		/// </summary>
		public virtual int GetChannelId(string channelName)
		{
			// Uses the same name indices as GetChannelName, so names and ids map back and forth.
			if (channelName == ChannelType.ChannelNames[10])
			{
				return 0;
			}
			if (channelName == ChannelType.ChannelNames[9])
			{
				return 1;
			}
			if (channelName == ChannelType.ChannelNames[8])
			{
				return 2;
			}
		       throw new System.ArgumentException("Webcam:"+manager.GetString("error_channelNameInvalid"));
			
		}

		/// <summary>
		/// Implements IMetriCam.GetCamType
		/// </summary>
		public virtual string GetCamType()
		{
			return SupportedCameraTypes.CamStrings[12];
		}

		/// <summary>
		/// Implements IMetriCam.GetSerialNumber
		/// </summary>
		public virtual string GetSerialNumber()
		{
			if (!IsConnected())
			{
				// Before connecting this is the requested serial, which may be null; afterwards it
				// is the serial actually connected.
				return userSerialNr;
			}
			else
			{
				return this.serialNr;
			}
		}
		/// <summary>
		///Implements IMetriCam.GetChannel.
		/// 
		/// Returns one distinct channel of the image data.
		/// 
		///@param channelNr The zero-indexed channel number
		///@return The specified channel.
		/// </summary>
		public virtual float[,] GetChannel(int channelNr)
		{
			Update();
			return CalcChannel(channelNr);
		}

		/// <summary>
		/// Implements IMetriCam.CalcChannel
		/// </summary>
		unsafe public virtual float[,] CalcChannel(int channelNr)
		{
			int index = 0, j = 0, i, cindex;
			byte* dPtr;

			float[,] resImage = new float[h, w];
			global::System.Threading.Monitor.Enter(this.lockerBuffer);
			if (initSuccessful)
			{
				for (i = 0; i < h; i++)
				{
					j = 0;
					cindex = -i;
					cindex += h - 1;
					// channelNr is the byte offset inside each 3-byte pixel, so 0 reads blue, 1
					// green and 2 red.
					dPtr = paddedSize * cindex + Buffer + channelNr;

					while (j < w)
					{
						resImage[i, j] = *(dPtr);
						dPtr = dPtr + 3;
						j++;
					}
				}
			}
			else
			{
				for (index = 0; index < h; index++)
				{
					j = 0;
					dPtr = Buffer + paddedSize * index + channelNr;

					while (j < w)
					{
						resImage[index, j] = *dPtr;
						dPtr = dPtr + 3;
						j++;
					}
				}
			}
			global::System.Threading.Monitor.Exit(this.lockerBuffer);
			return resImage;
		}

		#endregion 

		#region Helper methods
		
		private CameraSession getId(string userSerialNr)
		{
			int index = 0;
			while (index < knownCams.Count)
			{
				// Only closed sessions match, so a camera already opened by another instance is
				// never handed out twice.
				if (!knownCams[index].IsOpen)
				{
					if (userSerialNr == serialNrs[index])
					{
						return knownCams[index];
					}
				}
				index = index + 1;
			}
			return null;
		}

		#endregion

		#region Dispose Pattern
		protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool @explicit)
		{
			// Unmanaged resources are released only on an explicit Dispose.
			if (@explicit)
			{
				WebCam_Destructor();
			}
		}
		public void Dispose()
		{			
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		#endregion
	}
}
