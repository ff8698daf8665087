/*
 * Evaluates one condition of a statement against the latest readings held by
 * ConditionalActionAttachment. IsSatisfied picks the source value by Variable and, for weight,
 * moisture and test weight, also by evaluation point, then compares it with the text in Value
 * using Operator. Numeric comparisons go through IsDoubleConditionSatisfied, which parses Value
 * again on every call. ID variables compare as strings or, for ordering operators, parse both
 * sides as numbers. LogicOperator is not read here; ConditionalActionStatement.Run uses it to
 * chain conditions.
 */
using System;
using ELBELIA.ConditionalActionPlugin.Properties;
using ELBELIA.Devices;
using ELBELIA.Devices.Actuators;

namespace ELBELIA.ConditionalActionPlugin
{
    public class Condition
    {
        public ConditionVariables Variable { get; set; }

        public ConditionOperators Operator { get; set; }

        /// <summary>
        /// Value is kept as text and parsed on each evaluation as a double, an int or a bool,
        /// depending on Variable. A null Value converts to 0 for the numeric cases, and text that
        /// does not parse makes IsSatisfied throw.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Read by ConditionalActionStatement.Run: with Or, a failure of this condition does not
        /// end the evaluation on its own.
        /// </summary>
        public LogicOperators LogicOperator { get; set; }

        /// <summary>
        /// cycle is only compared for CycleCount and flush only for IsFlush. An operator that a
        /// variable does not support, for example Contains on Weight, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public bool IsSatisfied(EvaluationPoint evaluationPoint, ConditionalActionAttachment conditionalActionAttachment, int observer, int cycle, int completedCycles, bool flush)
        {
            switch (Variable)
            {
                case ConditionVariables.Weight:
                    double value;
                    // At the three cycle-completion points the last retrieved weight is used; at
                    // every other point the running total is used. A missing reading becomes 0
                    // through GetValueOrDefault, so "LessThan 5" is true when nothing was read.
                    if (Equals(evaluationPoint, EvaluationPoint.AfterCycleCompletes) || Equals(evaluationPoint, EvaluationPoint.BeforeCycleCompletes) || Equals(evaluationPoint, EvaluationPoint.BeforeSubCycleCompletes))
                    {
                        value = conditionalActionAttachment.LastWeightRetrieved.GetValueOrDefault();
                    }
                    else
                    {
                        value = conditionalActionAttachment.LastWeightTotal.GetValueOrDefault();
                    }
                    return IsDoubleConditionSatisfied(value);
                case ConditionVariables.Moisture:
                    double lastValue;
                    // Same rule as weight: the retrieved moisture at cycle-completion points,
                    // otherwise the average.
                    if (Equals(evaluationPoint, EvaluationPoint.AfterCycleCompletes) || Equals(evaluationPoint, EvaluationPoint.BeforeCycleCompletes) || Equals(evaluationPoint, EvaluationPoint.BeforeSubCycleCompletes))
                    {
                        lastValue = conditionalActionAttachment.LastMoistureRetrieved.GetValueOrDefault();
                    }
                    else
                    {
                        lastValue = conditionalActionAttachment.LastMoistureAverage.GetValueOrDefault();
                    }
                    return IsDoubleConditionSatisfied(lastValue);
                case ConditionVariables.TestWeight:
                    double testWeight;
                    // Same rule again: the retrieved test weight at cycle-completion points,
                    // otherwise the average.
                    if (Equals(evaluationPoint, EvaluationPoint.AfterCycleCompletes) || Equals(evaluationPoint, EvaluationPoint.BeforeCycleCompletes) || Equals(evaluationPoint, EvaluationPoint.BeforeSubCycleCompletes))
                    {
                        testWeight = conditionalActionAttachment.LastTestWeightRetrieved.GetValueOrDefault();
                    }
                    else
                    {
                        testWeight = conditionalActionAttachment.LastTestWeightAverage.GetValueOrDefault();
                    }
                    return IsDoubleConditionSatisfied(testWeight);
                case ConditionVariables.ID1:
                case ConditionVariables.ID2:
                case ConditionVariables.ID3:
                    // GetIdNumber maps ID1 to ID3 onto 1 to 3. A null id or a null Value becomes
                    // empty, so the string calls below never run on null.
                    var idValue = conditionalActionAttachment.GetIdValue(GetIdNumber(Variable)) ?? string.Empty;
                    var conditionValue = Value ?? string.Empty;

                    switch (Operator)
                    {
                        case ConditionOperators.Equal:
                            // string.Equals is an ordinal, case-sensitive match, so "abc" does not
                            // equal "ABC".
                            return conditionValue.Equals(idValue);
                        case ConditionOperators.GreaterThan:
                        case ConditionOperators.LessThan:
                        case ConditionOperators.GreaterThanOrEqual:
                        case ConditionOperators.LessThanOrEqual:
                            // Both sides must parse under the current culture. For example, with
                            // id "12.5", Value "10" and GreaterThan, IsDoubleConditionSatisfied
                            // parses Value again and tests 12.5 > 10, which is true. A non-numeric
                            // side is logged and counts as not satisfied.
                            if (!double.TryParse(idValue, out var idValueNumeric) ||
                                !double.TryParse(conditionValue, out var valueNumeric))
                            {
                                conditionalActionAttachment.Logger.WarnFormatted("ID value '{0}' was not numeric for comparison operator '{1}' and value '{2};", idValue, Operator, conditionValue);
                                return false;
                            }

                            return IsDoubleConditionSatisfied(idValueNumeric);
                        case ConditionOperators.NotEqual:
                            return !idValue.Equals(conditionValue);
                        case ConditionOperators.Contains:
                            // This is an ordinal substring test, so an empty Value matches every
                            // id.
                            return idValue.Contains(conditionValue);
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                case ConditionVariables.IsFlush:
                    // A null or empty Value means false. Any other text must be "True" or "False"
                    // in any letter case, or Convert.ToBoolean throws. Equal tests flush against
                    // that value, and every other operator is treated as not-equal.
                    var flushValue = !string.IsNullOrEmpty(Value) && Convert.ToBoolean(Value);
                    if (Operator == ConditionOperators.Equal)
                    {
                        return flush == flushValue;
                    }
                    return flush != flushValue;
                case ConditionVariables.CycleCount:
                    // A null Value converts to 0. For example, with Value "3" and
                    // GreaterThanOrEqual, cycle 3 gives true and cycle 2 gives false. Contains
                    // reaches the throw below.
                    var expectedCycleCount = Convert.ToInt32(Value);
                    switch (Operator)
                    {
                        case ConditionOperators.Equal:
                            return expectedCycleCount.Equals(cycle);
                        case ConditionOperators.GreaterThan:
                            return cycle > expectedCycleCount;
                        case ConditionOperators.LessThan:
                            return cycle < expectedCycleCount;
                        case ConditionOperators.GreaterThanOrEqual:
                            return cycle >= expectedCycleCount;
                        case ConditionOperators.LessThanOrEqual:
                            return cycle <= expectedCycleCount;
                        case ConditionOperators.NotEqual:
                            return !(cycle == expectedCycleCount);
                    }
                    throw new ArgumentOutOfRangeException();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Only the three ID variables are valid here; IsSatisfied calls this method only from
        /// their shared case.
        /// </summary>
        private int GetIdNumber(ConditionVariables variable)
        {
            switch (variable)
            {
                case ConditionVariables.ID1:
                    return 1;
                case ConditionVariables.ID2:
                    return 2;
                case ConditionVariables.ID3:
                    return 3;
                default:
                    throw new ArgumentOutOfRangeException(nameof(variable), variable, null);
            }
        }

        /// <summary>
        /// Equal and NotEqual use exact double equality, so a reading of 9.9999 is not equal to a
        /// Value of "10".
        /// </summary>
        private bool IsDoubleConditionSatisfied(double value)
        {
            double valueToCompare = Convert.ToDouble(Value);
            switch (Operator)
            {
                case ConditionOperators.Equal:
                    return value.Equals(valueToCompare);
                case ConditionOperators.GreaterThan:
                    return value > valueToCompare;
                case ConditionOperators.LessThan:
                    return value < valueToCompare;
                case ConditionOperators.GreaterThanOrEqual:
                    return value >= valueToCompare;
                case ConditionOperators.LessThanOrEqual:
                    return value <= valueToCompare;
                case ConditionOperators.NotEqual:
                    return !value.Equals(valueToCompare);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
