// Stands in for DorneBex.Wpf.ViewModels.IconButtonViewModel of the maker's WPF library: a button with an icon or custom content and a command.
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;

namespace DorneBex.Wpf.ViewModels
{
    public class IconButtonViewModel : ViewModelBase
    {
        private ICommand? _command;
        private object? _customContent;
        private string? _displayName;
        private ButtonIcons _icon;
        private bool _isVisible = true;
        private bool _isSelected;
        private bool _isPressed;
        private int _sortOrder;

        public IconButtonViewModel()
        {
        }

        /// <summary>A button whose command runs <see cref="OnClick"/>.</summary>
        public IconButtonViewModel(ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            _command = new AsyncRelayCommand(OnClick);
        }

        public IconButtonViewModel(Func<Task> action, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            _command = new AsyncRelayCommand(action);
        }

        public IconButtonViewModel(ICommand command, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            _command = command;
        }

        public ICommand? Command
        {
            get => _command;
            set => SetProperty(ref _command, value);
        }

        /// <summary>The custom content, or the icon when none is set.</summary>
        public object? CustomContent
        {
            get => _customContent ?? (Icon != ButtonIcons.None ? Icon : null);
            set => SetProperty(ref _customContent, value);
        }

        public ButtonIcons Icon
        {
            get => _icon;
            set
            {
                if (SetProperty(ref _icon, value)) OnPropertyChanged(nameof(CustomContent));
            }
        }

        public string? DisplayName
        {
            get => _displayName;
            set => SetProperty(ref _displayName, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public virtual bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (SetProperty(ref _isSelected, value)) IsSelectedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsPressed
        {
            get => _isPressed;
            set => SetProperty(ref _isPressed, value);
        }

        public int SortOrder
        {
            get => _sortOrder;
            set => SetProperty(ref _sortOrder, value);
        }

        public event EventHandler? IsSelectedChanged;

        protected virtual Task OnClick() => Task.CompletedTask;
    }
}
