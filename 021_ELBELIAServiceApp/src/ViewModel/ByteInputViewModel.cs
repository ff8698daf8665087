/*
 * Specialises the generic input view model for a named byte value, with an optional validator.
 */
using System;
using GalaSoft.MvvmLight;

namespace ELBELIA.ServiceApp.ViewModel
{
    public class ByteInputViewModel(
        string name,
        byte savedValue,
        Predicate<byte>? validator = null) : InputViewModelBase<byte>(name, savedValue, validator)
    {
    }
}
