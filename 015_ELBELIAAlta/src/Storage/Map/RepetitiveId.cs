using System;

namespace ELBELIA.Alta.Storage.Map
{
    /// <summary>
    /// The repeat day of a repetitive trait's reading (the date part only), or None for a trait
    /// that is not repetitive. Converts to and from the DateTime? that keys and storage take.
    /// </summary>
    public readonly struct RepetitiveId : IEquatable<RepetitiveId>
    {
        private readonly DateTime? _date;

        public RepetitiveId(DateTime? date)
        {
            _date = date?.Date;
        }

        public static RepetitiveId None => default;

        public static RepetitiveId Today => new RepetitiveId(DateTime.Now);

        public bool IsNone => !_date.HasValue;

        public DateTime? Value => _date;

        public static implicit operator DateTime?(RepetitiveId id) => id._date;

        public static implicit operator RepetitiveId(DateTime? date) => new RepetitiveId(date);

        public bool Equals(RepetitiveId other) => _date == other._date;

        public override bool Equals(object obj) => obj is RepetitiveId other && Equals(other);

        public override int GetHashCode() => _date.GetHashCode();

        public static bool operator ==(RepetitiveId left, RepetitiveId right) => left.Equals(right);

        public static bool operator !=(RepetitiveId left, RepetitiveId right) => !left.Equals(right);

        public override string ToString() => _date?.ToShortDateString() ?? string.Empty;
    }
}
