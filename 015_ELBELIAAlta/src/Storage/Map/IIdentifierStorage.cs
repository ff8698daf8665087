/*
 * Identifier definitions are looked up by name, and their per-plot values are addressed by
 * IdentifierDataKey. Values are written one at a time in four typed forms, or in bulk for one
 * identifier.
 */
using System;
using System.Collections.Generic;
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.Storage.Map
{
    /// <summary>
    /// Identifiers of a map and their values per plot.
    /// </summary>
    public interface IIdentifierStorage
    {
        void DeleteIdentifier(string identifierName);

        void DeleteIdentifierData(IdentifierDataKey identifierDataKey);

        IList<PlotKey> FindPlotsByStringIdentifier(string identifierName, string filterValue, StringFilterComparison comparison);

        IList<Identifier> GetAllIdentifiers();

        Identifier GetIdentifier(string identifierName);

        IdentifierData GetIdentifierData(IdentifierDataKey identifierDataKey);

        IList<IdentifierData> GetIdentifierDataForPlot(PlotKey plotKey);

        void SaveIdentifier(Identifier identifier);

        /// <summary>
        /// Bulk form: one identifier's values keyed by plot. progressHandler takes no arguments, so
        /// it can signal that progress was made but not how much.
        /// </summary>
        void SaveIdentifierData(string identifierName, Dictionary<PlotKey, string> values, Action progressHandler);

        void SaveIdentifierData(string value, IdentifierDataKey identifierDataKey);

        void SaveIdentifierData(DateTime value, IdentifierDataKey identifierDataKey);

        void SaveIdentifierData(double value, IdentifierDataKey identifierDataKey);

        void SaveIdentifierData(int value, IdentifierDataKey identifierDataKey);
    }
}
