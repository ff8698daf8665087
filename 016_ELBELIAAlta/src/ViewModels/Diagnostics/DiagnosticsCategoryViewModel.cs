using CommunityToolkit.Mvvm.ComponentModel;

using System;
using System.Threading.Tasks;

using ELBELIA.Alta.Plugins;
using ELBELIA.Devices.DeviceProperties;

using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;

using Microsoft.Extensions.Logging;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.ViewModels.Diagnostics;

/// <summary>
/// The base class for all diagnostic category view models.
/// </summary>
public abstract partial class DiagnosticsCategoryViewModel : ViewModelBase
{
    private readonly DiagnosticPluginViewModel _parent;
    private readonly Action<DiagnosticsCategoryViewModel>? _selectedAction;

    [ObservableProperty] private bool _isAdvancedEnabled;

    [ObservableProperty] private bool _isSelected;

    /// <summary>
    /// Gets the display name of this category.
    /// </summary>
    public abstract string DisplayName { get; }

    /// <summary>
    /// Gets the icon that represents this category.
    /// </summary>
    public abstract ButtonIcons Icon { get; }

    /// <summary>
    /// Gets the sorting order of this category.
    /// </summary>
    public abstract int SortOrder { get; }

    /// <summary>
    /// This overload does not pass a logger to the base class, unlike the one below.
    /// </summary>
    protected DiagnosticsCategoryViewModel(IPluginService<IDiagnosticsProvider> provider,
        Action<DiagnosticsCategoryViewModel>? selectedAction,
        DiagnosticPluginViewModel parent)
    {
        Provider = provider;
        _selectedAction = selectedAction;
        _parent = parent ?? throw new ArgumentNullException(nameof(parent));
    }

    protected DiagnosticsCategoryViewModel(IPluginService<IDiagnosticsProvider> provider,
        Action<DiagnosticsCategoryViewModel>? selectedAction,
        DiagnosticPluginViewModel parent, ILogger<DiagnosticsCategoryViewModel> logger) : base(logger)
    {
        Provider = provider;
        _selectedAction = selectedAction;
        _parent = parent ?? throw new ArgumentNullException(nameof(parent));
    }

    /// <summary>
    /// Gets the RadioButton grouping for this category.
    /// </summary>
    public string GroupName => _parent.GetHashCode().ToString();

    /// <summary>
    /// Gets the plugin we are driving these view(s).
    /// </summary>
    protected IPluginService<IDiagnosticsProvider> Provider { get; }

    /// <summary>
    /// The default does nothing; subclasses override it to fetch data.
    /// DiagnosticPluginViewModel.Load catches any exceptions they throw.
    /// </summary>
    public virtual Task Load()
    {
        return Task.CompletedTask;
    }

    protected abstract void WhenIsAdvancedEnabledChanged();

    partial void OnIsAdvancedEnabledChanged(bool value)
    {
        WhenIsAdvancedEnabledChanged();
    }

    partial void OnIsSelectedChanged(bool value)
    {
        // Only selection is reported to the parent. Deselection is driven by the parent itself, so
        // reporting it would loop back.
        if (IsSelected)
        {
            _selectedAction?.Invoke(this);
        }
    }
}
