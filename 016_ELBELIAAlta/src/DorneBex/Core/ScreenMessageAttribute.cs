using System;

namespace DorneBex.Core;

/// <summary>
/// Marks a class as one that displays screen messages.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
internal sealed class ScreenMessageAttribute : Attribute
{
}
