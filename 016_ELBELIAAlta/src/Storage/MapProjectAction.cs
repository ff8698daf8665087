using DorneBex.Mvvm;

namespace ELBELIA.Alta.Storage;

/// <summary>
/// A named action on a map project.
/// </summary>
public sealed record MapProjectAction(string DisplayName, AppIcon Icon, Func<MapProjectIdentifier, Task> Action);
