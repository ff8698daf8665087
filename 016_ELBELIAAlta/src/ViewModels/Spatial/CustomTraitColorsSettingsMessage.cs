using DorneBex.Mvvm;

namespace ELBELIA.Alta.ViewModels.Spatial
{
	/// <summary>
	/// Screen request for the custom trait colours settings of the Harvest context.
	/// </summary>
	public class CustomTraitColorsSettingsMessage : ScreenChangeMessage<CustomTraitColorsSettingsViewModel>
	{
		public CustomTraitColorsSettingsMessage(CustomTraitColorsSettingsViewModel viewModel) : base(viewModel, MelbevoViewContext.Harvest)
		{
			Type = ScreenRequestType.PushAsync;
		}
	}
}
