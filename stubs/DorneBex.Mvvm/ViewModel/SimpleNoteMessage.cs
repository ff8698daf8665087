// Stands in for DorneBex.Mvvm.ViewModel.SimpleNoteMessage of the maker's MVVM library: a dialog screen on which the user types a short note.
namespace DorneBex.Mvvm.ViewModel
{
    public class SimpleNoteMessage : ScreenChangeMessage<SimpleNoteViewModel>
    {
        public SimpleNoteMessage()
            : base(ViewContext.None)
        {
            Type = ScreenRequestType.ModalScreen;
        }

        /// <summary>The note saved on the screen; null when it was closed without saving.</summary>
        public string? Note { get; internal set; }
    }
}
