// Stands in for DorneBex.Core.IO.FilePath of the maker's core library: an immutable path to a file.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace DorneBex.Core.IO
{
    public sealed class FilePath : IEquatable<FilePath>
    {
        public FilePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("A file path is required.", nameof(path));
            FullPath = path;
        }

        public string FullPath { get; }

        public string Name => Path.GetFileName(FullPath);

        public string FileName => Name;

        public string NameWithoutExtension => Path.GetFileNameWithoutExtension(FullPath);

        public string Extension => Path.GetExtension(FullPath);

        public bool HasExtension(string extension) => MatchesExtension(extension);

        /// <summary>True when the file lies inside that folder, at any depth.</summary>
        public bool HasParent(DirectoryPath parent) => Path.GetFullPath(FullPath).StartsWith(Path.TrimEndingDirectorySeparator(Path.GetFullPath(parent.FullPath)) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);

        public DirectoryPath Parent => new(Path.GetDirectoryName(Path.GetFullPath(FullPath))!);

        public bool Exists => File.Exists(FullPath);

        public DateTime LastWriteTime => File.GetLastWriteTime(FullPath);

        public bool MatchesExtension(string extension)
        {
            var wanted = extension.StartsWith('.') ? extension : "." + extension;
            return string.Equals(Extension, wanted, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Same folder and extension, other name: "appsettings.json" with "appsettings.Production" is "appsettings.Production.json".</summary>
        public FilePath WithName(string name)
        {
            var fileName = name.EndsWith(Extension, StringComparison.OrdinalIgnoreCase) ? name : name + Extension;
            return new(!string.IsNullOrEmpty(Path.GetDirectoryName(FullPath)) ? Path.Combine(Path.GetDirectoryName(FullPath)!, fileName) : fileName);
        }

        public FilePath WithExtension(string extension) => new(Path.ChangeExtension(FullPath, extension));

        public FilePath WithParent(DirectoryPath parent) => parent.CombineWithFilePath(Name);

        public Stream OpenRead() => File.OpenRead(FullPath);

        public Stream Create() => File.Create(FullPath);

        public void Delete() => File.Delete(FullPath);

        public bool TryDelete()
        {
            try
            {
                File.Delete(FullPath);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public FilePath Copy(FilePath destination, bool overwrite = false)
        {
            File.Copy(FullPath, destination.FullPath, overwrite);
            return destination;
        }

        public FilePath Move(FilePath destination, bool overwrite = false)
        {
            File.Move(FullPath, destination.FullPath, overwrite);
            return destination;
        }

        public async Task<FilePath> CopyToAsync(FilePath destination, bool overwrite = false, CancellationToken cancellationToken = default)
        {
            await using var source = File.OpenRead(FullPath);
            await using var target = new FileStream(destination.FullPath, overwrite ? FileMode.Create : FileMode.CreateNew);
            await source.CopyToAsync(target, cancellationToken).ConfigureAwait(false);
            return destination;
        }

        public async Task<FilePath> MoveToAsync(FilePath destination, bool overwrite = false, CancellationToken cancellationToken = default)
        {
            await CopyToAsync(destination, overwrite, cancellationToken).ConfigureAwait(false);
            File.Delete(FullPath);
            return destination;
        }

        /// <summary>Moves the file into the folder under the new name; the extension is kept.</summary>
        public Task<FilePath> MoveToAsync(DirectoryPath directory, string nameWithoutExtension, CancellationToken cancellationToken = default)
            => MoveToAsync(directory.CombineWithFilePath(nameWithoutExtension + Path.GetExtension(FullPath)), false, cancellationToken);

        public static bool IsPathValid(string path) => ValidatePath(path, out _);

        public static bool ValidatePath(string path, out string? error)
        {
            error = null;
            if (string.IsNullOrWhiteSpace(path)) error = "The path is empty.";
            else if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0) error = "The path contains invalid characters.";
            else if (Path.GetFileName(path).IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) error = "The file name contains invalid characters.";
            return error == null;
        }

        public static bool IsSamePath(FilePath? a, FilePath? b, StringComparison comparison = StringComparison.Ordinal)
            => a is null || b is null ? ReferenceEquals(a, b) : string.Equals(Path.GetFullPath(a.FullPath), Path.GetFullPath(b.FullPath), comparison);

        public static implicit operator string(FilePath path) => path.FullPath;

        public static explicit operator FilePath(string path) => new(path);

        public bool Equals(FilePath? other) => other is not null && string.Equals(FullPath, other.FullPath, StringComparison.Ordinal);

        public override bool Equals(object? obj) => obj is FilePath other && Equals(other);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(FullPath);

        public static bool operator ==(FilePath? left, FilePath? right) => Equals(left, right);

        public static bool operator !=(FilePath? left, FilePath? right) => !Equals(left, right);

        public override string ToString() => FullPath;
    }
}
