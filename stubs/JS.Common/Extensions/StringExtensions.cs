// Stand-in for JS.Common.Extensions.StringExtensions (the maker's common library): string checks.
using System.IO;

namespace JS.Common.Extensions
{
    public static class StringExtensions
    {
        /// <summary>True when the text holds a character a file name may not hold.</summary>
        public static bool ContainsInvalidFileNameCharacters(this string value)
        {
            return value != null && value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0;
        }
    }
}
