using System.IO;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Properties;
using JS.Common.Csv;
using JS.Common.IO;

namespace ELBELIA.Alta.Core.Logging;

/// <summary>
/// Appends one CSV row per call to a file, as the backup log writes it.
/// </summary>
public sealed class CsvWriter : ICsvWriter
{
    private readonly ISettings _settings;
    private string? _filePath;

    public CsvWriter(ISettings settings)
    {
        _settings = settings;
    }

    public void Initialize(string filePath) => Initialize(filePath, null);

    /// <summary>
    /// The backup log folder of the settings is made when it is missing; any other parent folder
    /// must exist.
    /// </summary>
    public void Initialize(string filePath, FileSystem? fileSystem)
    {
        var directory = string.IsNullOrEmpty(filePath) ? null : Path.GetDirectoryName(Path.GetFullPath(filePath));
        if (directory != null && !string.IsNullOrEmpty(_settings?.BackupLogDirectory)
            && string.Equals(Path.TrimEndingDirectorySeparator(Path.GetFullPath(_settings.BackupLogDirectory)), Path.TrimEndingDirectorySeparator(directory), StringComparison.OrdinalIgnoreCase))
        {
            Directory.CreateDirectory(directory);
        }

        if (directory == null || !(fileSystem?.Directory.Exists(directory) ?? Directory.Exists(directory)))
        {
            throw new IOException(Resource.CsvWriter_Initialize_The_parent_directory_does_not_exist_or_the_provided_filepath_was_empty);
        }

        _filePath = filePath;
    }

    public void Write(IList<string> fields)
    {
        if (_filePath == null)
        {
            throw new InvalidOperationException("The CSV writer must be initialized before writing");
        }

        File.AppendAllText(_filePath, CsvExporter.GetDelimitedCsvRow(fields) + Environment.NewLine);
    }
}
