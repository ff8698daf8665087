namespace ELBELIA.Alta
{
    /// <summary>
    /// Names a sub-map of a map project by its name; None (an empty name) is the whole map.
    /// </summary>
    public sealed record SubMapIdentifier(string Value)
    {
        public static SubMapIdentifier None { get; } = new(string.Empty);

        public bool IsNone => string.IsNullOrEmpty(Value);

        public static implicit operator string(SubMapIdentifier id) => id?.Value;

        public static implicit operator SubMapIdentifier(string value) => value == null ? null : new(value);

        public override string ToString() => Value;
    }
}
