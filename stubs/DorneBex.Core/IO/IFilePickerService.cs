// Stands in for DorneBex.Core.IO.IFilePickerService of the maker's core library: lets the user pick files and folders.
using System.Threading.Tasks;

namespace DorneBex.Core.IO
{
    public interface IFilePickerService
    {
        Task<FilePath> PickFile(string pickerTitle, params FilePickerFilter[] filters);

        Task<FilePath> SelectOutputFile(string suggestedFileName, params FilePickerFilter[] filters);

        Task<DirectoryPath> SelectDirectory(string suggestedDirectoryName);
    }
}
