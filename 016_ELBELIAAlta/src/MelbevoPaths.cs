/*
 * Gives the folders of two program versions. Current puts application data under the local
 * application data folder and maps under common documents, while Previous uses folders under
 * Locations.AppDataRoot. GetSpecialPath derives the other folders from those roots plus a
 * migration folder name. MelbevoPathsProvider hands out the two static instances as a singleton.
 * MelbevoFileKind recognises files by extension and stands for its first extension wherever a
 * string is wanted.
 */
using System.IO;
using DorneBex.Core;
using DorneBex.Core.IO;

namespace ELBELIA.Alta;

/// <summary>
/// The folders of one Melbevo version: <see cref="Current"/> for this version and
/// <see cref="Previous"/> for the version 4 layout under <see cref="Locations.AppDataRoot"/>.
/// </summary>
public sealed class MelbevoPaths
{
    /// <summary>
    /// MapProjectFile accepts both the ".db" kind and the Locations.MapFileExtension kind, and
    /// converts to ".db".
    /// </summary>
    public static readonly MelbevoFileKind DataSyncMapProjectFile = new(".db");
    public static readonly MelbevoFileKind LegacyMapProjectFile = new(Locations.MapFileExtension);
    public static readonly MelbevoFileKind MapProjectFile = new(".db", Locations.MapFileExtension);

    public static MelbevoPaths Current { get; } = new(
        new DirectoryPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AllaLix", "Melbevo")),
        new DirectoryPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Melbevo", "Maps")),
        "MigrationV4");

    /// <summary>
    /// Previous keeps maps inside its application data folder, so its Maps and
    /// CommonDocumentsMelbevoMaps paths name the same folder.
    /// </summary>
    public static MelbevoPaths Previous { get; } = new(
        new DirectoryPath(Locations.AppDataRoot),
        new DirectoryPath(Path.Combine(Locations.AppDataRoot, "Maps")),
        "System");

    private readonly DirectoryPath _applicationData;
    private readonly DirectoryPath _commonDocumentsMaps;
    /// <summary>
    /// The last folder of the AppDataMelbevoMigrationV4 path: "MigrationV4" for Current and
    /// "System" for Previous.
    /// </summary>
    private readonly string _migrationFolderName;

    public MelbevoPaths(DirectoryPath applicationData, DirectoryPath commonDocumentsMaps, string migrationFolderName)
    {
        _applicationData = applicationData;
        _commonDocumentsMaps = commonDocumentsMaps;
        _migrationFolderName = migrationFolderName;
    }

    public enum SpecialPath
    {
        ApplicationData,
        Logs,
        Maps,
        CommonDocumentsMelbevoMaps,
        AppDataMelbevoMigrationV4
    }

    /// <summary>
    /// The folder is not created here.
    /// </summary>
    public DirectoryPath GetSpecialPath(SpecialPath specialPath) => specialPath switch
    {
        SpecialPath.ApplicationData => _applicationData,
        SpecialPath.Logs => _applicationData.Combine("Logs"),
        SpecialPath.Maps => _applicationData.Combine("Maps"),
        SpecialPath.CommonDocumentsMelbevoMaps => _commonDocumentsMaps,
        SpecialPath.AppDataMelbevoMigrationV4 => _applicationData.Combine(_migrationFolderName),
        _ => throw new ArgumentOutOfRangeException(nameof(specialPath), specialPath, null)
    };
}

/// <summary>
/// A kind of Melbevo file, known by its extensions; converts to its first extension.
/// </summary>
public sealed class MelbevoFileKind
{
    private readonly string[] _extensions;

    /// <summary>
    /// At least one extension is needed; with none, Extension and the string conversion throw.
    /// </summary>
    public MelbevoFileKind(params string[] extensions) => _extensions = extensions;

    public string Extension => _extensions[0];

    /// <summary>
    /// Compares against Path.GetExtension, which includes the dot, so extensions must be given with
    /// their dot. Only the last extension counts, so "map.db.bak" doesn't match ".db".
    /// </summary>
    public bool MatchesExtension(string fileName) =>
        _extensions.Any(e => string.Equals(Path.GetExtension(fileName), e, StringComparison.OrdinalIgnoreCase));

    public bool MatchesExtension(FilePath filePath) => MatchesExtension(filePath.FullPath);

    public static implicit operator string(MelbevoFileKind kind) => kind.Extension;

    public override string ToString() => Extension;
}

/// <summary>
/// Gives the paths of this Melbevo version and of the version before it.
/// </summary>
public interface IMelbevoPathsProvider
{
    MelbevoPaths Current { get; }

    MelbevoPaths PreviousVersion { get; }
}

/// <summary>
/// Both properties return the same static instances on every call.
/// </summary>
[Injectable<IMelbevoPathsProvider>(InjectAs.Singleton)]
public sealed class MelbevoPathsProvider : IMelbevoPathsProvider
{
    public MelbevoPaths Current => MelbevoPaths.Current;

    public MelbevoPaths PreviousVersion => MelbevoPaths.Previous;
}
