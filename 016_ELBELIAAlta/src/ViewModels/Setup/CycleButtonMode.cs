/*
 * Two cycle button modes with fixed values 0 and 1, each tied to a resource description and an
 * icon.
 */
#nullable enable
using System.ComponentModel.DataAnnotations;
using ELBELIA.Alta.Properties;

using DorneBex.Mvvm;

namespace ELBELIA.Alta.ViewModels.Setup;

public enum CycleButtonMode
{
    [Display(Description = "CountDown", ResourceType = typeof(Resource))]
    [DisplayGraphic(AppIcon.Timer)]
    Countdown = 0,

    [Display(Description = "Cycle", ResourceType = typeof(Resource))]
    [DisplayGraphic(AppIcon.Sync)]
    Cycle = 1,
}
