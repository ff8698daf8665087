/*
 * Offers every member of enum T as the list of choices for a setting.
 */
using System;

namespace ELBELIA.Samples.ViewModel
{
	public class EnumInputViewModel<T> : InputViewModelBase<T>
	{
		public EnumInputViewModel(string name, T savedValue, Predicate<T> validator = null)
			: base(name, savedValue, validator)
		{
			Values = (T[]) Enum.GetValues(typeof(T));
		}

		public T[] Values { get; }
	}
}
