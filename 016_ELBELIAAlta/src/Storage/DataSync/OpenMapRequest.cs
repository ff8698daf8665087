using DorneBex.Mvvm;

namespace ELBELIA.Alta.Storage.DataSync;

/// <summary>
/// Asks to open a map project; AllowDownload lets a cloud project be fetched first.
/// </summary>
public sealed record OpenMapRequest(MapProjectIdentifier MapProjectIdentifier, bool AllowDownload, IProgressNotifier ProgressNotifier);
