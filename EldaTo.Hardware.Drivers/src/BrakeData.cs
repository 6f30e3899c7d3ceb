/*
 * Plain data holders for one brake reading: per-side BrakePower, BrakePowerAnalog and TurnSignal
 * values keyed by Side, an overall OperatingPower, an int time field and the digital input
 * snapshot that came with it, plus event args that carry a reading.
 */
using System;
using System.Collections.Generic;
using EldaTo.Toolbox;

namespace EldaTo.Hardware.Drivers
{
	public class BrakeDataSide
	{
    public int BrakePower, BrakePowerAnalog, TurnSignal;

		public BrakeDataSide(int BrakePower, int BrakePowerAnalog, int TurnSignal)
		{
      this.BrakePower = BrakePower;
      this.BrakePowerAnalog = BrakePowerAnalog;
      this.TurnSignal = TurnSignal;
		}
	}

	public class BrakeData
	{
		public int time;

		public double OperatingPower;
    public int OperatingPowerAnalog;

		public DinData DinData;

		/// <summary>
		/// Starts empty; as a dictionary it holds at most one entry per Side value.
		/// </summary>
		public Dictionary<Side, BrakeDataSide> Side = new Dictionary<Side, BrakeDataSide>();

		public BrakeData(DinData DinData)
		{
			this.DinData = DinData;
		}
	}

	public class BrakeDataReceivedEventArgs : EventArgs
	{
		public BrakeData BrakeData;

		public BrakeDataReceivedEventArgs(BrakeData BrakeData)
		{
			this.BrakeData = BrakeData;
		}
	}
}
