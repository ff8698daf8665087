/*
 * Event data for an activated observation. Trait, position and existing data are fixed at
 * construction, while WedgeAction and WedgeValue are settable so handlers can write them back.
 */
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Plugins;
using ELBELIA.Devices;
using ELBELIA.Plugins;

namespace ELBELIA.Alta.ViewModels;

public class ObservationActivatedEventArgs(Trait trait, DataPosition dataPosition, object existingData)
	: EventArgs
{
	public object ExistingData { get; } = existingData;
	public DataPosition Position { get; } = dataPosition;
	public Trait Trait { get; } = trait;
	public WedgeAction WedgeAction { get; set; }
	public object? WedgeValue { get; set; }
}
