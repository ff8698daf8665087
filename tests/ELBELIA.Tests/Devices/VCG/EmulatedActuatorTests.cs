/*
 * Checks the emulated actuator's run loop and its states. After Stop, an Open request leaves the
 * state unchanged; Start puts it back to Open and lets it move again. The completion wait handle
 * is signalled again after a Close finishes. WaitFor polls the state instead of sleeping for a
 * fixed time wherever a movement has to finish.
 */
using System;
using System.Threading;
using ELBELIA.Devices.VCG;
using ELBELIA.Devices.VCG.Emulator.H2;
using Xunit;

namespace ELBELIA.Tests.Devices.VCG
{
    public class EmulatedActuatorTests
    {
        /// <summary>
        /// Polls the condition until it holds or the timeout runs out, two seconds by default.
        /// </summary>
        private static bool WaitFor(Func<bool> condition, int timeout = 2000)
        {
            return SpinWait.SpinUntil(condition, timeout);
        }

        [Fact]
        public void ActuatorStopsByItsOwnLoopAndRestarts()
        {
            var actuator = new ActuatorController(1, 20, 20);
            actuator.Start();
            actuator.Close();
            Assert.True(WaitFor(() => actuator.State == VCGActuatorState.Close));

            // With the loop stopped, the Open request is not carried out, so 200 ms later the
            // state is still Close.
            actuator.Stop();
            actuator.Open();
            Thread.Sleep(200);
            Assert.Equal(VCGActuatorState.Close, actuator.State);

            // A node reset stops and starts its actuators again, from the initial state.
            actuator.Start();
            Assert.Equal(VCGActuatorState.Open, actuator.State);
            actuator.Close();
            Assert.True(WaitFor(() => actuator.State == VCGActuatorState.Close));

            actuator.Dispose();
        }

        [Fact]
        public void ActuationWaitAfterCloseReturnsOnceClosed()
        {
            var actuator = new ActuatorController(1, 20, 300);
            actuator.Start();
            // Waits for the handle after Start before Close is requested, so the second wait can
            // only be satisfied by the Close completing.
            Assert.True(actuator.ActuationCompleteWaitHandle.WaitOne(2000));
            Thread.Sleep(100);

            actuator.Close();

            Assert.True(actuator.ActuationCompleteWaitHandle.WaitOne(2000));
            Assert.Equal(VCGActuatorState.Close, actuator.State);

            actuator.Dispose();
        }
    }
}
