/*
 * An editable setting whose choices, Values, are every member of enum T; a non-enum T throws in
 * the constructor.
 */
using System;

namespace ELBELIA.ServiceApp.ViewModel
{
    public class EnumInputViewModel<T> : InputViewModelBase<T>
    {
        public EnumInputViewModel(string name, T savedValue, Predicate<T> validator = null)
            : base(name, savedValue, validator)
        {
            Values = (T[])Enum.GetValues(typeof(T));
        }

        public T[] Values { get; }
    }
}
