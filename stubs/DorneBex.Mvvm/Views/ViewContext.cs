// Stands in for DorneBex.Mvvm.ViewContext of the maker's MVVM library: names a group of screens whose view models live and are cleaned together.
using System;

namespace DorneBex.Mvvm
{
    public class ViewContext : IEquatable<ViewContext>
    {
        public static readonly ViewContext Any = new("Any");

        public static readonly ViewContext Application = new("Application");

        public static readonly ViewContext CleanOnMain = new("CleanOnMain");

        public static readonly ViewContext None = new("None");

        public ViewContext(string name)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public string Name { get; }

        public bool Equals(ViewContext? other) => other is not null && string.Equals(Name, other.Name, StringComparison.Ordinal);

        public override bool Equals(object? obj) => obj is ViewContext other && Equals(other);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(Name);

        public override string ToString() => Name;

        public static bool operator ==(ViewContext? left, ViewContext? right) => Equals(left, right);

        public static bool operator !=(ViewContext? left, ViewContext? right) => !Equals(left, right);
    }
}
