/*
 * Plain data holder for one track reading, with Shift, ShiftAnalog, an int time field and its
 * digital input snapshot, plus event args carrying it.
 */
using System;

namespace EldaTo.Hardware.Drivers
{
	public class TrackData
	{
		public int time;

		public double Shift;
		public int ShiftAnalog;

		public DinData DinData;

		public TrackData(DinData DinData)
		{
			this.DinData = DinData;
		}
	}

	public class TrackDataReceivedEventArgs : EventArgs
	{
		public TrackData TrackData;

		public TrackDataReceivedEventArgs(TrackData TrackData)
		{
			this.TrackData = TrackData;
		}
	}
}
