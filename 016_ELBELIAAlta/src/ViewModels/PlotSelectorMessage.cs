#nullable enable
using DorneBex.Mvvm;
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// The plot selector shown as a screen (the harvest setup's starting location): the selector opens on
/// <see cref="SelectedPlot"/> and writes the plot picked back into it before the screen hides.
/// </summary>
public sealed class PlotSelectorMessage : ScreenChangeMessage<PlotSelectorViewModel>
{
	public PlotSelectorMessage(PlotPosition? selectedPlot) : base(ViewContext.None)
	{
		SelectedPlot = selectedPlot;
	}

	public PlotPosition? SelectedPlot { get; set; }

	protected override void OnSetViewModel(PlotSelectorViewModel value) => value.Load(this);
}
