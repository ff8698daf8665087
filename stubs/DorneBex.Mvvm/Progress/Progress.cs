// Stands in for DorneBex.Mvvm.Progress of the maker's MVVM library: a progress value from 0 to 1, or indeterminate.
using System;

namespace DorneBex.Mvvm
{
    public readonly struct Progress : IEquatable<Progress>
    {
        private Progress(double? ratio)
        {
            Ratio = ratio;
        }

        public static Progress Indeterminate => new(null);

        public static Progress Complete => new(1d);

        /// <summary>The fraction done, 0 to 1; null while indeterminate.</summary>
        public double? Ratio { get; }

        public bool IsIndeterminate => Ratio == null;

        public int? Percentage => Ratio == null ? null : (int)Math.Round(Ratio.Value * 100);

        public static Progress FromRatio(double ratio) => new(Math.Clamp(ratio, 0d, 1d));

        /// <summary>The share of <paramref name="total"/> completed; indeterminate when the total is not known (zero or less).</summary>
        public static Progress FromRatio(long completed, long total) => total > 0 ? FromRatio((double)completed / total) : Indeterminate;

        public static Progress FromPercentage(int percentage) => FromRatio(percentage / 100d);

        public bool Equals(Progress other) => Nullable.Equals(Ratio, other.Ratio);

        public override bool Equals(object? obj) => obj is Progress other && Equals(other);

        public override int GetHashCode() => Ratio.GetHashCode();

        public static bool operator ==(Progress left, Progress right) => left.Equals(right);

        public static bool operator !=(Progress left, Progress right) => !left.Equals(right);

        public override string ToString() => Ratio == null ? "Indeterminate" : $"{Percentage}%";
    }
}
