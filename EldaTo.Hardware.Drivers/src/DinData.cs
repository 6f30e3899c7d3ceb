/*
 * Holds one snapshot of digital inputs: four button flags shared by all sides and a
 * WheelSensorActive flag per Side.
 */
using System.Collections.Generic;
using EldaTo.Toolbox;

namespace EldaTo.Hardware.Drivers
{
	public class DinDataSide
	{
		public bool WheelSensorActive;

		public DinDataSide(bool WheelSensorActive)
		{
			this.WheelSensorActive = WheelSensorActive;
		}
	}

	public class DinData
	{
		//Universal
    public bool ButtonBackPressed;
    public bool ButtonNextPressed;
    public bool ButtonStartStopPressed;
    public bool ButtonSlipPressed;
    
    //Side-specific
		public Dictionary<Side, DinDataSide> Side = new Dictionary<Side, DinDataSide>();

		public DinData()
		{
		}
	}
}
