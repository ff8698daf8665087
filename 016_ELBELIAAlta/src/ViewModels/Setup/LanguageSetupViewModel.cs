/*
 * Offers the supported display languages, maps the stored language code to a display name on load,
 * and on Save asks the user whether to restart with the selected language. App.Supportedlanguages
 * maps display names (its keys, shown in Languages) to stored codes (its values). Changing
 * SelectedLanguage recomputes IsDirty, whose hook reports this item to the parent list. The new
 * code is written to settings only when the user confirms the restart.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Setup;
using DorneBex.Core;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace ELBELIA.Alta.ViewModels.Setup;

[Injectable(InjectAs.Transient)]
public sealed partial class LanguageSetupViewModel : ViewModelBase, IPreferenceSetupItem
{
    public ObservableCollection<string> Languages { get; }

    [ObservableProperty]
    private bool _isDirty;

    [ObservableProperty]
    private bool _isInvalid;

    [ObservableProperty]
    private string _selectedLanguage;

    public LanguageSetupViewModel()
    {
        Languages = [];
        foreach (string language in App.Supportedlanguages.Keys)
        {
            Languages.Add(language);
        }

        // Set the initial language based on user settings
        string savedLanguage = Settings.Default.Language;
        // An empty or unknown stored code falls back to English, and the matching code is written
        // and saved at once so later comparisons see a valid value.
        if (string.IsNullOrEmpty(savedLanguage) || !App.Supportedlanguages.ContainsValue(savedLanguage))
        {
            SelectedLanguage = Resource.SupportedLanguageEnglish;
            Settings.Default.Language = App.Supportedlanguages[SelectedLanguage];
            Settings.Default.Save();
        }
        else
        {
            UpdateLanguage(savedLanguage);
        }
    }

    #region Public Properties

    public string Name { get; set; }
    public IPersistableSetupList? Parent { get; private set; }
    ISettingPanelItem? IParentedSettingPanelItem.Parent => Parent as ISettingPanelItem;

    #endregion Public Properties

    #region Public Methods

    public void OnCreate(IPersistableSetupList parent) => Parent = parent;
    public Task Save()
    {
        SaveLanguage();
        return Task.CompletedTask;
    }

    public void Undo()
    {
        // Reset first: if SelectedLanguage already equals the saved display name, the next line
        // raises no change hook and IsDirty would stay true.
        IsDirty = false;
        UpdateLanguage(Settings.Default.Language);
    }

    #endregion Public Methods

    #region Private Methods

    private string ConvertToDisplayLanguage(string savedLanguage)
    {
        // Reverse lookup from stored code to display name; if several keys share a code, the first
        // in enumeration order is returned.
        var match = App.Supportedlanguages.Where(pair => pair.Value.Equals(savedLanguage));
            
        foreach (var pair in match)
        {
            return pair.Key; // Return the first matching display language
        }

        // Default to English if no match is found
        return Resource.SupportedLanguageEnglish;
    }

    private async Task RestartApplication()
    {
        Settings.Default.IsRestart = true;
        // The code is persisted only here, after the user confirmed; Save alone leaves the stored
        // language unchanged.
        Settings.Default.Language = App.Supportedlanguages[SelectedLanguage];
        Settings.Default.Save();

        // Listeners are notified (synchronously) before the WPF shutdown; Windows Forms then starts a
        // new process.
        ShutdownService.NotifyShutdown();
        Application.Current.Shutdown();
        System.Windows.Forms.Application.Restart();
    }

    [RelayCommand]
    private void SaveLanguage()
    {
        // IsDirty is not cleared here; it stays set until Undo runs or the process restarts.
        if (IsDirty)
        {
            UserNotificationPost.SendWarning(string.Format(CultureInfo.CurrentCulture, Resource.LanguageSetupViewModel_SaveLanguageSettings_Do_you_want_to_restart_the_application_using_the_selected_language__0_, SelectedLanguage), Resource.ChangeLanguage, NotificationAction.ForAction(RestartApplication, Resource.Yes_Button_Text, true), NotificationAction.NoOp(Resource.No_Button_Text));
        }
    }

    private void UpdateLanguage(string savedLanguage) => SelectedLanguage = ConvertToDisplayLanguage(savedLanguage);

    #region Event Handlers

    partial void OnIsDirtyChanged(bool value)
    {
        if (Parent is not null)
        {
            if (value)
            {
                Parent.AddDirtyChild(this);
            }
            else
            {
                Parent.RemoveDirtyChild(this);
            }
        }
    }

    partial void OnIsInvalidChanged(bool value)
    {
        if (Parent is not null)
        {
            if (value)
            {
                Parent.AddInvalidChild(this);
            }
            else
            {
                Parent.RemoveInvalidChild(this);
            }
        }
    }

    /// <summary>
    /// Dirty means the selection differs from the display name of the stored code, e.g. selecting
    /// English while English is stored gives false.
    /// </summary>
    partial void OnSelectedLanguageChanged(string value) => IsDirty = value != ConvertToDisplayLanguage(Settings.Default.Language);

    #endregion Event Handlers

    #endregion Private Methods
}
