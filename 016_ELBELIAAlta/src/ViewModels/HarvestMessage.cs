using DorneBex.Core;
using DorneBex.Mvvm;

namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// Shows the harvest screen; its view model is the Harvest context's one.
/// </summary>
[ScreenMessage]
public class HarvestMessage : ScreenChangeMessage<HarvestViewModel>
{
    public HarvestMessage()
        : base(MelbevoViewContext.Harvest)
    {
    }
}
