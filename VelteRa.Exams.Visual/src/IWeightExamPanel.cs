/*
 * Defines a weight exam display with sides, an axle mark, the weight for each side and for the
 * axle in kilograms, settable Vehicle and WeightResult, and a countdown paired with CountdownDone.
 */
using VelteRa.Common;
using EldaTo.Toolbox;
using System;

namespace VelteRa.Exams.Visual
{
    public interface IWeightExamPanel
    {
        event EventHandler CountdownDone;

        void SetSides(Side[] sides);

        void SetAxleMark(string mark);

        void SetWeightValue(Side side, double weightKg);

        void SetAxleWeightValue(double weightKg);

        Vehicle Vehicle { get; set; }
        WeightResult Result { get; set; }

        void StartCountdown(double seconds);

        void AbortCountdown();
    }
}
