// Stand-in for JS.Common.IO.IDirectory: the directory operations of the injectable file system.
namespace JS.Common.IO
{
    public interface IDirectory
    {
        bool Exists(string path);

        void CreateDirectory(string path);

        string[] GetFiles(string path, string searchPattern);

        string[] GetFiles(string path, string searchPattern, bool recursive);
    }
}
