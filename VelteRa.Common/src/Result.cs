/*
 * Defines brake test result models. BrakeDecelerationResult holds numeric measurements plus a
 * Graph array, and VehicleDecelerationResult pairs one such result for the service brake with one
 * for the parking brake. Every property setter goes through SetAndNotify from the ExamResult base.
 */
using EldaTo.Toolbox;

namespace VelteRa.Common
{
	public class BrakeDecelerationResult : ExamResult
	{
		private double _AverageDeceleration;
		public double AverageDeceleration {
			get => _AverageDeceleration;
			set => SetAndNotify(ref value, ref _AverageDeceleration);
		}
		private double _MaximumDeceleration;
		public double MaximumDeceleration {
			get => _MaximumDeceleration;
			set => SetAndNotify(ref value, ref _MaximumDeceleration);
		}
		private double _Distance;
		public double Distance {
			get => _Distance;
			set => SetAndNotify(ref value, ref _Distance);
		}
		private double _Speed;
		public double Speed {
			get => _Speed;
			set => SetAndNotify(ref value, ref _Speed);
		}
		private double _BrakingRate;
		public double BrakingRate {
			get => _BrakingRate;
			set => SetAndNotify(ref value, ref _BrakingRate);
		}
		/// <summary>
		/// Graph holds an array reference, so assigning a new array goes through SetAndNotify, but
		/// changing its elements in place does not.
		/// </summary>
		private double[] _Graph;
		public double[] Graph {
			get => _Graph;
			set => SetAndNotify(ref value, ref _Graph);
		}
	}

	public class VehicleDecelerationResult : ExamResult
	{
		private BrakeDecelerationResult _ServiceBrake;
		public BrakeDecelerationResult ServiceBrake {
			get => _ServiceBrake;
			set => SetAndNotify(ref value, ref _ServiceBrake);
		}
		private BrakeDecelerationResult _ParkingBrake;
		public BrakeDecelerationResult ParkingBrake {
			get => _ParkingBrake;
			set => SetAndNotify(ref value, ref _ParkingBrake);
		}
	}
}
