/*
 * Gives scripts plot-level lookups by turning a range and row pair into a PlotKey and forwarding
 * each call to the wrapped IMapDataExtractor, returning its string unchanged.
 */
using System;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Plugins.Scripting
{
    public class ScriptMapDataExtractor
    {
        #region Fields

        private readonly IMapDataExtractor _extractor;

        #endregion Fields

        #region Constructors

        public ScriptMapDataExtractor(IMapDataExtractor extractor)
        {
            _extractor = extractor;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The defaults let scripts pass only identifier, range and row: comparison is ordinal
        /// case-sensitive and format is empty.
        /// </summary>
        public string get_identifier_value(string identifier, int range, int row, StringFilterComparison comparison = StringFilterComparison.OrdinalCaseSensitive, string format = "")
        {
            return _extractor.GetIdentifierValue(identifier, new PlotKey(range, row), comparison, format);
        }

        public string get_trait_value(string trait, int range, int row, StringFilterComparison comparison = StringFilterComparison.OrdinalCaseSensitive,
            DateTime? rep_id = null, int cycle = 0, string format = "")
        {
            // rep_id and cycle pass through as given; when omitted they are null and 0.
            return _extractor.GetTraitValue(trait, new PlotKey(range, row), comparison, rep_id, cycle, format);
        }
        #endregion Methods
    }
}
