/*
 * Presents plugin-supplied settings panels as a sorted list on a setup page, with toolbar buttons
 * for diagnostics, undo and save. The list is rebuilt whenever a device is enabled or disabled,
 * display units change, or a settings provider reports a change. Subscriptions to these events are
 * made in the constructor and removed in Dispose. Selecting an item walks its parent chain to set
 * the page title and subtitle. Saving runs off the calling thread while the save button shows a
 * busy state.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Alta;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.ViewModels.Diagnostics;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Plugins.Listeners;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Wpf.ViewModels;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IconButtonViewModel = DorneBex.Wpf.ViewModels.IconButtonViewModel;

namespace ELBELIA.Alta.ViewModels.Setup;

/// <summary>
/// PluginSetupViewModel is the view model for the plugin setup page.
/// </summary>
[Injectable(InjectAs.Transient)]
public partial class PluginSetupViewModel : SetupViewModelBase<ISettingPanelItem>
{
    #region Private Fields

    private readonly IApplicationSettingsProvider _applicationSettingsProvider;
    private readonly IDeviceConnectionListener _connectionListener;
    private readonly ILoggerFactory _loggerFactory;
    private readonly IPluginAccessor _pluginAccessor;
    private readonly IViewFactory _viewFactory;
    private readonly IViewModelLocator _viewModelLocator;

    /// <summary>
    /// Created on first read of Buttons and disposed in Dispose only if it was ever created.
    /// </summary>
    private IEnumerable<IconButtonViewModel>? _buttons;
    /// <summary>
    /// Assigned only inside LoadButtons, so it stays null until Buttons has been read.
    /// </summary>
    private SetupButton? _saveButton;
    /// <summary>
    /// The CommunityToolkit source generator turns this field into a ShowMoistureCurveButtons
    /// property that raises change notification.
    /// </summary>
    [ObservableProperty]
    private bool _showMoistureCurveButtons;

    private string? _subtitle;
    private string? _title;
    /// <summary>
    /// The highest settings-provider item above the current selection, recomputed each time the
    /// selection changes. WhenSettingsChange uses it to decide whether to restore the selection.
    /// </summary>
    private IPersistableSettingsProviderItem? _topMost;

    #endregion Private Fields

    #region Public Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="PluginSetupViewModel"/> class.
    /// </summary>
    public PluginSetupViewModel(
        IPluginAccessor pluginAccessor,
        IDeviceConnectionListener connectionListener,
        IViewFactory viewFactory,
        IViewModelLocator viewModelLocator,
        IApplicationSettingsProvider applicationSettingsProvider,
        IAsyncDispatcher dispatcher,
        ILoggerFactory loggerFactory)
        : base(dispatcher, loggerFactory)
    {
        // The dispatcher is handed to the base class, so it is not checked here.
        _pluginAccessor = pluginAccessor ?? throw new ArgumentNullException(nameof(pluginAccessor));
        _connectionListener = connectionListener ?? throw new ArgumentNullException(nameof(connectionListener));
        _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
        _viewModelLocator = viewModelLocator ?? throw new ArgumentNullException(nameof(viewModelLocator));
        _applicationSettingsProvider = applicationSettingsProvider ?? throw new ArgumentNullException(nameof(applicationSettingsProvider));
        _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));

        _connectionListener.DeviceEnabled += OnDeviceEnabled;
        _connectionListener.DeviceDisabled += OnDeviceDisabled;
        // The formatter's event is static, so this instance stays reachable from it until Dispose
        // unsubscribes.
        DevicePropertyFormatter.DisplayUnitsChanged += WhenUnitsChange;

        // Hooks every provider, enabled or not, because WhenSettingsChange itself filters which
        // changes trigger a reload.
        _pluginAccessor.Plugins.SettingsProviderServices.AllServiceInterfaces.ForEach(p => p.SettingsChanged += WhenSettingsChange);
    }

    #endregion Public Constructors

    #region Public Properties

    /// <inheritdoc/>
    public override IEnumerable<IconButtonViewModel> Buttons => _buttons ??= LoadButtons();

    /// <inheritdoc/>
    public override string Title => _title!;

    /// <inheritdoc/>
    public override string SubTitle => _subtitle!;

    #endregion Public Properties

    #region Private Methods

    /// <summary>
    /// Raises change notification under the public property name SubTitle, not the field name.
    /// </summary>
    private void SetSubTitle(string value) => SetProperty(ref _subtitle, value, nameof(SubTitle));

    private void SetTitle(string value) => SetProperty(ref _title, value, nameof(Title));

    #region Commands

    /// <inheritdoc/>
    protected override bool CanUndo() => IsDirty || IsInvalid;

    /// <summary>
    /// Saving needs pending edits and no validation errors. Undo, by contrast, is allowed in either
    /// case.
    /// </summary>
    private bool CanSaveChanges() => IsDirty && !IsInvalid;

    /// <summary>
    /// Diagnostics is enabled only while at least one diagnostics provider is enabled.
    /// </summary>
    private bool CanShowDiagnostics() => _pluginAccessor.Plugins.DiagnosticsProviderServices.EnabledServices.Count > 0;

    #endregion Commands

    /// <inheritdoc/>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        // On the finalizer path the event unsubscriptions are skipped and only the base cleanup
        // runs.
        if (!disposing)
        {
            return;
        }

        _connectionListener.DeviceEnabled -= OnDeviceEnabled;
        _connectionListener.DeviceDisabled -= OnDeviceDisabled;
        DevicePropertyFormatter.DisplayUnitsChanged -= WhenUnitsChange;

        // Unsubscribes from the provider list as it stands at dispose time.
        _pluginAccessor.Plugins.SettingsProviderServices.AllServiceInterfaces.ForEach(p => p.SettingsChanged -= WhenSettingsChange);
        _buttons?.ForEach(b => b.Dispose());
    }

    /// <inheritdoc/>
    protected override IEnumerable<ISettingPanelItem> GetRootSettings()
    {
        IEnumerable<ISettingPanelItem> TransformServices(IEnumerable<ISettingPanelProvider> settingPanelProviders)
        {
            // Ordered providers marked invisible are dropped, and unordered providers are always
            // kept.
            return settingPanelProviders
                .Where(s => s is not IOrderedSettingPanelProvider p || p.IsVisible)
                .Order(Comparer<ISettingPanelProvider>.Create((v, w) =>
                {
                    if (v is IOrderedSettingPanelProvider o)
                    {
                        // An order of int.MaxValue gets special handling. Against an unordered
                        // provider, MaxValue.CompareTo(1) is 1, so this one sorts after it.
                        // Against an ordered provider with order 5, 1.CompareTo(5) is -1, so this
                        // one sorts first.
                        if (o.Order == int.MaxValue)
                        {
                            return w is IOrderedSettingPanelProvider x ? 1.CompareTo(x.Order) : o.Order.CompareTo(1);
                        }

                        // An ordered provider sorts before an unordered one.
                        if (w is not IOrderedSettingPanelProvider y)
                        {
                            return -1;
                        }

                        // When the other provider has order int.MaxValue, this order is compared
                        // with 1. An order of 0 gives -1 and sorts first, while an order of 3
                        // gives 1 and sorts after.
                        if (y.Order == int.MaxValue)
                        {
                            return o.Order.CompareTo(1);
                        }

                        var result = o.Order.CompareTo(y.Order);
                        // Equal orders fall back to a natural sort of display names.
                        return result != 0 ? result : NaturalSort.Compare(v.DisplayName, w.DisplayName);
                    }

                    if (w is IOrderedSettingPanelProvider z)
                    {
                        // This unordered provider sorts before an int.MaxValue provider, because
                        // 1.CompareTo(MaxValue) is -1. It sorts after any other ordered provider.
                        return z.Order == int.MaxValue ? 1.CompareTo(z.Order) : 1;
                    }

                    return NaturalSort.Compare(v.DisplayName, w.DisplayName);
                }))
                .Select(service => new SettingsServicesGroupListItem(service, _viewFactory, _viewModelLocator, this, _applicationSettingsProvider, _loggerFactory))
                .Cast<ISettingPanelItem>()
                .ToList();
        }

        // While a plot collector is active or any device is enabled, only enabled providers are
        // listed. Otherwise every provider is listed.
        if (_pluginAccessor?.Plugins?.PlotCollectors?.ActivePlotCollectorInterface is not null || _pluginAccessor?.AllEnabledDeviceInterfaces?.Count > 0)
        {
            return TransformServices(_pluginAccessor.Plugins.SettingsProviderServices.EnabledServiceInterfaces);
        }

        return TransformServices(_pluginAccessor.Plugins.SettingsProviderServices.AllServiceInterfaces);
    }

    /// <inheritdoc/>
    protected override Task OnSelected()
    {
        // Selecting the page resets the heading to the Devices text and clears the subtitle.
        SetTitle(Properties.Resource.Devices);
        SetSubTitle(string.Empty);
        return base.OnSelected();
    }

    private IEnumerable<IconButtonViewModel> LoadButtons()
    {
        // Kept in a field so SaveChanges can toggle its busy state while the save runs.
        _saveButton = new SetupButton(SaveChangesCommand, _loggerFactory)
        {
            Icon = DorneBex.Wpf.ButtonIcons.SaveChanges
        };

        var buttons = new List<IconButtonViewModel>
        {
            new IconButtonViewModel(ShowDiagnosticsCommand, _loggerFactory)
            {
                Icon = DorneBex.Wpf.ButtonIcons.Diagnostics
            },
            new IconButtonViewModel(UndoCommand, _loggerFactory)
            {
                Icon = DorneBex.Wpf.ButtonIcons.Undo
            },
            _saveButton
        };

        return buttons;
    }

    /// <summary>
    /// Any change in device enablement rebuilds the settings list, since GetRootSettings picks
    /// enabled or all providers based on enabled devices.
    /// </summary>
    private void OnDeviceDisabled(object? sender, DisabledEventArgs e) => ReloadSettings();

    private void OnDeviceEnabled(object? sender, EnabledEventArgs e) => ReloadSettings();

    /// <inheritdoc/>
    protected override async ValueTask OnSelectedItemChanged(ISettingPanelItem? value)
    {
        if (value is null)
        {
            SetTitle(Properties.Resource.Devices);
            SetSubTitle(string.Empty);
        }
        else
        {
            // The loop records the highest settings-provider item among the ancestors below the
            // root, starting with the selected item itself. For a chain C to B to root A, where
            // both C and B are provider items, _topMost ends as B.
            _topMost = null;
            var parent = value as IPersistableSetupList;
            while (parent?.Parent is not null)
            {
                if (parent is IPersistableSettingsProviderItem topMost)
                {
                    _topMost = topMost;
                }

                parent = parent.Parent;
            }

            var parentTopMost = parent as IPersistableSettingsProviderItem;

            // The root wins if it is a provider item. Otherwise the highest item found wins. Last
            // of all, the selected item is used when it is not a setup list.
            _topMost = parentTopMost ?? _topMost ?? value as IPersistableSettingsProviderItem;

            // If no provider item is found, the title keeps its previous value.
            if (_topMost is not null)
            {
                SetTitle(_topMost.Builder.Provider.DisplayName);
            }

            var subTitle = string.Empty;

            var parentSettingPanelItem = (value as IParentedSettingPanelItem)?.Parent;
            // A branch item names itself as the subtitle, while a leaf uses its parent's name.
            if (value.HasChildren)
            {
                subTitle = value.DisplayName;
            }
            else if (parentSettingPanelItem is not null)
            {
                subTitle = parentSettingPanelItem.DisplayName;
            }

            // A subtitle equal to the title is blanked so the same text does not appear twice.
            if (string.Equals(Title, subTitle))
            {
                subTitle = string.Empty;
            }

            SetSubTitle(subTitle);
        }

        await base.OnSelectedItemChanged(value);
    }

    [RelayCommand(CanExecute = nameof(CanSaveChanges))]
    private async Task SaveChanges()
    {
        // The save button is assumed to exist, meaning Buttons has been read before this command
        // runs.
        _saveButton!.SetBusy(true);
        // Save runs on the thread pool, and the busy flag is cleared after it completes.
        await Task.Run(Save);
        _saveButton.SetBusy(false);
    }

    [RelayCommand(CanExecute = nameof(CanShowDiagnostics))]
    private async Task ShowDiagnostics()
    {
        // A running data collection is stopped before the diagnostics window opens.
        if (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface?.CollectionEnabled is true)
        {
            try
            {
                await _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface.StopCollection();
            }
            catch (InvalidOperationException ex)
            {
                Logger.LogError(ex);
                await UserNotification.ShowError(ex.Message, Properties.Resource.Device_connection_error);
                // If stopping fails, the error is shown and the diagnostics window is not opened.
                return;
            }
        }

        await new DiagnosticsMessage(true).Show();
    }

    private async void WhenSettingsChange(object? sender, EventArgs args)
    {
        // The sender is either the panel provider itself or its underlying settings provider. In
        // the second case, the panel provider is found by comparing each provider's
        // SettingsProvider with the sender.
        var settingPanelProvider = sender as ISettingPanelProvider
            ?? _pluginAccessor.Plugins.SettingsProviderServices.AllServiceInterfaces.FirstOrDefault(item => Equals(item.SettingsProvider, sender as ISettingsProvider));

        if (settingPanelProvider is null)
        {
            return;
        }

        // A reload happens when the provider is in the full list, or when a collector is active
        // and the provider is in the enabled list.
        if ((_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface is not null
            && _pluginAccessor.Plugins.SettingsProviderServices.EnabledServiceInterfaces.Contains(settingPanelProvider))
            || _pluginAccessor.Plugins.SettingsProviderServices.AllServiceInterfaces.Contains(settingPanelProvider))
        {
            Logger.LogInformation("Received a settings changed event from {SettingPanelProvider}", settingPanelProvider.DisplayName);
            ReloadSettings();
        }

        // Read after the reload, so it is whatever selection remains once the list has been
        // rebuilt.
        var previousSelectedItem = SelectedItem as IPersistableSettingsProviderItem;

        // The core's providers raise plain EventArgs; those are handled here without a raiser awaiting.
        var e = args as AsyncEventArgs ?? new AsyncEventArgs();
        await e.HandleAsync(async () =>
        {
            // The selection is restored only when a provider item headed the earlier selection.
            // Otherwise the selection is cleared, which resets the title to Devices.
            if (_topMost is not null)
            {
                await SelectItem(previousSelectedItem);
            }
            else
            {
                await SelectItem(null);
            }
        });
    }

    /// <summary>
    /// A change of display units rebuilds the list so displayed values pick up the new units.
    /// </summary>
    private void WhenUnitsChange(object? sender, EventArgs? e) => ReloadSettings();

    internal sealed class SetupButton : IconButtonViewModel
    {
        public SetupButton(System.Windows.Input.ICommand command, ILoggerFactory loggerFactory)
            : base(command, loggerFactory)
        {
        }

        /// <summary>
        /// Lets SaveChanges switch the busy state of this one button.
        /// </summary>
        public void SetBusy(bool isBusy) => IsBusy = isBusy;
    }
    #endregion Private Methods
}
