/*
 * Defines a brake start display with sides, a warning text, a rotation value for each side, and a
 * countdown paired with CountdownDone.
 */
using EldaTo.Toolbox;
using System;

namespace VelteRa.Exams.Visual
{
    public interface IBrakeStartPanel
    {
        event EventHandler CountdownDone;

        void SetSides(Side[] sides);

        void SetWarningText(string text);

        void SetRotationValue(Side side, double value);

        void StartCountdown(double seconds);

        void AbortCountdown();
    }
}
