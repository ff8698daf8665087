namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// The name and description the user gives a map being imported.
/// </summary>
public record MapImportArguments(string Name, string Description);
