// Stand-in for JS.Common.IO.FileSystem: the file system seen through an object, so callers can be given another one.
namespace JS.Common.IO
{
    public class FileSystem
    {
    }
}
