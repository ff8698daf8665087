/*
 * Concrete string input; name, saved value and optional validator go straight to the base.
 */
using System;

namespace ELBELIA.ServiceApp.ViewModel
{
	public class TextInputViewModel : InputViewModelBase<string>
	{
		public TextInputViewModel(
			string name,
			string savedValue,
			Predicate<string> validator = null)
			: base(name, savedValue, validator) { }
	}
}
