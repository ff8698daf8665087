/*
 * Where the cycle button sits, stored as fixed integers 0 to 3.
 */
#nullable enable
using System.ComponentModel.DataAnnotations;
using ELBELIA.Alta.Properties;

using DorneBex.Mvvm;

namespace ELBELIA.Alta.ViewModels.Setup;

public enum CycleButtonPosition
{
    [Display(Description = "Left", ResourceType = typeof(Resource))]
    [DisplayGraphic(AppIcon.ArrowLeft)]
    Left = 0,

    [Display(Description = "Right", ResourceType = typeof(Resource))]
    [DisplayGraphic(AppIcon.ArrowRight)]
    Right = 1,

    /// <summary>
    /// Floating and None have no Display or DisplayGraphic attributes, unlike Left and Right.
    /// </summary>
    Floating = 2,

    None = 3,
}
