using System;

namespace DorneBex.Core;

/// <summary>
/// The generic form of <see cref="AutoViewAttribute"/>: marks a view class with the view model type it shows.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
internal sealed class AutoViewAttribute<TViewModel> : Attribute
{
	public Type ViewModelType => typeof(TViewModel);
}
