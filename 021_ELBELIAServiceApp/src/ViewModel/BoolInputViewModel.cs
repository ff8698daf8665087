/*
 * Specialises the generic input view model for a named, optionally validated boolean value.
 */
using System;

namespace ELBELIA.ServiceApp.ViewModel
{
    public class BoolInputViewModel(
        string name,
        bool savedValue,
        Predicate<bool>? validator = null) : InputViewModelBase<bool>(name, savedValue, validator)
    {
    }
}
