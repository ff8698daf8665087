/*
 * Exposes the names in an IdentifierConfiguration to scripts under snake_case property names, and
 * each property passes the read straight through to the wrapped configuration.
 */
using ELBELIA.Devices;
using System;

namespace ELBELIA.Plugins.Scripting
{
    /// <summary>
    /// The identifier names as a script sees them (the "identifiers" variable).
    /// </summary>
    public class ScriptIdentifierConfiguration
    {
        private readonly IdentifierConfiguration _identifiers;

        public ScriptIdentifierConfiguration(IdentifierConfiguration identifiers)
        {
            // Null is rejected at construction, so none of the getters need a check.
            _identifiers = identifiers ?? throw new ArgumentNullException(nameof(identifiers));
        }

        /// <summary>
        /// Each access reads the wrapped configuration again, so scripts see its current values and
        /// no copy taken at construction.
        /// </summary>
        public string range_row_display_name => _identifiers.RangeRowDisplayName;

        public string plot_id_display_name => _identifiers.PlotIdDisplayName;

        public string id1_name => _identifiers.Id1Name;

        public string id1_display_name => _identifiers.Id1DisplayName;

        public string id2_name => _identifiers.Id2Name;

        public string id2_display_name => _identifiers.Id2DisplayName;

        public string id3_name => _identifiers.Id3Name;

        public string id3_display_name => _identifiers.Id3DisplayName;
    }
}
