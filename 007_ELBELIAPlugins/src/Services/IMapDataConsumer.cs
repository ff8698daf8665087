/*
 * Holds a settable map data extractor and map context.
 */
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Plugins.Services
{
    public interface IMapDataConsumer
    {
        IMapDataExtractor Extractor { get; set; }
        MapContext MapContext { get; set; }
    }
}
