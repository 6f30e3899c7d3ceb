/*
 * Base for hardware drivers: an IsEnabled flag that starts false, is set by Enable and cleared by
 * Disable, each logging the change.
 */
using EldaTo.Log;

namespace EldaTo.Hardware.Drivers
{
	public class Driver
	{
		public bool IsEnabled { get; set; }

		public Driver()
		{
			this.IsEnabled = false;
		}

		public void Enable()
		{
			this.IsEnabled = true;
			EldaTo.Log.Log.Add("Driver enabled.");
		}

		public void Disable()
		{
			this.IsEnabled = false;
			EldaTo.Log.Log.Add("Driver disabled.");
		}
	}
}
