/*
 * Holds exam input as one dictionary from string keys to BrakeBenchType values, set through
 * SetAndNotify and created empty by the constructor.
 */
using EldaTo.Devices;
using EldaTo.Toolbox;
using System.Collections.Generic;

namespace VelteRa.Common
{
	public class ExamInput : DataModel
	{
		private Dictionary<string, BrakeBenchType> _BrakeBenchType;
		public Dictionary<string, BrakeBenchType> BrakeBenchType {
			get => _BrakeBenchType;
			set => SetAndNotify(ref value, ref _BrakeBenchType);
		}

		public ExamInput()
		{
			BrakeBenchType = new Dictionary<string, BrakeBenchType> { };
		}
	}
}
