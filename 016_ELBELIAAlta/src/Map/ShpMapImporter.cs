/*
 * Reads one shapefile, works out which attributes hold the range, the row and the field region
 * group, and then serves two later steps for one chosen group. ExtractMapInfo sizes the map from
 * the group's span of ranges and rows. Import writes each of the group's records into a map
 * storage as a plot. ReadFile must run first, because both steps read the shapefile and field
 * names it leaves in the instance fields. Groups are told apart by the trimmed text of the group
 * id attribute.
 */
using System.Globalization;
using System.IO;
using DorneBex.Core.IO;
using DorneBex.Mvvm;
using ELBELIA.Alta.Storage.Map;
using Juniper.ArcGIS.Shapefile;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.Map;

/// <summary>
/// Turns the plot shapes of one field region group of an Esri shapefile into a range/row map:
/// each record is a plot with "Range" and "Row" (or "Plot") attributes; its other attributes
/// become identifiers and its centre the plot's latitude and longitude.
/// </summary>
public class ShpMapImporter
{
    private static readonly string[] RangeFieldNames = { "Range" };
    /// <summary>
    /// Tried in this order, so a "Row" field wins over a "Plot" field wherever each sits in the
    /// file.
    /// </summary>
    private static readonly string[] RowFieldNames = { "Row", "Plot" };

    private readonly ILogger<ShpMapImporter> _logger;
    /// <summary>
    /// Null until ReadFile has read a file; ExtractMapInfo and Import throw
    /// InvalidOperationException while it is null.
    /// </summary>
    private ShapeFile? _shapeFile;
    private string? _rangeField;
    private string? _rowField;
    private string? _groupIdField;
    private string? _groupNameField;

    public ShpMapImporter(ILogger<ShpMapImporter> logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// The field region groups of the file read last: display name to group id.
    /// </summary>
    public IReadOnlyDictionary<string, string> FieldRegionGroupNameAndIds { get; private set; } = new Dictionary<string, string>();

    public async Task ReadFile(FilePath filePath, CancellationToken cancellationToken)
    {
        var shapeFile = await ShapeFile.ReadAsync(filePath, cancellationToken).ConfigureAwait(false);
        // Range and row fields are matched by whole name, ignoring case, and a missing one throws
        // InvalidDataException.
        _rangeField = FindField(shapeFile, RangeFieldNames)
            ?? throw new InvalidDataException(string.Format(CultureInfo.CurrentCulture, "The shapefile {0} has no Range attribute.", filePath.Name));
        _rowField = FindField(shapeFile, RowFieldNames)
            ?? throw new InvalidDataException(string.Format(CultureInfo.CurrentCulture, "The shapefile {0} has no Row attribute.", filePath.Name));
        // Group fields are matched by substring, ignoring case, and the first match in file order
        // wins.
        _groupNameField = shapeFile.FieldNames.FirstOrDefault(f => f.Contains("GroupName", StringComparison.OrdinalIgnoreCase));
        // When only one of the two group fields exists, it serves as both id and name, so each
        // group's name equals its id.
        _groupIdField = shapeFile.FieldNames.FirstOrDefault(f => f.Contains("GroupId", StringComparison.OrdinalIgnoreCase)) ?? _groupNameField;
        _groupNameField ??= _groupIdField;
        _shapeFile = shapeFile;

        var groups = new Dictionary<string, string>();
        foreach (var record in shapeFile.Records)
        {
            var id = GetGroupId(record);
            // A file without groups is one group, named after the file.
            var name = _groupNameField is null ? filePath.NameWithoutExtension : Text(record, _groupNameField);
            // TryAdd keeps the first id seen for a name, so two ids that share a display name show
            // as one entry. With no group fields, every record adds the file name with the empty
            // id, which makes one group.
            groups.TryAdd(name, id);
        }

        FieldRegionGroupNameAndIds = groups;
        _logger.LogInformation("Read {Count} shapes in {Groups} groups from {File}", shapeFile.Records.Count, groups.Count, filePath);
    }

    /// <summary>
    /// The map the group's plots span: its first range and row and its size.
    /// </summary>
    public Task<MapInfo> ExtractMapInfo(FilePath filePath, string groupId, string mapName, CancellationToken cancellationToken)
    {
        // The whole group is converted before the cancellation check, so cancellation is noticed
        // only after that pass.
        var positions = GetGroupRecords(groupId).Select(r => GetDisplayPosition(r)).ToList();
        cancellationToken.ThrowIfCancellationRequested();
        if (positions.Count == 0)
        {
            throw new InvalidDataException(string.Format(CultureInfo.CurrentCulture, "The shapefile {0} has no plots in the selected group.", filePath.Name));
        }

        // Example: ranges 3 to 7 and rows 2 to 4 give start (3, 2) and size 5 by 3. Gaps inside
        // the span still count toward the size.
        var startRange = positions.Min(p => p.Range);
        var startRow = positions.Min(p => p.Row);
        var mapInfo = new MapInfo(
            mapName.Trim(),
            new MapSize(positions.Max(p => p.Range) - startRange + 1, positions.Max(p => p.Row) - startRow + 1),
            new PlotPosition(startRange, startRow))
        {
            Description = filePath.Name,
            MapType = MapType.RangeRow,
        };
        return Task.FromResult(mapInfo);
    }

    /// <summary>
    /// Writes the group's plots, their range/row labels and attributes into the new map.
    /// </summary>
    public async Task Import(FilePath filePath, string groupId, IGeoMapStorage mapStorage, IProgressNotifier progressNotifier, CancellationToken cancellationToken)
    {
        // Materialised so that the progress count and the loop index agree; this call also throws
        // if ReadFile hasn't run.
        var records = GetGroupRecords(groupId).ToList();
        // Physical positions are worked out against the map info read back from the storage.
        var converter = new PhysicalToDisplayConverter(await mapStorage.GetMapInfo().ConfigureAwait(false));
        // The null-forgiving operator is covered by GetGroupRecords above, which has already
        // thrown if no file was read. Every attribute other than range, row and the group fields
        // becomes a string identifier.
        var attributeFields = _shapeFile!.FieldNames
            .Where(f => f != _rangeField && f != _rowField && f != _groupIdField && f != _groupNameField)
            .ToList();

        await mapStorage.DoInTransaction(async token =>
        {
            await mapStorage.SaveIdentifier(ReservedIdentifiers.RangeRowIdentifier).ConfigureAwait(false);
            foreach (var field in attributeFields)
            {
                await mapStorage.SaveIdentifier(new Identifier(field, DataType.String)).ConfigureAwait(false);
            }

            for (var i = 0; i < records.Count; i++)
            {
                token.ThrowIfCancellationRequested();
                var record = records[i];
                var display = GetDisplayPosition(record);
                var position = converter.CalculatePhysicalPosition(display);
                var centre = record.Geometry.Centroid;
                var plot = new Plot(position) { Status = PlotStatus.Active, Latitude = centre.Y, Longitude = centre.X };
                await mapStorage.SavePlot(plot).ConfigureAwait(false);
                // The label uses the display position, so range 4, row 12 gives "4, 12", while the
                // plot itself is keyed by its physical position.
                await mapStorage.SaveIdentifierData(
                    string.Format(CultureInfo.CurrentCulture, "{0}, {1}", display.Range, display.Row),
                    new IdentifierDataKey(ReservedIdentifiers.RangeRowIdentifier.Name, plot.Key)).ConfigureAwait(false);
                foreach (var field in attributeFields)
                {
                    var value = Text(record, field);
                    // Missing values, and values that are empty after trimming, write no
                    // identifier data for that plot.
                    if (!string.IsNullOrEmpty(value))
                    {
                        await mapStorage.SaveIdentifierData(value, new IdentifierDataKey(field, plot.Key)).ConfigureAwait(false);
                    }
                }

                // Example: the 3rd of 12 records reports 0.25. An empty group runs no iteration
                // and reports nothing.
                progressNotifier.UpdateProgress(Progress.FromRatio((i + 1) / (double)records.Count));
            }
        }, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// This isn't an iterator, so the null check runs at the call, while the filter runs on each
    /// enumeration.
    /// </summary>
    private IEnumerable<ShapeRecord> GetGroupRecords(string groupId)
    {
        if (_shapeFile is null)
        {
            throw new InvalidOperationException("ReadFile must run before the map is extracted.");
        }

        return _shapeFile.Records.Where(r => GetGroupId(r) == groupId);
    }

    /// <summary>
    /// With no group field, every record gets the empty id, which matches the single group that
    /// ReadFile lists.
    /// </summary>
    private string GetGroupId(ShapeRecord record) => _groupIdField is null ? string.Empty : Text(record, _groupIdField);

    /// <summary>
    /// A value that Convert.ToInt32 can't read with the invariant culture throws and stops the
    /// extract or the import.
    /// </summary>
    private PlotPosition GetDisplayPosition(ShapeRecord record)
        => new(
            Convert.ToInt32(record.Attributes[_rangeField!], CultureInfo.InvariantCulture),
            Convert.ToInt32(record.Attributes[_rowField!], CultureInfo.InvariantCulture));

    /// <summary>
    /// Tries the candidate names in order and returns the file's own spelling of the first one
    /// found, or null if none is found.
    /// </summary>
    private static string? FindField(ShapeFile shapeFile, IEnumerable<string> names)
        => names.Select(n => shapeFile.FieldNames.FirstOrDefault(f => string.Equals(f, n, StringComparison.OrdinalIgnoreCase))).FirstOrDefault(f => f is not null);

    /// <summary>
    /// A missing field or a null value gives an empty string; any other value is converted
    /// invariantly and trimmed.
    /// </summary>
    private static string Text(ShapeRecord record, string field)
        => Convert.ToString(record.Attributes.TryGetValue(field, out var value) ? value : null, CultureInfo.InvariantCulture)?.Trim() ?? string.Empty;
}
