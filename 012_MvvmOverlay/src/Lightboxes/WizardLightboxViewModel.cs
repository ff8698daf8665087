/*
 * Lightbox view model for a multi-step wizard. Next, Back and OK forward to the matching command
 * of the current WizardStep and are disabled while no step is set. OK also closes the lightbox
 * with an OK result after the step's own action. Changing CurrentStep swaps the displayed content
 * to that step's view and records the step, so Cleanup can clean up every visited one.
 */
using System.Collections.Generic;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Views;

namespace Mvvm.Overlay.Lightboxes
{
    public abstract class WizardLightboxViewModel<T, TStep> : LightboxViewModel<T>
        where T : LightboxMessage
        where TStep : WizardStep
    {
        /// <summary>
        /// Visited steps, each listed once in first-visit order; Cleanup cleans them up and empties
        /// the list.
        /// </summary>
        private readonly List<TStep> _steps = new List<TStep>();

        private ICommand _backCommand;
        private ICommand _nextCommand;
        private ICommand _okCommand;
        private TStep _currentStep;
        private IView _currentStepContent;

        public ICommand NextCommand
        {
            get { return _nextCommand ?? (_nextCommand = new RelayCommand(GoNext, CanGoNext)); }
        }

        public ICommand OkCommand
        {
            get { return _okCommand ?? (_okCommand = new RelayCommand(SelectOk, CanSelectOk)); }
        }

        public ICommand BackCommand
        {
            get { return _backCommand ?? (_backCommand = new RelayCommand(GoBack, CanGoBack)); }
        }

        private bool CanGoBack()
        {
            return CurrentStep != null && CurrentStep.BackCommand.CanExecute(null);
        }

        private void GoBack()
        {
            CurrentStep.BackCommand.Execute(null);
        }

        private bool CanSelectOk()
        {
            return CurrentStep != null && CurrentStep.OkCommand.CanExecute(null);
        }

        private void SelectOk()
        {
            CurrentStep.OkCommand.Execute(null);
            // The hide follows the step's OK action and always uses the OK result.
            HideLightbox(OverlayMessageResult.OK);
        }

        private bool CanGoNext()
        {
            return CurrentStep != null && CurrentStep.NextCommand.CanExecute(null);
        }

        private void GoNext()
        {
            CurrentStep.NextCommand.Execute(null);
        }

        public TStep CurrentStep
        {
            get { return _currentStep; }
            set
            {
                // Each step that was shown is recorded once, so Cleanup reaches every visited
                // step. Setting null clears the content and is not recorded.
                if (Set(ref _currentStep, value))
                {
                    // Set returns true only when the value changed, so assigning the current step
                    // again does nothing.
                    if (value != null && !_steps.Contains(value))
                    {
                        _steps.Add(value);
                    }
                    // Reading the step's View creates that view on first use.
                    CurrentStepContent = _currentStep?.View;
                }
            }
        }

        public override void Cleanup()
        {
            // Only steps set through CurrentStep are reached here; CurrentStep itself keeps its
            // value after Cleanup.
            foreach (var step in _steps)
            {
                step.Cleanup();
            }
            _steps.Clear();
        }

        public IView CurrentStepContent
        {
            get { return _currentStepContent; }
            set { Set(ref _currentStepContent, value); }
        }
    }
}
