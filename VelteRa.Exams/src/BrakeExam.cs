/*
 * Builds the brake exam on top of the shared test lane base and works out which devices it needs.
 * The constructor passes no suspension or weight tester to the base. It then queues a friction
 * phase for each of the first two axles and a braking phase for the second axle.
 * GetRequiredInterfaces works from the vehicle alone: it always asks for the remote controller,
 * adds one brake tester type per bench used by a braked axle, and picks the pedal meter, the air
 * pressure meter or both from how the service and parking brakes are actuated.
 */
using VelteRa.Common;
using EldaTo.Devices;
using EldaTo.Log;
using EldaTo.Toolbox;
using System;
using System.Collections.Generic;

namespace VelteRa.Exams
{
    public class BrakeExam : TestLaneExam
    {
        public BrakeExam(Vehicle vehicle,
            IRemoteController remoteController,
            ICarBrakeTester carBrakeTester,
            ITruckBrakeTester truckBrakeTester,
            IBikeBrakeTester bikeBrakeTester,
            IPedalPowerMeter pedalPowerMeter,
            IAirPressureMeter airPressureMeter) 
            : base(vehicle, remoteController, carBrakeTester, truckBrakeTester, bikeBrakeTester, null, null, pedalPowerMeter, airPressureMeter)
        {
            // Create and store in a local variable to link each other's events.
            StartBrakeRollers startPhaseLeft = new StartBrakeRollers(this, Vehicle.DriveTrain.Axles[0], Vehicle.DriveTrain.Axles[0].Temp.ServiceBrake, new[] { Side.Left, Side.Right });

            // Both friction phases get the same start phase instance. Indexing Axles[0] and
            // Axles[1] assumes the drive train has at least two axles.
            AddPhase(new Friction(this, Vehicle.DriveTrain.Axles[0], Vehicle.DriveTrain.Axles[0].Temp.ServiceBrake, new[] { Side.Left, Side.Right }, startPhaseLeft));
            AddPhase(new Friction(this, Vehicle.DriveTrain.Axles[1], Vehicle.DriveTrain.Axles[1].Temp.ServiceBrake, new[] { Side.Left, Side.Right }, startPhaseLeft));
            AddPhase(new Braking(this, Vehicle.DriveTrain.Axles[1]));
        }

        public static new Type[] GetRequiredInterfaces(Vehicle vehicle)
        {
            if (vehicle == null)
            {
                throw new ArgumentNullException("vehicle", "The brake exam needs the vehicle to tell which brake tester and force meter are required!");
            }

            List<Type> required = new List<Type> { typeof(IRemoteController) };

            required.AddRange(GetRequiredBrakeTesters(vehicle, axle => axle.ServiceBrake || axle.ParkingBrake));

            // A vehicle with a non-air service brake and an air parking brake meets both this
            // condition and the next one, so it needs both the pedal meter and the air pressure
            // meter.
            if ((vehicle.IsServiceBrakePresent && !vehicle.IsAirServiceBrake) || (vehicle.IsParkingBrakePresent && !vehicle.IsAirParkingBrake))
            {
                required.Add(typeof(IPedalPowerMeter));
            }

            if ((vehicle.IsServiceBrakePresent && vehicle.IsAirServiceBrake) || (vehicle.IsParkingBrakePresent && vehicle.IsAirParkingBrake))
            {
                required.Add(typeof(IAirPressureMeter));
            }

            return required.ToArray();
        }
    }
}
