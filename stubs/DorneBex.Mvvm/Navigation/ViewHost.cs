// Stands in for DorneBex.Mvvm.ViewHost of the maker's MVVM library: keeps the stack of shown screens, creates their view models and views and runs their show/hide hooks.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;

namespace DorneBex.Mvvm
{
    public sealed class ViewHost : IViewNavigation, IDisposable
    {
        private readonly IViewFactory _viewFactory;
        private readonly IViewPresenter _presenter;
        private readonly IViewModelLocator _viewModelLocator;
        private readonly ILogger<ViewHost> _logger;
        private readonly List<Entry> _stack = new();
        private readonly HashSet<ScreenChangeMessage> _hiding = new(ReferenceEqualityComparer.Instance);

        public ViewHost(IViewFactory viewFactory, IViewPresenter presenter, IViewModelLocator viewModelLocator, ILogger<ViewHost> logger)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _presenter = presenter ?? throw new ArgumentNullException(nameof(presenter));
            _viewModelLocator = viewModelLocator ?? throw new ArgumentNullException(nameof(viewModelLocator));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            NavigateBackCommand = new AsyncRelayCommand(NavigateBack, CanNavigateBack);
        }

        public ScreenChangeMessage? CurrentScreen
        {
            get
            {
                lock (_stack) return _stack.Count == 0 ? null : _stack[^1].Message;
            }
        }

        public IReadOnlyList<ScreenChangeMessage> Stack
        {
            get
            {
                lock (_stack) return _stack.Select(e => e.Message).ToList();
            }
        }

        public int ViewStackCount
        {
            get
            {
                lock (_stack) return _stack.Count;
            }
        }

        /// <summary>Set when the home screen is the bottom of the stack and must stay there.</summary>
        public bool HomeIsOnStack { get; set; }

        public bool IsNavigatingHome { get; private set; }

        public IAsyncRelayCommand NavigateBackCommand { get; }

        ICommand? IViewNavigation.NavigateBackCommand => NavigateBackCommand;

        public event EventHandler? ScreenChanged;

        public bool Contains(ScreenChangeMessage message)
        {
            lock (_stack) return _stack.Any(e => ReferenceEquals(e.Message, message));
        }

        public bool CanNavigateBack()
        {
            lock (_stack) return _stack.Count > 1;
        }

        /// <summary>A message already on the stack is brought back to the top (a reshow); a Replace request takes the top's place.</summary>
        public Task ShowView(ScreenRequest request) => ShowView(request, true);

        /// <summary>The stack is changed under a lock; the screens' own hooks run outside it, so a hook may show or hide other screens.</summary>
        internal async Task ShowView(ScreenRequest request, bool raiseFailure)
        {
            IViewModel? created = null;
            try
            {
                var message = request.Message;
                Entry? entry;
                lock (_stack) entry = _stack.FirstOrDefault(e => ReferenceEquals(e.Message, message));
                var isReshow = entry != null;

                if (request.Type == ScreenRequestType.Replace && !isReshow && CurrentScreen is { } replaced)
                {
                    if (!await HideCore(replaced).ConfigureAwait(false)) return;
                }

                if (entry == null)
                {
                    var viewModel = message.PresetViewModel ?? _viewModelLocator.GetViewModel(message.GetViewModelType(), message.ViewContext, message.NewInstance);
                    if (message.NewInstance && message.PresetViewModel == null) created = viewModel;
                    var view = _viewFactory.GetViewForViewModel(message.GetViewModelType());
                    view.BindViewModel(viewModel);
                    entry = new Entry(message, view, viewModel);
                }

                message.IsReshow = isReshow;
                await message.OnAppearing(this, entry.ViewModel, isReshow).ConfigureAwait(false);
                lock (_stack)
                {
                    _stack.Remove(entry);
                    _stack.Add(entry);
                }
                _presenter.Present(entry.View, SlotOf(message));
                await message.OnAppeared(this, entry.ViewModel, isReshow).ConfigureAwait(false);
                _logger.LogDebug("Showed {Screen}", message.GetType().Name);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Showing {Screen} failed", request.Message.GetType().Name);
                if (created != null && !Contains(request.Message)) created.Dispose();
                if (raiseFailure) ScreenChangerHub.RaiseFailed(request, ex);
                return;
            }

            RaiseScreenChanged();
        }

        public async Task HideView(ScreenRequest request)
        {
            bool hidden;
            try
            {
                hidden = await HideCore(request.Message).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Hiding {Screen} failed", request.Message.GetType().Name);
                ScreenChangerHub.RaiseFailed(request, ex);
                return;
            }

            if (hidden) RaiseScreenChanged();
        }

        /// <summary>Hides screens from the top until only the bottom one (home) is left.</summary>
        public async Task<bool> NavigateHome()
        {
            IsNavigatingHome = true;
            try
            {
                while (true)
                {
                    ScreenChangeMessage? top;
                    lock (_stack) top = _stack.Count > 1 ? _stack[^1].Message : null;
                    if (top == null) return true;
                    if (!Contains(top)) continue;
                    await HideView(new ScreenRequest(top, top.Type)).ConfigureAwait(false);
                    if (Contains(top)) return false;
                }
            }
            finally
            {
                IsNavigatingHome = false;
            }
        }

        public void Dispose()
        {
            List<Entry> entries;
            lock (_stack)
            {
                entries = _stack.ToList();
                _stack.Clear();
            }
            foreach (var entry in entries.Where(e => e.Message.NewInstance)) entry.ViewModel.Dispose();
        }

        private async Task<bool> NavigateBack()
        {
            ScreenChangeMessage? top;
            lock (_stack) top = _stack.Count > 1 ? _stack[^1].Message : null;
            if (top == null) return false;

            if (top.GetViewModel() is IScreenViewModel screen)
            {
                if (!screen.CanNavigateBack()) return false;
                var args = new BackNavigationArgs(top);
                await screen.OnNavigateBack(args).ConfigureAwait(false);
                if (args.Handled) return args.DidNavigate;
                if (args.Cancel) return false;
            }

            await HideView(new ScreenRequest(top, top.Type)).ConfigureAwait(false);
            return !Contains(top);
        }

        private async Task<bool> HideCore(ScreenChangeMessage message)
        {
            Entry? entry;
            lock (_stack)
            {
                entry = _stack.FirstOrDefault(e => ReferenceEquals(e.Message, message));
                if (entry == null || !_hiding.Add(message)) return false;
            }

            Entry? below;
            try
            {
                var cancel = new CancelEventArgs();
                await message.OnDisappearing(this, entry.ViewModel, false, cancel).ConfigureAwait(false);
                if (cancel.Cancel)
                {
                    message.CancelHideRequest();
                    return false;
                }

                lock (_stack)
                {
                    _stack.Remove(entry);
                    below = _stack.LastOrDefault(e => SlotOf(e.Message) == SlotOf(message));
                }
            }
            finally
            {
                lock (_stack) _hiding.Remove(message);
            }
            _presenter.Present(below?.View, SlotOf(message));
            await message.OnDisappeared(this).ConfigureAwait(false);
            if (message.NewInstance) entry.ViewModel.Dispose();
            return true;
        }

        private static PresenterSlot SlotOf(ScreenChangeMessage message) => message.Type switch
        {
            ScreenRequestType.ModalScreen => PresenterSlot.Dialog,
            ScreenRequestType.UserInterface => PresenterSlot.Notification,
            _ => PresenterSlot.Content,
        };

        private void RaiseScreenChanged()
        {
            ScreenChanged?.Invoke(this, EventArgs.Empty);
            NavigateBackCommand.NotifyCanExecuteChanged();
        }

        private sealed record Entry(ScreenChangeMessage Message, IView View, IViewModel ViewModel);
    }
}
