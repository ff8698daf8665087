// Stands in for DorneBex.Mvvm.ScreenChangeMessage of the maker's MVVM library: a screen request and the hooks a view host calls while it shows and hides.
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using DorneBex.Mvvm.ViewModel;

namespace DorneBex.Mvvm
{
    public abstract class ScreenChangeMessage : ObservableObject, IScreenChangeMessage
    {
        private TaskCompletionSource _hidden = new(TaskCreationOptions.RunContinuationsAsynchronously);

        protected ScreenChangeMessage(ViewContext context)
        {
            ViewContext = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>A message built from a route; its context is <see cref="ViewContext.None"/>.</summary>
        protected ScreenChangeMessage(Uri uri)
            : this(ViewContext.None)
        {
            Uri = uri;
        }

        public Uri? Uri { get; }

        public ViewContext ViewContext { get; set; }

        /// <summary>Routes the message to the sub-navigation host with the same token.</summary>
        public string? Token { get; set; }

        public AnimationType Animation { get; set; }

        public ScreenRequestType Type { get; set; } = ScreenRequestType.Push;

        /// <summary>False to reuse the view model kept for the context.</summary>
        public bool NewInstance { get; set; } = true;

        public bool IsShowing { get; private set; }

        public bool IsHideRequested { get; private set; }

        /// <summary>True while the screen is shown again from the stack rather than for the first time.</summary>
        public bool IsReshow { get; internal set; }

        internal IViewModel? AttachedViewModel { get; private set; }

        /// <summary>The view model given to the message when it was made, if any.</summary>
        internal IViewModel? PresetViewModel { get; set; }

        /// <summary>Raised each time the screen has appeared.</summary>
        public event EventHandler? Shown;

        public event EventHandler? Hidden;

        public abstract Type GetViewModelType();

        public IViewModel? GetViewModel() => AttachedViewModel;

        public Task Show()
        {
            IsHideRequested = false;
            if (_hidden.Task.IsCompleted) _hidden = new(TaskCreationOptions.RunContinuationsAsynchronously);
            return ShowScreen();
        }

        /// <summary>Hands the show request to the hub; a message may do its own work first.</summary>
        protected virtual Task ShowScreen() => ScreenChangerHub.RequestShow(new ScreenRequest(this, Type));

        public Task Hide()
        {
            IsHideRequested = true;
            return ScreenChangerHub.RequestHide(new ScreenRequest(this, Type));
        }

        /// <summary>Hides the screen if it is showing and no hide is under way.</summary>
        public Task TryHide() => IsShowing && !IsHideRequested ? Hide() : Task.CompletedTask;

        /// <summary>Completes when the screen has been hidden.</summary>
        public Task WaitUntilHidden() => _hidden.Task;

        protected internal virtual void HandleQueryParameters(NameValueCollection nameValueCollection)
        {
        }

        protected internal virtual Task OnAppearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
        {
            Attach(viewModel);
            return Task.CompletedTask;
        }

        protected internal virtual Task OnAppeared(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
        {
            IsShowing = true;
            Shown?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        protected internal virtual Task OnDisappearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow, CancelEventArgs cancelEventArgs)
            => Task.CompletedTask;

        protected internal virtual Task OnDisappeared(IViewNavigation viewHost)
        {
            IsShowing = false;
            Hidden?.Invoke(this, EventArgs.Empty);
            _hidden.TrySetResult();
            return Task.CompletedTask;
        }

        internal virtual void Attach(IViewModel viewModel)
        {
            AttachedViewModel = viewModel;
            (viewModel as IScreenMessageReceiver)?.Receive(this);
        }

        internal void CancelHideRequest() => IsHideRequested = false;
    }
}
