/*
 * Result models for brake deceleration and axle-load exams, all built on DataModel with
 * SetAndNotify on each stored property. BrakeSystemDecelerationResult groups deceleration figures,
 * distance, speed, braking rate, a chart and a Qualification. AxleLoadResult extends ExamResult
 * with a bound list of per-axle AxleLoadAxleResult rows, a total static load and a measurement
 * type string.
 */
using EldaTo.Log;
using EldaTo.Toolbox;


namespace VelteRa.Common
{
	/// <summary>
	/// The values are independent; nothing here derives AverageDeceleration, MaximumDeceleration or
	/// BrakingRate from one another or from Graph, so whoever fills a result sets each one.
	/// </summary>
	public class BrakeSystemDecelerationResult : DataModel
	{
		#region Properties
		private double _AverageDeceleration;
		public double AverageDeceleration
		{
			get => _AverageDeceleration;
			set => SetAndNotify(ref value, ref _AverageDeceleration);
		}

		private double _MaximumDeceleration;
		public double MaximumDeceleration
		{
			get => _MaximumDeceleration;
			set => SetAndNotify(ref value, ref _MaximumDeceleration);
		}

		private double _Distance;
		public double Distance
		{
			get => _Distance;
			set => SetAndNotify(ref value, ref _Distance);
		}

		private double _Speed;
		public double Speed
		{
			get => _Speed;
			set => SetAndNotify(ref value, ref _Speed);
		}

		private double _BrakingRate;
		public double BrakingRate
		{
			get => _BrakingRate;
			set => SetAndNotify(ref value, ref _BrakingRate);
		}

		private ChartResult _Graph;
		public ChartResult Graph
		{
			get => _Graph;
			set => SetAndNotify(ref value, ref _Graph);
		}


		private Qualification _Qualification;
		public Qualification Qualification
		{
			get => _Qualification;
			set => SetAndNotify(ref value, ref _Qualification);
		}
		#endregion
	}

	/// <summary>
	/// No code here adds LeftStaticLoad and RightStaticLoad into StaticLoad; all three are set
	/// separately.
	/// </summary>
	public class AxleLoadAxleResult : DataModel
	{
		#region Properties
		private int _LeftStaticLoad;
		public int LeftStaticLoad
		{
			get => _LeftStaticLoad;
			set => SetAndNotify(ref value, ref _LeftStaticLoad);
		}

		private int _RightStaticLoad;
		public int RightStaticLoad
		{
			get => _RightStaticLoad;
			set => SetAndNotify(ref value, ref _RightStaticLoad);
		}

		private string _Mark;
		public string Mark
		{
			get => _Mark;
			set => SetAndNotify(ref value, ref _Mark);
		}

		private int _StaticLoad;
		public int StaticLoad
		{
			get => _StaticLoad;
			set => SetAndNotify(ref value, ref _StaticLoad);
		}
		#endregion
	}

	/// <summary>
	/// StaticLoad is likewise stored rather than summed from the Axles rows.
	/// </summary>
	public class AxleLoadResult : ExamResult
	{
		#region Properties
		private System.ComponentModel.BindingList<AxleLoadAxleResult> _Axles;
		public System.ComponentModel.BindingList<AxleLoadAxleResult> Axles
		{
			get => _Axles;
			set => SetAndNotifyList(ref value, ref _Axles, "Axles", ref AxlesChanged);
		}

		private int _StaticLoad;
		public int StaticLoad
		{
			get => _StaticLoad;
			set => SetAndNotify(ref value, ref _StaticLoad);
		}

		private string _MesurementType;
		public string MesurementType
		{
			get => _MesurementType;
			set => SetAndNotify(ref value, ref _MesurementType);
		}
		#endregion

		#region Events
		/// <summary>
		/// Passed by reference to SetAndNotifyList in the Axles setter, which is its only use in
		/// this class.
		/// </summary>
		private System.ComponentModel.ListChangedEventHandler AxlesChanged;
		#endregion
	}
}
