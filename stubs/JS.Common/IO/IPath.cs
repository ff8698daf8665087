// Stand-in for JS.Common.IO.IPath: the path operations of the injectable file system.
namespace JS.Common.IO
{
    public interface IPath
    {
        string Combine(params string[] paths);

        string GetFullPath(string path);
    }
}
