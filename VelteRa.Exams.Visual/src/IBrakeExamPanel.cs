/*
 * Defines a brake exam display. Callers set the operating power, the supply air pressure, the
 * brake power and its maximum for each side, and a difference value. They can start or abort a
 * countdown that pairs with the CountdownDone event.
 */
using EldaTo.Toolbox;
using System;

namespace VelteRa.Exams.Visual
{
    public interface IBrakeExamPanel
    {
        event EventHandler CountdownDone;

        void SetSides(Side[] sides);

        void SetOperatingPowerValue(double operatingPower);

        void SetSupplyAirPressureValue(double airPressure);

        void SetBrakePowerValue(Side side, int brakePower);

        void SetBrakePowerMax(Side side, int brakePower);

        void SetDifferenceValue(int difference);

        void StartCountdown(double seconds);

        void AbortCountdown();
    }
}
