/*
 * Declares marker attributes that carry only the values given to their constructors, exposed as
 * read-only properties. None of them holds any logic.
 */
using System;

namespace DorneBex.Core;

/// <summary>
/// Allowed once per class and not inherited, so a subclass of a marked view does not count as
/// marked.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
internal sealed class AutoViewAttribute : Attribute
{
	public AutoViewAttribute(Type viewModelType)
		=> ViewModelType = viewModelType;

	public Type ViewModelType { get; }
}

/// <summary>
/// Records the decorated type. It is allowed once per class, so a class names only one decoratee.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
internal sealed class DecoratorAttribute : Attribute
{
	public DecoratorAttribute(Type type)
		=> DecorateeType = type;

	public Type DecorateeType { get; }
}

/// <summary>
/// Applied to the assembly, at most once. Namespace may be null.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
internal sealed class CompositionRootAttribute : Attribute
{
	public string CompositionRootName { get; }
	public string? Namespace { get; }
	public CompositionRootAttribute(string compositionRootName, string? @namespace)
	{
		CompositionRootName = compositionRootName;
		Namespace = @namespace;
	}
}

/// <summary>
/// AllowMultiple lets one type carry several of these, each with its own InjectAs value.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = true, Inherited = false)]
internal sealed class InjectableAttribute : Attribute
{
	public InjectAs InjectionType { get; }

	public InjectableAttribute(InjectAs injectionType)
		=> InjectionType = injectionType;
}

/// <summary>
/// Generic form naming the service as TService. It is also repeatable, so a type can be listed
/// under several services.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = true, Inherited = false)]
internal sealed class InjectableAttribute<TService> : Attribute
{
	public InjectAs InjectionType { get; }

	public InjectableAttribute(InjectAs injectionType)
		=> InjectionType = injectionType;
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
internal sealed class InjectableCompositionAttribute : Attribute
{
	public InjectableCompositionAttribute() { }
}

/// <summary>
/// Takes no arguments, so its presence on a field or property is the whole signal.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
internal sealed class ReactivePropertyAttribute : Attribute
{
	public ReactivePropertyAttribute() { }
}
