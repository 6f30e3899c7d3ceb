/*
 * Measures one axle's static load. After starting, the phase waits for weight above 200, then runs
 * a sampling countdown and adds the latest per-side weights on each Control call. If the weight
 * drops during sampling, the sums are cleared and the phase waits again. After CountdownDone,
 * Control sets Finishing, and FinishAsync then calls Evaluate, which averages each side, converts
 * it to kilograms and records the result on the WeightExam. Draw independently shows live per-side
 * and total axle weights from the latest sample.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using EldaTo.Devices;
using VelteRa.Common;
using EldaTo.Log;
using EldaTo.Toolbox;
using VelteRa.Exams.Visual;

namespace VelteRa.Exams
{
    public class WeightPhase : TestLanePhase
    {
        /// <summary>
        /// Length handed to the panel countdown that bounds the sampling period.
        /// </summary>
        const double SamplingDuration = 5;

        enum State
        {
            None,
            Waiting,
            Sampling,
            Done
        }

        State state;

        public override bool IsStartable {
            get {
                return true;
            }
        }

        /// <summary>
        /// Running sample count and per-side integer sums. Both are cleared in StartAsync and
        /// whenever the weight falls off mid-sampling, so a result covers only one uninterrupted
        /// span.
        /// </summary>
        int weightSampleCount;
        Dictionary<Side, int> weightResultKg = new();
        Dictionary<Side, int> weightSampleSum = new();

        public WeightPhase(WeightExam exam, Axle axle) {
            Exam = exam;
            Axle = axle;
            Status = PhaseStatus.Idle;
            Icon = BarButtonIcon.StartPhase;
            Caption = "\"" + Axle.Mark + "\" tengely\r\nTENGELYTERHELÉS MÉRÉS";
            // Driven axles use StepToNext and the rest use StartNext. The Done case in Control
            // also finishes driven axles without waiting for the weight to drop.
            if(Axle.Driven)
                StepMode = PhaseStepMode.StepToNext;
            else
                StepMode = PhaseStepMode.StartNext;

            // Seeds every axle side as a key so the indexers in StartAsync, Control and Evaluate
            // always find it.
            foreach(Side side in Axle.Temp.Sides) {
                weightSampleSum.Add(side, 0);
                weightResultKg.Add(side, 0);
            }

            Exam.WeightExamPanel.SetSides(Axle.Temp.Sides);
            Exam.WeightExamPanel.SetAxleMark(Axle.Mark);
        }

        public override async Task StartAsync() {
            await base.StartAsync();

            state = State.Waiting;

            Exam.ShowPanel(Exam.WeightExamPanel);
            Exam.Message("\"" + Axle.Mark + "\" TENGELY");
            Exam.Message("ÁLLJON RÁ!");

            weightSampleCount = 0;
            foreach(Side side in Axle.Temp.Sides) {
                weightSampleSum[side] = 0;
                weightResultKg[side] = 0;
            }
        }

        public override async Task AbortAsync() {
            await base.AbortAsync();
            Exam.WeightExamPanel.AbortCountdown();
        }

        public override void Control() {
            switch(state) {
                case State.Waiting:
                    // The same 200 threshold decides entering, holding and leaving the sampling
                    // period.
                    if(Exam.IsWeightAbove(200)) {
                        _ = Util.RunUiActionAsync(() => {
                            Exam.WeightExamPanel.StartCountdown(SamplingDuration);
                        });
                        state = State.Sampling;
                    }
                    break;
                case State.Sampling:
                    if(Exam.IsWeightAbove(200)) {
                        // Each Control call adds the current latest sample again, and this expects
                        // the sample to hold every side of the axle.
                        Dictionary<Side, SuspensionData> sample =
                            Exam.LastWeightSample;
                        if(sample is not null) {
                            weightSampleCount++;
                            foreach(Side side in Axle.Temp.Sides) {
                                weightSampleSum[side] += sample[side].Weight;
                            }
                        }
                    } else {
                        _ = Util.RunUiActionAsync(() => {
                            Exam.WeightExamPanel.AbortCountdown();
                        });
                        state = State.Waiting;
                        if(weightSampleCount > 0) {
                            weightSampleCount = 0;
                            foreach(Side side in Axle.Temp.Sides) {
                                weightSampleSum[side] = 0;
                            }
                        }
                    }
                    break;
                case State.Done:
                    // A non-driven axle finishes only once the weight is back below 200, after the
                    // wheels leave the scale. A driven axle finishes as soon as the countdown
                    // ends.
                    if(!Exam.IsWeightAbove(200) || Axle.Driven)
                        Status = PhaseStatus.Finishing;
                    break;
            }
        }

        public override void Draw() {
            Dictionary<Side, SuspensionData> sample =
                Exam.LastWeightSample;

            if(sample is null)
                return;

            double axleWeightKg = 0;

            foreach(Side side in sample.Keys) {
                // Dividing by standard gravity, 9.80665, turns the reading into kilograms. The
                // keys come from the sample itself rather than from Axle.Temp.Sides.
                double weightKg = sample[side].Weight / 9.80665;
                Exam.WeightExamPanel.SetWeightValue(side, weightKg);
                axleWeightKg += weightKg;
            }
            Exam.WeightExamPanel.SetAxleWeightValue(axleWeightKg);
        }

        public void CountdownDone() {
            state = State.Done;
        }

        protected override void Evaluate() {
            int axleLoad = 0;

            WeightAxleResult axleResult = new WeightAxleResult() {
                Mark = Axle.Mark,
                StaticLoads = new BindingList<KeyValuePair<Side, int>>()
            };

            foreach(Side side in Axle.Temp.Sides) {
                // The division is integer first, then floating. Example: a sum of 29420 over 3
                // samples gives 9806, and 9806 / 9.80665 ≈ 999.9 before Round. With no samples,
                // the load is 0.
                int wheelLoad = weightSampleCount > 0 ? (weightSampleSum[side] / weightSampleCount / 9.80665).Round() : 0;
                axleResult.StaticLoads.Add(new KeyValuePair<Side, int>(side, wheelLoad));
                axleLoad += wheelLoad;
            }

            axleResult.StaticLoad = axleLoad;

            (Exam as WeightExam).RecordAxleResult(axleResult);
        }
    }
}
