using System.ComponentModel.DataAnnotations;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// One page of the new map wizard.
/// </summary>
public abstract class NewMapStepViewModel : ViewModelBase
{
    /// <summary>
    /// Whether the page's values allow the wizard to go on.
    /// </summary>
    public virtual bool Validate()
        => Validator.TryValidateObject(this, new ValidationContext(this), null, validateAllProperties: true);
}
