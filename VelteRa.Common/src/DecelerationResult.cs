/*
 * Deceleration exam result that inherits the shared exam data and checksum step from ExamResult
 * and adds two DecelerationBrakeSystemResult slots, ServiceBrake and ParkingBrake, both null until
 * assigned.
 */
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    public class DecelerationResult : ExamResult
    {
        private DecelerationBrakeSystemResult _ServiceBrake;
        private DecelerationBrakeSystemResult _ParkingBrake;

        public DecelerationBrakeSystemResult ServiceBrake
        {
            get { return _ServiceBrake; }
            set { SetAndNotify(ref value, ref _ServiceBrake, "ServiceBrake"); }
        }

        public DecelerationBrakeSystemResult ParkingBrake
        {
            get { return _ParkingBrake; }
            set { SetAndNotify(ref value, ref _ParkingBrake, "ParkingBrake"); }
        }
    }
}
