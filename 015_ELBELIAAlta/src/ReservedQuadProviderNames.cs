/*
 * Names of the quad screen's providers; Spatial is "Map" here but "Plot" among the harvest button
 * names.
 */
namespace ELBELIA.Alta
{
    public static class ReservedQuadProviderNames
    {
        public const string Spatial = "Map";
        public const string List = "List";
        public const string Notes = "Notes";
        public const string Graph = "Graph";
        public const string GraphInfo = "GraphInfo";
        public const string Diagnostics = "Diagnostics";
        public const string TenKey = "TenKey";

    }
}
