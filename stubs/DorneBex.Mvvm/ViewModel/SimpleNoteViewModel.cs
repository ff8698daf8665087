// Stands in for DorneBex.Mvvm.ViewModel.SimpleNoteViewModel of the maker's MVVM library: the text of the simple note screen and its save and cancel commands.
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;

namespace DorneBex.Mvvm.ViewModel
{
    public class SimpleNoteViewModel : ScreenViewModel<SimpleNoteMessage>
    {
        private string _text = string.Empty;

        public SimpleNoteViewModel()
        {
            SaveCommand = new AsyncRelayCommand(Save);
            CancelCommand = new AsyncRelayCommand(Cancel);
        }

        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value ?? string.Empty);
        }

        public IAsyncRelayCommand SaveCommand { get; }

        public IAsyncRelayCommand CancelCommand { get; }

        private Task Save()
        {
            if (Message == null) return Task.CompletedTask;
            Message.Note = Text;
            return Message.Hide();
        }

        private Task Cancel() => Message?.Hide() ?? Task.CompletedTask;
    }
}
