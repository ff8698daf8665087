using DorneBex.Mvvm;

namespace ELBELIA.Alta.ViewModels.Spatial;

/// <summary>
/// The spatial screen shown inside another screen (relocation, combine observations): the host
/// screen passes it on to the spatial screen's appearing and disappearing steps.
/// </summary>
public sealed class SpatialMessage : ScreenChangeMessage<SpatialScreenViewModel>
{
    public SpatialMessage(SpatialScreenViewModel viewModel)
        : base(viewModel, ViewContext.None)
    {
    }
}
