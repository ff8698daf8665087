// Stands in for DorneBex.Mvvm.ViewModel.ScreenViewModel<TMessage> of the maker's MVVM library: a view model shown through a screen message.
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace DorneBex.Mvvm.ViewModel
{
    public abstract class ScreenViewModel<TMessage> : ViewModelBase, IScreenViewModel, IScreenMessageReceiver where TMessage : class, IScreenChangeMessage
    {
        protected ScreenViewModel()
        {
        }

        protected ScreenViewModel(ILogger? logger)
            : base(logger)
        {
        }

        protected ScreenViewModel(ILoggerFactory? loggerFactory)
            : base(loggerFactory)
        {
        }

        /// <summary>The message this view model is shown for; set when it starts appearing.</summary>
        public TMessage? Message { get; private set; }

        void IScreenMessageReceiver.Receive(ScreenChangeMessage message)
        {
            if (message is TMessage typed) Message = typed;
        }

        public virtual Task OnAppearing(TMessage message)
        {
            Message = message;
            return Task.CompletedTask;
        }

        public virtual Task OnAppeared(TMessage message)
        {
            Message = message;
            return Task.CompletedTask;
        }

        public virtual Task OnDisappearing(TMessage message, CancelEventArgs cancelEventArgs) => Task.CompletedTask;

        public virtual Task OnDisappeared(TMessage message) => Task.CompletedTask;

        public virtual void HandleQueryParameters(NameValueCollection query)
        {
        }

        public virtual bool CanNavigateBack() => true;

        public virtual Task OnNavigateBack(BackNavigationArgs args) => Task.CompletedTask;
    }

    internal interface IScreenMessageReceiver
    {
        void Receive(ScreenChangeMessage message);
    }
}
