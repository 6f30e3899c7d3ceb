using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using EldaTo.Xml;
using System.Runtime.InteropServices;
using System.Windows;
using System.IO;
using VelteRa3.Utility;
using static System.Text.Encoding;

namespace VelteRa3.Exams
{
	public abstract class DelphiExam : IExam
	{
		public unsafe delegate int getResultDelegate(byte* munkalap);
		public delegate int showMeasureDelegate( byte[] munkalap, byte[] konfig, byte[] szotar );

		#region DLL Imports
		/// <summary>
		/// LoadLibrary function maps the specified executable module into the address space of the calling process.
		/// </summary>
		/// <param name="lpLibFileName">[in] Pointer to a null-terminated string that names the executable module (either a .dll or .exe file). </param>
		[DllImport("kernel32.dll")]
		public static extern int LoadLibrary([MarshalAs(UnmanagedType.LPStr)]string lpLibFileName);

		/// <summary>
		/// The GetProcAddress function retrieves the address of an exported function or variable from the specified dynamic-link library (DLL).
		/// </summary>
		/// <param name="hModule">[in] Handle to the DLL module that contains the function or variable. </param>
		/// <param name="lpProcName">[in] Pointer to a null-terminated string containing the function or variable name, or 
		/// ordinal value identifying the function or variable.</param>
		[DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(int hModule, [MarshalAs(UnmanagedType.LPStr)]string lpProcName);

		/// <summary>
		/// The FreeLibrary function decrements the reference count of the loaded dynamic-link library (DLL).
		/// </summary>
		/// <param name="hModule">[in] Handle to the loaded DLL module. </param>
		[DllImport("kernel32.dll")]
		public static extern bool FreeLibrary(int hModule);
		#endregion

		public abstract string MeasureName();

		public abstract int RequiredAccessLevel();

		public abstract Dictionary<string, UserControlWithXml> DataSheet();

		public abstract string DataIsValid(XmlExtendedDocument workSheet);

		public abstract string MeasureStartable(XmlExtendedDocument workSheet, XmlExtendedDocument config);

		public abstract XmlExtendedDocument Measure(XmlExtendedDocument workSheet, XmlExtendedDocument config, XmlExtendedDocument szotar);

		protected abstract int ShowMeasure(byte[] workSheet, byte[] config, byte[] szotar);

		protected abstract unsafe int GetMeasureResult(byte* munkalap);

		protected unsafe XmlExtendedDocument CallMeasure(XmlExtendedDocument workSheet, XmlExtendedDocument config, XmlExtendedDocument szotar)
		{
			// Suspended for the duration of the native measurement and restored to its previous
			// state in finally, even when the call fails.
			bool wcfWasSuspended = wcfDatabase.IsSuspended;
			wcfDatabase.IsSuspended = true;

			try
			{
				// File.Delete does not throw when these files are absent.
				File.Delete(App.ExeDir + "\\inherited\\demogasdll.dll");
				File.Delete(App.ExeDir + "\\inherited\\demosmokedll.dll");
				File.Delete(App.ExeDir + "\\inherited\\demoOBDdll.dll");

				var strWorkSheet = workSheet.OuterXml;
				var strConfig = config.OuterXml;
				var strSzotar = szotar.OuterXml;

				// All three documents are handed over as UTF-8 bytes, not strings.
				byte[] workSheetBytes = UTF8.GetBytes(strWorkSheet);
				byte[] configBytes = UTF8.GetBytes(strConfig);
				byte[] szotarBytes = UTF8.GetBytes(strSzotar);

				// Result contract: a positive value is the byte size of the result worksheet, a
				// negative value means the measurement failed, and zero returns null without a
				// message.
				int measureResultSize = ShowMeasure(workSheetBytes, configBytes, szotarBytes);

				if (measureResultSize > 0)
				{
					// The buffer is pinned so the native side can write the result worksheet
					// straight into it; it is decoded as UTF-8.
					byte[] munkalapBytes = new byte[measureResultSize];
					fixed (byte* munkalapPointer = munkalapBytes)
					{
						GetMeasureResult(munkalapPointer);
					}

					var xmlMeasureResult = new XmlExtendedDocument();
					xmlMeasureResult.LoadXml(System.Text.Encoding.UTF8.GetString(munkalapBytes));
					return xmlMeasureResult;
				}
				else if (measureResultSize < 0)
				{
					MessageBox.Show("Hiba történt mérés közben!\n\nTanúsítvány nem kerül rögzítésre.",
						"Hiba!",
						MessageBoxButton.OK,
						MessageBoxImage.Error);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				wcfDatabase.IsSuspended = wcfWasSuspended;
			}
			return null;
		}

		/// <summary>
		/// Returns a attribute value, parsed from a XML.
		/// </summary>
		/// <param name="xml">XML document</param>
		/// <param name="path">Path of the attribute</param>
		protected string getAttributeValue(XmlDocument xml, string path)
		{
			// Only attribute paths, those containing "@", are accepted; anything else yields an
			// empty string.
			if (xml == null || path == null || !path.Contains("@"))
				return "";

			var element = xml.SelectSingleNode(path);
			if (element != null && element.Value != null)
				return element.Value;
			return "";
		}

		/// <summary>
		/// Returns a element value, parsed from a XML.
		/// </summary>
		/// <param name="xml">XML document</param>
		/// <param name="path">Path of the element</param>
		protected string getElementValue(XmlDocument xml, string path)
		{
			// Only element paths are accepted; a path containing "@" yields an empty string.
			if (xml == null || path == null || path.Contains("@"))
				return "";

			var element = xml.SelectSingleNode(path);
			if (element != null && element.InnerText != null)
				return element.InnerText;
			return "";
		}
	}


}
