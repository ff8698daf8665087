// Stands in for the file sharing types of DorneBex.Core.IO in the maker's core library: a file handed to the program and what it may do with it.
using System;
using System.IO;
using System.Threading.Tasks;

namespace DorneBex.Core.IO
{
    public interface IShareService
    {
        Task HandleSharedFile(SharedFile sharedFile, ShareAction shareAction);

        Task ShareFile(FilePath file);

        ShareHandleability DetermineShareHandleability(FilePath file);
    }

    public enum ShareAction
    {
        View,
        Import,
        Map,
    }

    public enum ShareHandleability
    {
        CannotHandle,
        NotPossible,
        Possible,
        ForegroundHandle,
    }

    public sealed class SharedFile
    {
        public SharedFile(Uri uri, string? contentType, string fileName, Stream stream)
        {
            Uri = uri;
            ContentType = contentType;
            FileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
            Stream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        public Uri Uri { get; }

        public string? ContentType { get; }

        public string FileName { get; }

        public Stream Stream { get; }

        public bool MatchesExtension(string extension)
        {
            var wanted = extension.StartsWith('.') ? extension : "." + extension;
            return string.Equals(Path.GetExtension(FileName), wanted, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString() => Uri.ToString();
    }
}
