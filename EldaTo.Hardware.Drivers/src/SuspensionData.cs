/*
 * Plain data holders for one suspension reading: per-side Weight and WeightAnalog values keyed by
 * Side, an int time field and the digital input snapshot that came with it, plus event args that
 * carry a reading.
 */
using System;
using System.Collections.Generic;
using EldaTo.Toolbox;

namespace EldaTo.Hardware.Drivers
{
	public class SuspensionDataSide
	{
		public int Weight, WeightAnalog;

		public SuspensionDataSide(int Weight, int WeightAnalog)
		{
			this.Weight = Weight;
			this.WeightAnalog = WeightAnalog;
		}
	}

	public class SuspensionData
	{
		public int time;

		public DinData DinData;

		/// <summary>
		/// Starts empty; as a dictionary it holds at most one entry per Side value.
		/// </summary>
		public Dictionary<Side, SuspensionDataSide> Side = new Dictionary<Side, SuspensionDataSide>();

		public SuspensionData(DinData DinData)
		{
			this.DinData = DinData;
		}
	}

	public class SuspensionDataReceivedEventArgs : EventArgs
	{
		public SuspensionData SuspensionData;

		public SuspensionDataReceivedEventArgs(SuspensionData SuspensionData)
		{
			this.SuspensionData = SuspensionData;
		}
	}
}
