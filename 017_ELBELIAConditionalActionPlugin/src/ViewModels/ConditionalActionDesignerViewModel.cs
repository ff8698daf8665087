using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta;
using ELBELIA.ConditionalActionPlugin.Properties;
using Mvvm.Overlay.Lightboxes;
using Mvvm.Overlay.Notification;

namespace ELBELIA.ConditionalActionPlugin.ViewModels
{
    /// <summary>
    /// Lightbox view model used to create or edit one conditional statement. Errors are collected
    /// in a list and the first one is shown; OK is enabled only when there are no errors and the
    /// name is set.
    /// </summary>
    public class ConditionalActionDesignerViewModel : LightboxViewModel<ConditionalActionDesignerMessage>
    {
        private EvaluationPoint _selectedEvaluationPoint;
        private IList<EvaluationPoint> _evaluationPoints;
        private string _name;
        private ICommand _okCommand;
        private ICommand _addActionCommand;
        private ICommand _addConditionCommand;
        private string _errorMessage;
        private ConditionalActionAttachment _attachment;
        private bool _hasNoConditions;

        public IApplicationServiceProvider AppServices { get; }

        /// <summary>
        /// Gets the conditions, which exist within this conditional statement.
        /// </summary>
        /// <value>
        /// The conditions.
        /// </value>
        public ObservableCollection<ConditionViewModel> Conditions { get; } = new ObservableCollection<ConditionViewModel>();

        /// <summary>
        /// Gets the actions, which exist within this conditional statement.
        /// </summary>
        /// <value>
        /// The actions.
        /// </value>
        public ObservableCollection<ActionViewModel> Actions { get; } = new ObservableCollection<ActionViewModel>();

        private bool _isActive = true;

        private readonly List<string> _errors = new List<string>();

        public ConditionalActionDesignerViewModel(IApplicationServiceProvider appServices)
        {
            AppServices = appServices;
            Actions.Add(new ActionViewModel(this));
            Conditions.Add(new ConditionViewModel(this));

            var list = EvaluationPoint.GetEvaluationPoints();
            // Points that have a SortOrder come first, in ascending order, and points without one
            // fall back to a culture-aware comparison of their display names.
            list.Sort((p1, p2) =>
            {
                if (p1.SortOrder is int displayOrderP1)
                {
                    return displayOrderP1.CompareTo(p2.SortOrder ?? int.MaxValue);
                }

                return string.Compare(p1.DisplayName, p2.DisplayName, StringComparison.CurrentCulture);
            });
            EvaluationPoints = list;

            // At this point Attachment is still null, so the actions cannot load actuators yet;
            // OnLightboxLoad runs the validation again.
            Invalidate();
        }

        public string HeaderText => Resources.Create_a_Conditional_Action;

        /// <summary>
        /// Gets the command used to confirm the creation of a new conditional statement.
        /// <para>
        /// Confirming this command closes the current view/lightbox.
        /// </para>
        /// </summary>
        /// <value>
        /// The ok command.
        /// </value>
        public ICommand OkCommand => _okCommand ?? (_okCommand = new RelayCommand(SelectOk, CanSelectOk));

        /// <summary>
        /// Gets or sets the evaluation point.
        /// <para>
        /// An evaluation point determines the point during a cycle which the statement should be evaluated
        /// during the cycle.
        /// </para>
        /// </summary>
        /// <value>
        /// The evaluation point.
        /// </value>
        public EvaluationPoint SelectedEvaluationPoint
        {
            get => _selectedEvaluationPoint;
            set
            {
                // Invalidate runs even when the value does not change.
                Set(ref _selectedEvaluationPoint, value);
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the available evaluation points, which the user can select from.
        /// </summary>
        /// <value>
        /// The evaluation points.
        /// </value>
        public IList<EvaluationPoint> EvaluationPoints
        {
            get => _evaluationPoints;
            set => Set(ref _evaluationPoints, value);
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get => _name;
            set
            {
                if (Set(ref _name, value))
                {
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Invalidates the condition within this viewmodel.
        /// </summary>
        public void Invalidate()
        {
            RemoveError(Resources.InvalidEvaluationPointForConditions);

            InvalidateName();

            foreach (var condition in Conditions)
            {
                condition.Invalidate();

                // The logic operator joins a condition to the next one, so the last condition, or
                // a single condition, does not show it.
                if (Conditions.Count > 1)
                {
                    if (Conditions.IndexOf(condition) != Conditions.Count - 1)
                    {
                        condition.IsLogicOperatorVisible = true;
                    }
                    else
                    {
                        condition.IsLogicOperatorVisible = false;
                    }
                }
                else
                {
                    condition.IsLogicOperatorVisible = false;
                }
            }

            foreach (var action in Actions)
            {
                action.Invalidate();
            }

            if (SelectedEvaluationPoint == null)
            {
                AddError(Resources.InvalidEvaluationPointForConditions);
                return;
            }

            // Condition: If OnCycleStart/OnPlotStart then? no variables that do anything

            if (Equals(SelectedEvaluationPoint, EvaluationPoint.OnCycleStart) || Equals(SelectedEvaluationPoint, EvaluationPoint.OnPlotStart))
            {
                if (!HasNoConditions)
                {
                    foreach (var condition in Conditions)
                    {
                        if (condition.Variable == ConditionVariables.Moisture ||
                            condition.Variable == ConditionVariables.TestWeight)
                        {
                            AddError(Resources.InvalidEvaluationPointForConditions);
                            return;
                        }
                    }
                }
            }
        }

        private void InvalidateName()
        {
            RemoveError(Resources.InvalidCharError);

            if (string.IsNullOrEmpty(Name))
            {
                AddError(Resources.ConditionalActionNameRequired);
            }
            else
            {
                RemoveError(Resources.ConditionalActionNameRequired);

                // Names containing any character that is invalid in a path or in a file name are
                // rejected; only the first such character found is reported.
                var invalidPathChars = Path.GetInvalidPathChars().ToList();
                invalidPathChars.AddRange(Path.GetInvalidFileNameChars());

                foreach (var invalidPathChar in invalidPathChars)
                {
                    if (Name.Contains(invalidPathChar))
                    {
                        AddError(string.Format(Resources.InvalidCharError, invalidPathChar));
                        break;
                    }
                }
            }

            RemoveError(Resources.DuplicateNameError);

            if (_attachment != null)
            {
                foreach (var conditionalAction in _attachment.ConditionalActions)
                {
                    if (Name == conditionalAction.Name)
                    {
                        // A matching name counts as a duplicate unless an existing statement is
                        // being edited and it still has the same name.
                        if (CurrentLightboxMessage == null || CurrentLightboxMessage.StatementToEdit == null)
                        {
                            AddError(Resources.DuplicateNameError);
                            return;
                        }

                        if (CurrentLightboxMessage.StatementToEdit.Name != Name)
                        {
                            AddError(Resources.DuplicateNameError);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this conditional statement is active.
        /// <para>
        /// If <value>False</value> then this statement will only be persisted to the JSON file,
        /// and will not execute during a cycle.
        /// </para>
        /// </summary>
        /// <value>
        ///   <c>true</c> if this conditional statement is active in this designer; otherwise, <c>false</c>.
        /// </value>
        public bool IsActive
        {
            get => _isActive;
            set => Set(ref _isActive, value);
        }

        /// <summary>
        /// Gets the command used to add an action to this conditional statement.
        /// </summary>
        /// <value>
        /// The add action command.
        /// </value>
        public ICommand AddActionCommand => _addActionCommand ?? (_addActionCommand = new RelayCommand(AddAction, CanAddAction));

        /// <summary>
        /// Gets the command used to add a condition to this conditional statement.
        /// </summary>
        /// <value>
        /// The add condition command.
        /// </value>
        public ICommand AddConditionCommand => _addConditionCommand ?? (_addConditionCommand = new RelayCommand(AddCondition, CanAddCondition));

        /// <summary>
        /// Gets the error message, which exists within this designer.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage
        {
            get => _errorMessage;
            private set => Set(ref _errorMessage, value);
        }

        public ConditionalActionAttachment Attachment => _attachment;

        /// <summary>
        /// Determines whether this designer has no conditions.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this designer has no conditions; otherwise, <c>false</c>.
        /// </value>
        public bool HasNoConditions
        {
            get => _hasNoConditions;
            set
            {
                if (Set(ref _hasNoConditions, value))
                {
                    Invalidate();
                }
            }
        }

        private bool CanAddCondition()
        {
            if (CurrentLightboxMessage == null)
            {
                return false;
            }

            return true;
        }

        private void AddCondition()
        {
            Conditions.Add(new ConditionViewModel(this));
            Invalidate();
        }

        private bool CanAddAction()
        {
            if (CurrentLightboxMessage == null)
            {
                return false;
            }

            return true;
        }

        private void AddAction()
        {
            Actions.Add(new ActionViewModel(this));
            Invalidate();
        }

        protected override void OnLightboxLoad(ConditionalActionDesignerMessage msg)
        {
            // The attachment must be assigned before LoadStatement runs, because the
            // ActionViewModel constructors read Attachment.
            _attachment = msg.Attachment;

            if (msg.StatementToEdit != null)
            {
                LoadStatement(msg.StatementToEdit);
            }

            Invalidate();
        }

        private void LoadStatement(ConditionalActionStatement statementToEdit)
        {
            Name = statementToEdit.Name;
            IsActive = statementToEdit.IsActive;
            SelectedEvaluationPoint = statementToEdit.GetEvaluationPoint();

            // Clears the errors of only the first condition before the list is replaced.
            foreach (var condition in Conditions)
            {
                condition.RemoveErrors();
                break;
            }

            Conditions.Clear();
            Actions.Clear();

            if (statementToEdit.Conditions != null && statementToEdit.Conditions.Count > 0)
            {
                foreach (var condition in statementToEdit.Conditions)
                {
                    Conditions.Add(CreateCondition(condition));
                }
            }
            else
            {
                // A statement saved with no conditions is reopened with the "no conditions" option
                // set.
                HasNoConditions = true;
            }

            if (statementToEdit.Actions != null)
            {
                foreach (var action in statementToEdit.Actions)
                {
                    Actions.Add(CreateAction(action));
                }
            }
        }

        private ActionViewModel CreateAction(ConditionalAction action)
        {
            return new ActionViewModel(this, action);
        }

        private ConditionViewModel CreateCondition(Condition condition)
        {
            return new ConditionViewModel(this, condition);
        }

        private bool CanSelectOk()
        {
            if (string.IsNullOrEmpty(Name))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                return false;
            }

            return true;
        }

        private void SelectOk()
        {
            try
            {
                // If creating the statement throws, the lightbox stays open and the user is shown
                // the error.
                CurrentLightboxMessage.ResultStatement = CreateConditionStatement();
                HideLightbox();
            }
            catch (Exception ex)
            {
                UserNotification.SendError(ex.Message, Resources.Failed_to_create_conditional_statement);
            }
        }

        private ConditionalActionStatement CreateConditionStatement()
        {
            return new ConditionalActionStatement
            {
                Name = Name,
                EvaluationPoint = SelectedEvaluationPoint.Id,
                Conditions = HasNoConditions == true ? new List<Condition>() : Conditions.Select(viewModel => viewModel.GetCondition()).ToList(),
                Actions = Actions.Select(viewModel => viewModel.GetAction()).ToList(),
                IsActive = IsActive
            };
        }

        /// <summary>
        /// Adds an error message to this designer.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        public void AddError(string errorMessage)
        {
            // Duplicate messages are ignored; only the earliest error added appears in
            // ErrorMessage.
            if (!_errors.Contains(errorMessage))
            {
                _errors.Add(errorMessage);
                ErrorMessage = _errors.FirstOrDefault();
            }
        }

        /// <summary>
        /// Removes an error message from this designer.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        public void RemoveError(string errorMessage)
        {
            if (_errors.Remove(errorMessage))
            {
                ErrorMessage = _errors.FirstOrDefault();
            }
            else
            {
                // For a format string, formatting with an empty argument leaves the fixed text,
                // which is then used to match every error built from that format.
                errorMessage = string.Format(errorMessage, string.Empty);
                var qualifiedErrors = _errors.Where((error) => { return error.Contains(errorMessage); }).ToList();

                foreach (var error in qualifiedErrors)
                {
                    _errors.Remove(error);
                }

                ErrorMessage = _errors.FirstOrDefault();
            }
        }
    }
}
