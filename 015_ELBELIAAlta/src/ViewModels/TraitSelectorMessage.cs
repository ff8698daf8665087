using DorneBex.Mvvm;

namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// The trait selector shown inside another screen (the trait manager of setup), which passes it
    /// on to the selector's appearing steps.
    /// </summary>
    public class TraitSelectorMessage : ScreenChangeMessage<TraitSelectorViewModel>
    {
        public TraitSelectorMessage()
            : base(ViewContext.None)
        {
        }
    }
}
