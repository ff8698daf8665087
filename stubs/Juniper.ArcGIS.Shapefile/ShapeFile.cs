// Stands in for the Juniper shapefile reader (Juniper.ArcGIS.Shapefile): reads an Esri shapefile (.shp with its .dbf and .prj) through NetTopologySuite.IO.Esri.Shapefile.
using NetTopologySuite.IO.Esri.Shapefiles.Readers;

namespace Juniper.ArcGIS.Shapefile;

public sealed class ShapeFile
{
    private ShapeFile(IReadOnlyList<string> fieldNames, string? projection, IReadOnlyList<ShapeRecord> records)
    {
        FieldNames = fieldNames;
        Projection = projection;
        Records = records;
    }

    /// <summary>
    /// The attribute (.dbf) field names, in file order.
    /// </summary>
    public IReadOnlyList<string> FieldNames { get; }

    /// <summary>
    /// The coordinate system as well-known text (.prj), or null when the file has none.
    /// </summary>
    public string? Projection { get; }

    public IReadOnlyList<ShapeRecord> Records { get; }

    /// <summary>
    /// Reads every record that is not deleted; the reading runs off the calling thread.
    /// </summary>
    public static Task<ShapeFile> ReadAsync(string shpPath, CancellationToken cancellationToken = default)
    {
        return Task.Run(() =>
        {
            using var reader = NetTopologySuite.IO.Esri.Shapefile.OpenRead(shpPath, new ShapefileReaderOptions());
            var fieldNames = reader.Fields.Select(f => f.Name).ToList();
            var records = new List<ShapeRecord>();
            while (reader.Read(out var deleted))
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (deleted)
                {
                    continue;
                }

                records.Add(new ShapeRecord(reader.Geometry, reader.Fields.ToDictionary(f => f.Name, f => f.Value)));
            }

            return new ShapeFile(fieldNames, reader.Projection, records);
        }, cancellationToken);
    }
}
