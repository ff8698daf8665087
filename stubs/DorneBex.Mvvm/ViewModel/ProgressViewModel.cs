// Stands in for DorneBex.Mvvm.ViewModel.ProgressViewModel of the maker's MVVM library: what the progress overlay shows.
using CommunityToolkit.Mvvm.Input;

namespace DorneBex.Mvvm.ViewModel
{
    public class ProgressViewModel : ViewModelBase
    {
        private ProgressMessage? _message;
        private string _status = string.Empty;
        private Progress _progress = Progress.Indeterminate;

        public ProgressViewModel()
        {
            CancelCommand = new RelayCommand(() => _message?.Cancel(), () => _message?.IsCancellable == true);
        }

        public string Caption => _message?.Caption ?? string.Empty;

        public string Status
        {
            get => _status;
            private set => SetProperty(ref _status, value);
        }

        public Progress Progress
        {
            get => _progress;
            private set => SetProperty(ref _progress, value);
        }

        public IRelayCommand CancelCommand { get; }

        internal void Attach(ProgressMessage message)
        {
            _message = message;
            OnPropertyChanged(nameof(Caption));
            CancelCommand.NotifyCanExecuteChanged();
        }

        internal void Update(string status, Progress progress)
        {
            Status = status;
            Progress = progress;
        }
    }
}
