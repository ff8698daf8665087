// Stands in for DorneBex.Core.IO.DirectoryPath of the maker's core library: an immutable path to a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DorneBex.Core.IO
{
    public sealed class DirectoryPath : IEquatable<DirectoryPath>
    {
        public DirectoryPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("A directory path is required.", nameof(path));
            FullPath = path;
        }

        public string FullPath { get; }

        public string Name => Path.GetFileName(Path.TrimEndingDirectorySeparator(FullPath));

        public bool Exists => Directory.Exists(FullPath);

        public bool HasParent => Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(Path.GetFullPath(FullPath))) != null;

        public DirectoryPath Parent => new(Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(Path.GetFullPath(FullPath)))!);

        public FilePath CombineWithFilePath(string fileName) => new(Path.Combine(FullPath, fileName));

        public DirectoryPath Combine(string directoryName) => new(Path.Combine(FullPath, directoryName));

        public DirectoryPath Create()
        {
            Directory.CreateDirectory(FullPath);
            return this;
        }

        public DirectoryPath CreateDirectory(string name) => Combine(name).Create();

        /// <summary>Creates the folder if it is missing and returns it.</summary>
        public DirectoryPath Touch() => Create();

        public IEnumerable<FilePath> GetFiles(string searchPattern = "*", SearchOption option = SearchOption.TopDirectoryOnly)
            => Directory.Exists(FullPath) ? Directory.EnumerateFiles(FullPath, searchPattern, option).Select(f => new FilePath(f)) : Enumerable.Empty<FilePath>();

        public void Delete() => Directory.Delete(FullPath, false);

        public void DeleteRecursive() => Directory.Delete(FullPath, true);

        public static bool ValidatePath(string path, out string? error)
        {
            error = null;
            if (string.IsNullOrWhiteSpace(path)) error = "The path is empty.";
            else if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0) error = "The path contains invalid characters.";
            return error == null;
        }

        public static bool IsSamePath(DirectoryPath? a, DirectoryPath? b, StringComparison comparison = StringComparison.Ordinal)
            => a is null || b is null
                ? ReferenceEquals(a, b)
                : string.Equals(Path.TrimEndingDirectorySeparator(Path.GetFullPath(a.FullPath)), Path.TrimEndingDirectorySeparator(Path.GetFullPath(b.FullPath)), comparison);

        public static implicit operator string(DirectoryPath path) => path.FullPath;

        public static explicit operator DirectoryPath(string path) => new(path);

        public bool Equals(DirectoryPath? other) => other is not null && string.Equals(FullPath, other.FullPath, StringComparison.Ordinal);

        public override bool Equals(object? obj) => obj is DirectoryPath other && Equals(other);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(FullPath);

        public static bool operator ==(DirectoryPath? left, DirectoryPath? right) => Equals(left, right);

        public static bool operator !=(DirectoryPath? left, DirectoryPath? right) => !Equals(left, right);

        public override string ToString() => FullPath;
    }
}
