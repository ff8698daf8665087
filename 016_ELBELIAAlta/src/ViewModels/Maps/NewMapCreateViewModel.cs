/*
 * Summary page of the new map wizard: it shows the trimmed name, the description and the type from
 * the wizard's selection. On Create it asks the wizard to make the map, shows a success toast with
 * the trimmed name, then closes the wizard screen.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.Input;
using DorneBex.Mvvm.Notification;
using ELBELIA.Alta.Properties;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// Last page of the new map wizard: what will be made, and the button that makes it.
/// </summary>
public partial class NewMapCreateViewModel : NewMapStepViewModel
{
    private readonly NewMapViewModel _wizard;

    public NewMapCreateViewModel(NewMapViewModel wizard)
    {
        _wizard = wizard ?? throw new ArgumentNullException(nameof(wizard));
    }

    public string MapName => _wizard.Selection.MapName.Trim();

    public string Description => _wizard.Selection.Description;

    public NewMapType MapType => _wizard.Selection.MapType;

    [RelayCommand]
    private async Task Create()
    {
        // A cancellation ends quietly, and any other failure is logged and shown. In both cases
        // the wizard stays open, because it is hidden only after a successful create and toast.
        try
        {
            await _wizard.CreateMap().ConfigureAwait(false);
            await ToastNotification.ShowSuccess(string.Format(CultureInfo.CurrentCulture, Resource.ImportSuccessfulFormat, MapName)).ConfigureAwait(false);
            if (_wizard.Message is not null)
            {
                await _wizard.Message.TryHide().ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            Logger.LogError(ex);
            await UserNotification.ShowError(ex.Message, Resource.Import_Failed).ConfigureAwait(false);
        }
    }
}
