/*
 * Backs one editable condition row: variable, comparison operator, value text and logic operator,
 * each raising MVVM Light change notifications. Picking a variable narrows the operator list, and
 * editing the operator or value reruns validation, which posts or withdraws messages in the parent
 * designer's error list by their exact formatted text. Weight and test weight are shown in display
 * units but stored in device units: GetDisplayValue converts when a saved Condition is loaded, and
 * GetDefaultUnitValue converts back for GetCondition and the range check. The parent also owns the
 * conditions collection and the lightbox state that gates removal.
 */
namespace ELBELIA.ConditionalActionPlugin.ViewModels
{
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using ELBELIA.ConditionalActionPlugin.Properties;
    using ELBELIA.Devices;
    using ELBELIA.Devices.DeviceProperties;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Input;
    public class ConditionViewModel : ViewModelBase
    {
        private IList<LogicOperators> _availableLogicOperators;
        private IList<ConditionOperators> _availableOperators;
        private IList<ConditionVariables> _conditionVariables;
        private bool _isLogicOperatorVisible;
        private LogicOperators _logicOperator;
        private ConditionOperators _operator;
        private string _value;
        private ConditionVariables _variable;
        private ICommand _removeConditionCommand;
        /// <summary>
        /// Designer that owns this row. The constructor's operator refresh already reaches
        /// validation through it, so a null parent fails during construction.
        /// </summary>
        private readonly ConditionalActionDesignerViewModel _parent;
        /// <summary>
        /// Unit label shown beside the value; cleared at the start of each validation and set again
        /// only by the range check for weight, moisture and test weight.
        /// </summary>
        private string _valueUnits;

        public ConditionViewModel(ConditionalActionDesignerViewModel parent)
        {
            _parent = parent;
            ConditionVariables = Enum.GetValues(typeof(ConditionVariables)).Cast<ConditionVariables>().ToList();
            AvailableLogicOperators = new List<LogicOperators> { LogicOperators.And, LogicOperators.Or };
            // Variable starts at Weight, the enum's zero value, so this assignment is no change
            // and the setter does not refresh operators; the explicit call below fills
            // AvailableOperators. Because the default operator Equal is not offered for Weight,
            // that call switches Operator to GreaterThan, which already runs Invalidate against
            // the parent.
            Variable = ConditionVariables.FirstOrDefault();
            UpdateAvailableOperators();
        }

        /// <summary>
        /// Loads a saved condition. Variable is assigned first, so its operator refresh happens
        /// before the saved operator is applied and cannot replace it; the value is then converted
        /// to display units, and assigning it triggers validation.
        /// </summary>
        public ConditionViewModel(ConditionalActionDesignerViewModel parent, Condition condition) : this(parent)
        {
            Variable = condition.Variable;
            LogicOperator = condition.LogicOperator;
            Operator = condition.Operator;
            Value = GetDisplayValue(condition);
        }

        public ConditionVariables Variable
        {
            get
            {
                return _variable;
            }
            set
            {
                // Only a real change refreshes the operator list and asks the designer to
                // revalidate; reassigning the same variable does nothing.
                if (Set(ref _variable, value))
                {
                    UpdateAvailableOperators();
                    _parent.Invalidate();
                }
            }
        }

        /// <summary>
        /// Rebuilds the operator choices for the current variable, then pulls Operator into that
        /// list. Example: with ID1 and Contains selected, switching to Weight offers GreaterThan,
        /// GreaterThanOrEqual, LessThan and LessThanOrEqual; Contains is missing, so Operator
        /// becomes GreaterThan, the first entry, and that change revalidates the row.
        /// </summary>
        private void UpdateAvailableOperators()
        {
            ConditionVariables variable = Variable;
            switch (variable)
            {
                case ELBELIA.ConditionalActionPlugin.ConditionVariables.Weight:
                case ELBELIA.ConditionalActionPlugin.ConditionVariables.Moisture:
                case ELBELIA.ConditionalActionPlugin.ConditionVariables.TestWeight:
                    AvailableOperators = new List<ConditionOperators>
                        {
                            ConditionOperators.GreaterThan,
                            ConditionOperators.GreaterThanOrEqual,
                            ConditionOperators.LessThan,
                            ConditionOperators.LessThanOrEqual
                        };
                    break;
                case ELBELIA.ConditionalActionPlugin.ConditionVariables.ID1:
                case ELBELIA.ConditionalActionPlugin.ConditionVariables.ID2:
                case ELBELIA.ConditionalActionPlugin.ConditionVariables.ID3:
                    AvailableOperators = new List<ConditionOperators>
                        {
                            ConditionOperators.Equal,
                            ConditionOperators.NotEqual,
                            ConditionOperators.Contains,
                            ConditionOperators.GreaterThan,
                            ConditionOperators.GreaterThanOrEqual,
                            ConditionOperators.LessThan,
                            ConditionOperators.LessThanOrEqual
                        };
                    break;
                // Flush tests are limited to equality checks.
                case ELBELIA.ConditionalActionPlugin.ConditionVariables.IsFlush:
                    AvailableOperators = new List<ConditionOperators>
                        {
                            ConditionOperators.Equal,
                            ConditionOperators.NotEqual,
                        };
                    break;
                case ELBELIA.ConditionalActionPlugin.ConditionVariables.CycleCount:
                    AvailableOperators = new List<ConditionOperators>
                        {
                            ConditionOperators.Equal,
                            ConditionOperators.NotEqual,
                            ConditionOperators.Contains,
                            ConditionOperators.GreaterThan,
                            ConditionOperators.GreaterThanOrEqual,
                            ConditionOperators.LessThan,
                            ConditionOperators.LessThanOrEqual
                        };
                    break;
                default:
                    // Reached only for an integer cast to ConditionVariables that matches no named
                    // member.
                    throw new ArgumentOutOfRangeException("value", variable, null);
            }

            // After this refresh Operator is one of AvailableOperators; First cannot throw because
            // each branch builds a non-empty list.
            if (!AvailableOperators.Contains(Operator))
            {
                Operator = AvailableOperators.First();
            }
        }

        public IList<ConditionVariables> ConditionVariables
        {
            get
            {
                return _conditionVariables;
            }
            set
            {
                Set(ref _conditionVariables, value);
            }
        }

        public ConditionOperators Operator
        {
            get
            {
                return _operator;
            }
            set
            {
                if (Set(ref _operator, value))
                {
                    Invalidate();
                }
            }
        }

        public IList<ConditionOperators> AvailableOperators
        {
            get
            {
                return _availableOperators;
            }
            set
            {
                Set(ref _availableOperators, value);
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (Set(ref _value, value))
                {
                    Invalidate();
                }
            }
        }

        public LogicOperators LogicOperator
        {
            get
            {
                return _logicOperator;
            }
            set
            {
                Set(ref _logicOperator, value);
            }
        }
        public IList<LogicOperators> AvailableLogicOperators
        {
            get
            {
                return _availableLogicOperators;
            }
            set
            {
                Set(ref _availableLogicOperators, value);
            }
        }

        public bool IsLogicOperatorVisible
        {
            get
            {
                return _isLogicOperatorVisible;
            }
            set
            {
                Set(ref _isLogicOperatorVisible, value);
            }
        }

        public ICommand RemoveConditionCommand
        {
            get
            {
                // Created on first read and then reused, so bindings keep one command;
                // CanRemoveCondition supplies its enabled state.
                return _removeConditionCommand ??
                    (_removeConditionCommand = new RelayCommand(RemoveCondition, CanRemoveCondition));
            }
        }

        public string ValueUnits
        {
            get
            {
                return _valueUnits;
            }
            set
            {
                Set(ref _valueUnits, value);
            }
        }

        /// <summary>
        /// Removal needs a parent, a non-null CurrentLightboxMessage on it, and at least two
        /// conditions, so the last remaining condition cannot be removed through this command.
        /// </summary>
        private bool CanRemoveCondition()
        {
            if (_parent == null)
            {
                return false;
            }
            if (_parent.CurrentLightboxMessage == null)
            {
                return false;
            }
            if (_parent.Conditions.Count <= 1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Detaches this row, then withdraws its value messages and also its range message, which
        /// RemoveErrors leaves alone, before asking the designer to revalidate.
        /// </summary>
        private void RemoveCondition()
        {
            _parent.Conditions.Remove(this);
            RemoveErrors();
            _parent.RemoveError(string.Format(Resources.InvalidValueForVariableFormat, Variable));
            _parent.Invalidate();
        }

        /// <summary>
        /// Uses the current culture's number format; null or empty text returns false.
        /// </summary>
        public bool IsValidDouble()
        {
            double doubleValue;
            if (!double.TryParse(Value, out doubleValue))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts only non-negative whole numbers in the current culture: "3" passes, "-1" and
        /// "3.0" fail.
        /// </summary>
        public bool IsValidInt()
        {
            int intValue;
            if (!int.TryParse(Value, out intValue))
            {
                return false;
            }
            if (intValue < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the stored condition; weight and test weight values are converted to device
        /// units, every other variable keeps the typed text.
        /// </summary>
        public Condition GetCondition()
        {
            return new Condition
            {
                LogicOperator = LogicOperator,
                Operator = Operator,
                Value = GetDefaultUnitValue(Value),
                Variable = Variable
            };
        }

        /// <summary>
        /// Parses with the current culture and writes the converted result with the invariant
        /// culture, so stored weights use a period as decimal separator. A failed parse leaves 0,
        /// which is converted in its place; moisture, IDs, flush and cycle count pass through
        /// unchanged.
        /// </summary>
        private string GetDefaultUnitValue(string value)
        {
            switch (Variable)
            {
                case ELBELIA.ConditionalActionPlugin.ConditionVariables.Weight:
                    double weightValue;
                    double.TryParse(value, out weightValue);
                    return Convert.ToString(
                        DevicePropertyFormatter.ConvertBackToDeviceUnits(weightValue, WeightUnits),
                        CultureInfo.InvariantCulture);
                case ELBELIA.ConditionalActionPlugin.ConditionVariables.TestWeight:
                    double testWeightValue;
                    double.TryParse(value, out testWeightValue);
                    return Convert.ToString(
                        DevicePropertyFormatter.ConvertBackToDeviceUnits(testWeightValue, TestWeightUnits),
                        CultureInfo.InvariantCulture);
                default:
                    return value;
            }
        }

        /// <summary>
        /// Reverse of GetDefaultUnitValue: reads the stored invariant text, allowing thousands
        /// separators so "1,200.5" reads as 1200.5, and hands it with the pattern "0.0#" to the
        /// display-unit formatter. Unparsable text becomes 0.
        /// </summary>
        private string GetDisplayValue(Condition condition)
        {
            switch (condition.Variable)
            {
                case ELBELIA.ConditionalActionPlugin.ConditionVariables.Weight:
                    double weightValue;
                    double.TryParse(condition.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out weightValue);
                    return Convert.ToString(
                        DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(
                            "0.0#", WeightUnits, weightValue),
                        CultureInfo.InvariantCulture);
                case ELBELIA.ConditionalActionPlugin.ConditionVariables.TestWeight:
                    double testWeightValue;
                    double.TryParse(condition.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out testWeightValue);
                    return Convert.ToString(
                        DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(
                            "0.0#", TestWeightUnits, testWeightValue),
                        CultureInfo.InvariantCulture);
                default:
                    return condition.Value;
            }
        }

        /// <summary>
        /// Revalidates this row and returns false only when a grain gage value cannot be parsed or
        /// a flush value is not a boolean; an out-of-range value or a bad cycle count posts its
        /// message but still returns true.
        /// </summary>
        public bool Invalidate()
        {
            // Starts clean: the unit label and this row's value messages are cleared so a
            // corrected value leaves no stale message behind.
            ValueUnits = null;
            RemoveErrors();
            // With no conditions in the designer nothing is checked.
            if (_parent.HasNoConditions)
            {
                return true;
            }
            switch (Variable)
            {
                case ELBELIA.ConditionalActionPlugin.ConditionVariables.Weight:
                case ELBELIA.ConditionalActionPlugin.ConditionVariables.Moisture:
                case ELBELIA.ConditionalActionPlugin.ConditionVariables.TestWeight:
                    if (!ValidateGrainGageVariableRanges())
                    {
                        return false;
                    }
                    break;
                case ELBELIA.ConditionalActionPlugin.ConditionVariables.IsFlush:
                    bool boolValue;
                    // Empty text is allowed; otherwise bool.TryParse accepts only true or false,
                    // ignoring case.
                    if (!string.IsNullOrEmpty(Value) && !bool.TryParse(Value, out boolValue))
                    {
                        _parent.AddError(Resources.InvalidBooleanValue);
                        return false;
                    }
                    break;
                case ELBELIA.ConditionalActionPlugin.ConditionVariables.CycleCount:
                    if (!IsValidInt())
                    {
                        _parent.AddError(Resources.CycleCountNumberError);
                    }
                    break;
                // Identifier values are free text and are not checked.
                case ELBELIA.ConditionalActionPlugin.ConditionVariables.ID1:
                case ELBELIA.ConditionalActionPlugin.ConditionVariables.ID2:
                case ELBELIA.ConditionalActionPlugin.ConditionVariables.ID3:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return true;
        }

        /// <summary>
        /// Removes the value messages for the current variable. The range message is removed where
        /// the range is checked.
        /// </summary>
        internal void RemoveErrors()
        {
            // Messages are matched by text, so this key must be formatted from the same resource
            // and Variable that AddError used.
            _parent.RemoveError(string.Format(Resources.InvalidDoubleConditionValue, Variable));
            _parent.RemoveError(Resources.CycleCountNumberError);
            _parent.RemoveError(Resources.InvalidBooleanValue);
        }

        /// <summary>
        /// Grain gage data-source units, used both to convert values and to label them.
        /// </summary>
        private static DevicePropertyUnits TestWeightUnits
        {
            get
            {
                return GrainGageDataUnits.TestWeightDataSourceUnits;
            }
        }
        private static DevicePropertyUnits WeightUnits
        {
            get
            {
                return GrainGageDataUnits.WeightDataSourceUnits;
            }
        }

        /// <summary>
        /// Checks that Value is a number, converts it to device units and compares it with the
        /// variable's limits. Returns false only when parsing fails; an out-of-range value adds
        /// InvalidValueForVariableFormat yet returns true, with ValueUnits already set.
        /// </summary>
        private bool ValidateGrainGageVariableRanges()
        {
            // Wraps the short unit label in parentheses.
            const string units = "({0})";
            if (!IsValidDouble())
            {
                _parent.AddError(string.Format(Resources.InvalidDoubleConditionValue, Variable));
                return false;
            }
            double doubleValue;
            try
            {
                // GetDefaultUnitValue returns invariant text for weight and test weight but the
                // raw typed text for moisture, so moisture is reread in the current culture,
                // matching IsValidDouble.
                doubleValue = Convert.ToDouble(
                    GetDefaultUnitValue(Value),
                    Variable == ELBELIA.ConditionalActionPlugin.ConditionVariables.Moisture
                        ? CultureInfo.CurrentCulture
                        : CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                _parent.AddError(string.Format(Resources.InvalidDoubleConditionValue, Variable));
                return false;
            }

            // The range message is withdrawn before the check, so it stays only while the value is
            // still out of range.
            _parent.RemoveError(string.Format(Resources.InvalidValueForVariableFormat, Variable));
            switch (Variable)
            {
                case ELBELIA.ConditionalActionPlugin.ConditionVariables.Weight:
                    ValueUnits = string.Format(units, DevicePropertyFormatter.ConvertToDisplayUnitsShort(WeightUnits));
                    // Limits apply to the device-unit value, not the displayed number; both ends
                    // are inclusive, so 45000 passes and 45000.1 is flagged.
                    if (doubleValue > 45000d || doubleValue < -900d)
                    {
                        _parent.AddError(string.Format(
                            Resources.InvalidValueForVariableFormat,
                            Variable));
                    }
                    break;
                case ELBELIA.ConditionalActionPlugin.ConditionVariables.Moisture:
                    ValueUnits = string.Format(
                        units,
                        DevicePropertyFormatter.ConvertToDisplayUnitsShort(
                            new DevicePropertyUnits(JS.Common.Units.Unit.Percent)));
                    // Moisture is not converted, so the typed percentage is compared directly: 100
                    // passes, 100.5 and -10.5 are flagged.
                    if (doubleValue > 100d || doubleValue < -10d)
                    {
                        _parent.AddError(string.Format(
                            Resources.InvalidValueForVariableFormat,
                            Variable));
                    }
                    break;
                case ELBELIA.ConditionalActionPlugin.ConditionVariables.TestWeight:
                    ValueUnits = string.Format(
                        units, DevicePropertyFormatter.ConvertToDisplayUnitsShort(TestWeightUnits));
                    // Test weight allows up to 450000 in device units, ten times the weight
                    // ceiling.
                    if (doubleValue > 450000d || doubleValue < -900d)
                    {
                        _parent.AddError(string.Format(
                            Resources.InvalidValueForVariableFormat,
                            Variable));
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return true;
        }
    }
}
