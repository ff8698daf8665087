using DorneBex.Mvvm;

namespace ELBELIA.Alta.ViewModels.Spatial
{
	/// <summary>
	/// The screen message of a spatial screen shown inside another screen (combine observations, relocation),
	/// which forwards its appearing and disappearing to it.
	/// </summary>
	public class SpatialMessage : ScreenChangeMessage<SpatialScreenViewModel>
	{
		public SpatialMessage(SpatialScreenViewModel viewModel)
			: base(viewModel, MelbevoViewContext.Harvest)
		{
		}
	}
}
