/*
 * Shows the yield, moisture and test weight averages from an averages provider as display text
 * with units, and tracks when each average is being recalculated. The constructor subscribes to
 * the provider's "recalculating" and "changed" events, marks all three averages as calculating,
 * then asks for a first recalculation. A "recalculating" event sets the calculating flag for that
 * average, which hides its Show property. A "changed" event clears the flag and re-raises the
 * average text. Dispose detaches every handler, including the one on the static yield-settings
 * event, and disposes the provider.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Units;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.ViewModels;
/// <summary>
/// View model that represents map statistics
/// </summary>
public sealed partial class MapStatisticsViewModel : ViewModelBase
{
    /// <summary>
    /// Owned by this view model: Dispose disposes it after detaching handlers.
    /// </summary>
    private readonly IAverageProvider _averageProvider;
    /// <summary>
    /// Read only when yield settings change, to rebuild the settings passed to the provider.
    /// </summary>
    private readonly ISettings _settings;

 	/// <summary>
 	/// True from a recalculation request until the provider reports the new moisture average; each
 	/// change also re-raises ShowAverageMoisture, whose getter reads this flag.
 	/// </summary>
 	[ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowAverageMoisture))]
    private bool _isCalculatingMoisture;

 	[ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowAverageTestWeight))]
    private bool _isCalculatingTestWeight;

 	/// <summary>
 	/// Unlike moisture and test weight, yield visibility depends only on this flag.
 	/// </summary>
 	[ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowAverageYield))]
	private bool _isCalculatingYield;

    /// <summary>
    /// Holds the requested visibility; ShowAverageMoisture stays false while moisture is still
    /// calculating, whatever this holds.
    /// </summary>
    private bool _showAverageMoisture;
    private bool _showAverageTestWeight;

    /// <summary>
    /// Initializes a new instance of the <see cref="MapStatisticsViewModel"/> class
    /// </summary>
    /// <param name="averageProvider">Object providing averages</param>
    /// <param name="settings">Settings</param>
    public MapStatisticsViewModel(IAverageProvider averageProvider, ISettings settings)
    {
        _averageProvider = averageProvider;
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _averageProvider.YieldAverageChanged += OnYieldAverageChanged;
        _averageProvider.MoistureAverageChanged += OnMoistureAverageChanged;
        _averageProvider.TestWeightAverageChanged += OnTestWeightAverageChanged;
        _averageProvider.RecalculatingMoistureAverage += OnRecalculatingMoistureAverage;
        _averageProvider.RecalculatingTestWeightAverage += OnRecalculatingTestWeightAverage;
        _averageProvider.RecalculatingYieldAverage += OnRecalculatingYieldAverage;
        // The event is static, so it keeps a reference to this instance until Dispose removes the
        // handler.
        YieldSpatialSettingsViewModel.YieldSettingsChanged += OnYieldSettingsChanged;

        // The flags are set before the request so that, until results arrive, the average texts
        // are null rather than the no-data text.
        IsCalculatingYield = true;
        IsCalculatingTestWeight = true;
        IsCalculatingMoisture = true;
        _averageProvider.RequestRecalculate();
    }

    /// <summary>
    /// Gets average moisture value
    /// </summary>
    public string? MoistureAverage => _averageProvider.MoistureAverage is null ? IsCalculatingMoisture ? null : Resource.MapStatisticsViewModel_MoistureAverage_No_Data : GrainGageDataUnits.MoistureDataSourceFormatter.GetValueAsString(_averageProvider.MoistureAverage.Value, DevicePropertyFormatter.DisplayUnits);

    /// <summary>
    /// Gets or sets a value indicating if the moisture average data should be shown
    /// </summary>
    public bool ShowAverageMoisture
    {
        get => !IsCalculatingMoisture && _showAverageMoisture;
        set
        {
            // A real change also re-raises ShowAverageYield.
            if (SetProperty(ref _showAverageMoisture, value))
            {
                OnPropertyChanged(nameof(ShowAverageYield));
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating if the test weight average data should be shown
    /// </summary>
    public bool ShowAverageTestWeight
    {
        get => !IsCalculatingTestWeight && _showAverageTestWeight;
        set => SetProperty(ref _showAverageTestWeight, value);
    }

    /// <summary>
    /// Gets a value indicating if the yield average data should be shown
    /// </summary>
    public bool ShowAverageYield => !IsCalculatingYield;

    /// <summary>
    /// Gets average test weight value
    /// </summary>
    public string? TestWeightAverage => _averageProvider.TestWeightAverage is null ? IsCalculatingTestWeight ? null : Resource.MapStatisticsViewModel_MoistureAverage_No_Data : GrainGageDataUnits.TestWeightDataSourceFormatter.GetValueAsString(_averageProvider.TestWeightAverage.Value, DevicePropertyFormatter.DisplayUnits);

    /// <summary>
    /// Gets the units of the test-weight average
    /// </summary>
    public string TestWeightUnits => DevicePropertyFormatter.DisplayUnits != Units.English ? GrainGageDataUnits.TestWeightDataSourceUnits.MetricUnit.ToShortString() : GrainGageDataUnits.TestWeightDataSourceUnits.EnglishUnit.ToShortString();

    /// <summary>
    /// Gets average yield value
    /// </summary>
    public string? YieldAverage
    {
        get
        {
            if (_averageProvider.YieldAverage is null)
            {
                return IsCalculatingYield ? null : Resource.MapStatisticsViewModel_MoistureAverage_No_Data;
            }

            // In metric, kilograms per hectare become metric tons shown with up to three decimals,
            // e.g. 10500 becomes "10.5".
            if (DevicePropertyFormatter.DisplayUnits == Units.Metric)
            {
                return UnitConverter.ConvertValue(_averageProvider.YieldAverage.Value, Unit.KilogramsPerHectare, Unit.MetricTonsPerHectare).ToString("0.###");
            }

            // Without a RepetitiveId, the value is rounded to a whole number with group
            // separators, e.g. 1234.6 becomes "1,235" under an en-US culture. With one, pounds per
            // acre are converted to tons per acre.
            return _averageProvider.RepetitiveId.HasValue
                ? UnitConverter.ConvertValue(_averageProvider.YieldAverage.Value, Unit.PoundsPerAcre, Unit.TonsPerAcre).ToString("0.###")
                : ((int)Math.Round(_averageProvider.YieldAverage.Value, 0)).ToString("N0");
        }
    }

    /// <summary>
    /// Gets the units of the yield average
    /// </summary>
    public string YieldUnits => DevicePropertyFormatter.DisplayUnits != Units.Metric ? _averageProvider?.RepetitiveId.HasValue == true ? Unit.TonsPerAcre.ToShortString() : Unit.BushelsPerAcre.ToShortString() : Unit.MetricTonsPerHectare.ToShortString();

    /// <summary>
    /// Recalculates average values using current settings
    /// </summary>
    public void RecalculateAll()
    {
        // Unlike the constructor, this sets no calculating flag itself, so flags change only
        // through the provider's Recalculating events.
        _averageProvider.RequestRecalculate();
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        // Every subscription made in the constructor is undone here, before the provider is
        // disposed.
        _averageProvider.YieldAverageChanged -= OnYieldAverageChanged;
        _averageProvider.MoistureAverageChanged -= OnMoistureAverageChanged;
        _averageProvider.TestWeightAverageChanged -= OnTestWeightAverageChanged;
        _averageProvider.RecalculatingMoistureAverage -= OnRecalculatingMoistureAverage;
        _averageProvider.RecalculatingTestWeightAverage -= OnRecalculatingTestWeightAverage;
        _averageProvider.RecalculatingYieldAverage -= OnRecalculatingYieldAverage;
        YieldSpatialSettingsViewModel.YieldSettingsChanged -= OnYieldSettingsChanged;
        _averageProvider.Dispose();

        base.Dispose(disposing);
    }

    private void OnMoistureAverageChanged(object? sender, EventArgs e)
    {
        // The flag is cleared before the change is raised, so a binding that reads MoistureAverage
        // sees the finished state and not null.
        IsCalculatingMoisture = false;
        OnPropertyChanged(nameof(MoistureAverage));
    }

    private void OnRecalculatingMoistureAverage(object? sender, EventArgs e)
    {
        // Through the generated property, this also raises ShowAverageMoisture, which then reads
        // false.
        IsCalculatingMoisture = true;
    }

    private void OnRecalculatingTestWeightAverage(object? sender, EventArgs e)
    {
        IsCalculatingTestWeight = true;
    }

    private void OnRecalculatingYieldAverage(object? sender, EventArgs e)
    {
        IsCalculatingYield = true;
    }

    private void OnTestWeightAverageChanged(object? sender, EventArgs e)
    {
        // Changing is raised before the flag clears, so listeners see the old text before the
        // update.
        OnPropertyChanging(nameof(TestWeightAverage));
        IsCalculatingTestWeight = false;
        OnPropertyChanged(nameof(TestWeightAverage));
    }

    private void OnYieldAverageChanged(object? sender, EventArgs e)
    {
        OnPropertyChanging(nameof(YieldAverage));
        // The yield flag also drives ShowAverageYield, which is re-raised along with the text.
        IsCalculatingYield = false;
        OnPropertyChanged(nameof(YieldAverage));
    }

    private void OnYieldSettingsChanged(object? sender, EventArgs e)
    {
        // The static helper builds the new yield settings from the stored settings, and the
        // provider receives them.
        _averageProvider.ChangeYieldSettings(YieldSpatialSettingsViewModel.GetYieldSettings(_settings));
    }
}
