using DorneBex.Core.IO;

namespace ELBELIA.Alta
{
    /// <summary>
    /// Names a map project: a cloud project (name and project id) or a legacy map file, whose id
    /// is the file's full path.
    /// </summary>
    public sealed record MapProjectIdentifier
    {
        private readonly FilePath _legacyFile;

        public MapProjectIdentifier(string name, string projectId)
        {
            Name = name;
            Id = projectId;
        }

        public MapProjectIdentifier(string mapName, FilePath legacyFile)
            : this(mapName, legacyFile.FullPath)
        {
            _legacyFile = legacyFile;
        }

        public string Name { get; }

        public string Id { get; }

        public static MapProjectIdentifier ForLegacyFile(FilePath legacyFile) => new(legacyFile.NameWithoutExtension, legacyFile);

        public bool TryGetLegacyFilePath(out FilePath path)
        {
            path = _legacyFile;
            return path != null;
        }

        public override string ToString() => Name;
    }
}
