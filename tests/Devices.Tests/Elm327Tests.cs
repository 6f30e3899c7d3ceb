/*
 * Drives the ELM327 OBD driver against the elm327.py simulator on a Windows Forms synchronization
 * context. The driver must find the adapter, report its version and protocol, and stream engine
 * speed. It must then read the trouble codes and the MIL state. WaitUntil runs this thread's
 * messages while waiting, so the driver's posted replies and timers are handled; finally puts the
 * previous context back.
 */
using System.Threading;
using System.Windows.Forms;
using EldaTo.Hardware.Drivers;
using Xunit;

namespace Devices.Tests
{
    public class Elm327Tests
    {
        [Fact]
        public void FindsAdapterAndProtocolReadsRpmAndTroubleCodes()
        {
            var previous = SynchronizationContext.Current;
            // The driver posts its replies to the Windows Forms context it is created on.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            try
            {
                using var sim = new Simulator("elm327.py", "COM9");   // the driver takes only COM names: ./COM9
                var drv = new ObdDriverELM327();
                // Pump calls the driver's data handler whenever bytes are waiting on its port.
                using var pump = Simulator.Pump(drv);
                bool codesRead = false;
                drv.DTCsReaded += (s, e) => codesRead = true;

                drv.Enable("COM9");
                // A 15 s timeout is used instead of the default 5 s for finding the adapter and
                // protocol and getting the first speed reading.
                Assert.True(Simulator.WaitUntil(() => drv.State == ObdDriverELM327.States.Communicating && drv.Rpm == 1726, 15000));
                Assert.Equal("V1.5", drv.Version);
                Assert.Equal("PWM", drv.Protocol);

                drv.ReadDTCs();
                Assert.True(Simulator.WaitUntil(() => codesRead, 15000));
                // Both codes must be reported, in this order.
                Assert.Equal(new[] { "P0133", "P0244" }, drv.DTCs);
                Assert.True(drv.MIL);
                drv.Disable();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }
    }
}
