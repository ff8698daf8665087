// Stand-in for JS.Common.IO.DirectoryEx: IDirectory over the local disk.
using System.IO;

namespace JS.Common.IO
{
    public class DirectoryEx : IDirectory
    {
        public bool Exists(string path) => Directory.Exists(path);

        public void CreateDirectory(string path) => Directory.CreateDirectory(path);

        public string[] GetFiles(string path, string searchPattern) => Directory.GetFiles(path, searchPattern);

        public string[] GetFiles(string path, string searchPattern, bool recursive) =>
            Directory.GetFiles(path, searchPattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
    }
}
