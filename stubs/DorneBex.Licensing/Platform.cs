// Stands in for DorneBex.Licensing.Platform (the maker's licensing library): an ordered licensing level, compared with < and >.
using System.Reflection;

namespace DorneBex.Licensing;

public class Platform : IComparable<Platform>
{
    private static readonly Dictionary<Type, List<Platform>> Levels = new();
    private readonly Type? _type;
    private string? _name;

    /// <summary>
    /// Each platform made for a type takes the next level of that type, in the order they are made.
    /// </summary>
    protected Platform(Type type)
    {
        _type = type;
        lock (Levels)
        {
            if (!Levels.TryGetValue(type, out var list))
            {
                Levels[type] = list = new List<Platform>();
            }

            Level = list.Count;
            list.Add(this);
        }
    }

    /// <summary>
    /// Takes the level of the platform of that name (its static field's name).
    /// </summary>
    protected Platform(string name)
    {
        lock (Levels)
        {
            var match = Levels.Values.SelectMany(l => l).FirstOrDefault(p => string.Equals(p.ToString(), name, StringComparison.OrdinalIgnoreCase))
                        ?? throw new ArgumentException($"Unknown platform '{name}'", nameof(name));
            _type = match._type;
            _name = match.ToString();
            Level = match.Level;
        }
    }

    public int Level { get; }

    public int CompareTo(Platform? other) => other is null ? 1 : Level.CompareTo(other.Level);

    public static bool operator >(Platform? left, Platform? right) => left is not null && left.CompareTo(right) > 0;

    public static bool operator <(Platform? left, Platform? right) => right > left;

    public override string ToString()
    {
        return _name ??= _type?.GetFields(BindingFlags.Public | BindingFlags.Static)
                             .FirstOrDefault(f => ReferenceEquals(f.GetValue(null), this))?.Name
                         ?? $"{_type?.Name}{Level}";
    }
}
