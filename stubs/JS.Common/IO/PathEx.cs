// Stand-in for JS.Common.IO.PathEx: IPath over System.IO.Path.
using System.IO;

namespace JS.Common.IO
{
    public class PathEx : IPath
    {
        public string Combine(params string[] paths) => Path.Combine(paths);

        public string GetFullPath(string path) => Path.GetFullPath(path);
    }
}
