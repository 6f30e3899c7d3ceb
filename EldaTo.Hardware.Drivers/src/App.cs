/*
 * Shared helpers: a non-negative millisecond tick count and the entry executable's folder.
 */
using System;
using System.IO;
using System.Reflection;

namespace EldaTo.Hardware.Drivers
{
	public static class App
	{
		/// <summary>
		/// Masking the sign bit keeps the value non-negative after Environment.TickCount wraps
		/// negative.
		/// </summary>
		public static int TickCount { get { return Environment.TickCount & int.MaxValue; } }
		public static string ExeDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
	}
}
