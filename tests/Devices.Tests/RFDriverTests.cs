/*
 * Drives the RF driver against the rfmaster.py simulator. It must find the master with one remote
 * controller and one air pressure meter, and report a button press set on the simulator. Once
 * pedal power is enabled, it must stream the pedal force.
 */
using System.Threading.Tasks;
using EldaTo.Hardware.Drivers;
using Xunit;

namespace Devices.Tests
{
    public class RFDriverTests
    {
        [Fact]
        public async Task FindsMasterAndReportsButtonPressAndPedalForce()
        {
            using var sim = new Simulator("rfmaster.py");
            var drv = new RFDriver { ManualComPort = sim.Port };
            using var pump = Simulator.Pump(drv);
            RFButton? pressed = null;
            drv.ButtonPressed += (s, e) => pressed = e.ButtonPressed;

            drv.Enable();
            // A 10 s timeout is used instead of the default 5 s while the driver finds the master
            // and its devices.
            Assert.True(await Simulator.Until(() => drv.MasterPresent && drv.RemoteControllers.Count == 1 && drv.AirPressureMeters.Count == 1, 10000));
            Assert.Equal(new byte[] { 0x11, 0x31 }, drv.InstalledDevices);

            // The simulator's button=8 must reach the handler as RFButton.OK.
            sim.Set("button=8");
            Assert.True(await Simulator.Until(() => pressed != null));
            Assert.Equal(RFButton.OK, pressed);

            drv.EnablePedalPower();
            // A MeasureFrequency above zero shows that the pedal readings keep arriving.
            Assert.True(await Simulator.Until(() => drv.PedalPower == 123 && drv.MeasureFrequency > 0));
            drv.Disable();
        }
    }
}
