/*
 * Runs one action of a conditional statement. Type chooses the behavior, and the three string
 * fields hold its settings as text. RunScript hands PrimaryValue to the attachment. Actuate finds
 * an actuator by name and index, commands it and blocks until the command completes or times out.
 * Delay blocks the calling thread, and Cycle starts a cycle of the attached device on a
 * thread-pool task after a delay. ConditionalActionStatement calls Execute for each action in list
 * order, so a blocking action holds up the actions after it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.ConditionalActionPlugin.Properties;
using ELBELIA.Devices;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.Commands;
using Mvvm.Overlay.Notification;

namespace ELBELIA.ConditionalActionPlugin
{
    public class ConditionalAction
    {
        public ConditionalActionType Type { get; set; }

        /// <summary>
        /// Its meaning depends on Type: the argument to RunScript, the actuator name for Actuate,
        /// milliseconds or text containing "Random" for Delay, and milliseconds for Cycle.
        /// </summary>
        public string PrimaryValue { get; set; }

        /// <summary>
        /// For Actuate this is the operation code: 0 opens, 1 closes and any other number cycles.
        /// </summary>
        public string SecondaryValue { get; set; }

        /// <summary>
        /// For Actuate this is the actuator index. Null, empty or non-numeric text all select index
        /// 0.
        /// </summary>
        public string AdditionalValue1 { get; set; }

        public void Execute(ConditionalActionAttachment conditionalActionAttachment, ConditionalActionStatement conditionalActionStatement)
        {
            switch (Type)
            {
                case ConditionalActionType.RunScript:
                    conditionalActionAttachment.RunScript(PrimaryValue);
                    break;
                case ConditionalActionType.Actuate:
                    conditionalActionAttachment.Logger.InfoFormatted("Executing conditional action to actuate {0}:{1} {2}", PrimaryValue, AdditionalValue1, SecondaryValue);

                    // A null AdditionalValue1 is not equal to string.Empty, but TryParse fails on
                    // it, so it also ends up as index 0.
                    var actuator = AdditionalValue1 != string.Empty ? conditionalActionAttachment.FindMatchingActuator(PrimaryValue, int.TryParse(AdditionalValue1, out var actuatorIndex) ? actuatorIndex : 0) : conditionalActionAttachment.FindMatchingActuator(PrimaryValue, 0);
                    if (actuator != null)
                    {
                        // Convert.ToInt32 gives 0 (open) for a null SecondaryValue and throws on
                        // non-numeric text.
                        int op = Convert.ToInt32(SecondaryValue);
                        IDeviceCommandResult result;
                        int timeout;
                        switch (op)
                        {
                            case 0:
                                result = actuator.Open();
                                // The wait allows the actuator's own transition time plus 1000, so
                                // a transition time of 4000 gives a timeout of 5000.
                                timeout = actuator.OpenTransitionTime + 1000;
                                break;
                            case 1:
                                result = actuator.Close();
                                timeout = actuator.CloseTransitionTime + 1000;
                                break;
                            default:
                                result = actuator.Cycle();
                                timeout = actuator.CycleTime + 1000;
                                break;
                        }

                        conditionalActionAttachment.Logger.DebugFormatted("Awaiting actuation for '{0}' result: {1}:{2}", actuator.Name, result.CommandKey, result.GetHashCode());

                        var waitResult = CommandHandler.WaitOnResult(result, true, timeout);
                        // Any outcome other than Completed is logged, raised as a user warning
                        // naming the statement and the actuator, and the actuator's pending state
                        // is reset. The statement still goes on to its next action.
                        if (waitResult != CommandHandlerWaitResult.Completed)
                        {
                            if (result.Exception != null)
                            {
                                conditionalActionAttachment.Logger.Error("Failed to actuate '" + actuator.Name + "'", result.Exception);
                            }

                            conditionalActionAttachment.Logger.WarnFormatted("Timeout waiting for '{0}' actuation: {1}. {2}. Command Key {3}:{4}", actuator.Name, waitResult, result.Exception, result.CommandKey, result.GetHashCode());

                            conditionalActionAttachment.RaiseWarning(string.Format(Resources.ConditionalAction_Execute_Conditional_action___0___failed_because_actuation_of___1___did_not_complete, conditionalActionStatement.Name, actuator.Name));
                            actuator.ResetPending();
                        }
                        else
                        {
                            conditionalActionAttachment.Logger.DebugFormatted("Completed conditional actuation on '{0}' after {1:N1} ms", actuator.Name, result.CompletionTime?.TotalMilliseconds);
                        }
                    }
                    else
                    {
                        // A missing actuator is only logged; no user warning is raised and the
                        // remaining actions still run.
                        conditionalActionAttachment.Logger.ErrorFormatted("Failed to find actuator '{0}' to conditional actuate '{1}'", PrimaryValue, SecondaryValue);
                    }
                    break;
                case ConditionalActionType.Delay:
                    int delay;
                    // "Random" anywhere in PrimaryValue picks a delay from 300 to 5299 ms, because
                    // the upper bound of Next is exclusive. The generator is seeded with the
                    // current millisecond.
                    if (PrimaryValue.Contains("Random"))
                    {
                        var random = new Random(DateTime.Now.Millisecond);
                        delay = random.Next(300, 5300);
                    }
                    else
                    {
                        delay = Convert.ToInt32(PrimaryValue);
                    }

                    conditionalActionAttachment.Logger.InfoFormatted("Executing delay {0} ms", delay);
                    // This sleeps on the thread that called Execute, which delays every later
                    // action of the statement.
                    Thread.Sleep(delay);
                    break;
                case ConditionalActionType.Cycle:
                    conditionalActionAttachment.Logger.InfoFormatted("Executing before cycle delay {0} ms", PrimaryValue);
                    delay = Convert.ToInt32(PrimaryValue);
                    // Execute returns at once: the sleep and the parent's Cycle call run on a
                    // thread-pool task, so later actions run before the cycle starts.
                    Task.Run(() =>
                    {
                        Thread.Sleep(delay);
                        conditionalActionAttachment.AttachedParent.Cycle();
                    });
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
