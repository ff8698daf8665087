using DorneBex.Mvvm;

namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// Loads a <see cref="TraitSelectorViewModel"/> for the screen that holds it (the trait manager).
    /// </summary>
    public class TraitSelectorMessage : ScreenChangeMessage<TraitSelectorViewModel>
    {
        public TraitSelectorMessage()
            : base(ViewContext.None)
        {
        }
    }
}
