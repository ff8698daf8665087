// Stands in for the ForEach sequence helper of the maker's core library (namespace System.Linq, where every 016 caller sees it).
using System.Collections.Generic;

namespace System.Linq
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source) action(item);
        }
    }
}
