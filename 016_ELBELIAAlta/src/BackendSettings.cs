namespace ELBELIA.Alta;

/// <summary>
/// The "BackendSettings" section of the app settings: where the cloud backend is.
/// </summary>
public class BackendSettings
{
    public string Uri { get; set; } = string.Empty;
}
