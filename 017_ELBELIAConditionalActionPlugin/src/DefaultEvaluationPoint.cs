/*
 * Validates a conditional-action statement against the evaluation point it is bound to. Initialize
 * checks three things in order: whether the point itself suits the attached device, whether each
 * condition variable suits both the device and the point, and whether each action resolves to a
 * script or actuator the attachment can supply. Any mismatch throws InvalidOperationException with
 * a localized message naming the statement, so the caller learns of the first failure only. The
 * actuator check goes through two private helpers that read an "ActuatorType" value, either from a
 * component property or through reflection.
 */
using System;
using ELBELIA.Devices;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.ConditionalActionPlugin
{
    /// <summary>
    /// The constructor is internal, so only this assembly can create instances; the built-in ones
    /// are the static properties declared on EvaluationPoint.
    /// </summary>
    public class DefaultEvaluationPoint : EvaluationPoint
    {
        /// <summary>
        /// The base constructor runs first and may copy a cached name for this Id. The assignment
        /// below then overwrites that name, and a non-empty name registers this instance in the
        /// shared cache under its Id.
        /// </summary>
        internal DefaultEvaluationPoint(int id, string displayName) : base(id)
        {
            DisplayName = displayName;
        }

        public override void Initialize(ConditionalActionAttachment conditionalActionAttachment, IConditionalActionStatement statement)
        {
            // These Equals calls resolve to the protected overload, which compares Ids rather than
            // references. Any point with Id 0, 3 or 7 therefore counts as one of these points and
            // needs an IHMGrainGage parent.
            if (Equals(BeforeCycleCompletes) ||
                Equals(BeforePlotCompletes) ||
                Equals(BeforeSubCycleCompletes))
            {
                if (!(conditionalActionAttachment.AttachedParent is IHMGrainGage))
                {
                    throw new InvalidOperationException(string.Format(Properties.Resources.Conditional_action___0___must_be_used_with_a_GrainGage_device, statement.Name));
                }
            }

            foreach (var condition in statement.Conditions)
            {
                // These three variables are accepted only when the attachment's parent is an
                // IHMGrainGage, whatever the evaluation point is.
                if (condition.Variable == ConditionVariables.IsFlush
                    || condition.Variable == ConditionVariables.Moisture
                    || condition.Variable == ConditionVariables.TestWeight)
                {
                    if (!(conditionalActionAttachment.AttachedParent is IHMGrainGage))
                    {
                        throw new InvalidOperationException(string.Format(Properties.Resources.Conditional_action___0___must_be_used_with_a_GrainGage_device__Invalid_condition_variable___1_, statement.Name, condition.Variable));
                    }
                }

                // Flush is allowed only at the four cycle points (Ids 3, 4, 5 and 7). For example,
                // a flush condition on AfterPlotCompletes (Id 1) throws here even when the parent
                // is a grain gage.
                if (condition.Variable == ConditionVariables.IsFlush && 
                    !(Equals(AfterCycleCompletes) || 
                    Equals(BeforeCycleCompletes) || 
                    Equals(BeforeSubCycleCompletes) || 
                    Equals(OnCycleStart)))
                {
                    throw new InvalidOperationException(string.Format(Properties.Resources.Conditional_action___0___cannot_use_flush_variable_if_the_evaluation_point_is_not_during_a_cycle, statement.Name));
                }

                if (condition.Variable == ConditionVariables.IsFlush
                    || condition.Variable == ConditionVariables.Moisture
                    || condition.Variable == ConditionVariables.TestWeight
                    || condition.Variable == ConditionVariables.CycleCount)
                {
                    // Cycle count is also rejected at these two points. This check uses == against
                    // the shared static instances, not the Id comparison used above.
                    if (this == OnEnterPress || this == OnPlotStart)
                    {
                        throw new InvalidOperationException(string.Format(Properties.Resources.Conditional_action___0___has_an_invalid_condition_variable___1___for_evaluation_point__2_, statement.Name, condition.Variable, DisplayName));
                    }
                }
            }

            foreach (var action in statement.Actions)
            {
                var conditionalActionType = action.Type;
                switch (conditionalActionType)
                {
                    case ConditionalActionType.RunScript:
                        var scriptNames = conditionalActionAttachment.GetAvailableScriptNames();
                        string scriptName = Convert.ToString(action.PrimaryValue);
                        // A null list of script names is treated like a missing script, so a
                        // RunScript action fails whenever the attachment offers no names.
                        if (scriptNames == null || !scriptNames.Contains(scriptName))
                        {
                            throw new InvalidOperationException(string.Format(Properties.Resources.Failed_to_find_script___0___required_for_conditional_action___1__, scriptName, statement.Name));
                        }
                        break;
                    case ConditionalActionType.Actuate:
                        int actuatorIndex;
                        // The parse result is ignored. A missing or non-numeric AdditionalValue1
                        // leaves actuatorIndex at 0, so the lookup uses index 0.
                        int.TryParse(action.AdditionalValue1, out actuatorIndex);
                        var matching = conditionalActionAttachment.FindMatchingActuator(action.PrimaryValue, actuatorIndex);
                        // A DummyActuator returned by the lookup counts as not found.
                        if (matching == null || matching is ConditionalActionAttachment.DummyActuator)
                        {
                            throw new InvalidOperationException(string.Format(Properties.Resources.__0__does_not_have_an_actuator_named___1___that_the_conditional_action___2___requires,
                                conditionalActionAttachment.AttachedParent.Name, action.PrimaryValue, statement.Name));
                        }
                        EnsureActuatorTypeIsNotNone(conditionalActionAttachment, statement, matching, action);
                        break;
                }
            }
        }

        /// <summary>
        /// Rejects an actuator whose "ActuatorType" is "none". A ComponentContainer is checked
        /// through its named property. Any other actuator is checked through a public CLR property
        /// found by reflection: if the value is an IDeviceProperty it goes to
        /// EnsureCorrectActuatorType, otherwise it is compared as text. An actuator without the
        /// property passes unchecked.
        /// </summary>
        private static void EnsureActuatorTypeIsNotNone(ConditionalActionAttachment conditionalActionAttachment, IConditionalActionStatement statement, IActuator matching, ConditionalAction action)
        {
            try
            {
                const string propertyName = "ActuatorType";
                if (matching is ComponentContainer)
                {
                    var comp = matching as ComponentContainer;
                    if (comp.HasProperty(propertyName))
                    {
                        var actuatorTypeProp = comp.GetProperty(propertyName);
                        EnsureCorrectActuatorType(conditionalActionAttachment, statement, actuatorTypeProp, action);
                    }
                }
                else
                {
                    var prop = matching.GetType().GetProperty(propertyName);
                    if (prop != null)
                    {
                        var typeProp = prop.GetValue(matching);
                        var deviceProp = typeProp as IDeviceProperty;
                        if (deviceProp != null)
                        {
                            EnsureCorrectActuatorType(conditionalActionAttachment, statement, deviceProp, action);
                        }
                        else
                        {
                            string potentialProperty = Convert.ToString(typeProp);
                            // The comparison ignores case, so "None" and "NONE" also throw. An
                            // empty value passes on this path.
                            if (potentialProperty?.ToLowerInvariant() == "none")
                            {
                                throw new InvalidOperationException(Properties.Resources.MakeSureActuatorTypeIsNotNone + @": '" + matching.Name + @"'");
                            }
                        }
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // Validation failures from this method and from EnsureCorrectActuatorType must
                // reach Initialize's caller, so they are rethrown before the general handler below
                // can swallow them.
                throw;
            }
            catch (Exception ex)
            {
                // Any other error, such as a throwing property getter, is only logged, and the
                // actuator is accepted.
                conditionalActionAttachment.Logger.Warn(@"Failed to determine actuator type for " + matching.Name, ex);
            }
        }

        /// <summary>
        /// Throws when the property value is null, empty, or "none" in any letter case. For
        /// example, "None" lowercases to "none" and fails, while "Valve" passes.
        /// </summary>
        private static void EnsureCorrectActuatorType(ConditionalActionAttachment conditionalActionAttachment, IConditionalActionStatement statement, IDeviceProperty typeProperty, ConditionalAction action)
        {
            string converted = Convert.ToString(typeProperty.Value);
            if (string.IsNullOrEmpty(converted) || converted.ToLowerInvariant() == "none")
            {
                throw new InvalidOperationException(string.Format(Properties.Resources.__0__does_not_have_an_actuator_named___1___that_the_conditional_action___2___requires + @". " + Properties.Resources.MakeSureActuatorTypeIsNotNone,
                    conditionalActionAttachment.AttachedParent.Name, action.PrimaryValue, statement.Name));
            }
        }
    }
}
