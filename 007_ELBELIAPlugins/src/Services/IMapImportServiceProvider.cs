/*
 * Reports whether it can import a file and at what rank, loads the file, and lists its file
 * filters.
 */
namespace ELBELIA.Plugins.Services
{
	public interface IMapImportServiceProvider
	{
		bool CanImportFileType(string currentImportFile, out int serviceRank);
		ImportViewModel Load(string currentImportFile, IMapImportHost parent);
		FileFilter[] GetSupportedFileFilters();
	}
}
