/*
 * A named rule made of conditions and actions, serialized as JSON with Newtonsoft. Initialize
 * passes an active statement to the EvaluationPoint chosen by its stored number. Run evaluates
 * Conditions in order and, if they pass, executes Actions in order. On the thread named "CAN" the
 * actions run on a thread-pool task instead. Meanwhile a wait handle from an HMGrainGage parent is
 * held reset until the actions finish.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.ConditionalActionPlugin.Properties;
using ELBELIA.Devices;
using Newtonsoft.Json;

namespace ELBELIA.ConditionalActionPlugin
{
    public class ConditionalActionStatement : IConditionalActionStatement
    {
        public string Name { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// Stored as a number and mapped to an EvaluationPoint object by GetEvaluationPoint on each
        /// request; Run requests it once per condition.
        /// </summary>
        public int EvaluationPoint { get; set; }

        public List<Condition> Conditions { get; set; }

        public List<ConditionalAction> Actions { get; set; }

        public static ConditionalActionStatement DeserializeFile(string file)
        {
            // Reads the whole file at once; IO and JSON errors propagate to the caller.
            return Deserialize(File.ReadAllText(file));
        }

        public static ConditionalActionStatement Deserialize(string serialized)
        {
            return JsonConvert.DeserializeObject<ConditionalActionStatement>(serialized);
        }

        public void Initialize(ConditionalActionAttachment conditionalActionAttachment)
        {
            // Inactive statements are skipped silently. An active one needs AttachedParent,
            // otherwise an exception is thrown.
            if (!IsActive)
            {
                return;
            }

            if (conditionalActionAttachment.AttachedParent == null)
            {
                // this happens when setting is saved with custom setting form, which doesn't have attached parent.
                // This could cause an issue with scripted conditions being disabled from the setting menu.
                throw new System.InvalidOperationException(string.Format(Resources.Conditional_Action___0___cannot_be_initialized_without_an_attached_device, Name));
            }

            var evaluationPoint = GetEvaluationPoint();
            evaluationPoint.Initialize(conditionalActionAttachment, this);
        }

        public EvaluationPoint GetEvaluationPoint()
        {
            return ELBELIA.ConditionalActionPlugin.EvaluationPoint.GetEvaluationPoint(EvaluationPoint);
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public Task Run(ConditionalActionAttachment conditionalActionAttachment, int observer, int cycle, int completedCycles, bool flush)
        {
            if (!IsActive)
            {
                conditionalActionAttachment.Logger.DebugFormatted("Conditional action '{0}' is inactive and will not be run", Name);
                return Task.CompletedTask;
            }

            conditionalActionAttachment.Logger.InfoFormatted("Evaluating conditional action '{0}'", Name);

            // A failing condition without Or ends Run immediately. A failing Or condition sets
            // orFailed and moves on. The next satisfied condition clears orFailed, and a satisfied
            // Or condition stops the loop so later conditions are not checked. For example, with
            // [A Or, B And], A false and B true runs the actions. With [A And, B Or], A true and B
            // false leaves orFailed set, so nothing runs. An empty Conditions list runs the
            // actions.
            var orFailed = false;
            foreach (var condition in Conditions)
            {
                if (!condition.IsSatisfied(GetEvaluationPoint(), conditionalActionAttachment, observer, cycle, completedCycles, flush))
                {
                    if (condition.LogicOperator == LogicOperators.Or)
                    {
                        orFailed = true;
                        continue;
                    }

                    conditionalActionAttachment.Logger.InfoFormatted("Conditional action '{0}' did not meet the {1} condition", Name, condition.Variable);
                    return Task.CompletedTask;
                }

                orFailed = false;
                if (condition.LogicOperator == LogicOperators.Or)
                {
                    break;
                }
            }

            // orFailed is still true only when the last condition evaluated was a failing Or.
            if (orFailed)
            {
                conditionalActionAttachment.Logger.InfoFormatted("Conditional action '{0}' did not meet any of its conditions", Name);
                return Task.CompletedTask;
            }

            // we are pausing the polling thread waiting for actuators to complete
            // we don't have a way to know which actions are going to be evaluated until they are all run based on the action type
            // splitting the conditional actions into different threads seems to solve the issue.
            // the logic is separated into a Task after the any associated external wait handle is created
            if (Thread.CurrentThread.Name == "CAN")
            {
                // Only an HMGrainGage parent provides a wait handle; for any other parent a
                // warning is logged and no handle is used.
                var parentPlot = conditionalActionAttachment.AttachedParent as HMGrainGage;
                EventWaitHandle eventHandle = null;
                if (parentPlot != null)
                {
                    eventHandle = parentPlot.CreateExternalWaitHandle(false);
                    // The handle is reset before the task starts, so a waiter blocks until the
                    // finally block sets it. This happens even if an action throws.
                    eventHandle?.Reset();
                }
                else
                {
                    conditionalActionAttachment.Logger.Warn("Conditional action " + Name + " will be ran async because it is executing on the CAN parse thread");
                }

                // The returned task completes when the actions finish, and an exception thrown by
                // an action ends up in this task.
                return Task.Run(() =>
                {
                    conditionalActionAttachment.Logger.DebugFormatted("Executing conditional action async");
                    try
                    {
                        Execute(conditionalActionAttachment);
                    }
                    finally
                    {
                        eventHandle?.Set();
                    }
                    conditionalActionAttachment.Logger.DebugFormatted("Completing async conditional action execution");
                });
            }

            // On any other thread the actions run synchronously, and the returned task is already
            // complete.
            Execute(conditionalActionAttachment);

            return Task.CompletedTask;
        }

        private void Execute(ConditionalActionAttachment conditionalActionAttachment)
        {
            foreach (var action in Actions)
            {
                action.Execute(conditionalActionAttachment, this);
            }

            conditionalActionAttachment.Logger.DebugFormatted("Completed execution of conditional action '{0}'", Name);
        }
    }
}
