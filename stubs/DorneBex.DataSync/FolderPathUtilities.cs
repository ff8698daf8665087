// Stands in for DorneBex.DataSync.FolderPathUtilities (the maker's data sync library): checks of a project's virtual folder path ("/", "/a/b").
namespace DorneBex.DataSync;

public static class FolderPathUtilities
{
    public static bool IsPathValid(string? path)
    {
        if (string.IsNullOrEmpty(path) || path[0] != '/')
        {
            return false;
        }

        var segments = path.Trim('/').Split('/');
        return path == "/" || segments.All(s => s.Length > 0 && s.Trim() == s && s.IndexOfAny(Path.GetInvalidFileNameChars()) < 0);
    }
}
