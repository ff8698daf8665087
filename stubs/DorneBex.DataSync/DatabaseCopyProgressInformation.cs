// Stands in for DorneBex.DataSync.DatabaseCopyProgressInformation (the maker's data sync library): how far a database copy is.
namespace DorneBex.DataSync;

public record DatabaseCopyProgressInformation(int Completed, int Total);
