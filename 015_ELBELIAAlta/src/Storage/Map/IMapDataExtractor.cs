/*
 * Each read names a trait or identifier and a plot and returns a string. The name is matched by a
 * chosen comparison, defaulting to an exact match.
 */
using System;
using ELBELIA.Alta.Map;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Alta.Storage.Map
{
    /// <summary>
    /// Reads trait and identifier values of plots as display strings.
    /// </summary>
    public interface IMapDataExtractor
    {
        string GetIdentifierValue(string identifierName, PlotKey plotKey, StringFilterComparison identifierNameComparison = StringFilterComparison.IsExactly, string formatString = "");

        /// <summary>
        /// repetitiveId defaults to null and cycle to 0. formatString defaults to empty.
        /// </summary>
        string GetTraitValue(string traitName, PlotKey plotKey, StringFilterComparison traitNameComparison = StringFilterComparison.IsExactly, DateTime? repetitiveId = null, int cycle = 0, string formatString = "");

        /// <summary>
        /// The formatter takes the place of formatString in this form.
        /// </summary>
        string GetTraitValue(string traitName, PlotKey plotKey, IDevicePropertyValueFormatter formatter, StringFilterComparison traitNameComparison = StringFilterComparison.IsExactly, DateTime? repetitiveId = null, int cycle = 0);
    }
}
