using FakeItEasy;

namespace ELBELIA.Tests;

/// <summary>
/// FakeItEasy looks for a bootstrapper in every loaded assembly that references it, the program among them, whose
/// WPF-derived types cannot load here; one found in this assembly first stops the search and skips extension scanning.
/// </summary>
public sealed class FakeItEasyBootstrapper : DefaultBootstrapper
{
    public override IEnumerable<string> GetAssemblyFileNamesToScanForExtensions() => Array.Empty<string>();
}
