/*
 * Backs the screen where the user picks which data sources to collect: weight, moisture, test
 * weight and custom traits. The starting selections depend on the navigation order and on the
 * capabilities of the active plot collector. The toggle commands and their CanExecute checks keep
 * one rule: test weight can be selected only together with moisture. On OK, the selections are
 * copied into the message's result before the screen is hidden. On cancel, only the Canceled flag
 * is set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Plugins;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using DorneBex.Core;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.ViewModels;

[Injectable(InjectAs.Transient)]
public sealed partial class DatasourceSetupViewModel : ScreenViewModel<DatasourceSetupMessage>, ICollectionSetupSection
{
    private readonly IPluginAccessor _pluginAccessor;

    [ObservableProperty]
    private bool _customTraitSelected;

    /// <summary>
    /// ToggleTestWeight's CanExecute reads MoistureSelected, so every change to moisture must
    /// refresh that command.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ToggleTestWeightCommand))]
    private bool _moistureSelected;

    private bool _testWeightSelected;

    /// <summary>
    /// True when the grain measurer reports TestWeightType.Direct. The moisture and test-weight
    /// toggles use it to decide whether changing one should change the other.
    /// </summary>
    private bool _usesEmTestWeight;

    [ObservableProperty]
    private bool _weightEnabled;

    public DatasourceSetupViewModel(IPluginAccessor pluginAccessor)
    {
        _pluginAccessor = pluginAccessor;
        SetupTraitSelection();
    }

    public bool TestWeightSelected
    {
        get => _testWeightSelected;
        set
        {
            // A request to turn test weight on is silently ignored while moisture is off. Turning
            // it off is always accepted.
            if (MoistureSelected || !value)
            {
                SetProperty(ref _testWeightSelected, value);
            }
        }
    }

    public string Title => Properties.Resource.Data_Sources;

    string ICollectionSetupSection.Header => Title;

    IAsyncRelayCommand ICollectionSetupSection.NextCommand => SelectOkCommand;

    bool CanToggleCustomTraits()
    {
        return true;
    }

    bool CanToggleMoisture()
    {
        // Sub-cycle devices cannot toggle moisture on its own unless their test weight is
        // calculated. Otherwise moisture is toggled together with test weight through
        // ToggleMoistureTestWeight.
        if (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface is ISubCycleDevice &&
            !ConnectedDeviceHasNoTestWeightByDesign())
        {
            return false;
        }

        return IsMoistureCollectionAvailable();
    }

    bool CanToggleMoistureTestWeight()
    {
        if (ConnectedDeviceHasNoTestWeightByDesign())
        {
            return false;
        }

        if (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface is not ISubCycleDevice)
        {
            return false;
        }

        return IsMoistureCollectionAvailable();
    }

    bool CanToggleTestWeight()
    {
        if (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface is ISubCycleDevice && !ConnectedDeviceHasNoTestWeightByDesign())
        {
            return false;
        }

        if (ConnectedDeviceHasNoTestWeightByDesign())
        {
            return false;
        }

        // Test weight can be toggled only when moisture can be toggled and is already selected.
        return CanToggleMoisture() && MoistureSelected;
    }

    bool ConnectedDeviceHasNoTestWeightByDesign()
    {
        // True only for a grain measurer that has a test-weight source whose type is Calculated.
        // The user then has no separate test-weight choice.
        return _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface is IGrainMeasurer grainMeasurer &&
               grainMeasurer.TestWeightDataSource != null &&
               grainMeasurer.TestWeightType == TestWeightType.Calculated;
    }

    bool IsMoistureCollectionAvailable()
    {
        // Moisture is available only when the measurer has a moisture source and reports it as
        // connected.
        return _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface is IGrainMeasurer grainMeasurer &&
               grainMeasurer.MoistureDataSource != null &&
               grainMeasurer.MoistureConnected;
    }

    [RelayCommand]
    Task Cancel()
    {
        // Only the Canceled flag is set, and Result stays null.
        return Message.TryHide(_ => { Message.Canceled = true; });
    }

    [RelayCommand]
    Task SelectOk()
    {
        return Message.TryHide(message =>
        {
            message.Result = new DatasourceSetupMessage.DatasourceResult
            {
                CustomTraitsEnabled = CustomTraitSelected,
                DatasourceSetupRequired = _pluginAccessor.Plugins.NavigationServices.NavigationOrder == NavigationOrder.Harvest
            };

            if (WeightEnabled)
            {
                // These names are the identifiers the result carries. The sources are added in the
                // fixed order Weight, Moisture, TestWeight.
                message.Result.EnableDataSource("Weight");
            }

            if (MoistureSelected)
            {
                message.Result.EnableDataSource("Moisture");
            }

            if (TestWeightSelected)
            {
                message.Result.EnableDataSource("TestWeight");
            }
        });
    }

    void SetupTraitSelection()
    {
        // Any navigation order other than Backcheck or Harvest throws, so the view model cannot be
        // constructed for it.
        switch (_pluginAccessor.Plugins.NavigationServices.NavigationOrder)
        {
            case NavigationOrder.Backcheck:
                WeightEnabled = false;
                CustomTraitSelected = true;
                break;

            case NavigationOrder.Harvest:
                // In Harvest order with a collector that is not a grain measurer, every selection
                // stays false.
                if (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface is IGrainMeasurer grainMeasurer)
                {
                    WeightEnabled = true;
                    _usesEmTestWeight = grainMeasurer.TestWeightType == TestWeightType.Direct;
                    MoistureSelected = IsMoistureCollectionAvailable();

                    if (grainMeasurer is { TestWeightDataSource: not null, TestWeightType: not TestWeightType.Calculated })
                    {
                        // This assignment takes effect only if moisture was selected just above.
                        // For example, with moisture unavailable, MoistureSelected is false and
                        // the setter ignores true.
                        TestWeightSelected = true;
                    }
                }

                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    [RelayCommand(CanExecute = nameof(CanToggleCustomTraits))]
    void ToggleCustomTraits()
    {
        CustomTraitSelected = !CustomTraitSelected;
    }

    [RelayCommand(CanExecute = nameof(CanToggleMoisture))]
    void ToggleMoisture()
    {
        MoistureSelected = !MoistureSelected;

        if (!MoistureSelected && TestWeightSelected && _usesEmTestWeight)
        {
            // Test weight is turned off when moisture is turned off, because test weight requires
            // moisture.
            TestWeightSelected = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanToggleMoistureTestWeight))]
    void ToggleMoistureTestWeight()
    {
        // Assignment runs right to left, so moisture flips first and OnMoistureSelectedChanged
        // runs. Test weight then receives the same value, which the setter accepts because
        // moisture is already on or the value is false.
        TestWeightSelected = MoistureSelected = !MoistureSelected;
    }

    [RelayCommand(CanExecute = nameof(CanToggleTestWeight))]
    void ToggleTestWeight()
    {
        TestWeightSelected = !TestWeightSelected;

        if (TestWeightSelected && _usesEmTestWeight && !MoistureSelected)
        {
            MoistureSelected = true;
        }
    }

    /// <summary>
    /// Turning moisture off clears test weight. Turning it on leaves test weight unchanged.
    /// </summary>
    partial void OnMoistureSelectedChanged(bool value)
    {
        TestWeightSelected = value && TestWeightSelected;
    }
}
