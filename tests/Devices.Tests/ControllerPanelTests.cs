/*
 * Takes the controller panel's car brake tester through connect, enable, start and braking on the
 * pev.py simulator. It checks what the panel sends: MEA before the MES measuring set-up, then the
 * DOU relay commands of the start and braking sequences. It also checks what the panel reports:
 * serial number, brake forces per side and roller states. Simulator.Until polls, because the
 * driver sends and receives on its own threads.
 */
using System.Linq;
using System.Threading.Tasks;
using EldaTo.Devices;
using EldaTo.Toolbox;
using Xunit;

namespace Devices.Tests
{
    public class ControllerPanelTests
    {
        [Fact]
        public async Task CarBenchEnableSendsMeasureSetupStreamsForcesRunsAndBrakesRollers()
        {
            using var sim = new Simulator("pev.py");
            // The channel pair, side multipliers and relay sequences set here are what the
            // commands and forces asserted below depend on.
            var panel = new EldaToControllerPanel
            {
                ComPort = sim.Port,
                CarBrakeTesterSupported = true,
                CarBrakeTesterDriveMode = EldaToControllerPanelDriveMode.Relay,
                CarBrakeTesterChannels = EldaToControllerPanelChannels.ChannelPair01,
                CarBrakeTesterMultiplierLeft = 1.5f,
                CarBrakeTesterMultiplierRight = 2f,
                CarBrakeTesterRelaysStart = "R1 W300 R11",
                CarBrakeTesterRelaysBraking = "R0 W200",
            };
            ICarBrakeTester car = panel;
            BrakeData left = null, right = null;
            // The handler keeps only the latest forces for each side; the assertions poll them.
            car.BrakeDataReceived += (s, e) => { left = e.BrakeData[Side.Left]; right = e.BrakeData[Side.Right]; };

            await panel.ConnectAsync();
            Assert.Equal(ConnectionStatus.Connected, panel.ConnectionStatus);
            Assert.Equal("PEV000123", panel.SerialNumber);

            await car.EnableAsync();
            Assert.True(await Simulator.Until(() => car.Status == DeviceStatus.Enabled));
            Assert.True(await Simulator.Until(() => sim.Received.Contains("MES(0,1,0,8,0)")));
            // MEA must come before the MES set-up command in the order the simulator received
            // them.
            Assert.True(sim.Received.ToList().IndexOf("MEA") < sim.Received.ToList().IndexOf("MES(0,1,0,8,0)"));
            Assert.True(await Simulator.Until(() => left?.BrakePower == 900 && right?.BrakePower == 1400));

            await car.StartAsync(BrakeTesterStartMode.Normal);
            Assert.True(await Simulator.Until(() => car.RollerStatusLeft == RotationStatus.Rotating && car.RollerStatusRight == RotationStatus.Rotating));
            // The start sequence must produce exactly these two relay outputs in this order, with
            // no other DOU command.
            Assert.True(await Simulator.Until(() => sim.Received.Where(c => c.StartsWith("DOU")).SequenceEqual(new[] { "DOU(01,00)", "DOU(03,00)" })));
            // The braking sequence ends with both rollers stopped.
            await car.BrakingAsync();
            Assert.True(await Simulator.Until(() => car.RollerStatusLeft == RotationStatus.Stopped && car.RollerStatusRight == RotationStatus.Stopped));
            // Last is used because the braking commands follow the start commands in the same
            // received queue.
            Assert.True(await Simulator.Until(() => sim.Received.Last(c => c.StartsWith("DOU")) == "DOU(00,00)"));
            await panel.DisconnectAsync();
        }
    }
}
