// Stand-in for JS.Common.IO.IFile: the file operations of the injectable file system.
namespace JS.Common.IO
{
    public interface IFile
    {
        bool Exists(string path);

        string ReadAllText(string path);
    }
}
