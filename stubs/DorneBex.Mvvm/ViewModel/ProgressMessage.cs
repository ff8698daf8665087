// Stands in for DorneBex.Mvvm.ViewModel.ProgressMessage of the maker's MVVM library: a progress overlay screen that also takes progress reports and hides when disposed.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DorneBex.Mvvm.ViewModel
{
    public class ProgressMessage : ScreenChangeMessage<ProgressViewModel>, IProgressNotifier, IAsyncDisposable, IDisposable
    {
        private readonly CancellationTokenSource? _cancellation;
        private Progress _progress = Progress.Indeterminate;
        private string _status;

        public ProgressMessage()
            : this(null)
        {
        }

        public ProgressMessage(string? status, string? caption = null, bool isCancelable = false, CancellationTokenSource? cancellation = null, CancellationToken cancellationToken = default)
            : base(ViewContext.Application)
        {
            _status = status ?? string.Empty;
            Caption = caption ?? string.Empty;
            IsCancellable = isCancelable;
            _cancellation = cancellation ?? (cancellationToken.CanBeCanceled ? CancellationTokenSource.CreateLinkedTokenSource(cancellationToken) : null);
            Type = ScreenRequestType.UserInterface;
        }

        public string Caption { get; }

        public bool IsCancellable { get; }

        public string Status
        {
            get => _status;
            set => UpdateStatus(value);
        }

        public Progress Progress => _progress;

        public CancellationToken CancellationToken => _cancellation?.Token ?? CancellationToken.None;

        public static async Task<ProgressMessage> ShowAsync(string? status = null, string? caption = null, bool isCancelable = false, CancellationTokenSource? cancellationToken = null)
        {
            var message = new ProgressMessage(status, caption, isCancelable, cancellationToken);
            await message.Show().ConfigureAwait(false);
            return message;
        }

        public void UpdateProgress(Progress progress)
        {
            _progress = progress;
            ViewModel?.Update(_status, progress);
        }

        public void UpdateStatus(string status)
        {
            _status = status ?? string.Empty;
            ViewModel?.Update(_status, _progress);
        }

        /// <summary>Cancels the work the overlay stands for.</summary>
        public void Cancel() => _cancellation?.Cancel();

        public async ValueTask DisposeAsync()
        {
            if (IsShowing) await Hide().ConfigureAwait(false);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            if (IsShowing) _ = Hide();
            GC.SuppressFinalize(this);
        }

        protected override void OnSetViewModel(ProgressViewModel value)
        {
            value.Attach(this);
            value.Update(_status, _progress);
        }
    }
}
