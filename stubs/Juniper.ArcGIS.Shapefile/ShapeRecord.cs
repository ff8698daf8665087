// Stands in for the Juniper shapefile reader's record (Juniper.ArcGIS.Shapefile): one shape and its attribute values.
using NetTopologySuite.Geometries;

namespace Juniper.ArcGIS.Shapefile;

public sealed record ShapeRecord(Geometry Geometry, IReadOnlyDictionary<string, object?> Attributes);
