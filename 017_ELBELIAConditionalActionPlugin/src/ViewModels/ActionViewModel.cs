using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta;
using ELBELIA.ConditionalActionPlugin.Properties;
using ELBELIA.Devices.Actuators;

namespace ELBELIA.ConditionalActionPlugin.ViewModels
{
    /// <summary>
    /// The view model for an action in a <see cref="ConditionalActionDesignerViewModel"/>
    /// <para>
    /// An action specifies an output for a conditional statement which should be carried out when its conditions are met.
    /// </para>
    /// </summary>
    /// <seealso cref="GalaSoft.MvvmLight.ViewModelBase" />
    public class ActionViewModel : ViewModelBase
    {
        private readonly ConditionalActionDesignerViewModel _parent;
        private ConditionalActionType? _actionType;
        private string _primaryValueHeader;
        private object _primaryValue;
        private IList<object> _availablePrimaryValues;
        private string _secondaryValueHeader;
        private object _secondaryValue;
        private IList<object> _availableSecondaryValues;
        private bool _isSecondaryValueVisible;
        private ICommand _removeActionCommand;
        private bool _isEdit;
        private object _additionalValue1;
        private IList<object> _delayTimes;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionViewModel"/> class
        /// with a reference to its parent <see cref="parent"/>
        /// </summary>
        /// <param name="parent">The parent.</param>
        public ActionViewModel(ConditionalActionDesignerViewModel parent)
        {
            _parent = parent;

            // Built from every enum value, then trimmed below, so the combo box lists only the
            // types this user may pick.
            ActionTypes = Enum.GetValues(typeof(ConditionalActionType))
                .Cast<ConditionalActionType>()
                .ToList();

            // The developer mode setting controls two things: whether the Cycle type is offered
            // and whether "Random" is one of the delay choices.
            var settingsProvider = parent.AppServices.GetService<IApplicationSettingsProvider>();
            if (ReservedApplicationSettings.GetDeveloperModeEnabled(settingsProvider) == false)
            {
                // Hide the Debug: Cycle option when developer mode is disabled...
                ActionTypes.Remove(ConditionalActionType.Cycle);

                // Delay values are boxed ints, so a saved delay must be matched against these as
                // an int, not as its string form.
                _delayTimes = new List<object>{ 100, 500, 1000, 5000 };
            }
            else
            {
                _delayTimes = new List<object> { 100, 500, 1000, 5000, "Random" };
            }

            // RunScript is never offered here, although an existing RunScript action can still be
            // loaded and shown.
            ActionTypes.Remove(ConditionalActionType.RunScript);
            
            // Default selection is what we show by default in the UI.
            ActionType = ConditionalActionType.Actuate;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionViewModel"/> class
        /// using the specified <see cref="parent"/> and <see cref="action"/>
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="action">The action.</param>
        public ActionViewModel(ConditionalActionDesignerViewModel parent, ConditionalAction action) : this(parent)
        {
            // Necessary as the ComboBox (which ActionType effectively binds onto) has preferential binding trigger, which will set a default value onto the viewmodel
            ActionType = action.Type;

            // Used to signal that invalidate actiontype, should not set a default value... This is just a bit hacky
            _isEdit = true;

            // ActionType was already assigned above, so AvailablePrimaryValues holds the list for
            // this type before any saved value is matched against it.
            switch (action.Type)
            {
                case ConditionalActionType.RunScript:
                    {
                        PrimaryValue = action.PrimaryValue;
                    }
                    break;
                case ConditionalActionType.Actuate:
                    {
                        SetPrimaryFromActuatorAction(action.PrimaryValue, action.AdditionalValue1);

                       // SecondaryValue is saved as an index into the actuation types, though
                       // older data may hold the localized display name itself.
                       if (action.SecondaryValue != null && !string.IsNullOrEmpty(action.SecondaryValue))
                        {
                            if (AvailableSecondaryValues.Contains(action.SecondaryValue))
                            {
                                // This was probably previously set from a JSON duplicate, which CURRENTLY contains the property name, which is the LOCALIZED string OF THAT MOMENT IN TIME...
                                SecondaryValue = action.SecondaryValue;
                            }
                            else
                            {
                                // Throws if the stored text is neither a current display name nor
                                // an integer in the range 0 to 2.
                                var index = Convert.ToInt32(action.SecondaryValue);
                                SecondaryValue = GetAvailableActuationTypes()[index];
                            }
                        }
                    }
                    break;
                case ConditionalActionType.Delay:
                    {
                        // If parsing fails, numericValue stays 0, which matches no delay entry, so
                        // a "Random" value can only match through the string comparison above.
                        int.TryParse(action.PrimaryValue, out var numericValue);

                        foreach (var t in AvailablePrimaryValues)
                        {
                            if (t.Equals(action.PrimaryValue))
                            {
                                PrimaryValue = t;
                                break;
                            }

                            if (numericValue.Equals(t))
                            {
                                PrimaryValue = t;
                                break;
                            }
                        }
                    }

                    break;
                case ConditionalActionType.Cycle:
                    {
                        int.TryParse(action.PrimaryValue, out var numericValue);

                        foreach (var t in AvailablePrimaryValues)
                        {
                            if (t.Equals(action.PrimaryValue))
                            {
                                PrimaryValue = t;
                                break;
                            }

                            if (numericValue.Equals(t))
                            {
                                PrimaryValue = t;
                                break;
                            }
                        }
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Restores the saved actuator by name and number; on failure it records an error and
        /// clears PrimaryValue, which Invalidate then reports as unassigned.
        /// </summary>
        private void SetPrimaryFromActuatorAction(string primaryValue, string additionalValue1)
        {
            if (_parent.Attachment == null) return;

            int actuatorNumber;
            if (int.TryParse(additionalValue1, out actuatorNumber))
            {
                _additionalValue1 = actuatorNumber;
            }

            // If additionalValue1 does not parse, actuatorNumber is 0 when this lookup runs.
            var actuator = _parent.Attachment.FindMatchingActuator(primaryValue, actuatorNumber);

            if (actuator != null)
            {
                // ensure it's in the list of available actuators (since it MAY be included on a modular device)
                var foundActuator = false;
                foreach (var availableActuator in AvailablePrimaryValues.OfType<IGateActuator>())
                {
                    if (availableActuator.Name == actuator.Name)
                    {
                        foundActuator = true;
                        PrimaryValue = availableActuator;
                    }
                }

                // Only a top-level attachment, one with no AttachedParent, may add an actuator
                // that is not already in the list; attached ones report an error instead.
                if (foundActuator == false && _parent.Attachment.AttachedParent == null)
                {
                    // if attached to SetupCycleControlView or SetupTestWeightView then we include the name of the matching actuator currently in use by those screens.
                    AvailablePrimaryValues.Add(actuator);
                    PrimaryValue = actuator;
                }
                else if (foundActuator == false)
                {
                    _parent.AddError(string.Format(Resources.FailedToFindMatchingActuatorFormat, primaryValue));
                    PrimaryValue = null;
                }
            }
            else
            {
                _parent.AddError(string.Format(Resources.FailedToFindMatchingActuatorFormat, primaryValue));
                PrimaryValue = null;
            }
        }

        /// <summary>
        /// Gets or sets the type of the action.
        /// </summary>
        /// <value>
        /// The type of the action.
        /// </value>
        public ConditionalActionType ActionType
        {
            // Defaults to Actuate when no type has been set, and stores that default as it is
            // read.
            get => _actionType ?? (_actionType = ConditionalActionType.Actuate).Value;
            set
            {
                // Set returns false when the value is unchanged, so picking the same type again
                // keeps the current selections.
                if (Set(ref _actionType, value))
                {
                    InvalidateActionType();
                    Invalidate();
                }
            }
        }

        private void InvalidateActionType()
        {
            switch (_actionType)
            {
                case ConditionalActionType.RunScript:
                    IsSecondaryValueVisible = false;
                    AvailablePrimaryValues = GetAvailableScriptNames();

                    if (AvailablePrimaryValues == null)
                    {
                        return;
                    }

                    PrimaryValue = AvailablePrimaryValues.FirstOrDefault();
                    break;
                case ConditionalActionType.Actuate:
                    IsSecondaryValueVisible = true;
                    AvailablePrimaryValues = GetAvailableActuators();

                    // During an edit the actuator restored by the constructor must not be replaced
                    // by the first entry in the list.
                    if (AvailablePrimaryValues != null && !_isEdit)
                    {
                        PrimaryValue = AvailablePrimaryValues.FirstOrDefault();
                    }

                    AvailableSecondaryValues = GetAvailableActuationTypes();

                    if (AvailableSecondaryValues == null)
                    {
                        return;
                    }

                    // This always resets the actuation type to the first entry; the constructor
                    // assigns the saved value only after this has run.
                    SecondaryValue = AvailableSecondaryValues.FirstOrDefault();
                    break;
                case ConditionalActionType.Delay:
                    IsSecondaryValueVisible = false;
                    AvailablePrimaryValues = GetDelayTimes();
                    PrimaryValue = AvailablePrimaryValues.FirstOrDefault();
                    break;
                case ConditionalActionType.Cycle:
                    IsSecondaryValueVisible = false;
                    AvailablePrimaryValues = GetDelayTimes();
                    PrimaryValue = AvailablePrimaryValues.FirstOrDefault();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private IList<object> GetDelayTimes()
        {
            return _delayTimes;
        }

        private IList<object> GetAvailableActuationTypes()
        {
            return new List<object>
            {
                Resources.Open,
                Resources.Close,
                Resources.Cycle
            };
        }

        private IList<object> GetAvailableActuators()
        {
            return _parent.Attachment?.GetAvailableActuators().Cast<object>().ToList();
        }

        private IList<object> GetAvailableScriptNames()
        {
            if (_parent.Attachment == null) return null;

            var items = _parent.Attachment.GetAvailableScriptNames();

            if (items == null) return null;

            return items.Cast<object>().ToList();
        }

        /// <summary>
        /// Gets the action types, available from a conditional statement.
        /// </summary>
        /// <value>
        /// The action types.
        /// </value>
        public IList<ConditionalActionType> ActionTypes { get; }

        /// <summary>
        /// Gets or sets the primary value header.
        /// </summary>
        /// <value>
        /// The primary value header.
        /// </value>
        public string PrimaryValueHeader
        {
            get => _primaryValueHeader;
            set => Set(ref _primaryValueHeader, value);
        }

        /// <summary>
        /// Gets or sets the primary value.
        /// </summary>
        /// <value>
        /// The primary value.
        /// </value>
        public object PrimaryValue
        {
            get => _primaryValue;
            set
            {
                if (Set(ref _primaryValue, value))
                {
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the available primary values.
        /// </summary>
        /// <value>
        /// The available primary values.
        /// </value>
        public IList<object> AvailablePrimaryValues
        {
            get => _availablePrimaryValues;
            set => Set(ref _availablePrimaryValues, value);
        }

        /// <summary>
        /// Gets or sets the secondary value header.
        /// </summary>
        /// <value>
        /// The secondary value header.
        /// </value>
        public string SecondaryValueHeader
        {
            get => _secondaryValueHeader;
            set => Set(ref _secondaryValueHeader, value);
        }

        /// <summary>
        /// Gets or sets the secondary value.
        /// </summary>
        /// <value>
        /// The secondary value.
        /// </value>
        public object SecondaryValue
        {
            get => _secondaryValue;
            set => Set(ref _secondaryValue, value);
        }

        /// <summary>
        /// Gets or sets the available secondary values.
        /// </summary>
        /// <value>
        /// The available secondary values.
        /// </value>
        public IList<object> AvailableSecondaryValues
        {
            get => _availableSecondaryValues;
            set => Set(ref _availableSecondaryValues, value);
        }

        /// <summary>
        /// Determines whether the secondary value (and its header) is visible to the user.
        /// <para>
        /// If <value>False</value> the secondary value elements of the UI are collapsed.
        /// </para>
        /// </summary>
        /// <value>
        ///   <c>true</c> if the secondary value and its header are visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsSecondaryValueVisible
        {
            get => _isSecondaryValueVisible;
            set => Set(ref _isSecondaryValueVisible, value);
        }

        /// <summary>
        /// Gets the command used to remove this action from a conditional statement.
        /// </summary>
        /// <value>
        /// The remove action command.
        /// </value>
        public ICommand RemoveActionCommand => _removeActionCommand ?? (_removeActionCommand = new RelayCommand(RemoveAction, CanRemoveAction));

        private bool CanRemoveAction()
        {
            if (_parent == null)
            {
                return false;
            }

            // At least one action must remain in the statement.
            if (_parent.Actions.Count <= 1)
            {
                return false;
            }

            return true;
        }

        private void RemoveAction()
        {
            _parent.Actions.Remove(this);
        }

        /// <summary>
        /// Gets a conditional action instance, which matches the current state of this view model.
        /// </summary>
        /// <returns>A <see cref="ConditionalAction"/> instance.</returns>
        public ConditionalAction GetAction()
        {
            // Only additionalValue1 is initialized here; the other two are set on every path
            // below.
            string primaryValue, secondaryValue, additionalValue1 = null;

            if (ActionType == ConditionalActionType.Actuate)
            {
                primaryValue = GetActuatorName(PrimaryValue as IActuator);
                secondaryValue = GetActuationType(SecondaryValue as string);
                additionalValue1 = GetActuatorNumber(PrimaryValue as IGateActuator);
            }
            else
            {
                primaryValue = Convert.ToString(PrimaryValue);
                secondaryValue = Convert.ToString(SecondaryValue);
            }

            return new ConditionalAction
            {
                PrimaryValue = primaryValue,
                SecondaryValue = secondaryValue,
                AdditionalValue1 = additionalValue1,
                Type = ActionType
            };
        }

        private string GetActuatorNumber(IGateActuator gateActuator)
        {
            if (gateActuator == null) return null;
            return gateActuator.AbsoluteActuatorNumber.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the position of the name as text, for example "1" for Close; an unknown name
        /// becomes "-1".
        /// </summary>
        private string GetActuationType(string displayName)
        {
            return GetAvailableActuationTypes().IndexOf(displayName).ToString();
        }

        private string GetActuatorName(IActuator actuator)
        {
            if (actuator == null) return null;

            return actuator.Name;
        }

        /// <summary>
        /// Revalidates all data in this view model.
        /// </summary>
        public void Invalidate()
        {
            // This error is cleared first and added again below only when the type is RunScript
            // and no scripts are available, so changing type clears it.
            _parent.RemoveError(Resources.MissingScriptsErrorMessage);

            if (ActionType == ConditionalActionType.Actuate)
            {
                if (PrimaryValue == null)
                {
                    _parent.AddError(Resources.ActuatorMustBeAssignedError);
                }
                else
                {
                    // This is a format string; RemoveError formats it with an empty argument and
                    // then removes every error containing the result, so all actuator-specific
                    // messages are cleared.
                    _parent.RemoveError(Resources.FailedToFindMatchingActuatorFormat);
                    _parent.RemoveError(Resources.ActuatorMustBeAssignedError);
                }
            }

            switch (ActionType)
            {
                case ConditionalActionType.RunScript:
                    {
                        if (AvailablePrimaryValues == null || AvailablePrimaryValues.Count == 0)
                        {
                            _parent.AddError(Resources.MissingScriptsErrorMessage);
                        }
                    }
                    break;
            }

            switch (ActionType)
            {
                case ConditionalActionType.RunScript:
                    PrimaryValueHeader = Resources.Script_Name;
                    break;
                case ConditionalActionType.Actuate:
                    {
                        PrimaryValueHeader = Resources.Actuator;
                        SecondaryValueHeader = Resources.Actuation_Type;
                    }
                    break;
                case ConditionalActionType.Delay:
                    PrimaryValueHeader = Resources.Time__ms_;
                    break;
                case ConditionalActionType.Cycle:
                    PrimaryValueHeader = ELBELIA.Alta.Properties.Resource.ActionViewModel_Invalidate_Delay_Cycle__ms_;
                    break;
                default:
                    PrimaryValueHeader = null;
                    SecondaryValueHeader = null;
                    break;
            }

            // A null list means the available values were never loaded, for example because
            // Attachment was null during construction; this retries once the attachment exists.
            if (AvailablePrimaryValues == null)
            {
                InvalidateActionType();
            }
        }
    }
}
