/*
 * Lets callers look up a map value by a single data key and get a ValueTask back. Each method
 * splits the key into its name, plot key and, for traits, repeat day, calls the extractor's
 * matching lookup and wraps the extractor's result in a ValueTask. Trait lookups always compare
 * names exactly; identifier lookups default to exact matching but accept another comparison.
 */
using System.Threading.Tasks;
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.Storage.Map
{
    /// <summary>
    /// The program's forms of the data extractor's lookups: by data key, awaitable.
    /// </summary>
    public static class MapDataExtractorExtensions
    {
        public static ValueTask<string> GetIdentifierValue(this IMapDataExtractor extractor, IdentifierDataKey key,
            StringFilterComparison comparison = StringFilterComparison.IsExactly) =>
            new ValueTask<string>(extractor.GetIdentifierValue(key.IdentifierName, key.PlotKey, comparison));

        public static ValueTask<string> GetTraitValue(this IMapDataExtractor extractor, TraitDataKey key) =>
            new ValueTask<string>(extractor.GetTraitValue(key.TraitName, key.PlotKey, StringFilterComparison.IsExactly, key.RepetitiveId));

        /// <summary>
        /// The format text is passed as the extractor's named formatString argument, not as a
        /// positional one.
        /// </summary>
        public static ValueTask<string> GetTraitValue(this IMapDataExtractor extractor, TraitDataKey key, string format) =>
            new ValueTask<string>(extractor.GetTraitValue(key.TraitName, key.PlotKey, StringFilterComparison.IsExactly, key.RepetitiveId, formatString: format));

        public static ValueTask<string> GetTraitValue(this IMapDataExtractor extractor, TraitDataKey key,
            ELBELIA.Devices.DeviceProperties.IDevicePropertyValueFormatter formatter) =>
            new ValueTask<string>(extractor.GetTraitValue(key.TraitName, key.PlotKey, formatter, StringFilterComparison.IsExactly, key.RepetitiveId));
    }
}
