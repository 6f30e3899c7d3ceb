/*
 * Runs a test-lane weighing exam: one weighing phase per axle, with a braking phase right after
 * each driven axle. Per-axle results are gathered into one WeightResult, kept sorted by axle mark
 * and totalled. The constructor shares that result object with the panel. GetRequiredInterfaces
 * asks for brake testers only for driven axles.
 */
using VelteRa.Common;
using VelteRa.Exams.Visual;
using EldaTo.Devices;
using EldaTo.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace VelteRa.Exams
{
    public class WeightExam : TestLaneExam
    {
        public WeightExam(Vehicle vehicle, IRemoteController remoteController, ICarBrakeTester carBrakeTester,
            ITruckBrakeTester truckBrakeTester, IBikeBrakeTester bikeBrakeTester, IWeightTester weightTester) :
            base(vehicle, remoteController, carBrakeTester, truckBrakeTester, bikeBrakeTester, null, weightTester,
                null, null)
        {
            // Adding weight phases per each axle
            foreach (Axle axle in vehicle.DriveTrain.Axles)
            {
                // Phase order follows axle order. Example: two axles with only the rear driven
                // give Weight 1, Weight 2, Braking 2.
                AddPhase(new WeightPhase(this, axle));
                // Adding braking phases, if the axle drives.
                if (axle.Driven) AddPhase(new Braking(this, axle));
            }
            // The same object becomes both Result and the panel's result, so axles recorded later
            // appear on the panel.
            ShowPanel(WeightExamPanel);
            WeightExamPanel.Result = (WeightResult)(Result = new WeightResult
            {
                Axles = new System.ComponentModel.BindingList<WeightAxleResult>()
            });
        }

        /// <summary>
        /// Throws on a null vehicle because the brake tester list depends on which axles are
        /// driven.
        /// </summary>
        public static Type[] GetRequiredInterfaces(Vehicle vehicle)
        {
            if (vehicle == null)
            {
                throw new ArgumentNullException(nameof(vehicle),
                    "The weight exam needs the vehicle to tell whether a brake tester is required for the braking phases!");
            }

            var requiredInterfaces = new List<Type> {typeof(IRemoteController), typeof(IWeightTester)};
            requiredInterfaces.AddRange(GetRequiredBrakeTesters(vehicle, axle => axle.Driven));
            return requiredInterfaces.ToArray();
        }

        const double ThresholdKg = 200;
        /// <summary>
        /// Replaces any earlier result with the same Mark, then re-sorts and recomputes the total.
        /// Example: recording marks 2 then 1 gives [1, 2], and recording 1 again replaces it.
        /// StaticLoad is the sum over the axles.
        /// </summary>
        public void RecordAxleResult(WeightAxleResult axleResult)
        {
            if (Result == null)
            {
                Result = new WeightResult()
                {
                    Axles = new System.ComponentModel.BindingList<WeightAxleResult>()
                };
            }
            var res = Result as WeightResult;
            var existing = res.Axles.FirstOrDefault(x => x.Mark == axleResult.Mark);
            if (existing != null) res.Axles.Remove(existing);
            res.Axles.Add(axleResult);

            var sorted = res.Axles.OrderBy(x => x.Mark).ToList();
            // Clearing and refilling keeps the same BindingList instance, so a bound panel sees
            // the new order.
            res.Axles.Clear();
            foreach (var item in sorted) res.Axles.Add(item);

            res.StaticLoad = res.Axles.Sum(a => a.StaticLoad);
        }

        /// <summary>
        /// Selects the button of the next weighing phase after the current one, skipping braking
        /// phases, or the Finish phase when none is left. If current is not in the list, the search
        /// starts from the first phase.
        /// </summary>
        private void AdvanceToNextAxleLoadPhaseOrFinish(WeightPhase current)
        {
            int idx = phases.IndexOf(current);

            Phase next = null;
            for (int i = idx + 1; i < phases.Count; i++)
            {
                if (phases[i] is WeightPhase)
                {
                    next = phases[i];
                    break;
                }
            }

            if (next == null)
            {
                next = phases.OfType<Finish>().FirstOrDefault();
            }

            if (next != null)
            {
                var btn = Array.Find(buttons.Buttons, b => b.Tag == next);
                if (btn != null)
                    buttons.SelectedButton = btn;
            }
        }
    }
}
