/*
 * Two cycle button styles with fixed values 0 and 1, each tied to a resource description and an
 * icon.
 */
#nullable enable
using System.ComponentModel.DataAnnotations;
using ELBELIA.Alta.Properties;

using DorneBex.Mvvm;

namespace ELBELIA.Alta.ViewModels.Setup;

public enum CycleButtonStyle
{
    [Display(Description = "Floating", ResourceType = typeof(Resource))]
    [DisplayGraphic(AppIcon.PictureInPicture)]
    Floating = 0,

    /// <summary>
    /// The description resource key is InToolbar, not the member name Fixed.
    /// </summary>
    [Display(Description = "InToolbar", ResourceType = typeof(Resource))]
    [DisplayGraphic(AppIcon.Toolbar)]
    Fixed = 1,
}
