// Stands in for DorneBex.DataSync.CloudSync.SynchronizeOptions (the maker's data sync library): whether a sync pushes, pulls or both.
namespace DorneBex.DataSync.CloudSync;

public record SynchronizeOptions(bool Push, bool Pull);
