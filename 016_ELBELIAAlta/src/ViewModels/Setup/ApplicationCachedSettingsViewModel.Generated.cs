#pragma warning disable
#nullable enable

namespace ELBELIA.Alta.ViewModels.Setup;

partial class ApplicationCachedSettingsViewModel
{
}
