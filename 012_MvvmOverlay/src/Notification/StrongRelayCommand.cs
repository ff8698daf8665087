/*
 * Wraps an Action, with an optional Func<bool> guard, as a WPF ICommand. Both delegates stay in
 * readonly fields for as long as the command lives.
 */
using System;
using System.Windows.Input;

namespace Mvvm.Overlay.Notification
{
    /// <summary>
    /// Relay command that holds its delegates strongly, so closures stay alive as long as the command.
    /// </summary>
    public class StrongRelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public StrongRelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // With no guard, CanExecute is always true, so handlers are never attached to
            // CommandManager.RequerySuggested. With a guard, WPF's requery pass prompts bound
            // controls to call CanExecute again.
            add { if (_canExecute != null) CommandManager.RequerySuggested += value; }
            remove { if (_canExecute != null) CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                _execute();
        }
    }
}
