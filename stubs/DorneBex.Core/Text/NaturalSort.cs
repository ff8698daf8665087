// Stands in for DorneBex.Core.NaturalSort of the maker's core library: compares strings with their digit runs taken as numbers ("abc2" < "abc10").
using System;

namespace DorneBex.Core
{
    public static class NaturalSort
    {
        /// <summary>Null sorts first; letters compare case-insensitively, then ordinally to break ties.</summary>
        public static int Compare(string? x, string? y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x is null) return -1;
            if (y is null) return 1;

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int si = i, sj = j;
                    while (si < x.Length && x[si] == '0') si++;
                    while (sj < y.Length && y[sj] == '0') sj++;
                    int ei = si, ej = sj;
                    while (ei < x.Length && char.IsDigit(x[ei])) ei++;
                    while (ej < y.Length && char.IsDigit(y[ej])) ej++;
                    var byLength = (ei - si).CompareTo(ej - sj);
                    if (byLength != 0) return byLength;
                    var byDigits = string.CompareOrdinal(x, si, y, sj, ei - si);
                    if (byDigits != 0) return byDigits;
                    i = ei;
                    j = ej;
                    continue;
                }

                var byChar = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
                if (byChar != 0) return byChar;
                i++;
                j++;
            }

            var byRest = (x.Length - i).CompareTo(y.Length - j);
            return byRest != 0 ? byRest : string.CompareOrdinal(x, y);
        }
    }
}
