/*
 * Runs the exam through a native library. ShowMeasure loads vizsgasor.dll from the inherited
 * folder under App.ExeDir and calls its showLengpadNullazas export with the three byte buffers.
 * GetMeasureResult then calls the same library's getResult export and frees it. GetMeasureResult
 * relies on the handle ShowMeasure stored, so ShowMeasure has to run first.
 */
using System.Runtime.InteropServices;
using System.Windows;
using EldaTo.Xml;
using System.Collections.Generic;

namespace VelteRa3.Exams
{
	public class LengesNullazas : DelphiExam
	{
		public LengesNullazas()
		{

		}
		public override string MeasureName()
		{
			return "Lengpad nullázás";
		}
		public override int RequiredAccessLevel()
		{
			return 50;
		}
		public override Dictionary<string, UserControlWithXml> DataSheet()
		{
			return new Dictionary<string, UserControlWithXml>();
		}
		public override string DataIsValid(XmlExtendedDocument workSheet)
		{
			return "";
		}
		public override string MeasureStartable(XmlExtendedDocument workSheet, XmlExtendedDocument config)
		{
			return "";
		}

		public override XmlExtendedDocument Measure(XmlExtendedDocument workSheet, XmlExtendedDocument config, XmlExtendedDocument szotar)
		{
			return CallMeasure(workSheet, config, szotar);
		}

		/// <summary>
		/// Module handle shared by ShowMeasure and GetMeasureResult; zero means no library is
		/// loaded.
		/// </summary>
		private int LinkedDllModule;

		protected override int ShowMeasure(byte[] workSheet, byte[] config, byte[] szotar)
		{
			LinkedDllModule = LoadLibrary(App.ExeDir + "\\inherited\\vizsgasor.dll");
			// A failed load is reported as -1 without calling any export.
			if(LinkedDllModule == 0)
				return -1;

			return (Marshal.GetDelegateForFunctionPointer(
				GetProcAddress(LinkedDllModule, "showLengpadNullazas"),
				typeof(showMeasureDelegate)) as showMeasureDelegate).Invoke(workSheet, config, szotar);
		}

		protected unsafe override int GetMeasureResult(byte* munkalap)
		{
			if(LinkedDllModule == 0)
				return -1;

			var result = (Marshal.GetDelegateForFunctionPointer(
				GetProcAddress(LinkedDllModule, "getResult"),
				typeof(getResultDelegate)) as getResultDelegate).Invoke(munkalap);

			FreeLibrary(LinkedDllModule);
			return result;
		}
	}
}
