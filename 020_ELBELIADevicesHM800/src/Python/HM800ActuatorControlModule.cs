/*
 * Exposes actuator open, close and cycle commands to IronPython scripts, using snake_case method
 * names and PythonTuple arguments. Each method wraps every actuator call in a
 * Func<IDeviceCommandResult> that logs the action and returns the actuator's result. It then
 * passes a single delegate to Execute, or a list of delegates to ExecuteMultiple, from
 * HM800ControlBase, together with a timeout that defaults to 15000. The delegates run only when
 * the base class invokes them, so the log lines appear at execution time and not when a list is
 * built. Only open adds a blocking wait after its command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices.HM800.Modules.Actuators;
using System.Threading;

namespace ELBELIA.Devices.HM800.Python
{
    public static class HM800ActuatorControlModule
    {
        #region Enums

        /// <summary>
        /// Action codes read from the second element of each tuple passed to multiple.
        /// </summary>
        public const Int32 OPEN    = 0;
        public const Int32 CLOSE = 1;
        public const Int32 CYCLE = 2;


        #endregion

        #region Public Classes

        public class ActuatorControl : HM800ControlBase<PlotCollector>
        {
            #region Constructors

            public ActuatorControl(PlotCollector device, IDeviceLogger logger) : base(device, logger)
            {
            }

            #endregion

            #region Public Methods

            public void close(Actuator actuator, Int32 timeout = 15000)
            {
                Execute(() =>
                            {
                                Logger.InfoFormatted("Closing {0}.", actuator.Name);
                                return actuator.Close();
                            }, timeout);
            }

            public void close_multiple(IList<Actuator> actuators, Int32 timeout = 15000)
            {
                // ToList builds every delegate up front, so ExecuteMultiple receives a fixed list
                // rather than a lazy query over actuators.
                var commands = actuators
                    .Select(localActuator => new Func<IDeviceCommandResult>
                                             (() =>
                                              {
                                                  Logger.InfoFormatted("Closing {0}.", localActuator.Name);
                                                  return localActuator.Close();
                                              })).ToList();
                ExecuteMultiple(commands, timeout);
            }

            public void cycle(Actuator actuator, Int32 timeout = 15000)
            {
                Execute(() =>
                                {
                                    Logger.InfoFormatted("Cycling {0}.", actuator.Name);
                                    return actuator.Cycle();
                                }, timeout);
            }

            public void cycle_multiple(IList<Actuator> actuators, Int32 timeout = 15000)
            {
                var commands = actuators
                    .Select(localActuator => new Func<IDeviceCommandResult>
                                             (() =>
                                              {
                                                  Logger.InfoFormatted("Cycling {0}.", localActuator.Name);
                                                  return localActuator.Cycle();
                                              })).ToList();
                ExecuteMultiple(commands, timeout);
            }

            /// <summary>
            /// Each tuple is (actuator, action code), for example (a, CYCLE). All actions are
            /// gathered first and then handed over together in one ExecuteMultiple call.
            /// </summary>
            public void multiple(IList<IronPython.Runtime.PythonTuple> actuations, Int32 timeout = 15000)
            {
                var commands = new List<Func<IDeviceCommandResult>>();
                foreach (IronPython.Runtime.PythonTuple actuation in actuations)
                {
                    // actuator is declared inside the loop, so each lambda captures its own
                    // actuator instead of the last one iterated.
                    var actuator = (Actuator) actuation[0];
                    // The unboxing cast needs the code to be a boxed Int32, otherwise it throws
                    // InvalidCastException. A code other than 0, 1 or 2 adds no command and is
                    // skipped without error.
                    switch ((Int32) actuation[1])
                    {
                        case OPEN:
                            commands.Add(() =>
                                         {
                                             Logger.InfoFormatted("Opening {0}.", actuator.Name);
                                             return actuator.Open();
                                         });
                            break;
                        case CLOSE:
                            commands.Add(() =>
                            {
                                Logger.InfoFormatted("Closing {0}.", actuator.Name);
                                return actuator.Close();
                            });
                            break;
                        case CYCLE:
                            commands.Add(() =>
                            {
                                Logger.InfoFormatted("Cycling {0}.", actuator.Name);
                                return actuator.Cycle();
                            });
                            break;
                    }
                }

                ExecuteMultiple(commands, timeout);
            }

            /// <summary>
            /// open_state_time chooses the wait after opening: -1 uses the actuator's
            /// OpenStateTime, a positive value sleeps that long, and 0 or any other negative value
            /// returns at once.
            /// </summary>
            public void open(Actuator actuator, Int32 open_state_time = -1, Int32 timeout = 15000)
            {
                Execute(() =>
                            {
                                Logger.InfoFormatted("Opening {0}.", actuator.Name);
                                return actuator.Open();
                            }, timeout);

                // if -1 is passed, we use the actuator's own open state time
                if (open_state_time == -1)
                {
                    wait_for_open_state(actuator);
                }

                // if we have a valid time passed sleep
                else if (open_state_time > 0)
                {
                    // Example: an open_state_time of 2000 sleeps the calling thread for 2000 ms
                    // after Execute returns.
                    Thread.Sleep(open_state_time);
                }
            }

            public void open_multiple(IList<Actuator> actuators, Int32 timeout = 15000)
            {
                var commands = actuators
                    .Select(localActuator => new Func<IDeviceCommandResult>
                                             (() =>
                                              {
                                                  Logger.InfoFormatted("Opening {0}.", localActuator.Name);
                                                  return localActuator.Open();
                                              })).ToList();
                ExecuteMultiple(commands, timeout);
            }

            /// <summary>
            /// Blocks the calling thread for OpenStateTime milliseconds. A zero or negative value
            /// means no wait, which also keeps -1, an infinite wait for Thread.Sleep, from reaching
            /// it.
            /// </summary>
            public void wait_for_open_state(Actuator actuator)
            {
                if (actuator.OpenStateTime > 0)
                {
                    Thread.Sleep(actuator.OpenStateTime);
                }
            }

            #endregion
        }

        #endregion
    }
}
