using System.Globalization;
using AsyncAwaitBestPractices;
using DorneBex.Core;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Storage.Map;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels.NoteTaking;

/// <summary>
/// The note-taking settings: how many traits a page shows (kept in the map's settings) and
/// whether the second and third identifiers label the plots (kept in the identifier context).
/// </summary>
[Injectable(InjectAs.Transient)]
public class NoteTakingSettingsViewModel : ViewModelBase
{
    private readonly IIdentifierContext _identifierContext;
    private readonly IMapStorageAccess _mapStorageAccess;
    private int _traitsPerPage;

    public NoteTakingSettingsViewModel(IIdentifierContext identifierContext, IMapStorageAccess mapStorageAccess, ILogger<NoteTakingSettingsViewModel> logger)
        : base(logger)
    {
        _identifierContext = identifierContext ?? throw new ArgumentNullException(nameof(identifierContext));
        _mapStorageAccess = mapStorageAccess ?? throw new ArgumentNullException(nameof(mapStorageAccess));
        _traitsPerPage = NoteTakingSettingsLightboxViewModel.GetTraitsPerPage(_mapStorageAccess.CachedStorage.AsMapStorage());
    }

    public bool ShowId2
    {
        get => _identifierContext.Id2Visible;
        set => _identifierContext.ChangeId2Visibility(value).SafeFireAndForget();
    }

    public bool ShowId3
    {
        get => _identifierContext.Id3Visible;
        set => _identifierContext.ChangeId3Visibility(value).SafeFireAndForget();
    }

    /// <summary>
    /// Between 1 and 10; a change is saved to the map.
    /// </summary>
    public int TraitsPerPage
    {
        get => _traitsPerPage;
        set
        {
            value = Math.Clamp(value, 1, 10);
            if (SetProperty(ref _traitsPerPage, value))
            {
                _mapStorageAccess.CachedStorage.AsMapStorage().SaveSetting(NoteTakingSettingsLightboxViewModel.TraitsPerPageSettingName,
                    value.ToString(CultureInfo.InvariantCulture));
            }
        }
    }
}
