// Stands in for the NotNull sequence helper of the maker's core library: the items of a sequence that are not null.
using System.Collections.Generic;
using System.Linq;

namespace DorneBex.Core
{
    public static class EnumerableNotNullExtensions
    {
        public static IEnumerable<T> NotNull<T>(this IEnumerable<T?> source) where T : class => source.Where(item => item is not null)!;
    }
}
