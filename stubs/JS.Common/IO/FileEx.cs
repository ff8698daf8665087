// Stand-in for JS.Common.IO.FileEx: IFile over the local disk.
using System.IO;

namespace JS.Common.IO
{
    public class FileEx : IFile
    {
        public bool Exists(string path) => File.Exists(path);

        public string ReadAllText(string path) => File.ReadAllText(path);
    }
}
