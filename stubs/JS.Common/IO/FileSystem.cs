// Stand-in for JS.Common.IO.FileSystem: the file system seen through an object, so callers can be given another one.
namespace JS.Common.IO
{
    public class FileSystem
    {
        public FileSystem(IFile file, IDirectory directory, IPath path)
        {
            File = file;
            Directory = directory;
            Path = path;
        }

        public IFile File { get; }

        public IDirectory Directory { get; }

        public IPath Path { get; }
    }
}
