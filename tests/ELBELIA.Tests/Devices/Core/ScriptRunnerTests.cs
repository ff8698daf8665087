/*
 * Runs Python scripts through DeviceScriptRunner. The first test runs a device script that calls a
 * method on an object registered as a script variable, with a header line and a per-run variable
 * in scope. The second queues two cycle scripts and reads their results only from
 * CycleScriptCompleted events: one finishes, one raises an error. A countdown collects both events
 * before anything is asserted.
 */
using System.Collections.Generic;
using System.Threading;
using ELBELIA.Devices.Scripting;
using Xunit;

namespace ELBELIA.Tests.Devices.Core
{
    public class ScriptRunnerTests
    {
        /// <summary>
        /// Exposed to scripts as 'analog'. tare records each argument and returns the number of
        /// calls so far, which the script feeds back into its second call.
        /// </summary>
        public class RecordingModule
        {
            public List<string> Calls { get; } = new List<string>();

            public int tare(string sensor)
            {
                Calls.Add(sensor);
                return Calls.Count;
            }
        }

        [Fact]
        public void DeviceScriptCallsRegisteredModule()
        {
            var module = new RecordingModule();
            var runner = new DeviceScriptRunner("test");
            runner.AddVariable(new ScriptVariable("analog", module));
            // The header defines 'weight' for the Tare script. The first tare call returns 1, so
            // the second call receives 'moisture' + '1' from the per-run sensor variable.
            runner.Header.Add("weight = 'weight'");
            runner.LoadDeviceScript(DeviceScriptType.Tare, "count = analog.tare(weight)\nanalog.tare(sensor + str(count))");

            var error = runner.RunDeviceScript(DeviceScriptType.Tare, new ScriptVariable("sensor", "moisture"));

            Assert.Null(error);
            Assert.Equal(new[] { "weight", "moisture1" }, module.Calls);
        }

        [Fact]
        public void QueuedCycleScriptReportsCompletionAndErrors()
        {
            var runner = new DeviceScriptRunner("test");
            runner.LoadCycleScript(CycleScriptType.Plot, 1, "x = 1");
            runner.LoadCycleScript(CycleScriptType.Flush, 1, "raise ValueError('bad gate')");
            var completed = new List<CycleScriptCompletedEventArgs>();
            using var done = new CountdownEvent(2);
            runner.CycleScriptCompleted += (s, e) =>
            {
                completed.Add(e);
                done.Signal();
            };

            runner.QueueCycleScript(CycleScriptType.Plot, 1);
            runner.QueueCycleScript(CycleScriptType.Flush, 1);

            // Both events must arrive within 30 seconds, in queue order: Plot completed, then
            // Flush with the ValueError message in its exception. Afterwards no Plot script for
            // observer 1 is left running or queued.
            Assert.True(done.Wait(30000));
            Assert.Equal(DeviceScriptStatus.Completed, completed[0].ScriptStatus);
            Assert.Equal(DeviceScriptStatus.Error, completed[1].ScriptStatus);
            Assert.Contains("bad gate", completed[1].Exception.Message);
            Assert.False(runner.HasRunningOrQueuedCycleScript(CycleScriptType.Plot, 1));
        }
    }
}
