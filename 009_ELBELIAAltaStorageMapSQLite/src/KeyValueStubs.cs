using System.Globalization;

namespace ELBELIA.Alta.Storage.Map.SQLite
{
    /// <summary>
    /// Converters between KeyValue's stored text and the values kept under the keys.
    /// </summary>
    internal static class KeyValueStubs
    {
        public static string StringOut(string value)
        {
            return value;
        }

        public static int IntOut(string value)
        {
            return int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public static string IntIn(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
