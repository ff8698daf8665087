/*
 * Holds the range and row chosen as a starting location and keeps them checked against the current
 * map or submap. When the view appears, and each time storage reports updated map info, bounds and
 * starting values are loaded from the storage's map context. Each change to Range or Row re-runs
 * validation and sets the matching error flag. A plot selector lightbox gives another way to pick,
 * and its choice is written back to Range and Row when it closes, which validates them again. The
 * static validators take text or numbers so the same rules can be used elsewhere.
 */
#nullable enable

using System;
using System.Globalization;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.ViewModels;

[Injectable(InjectAs.Transient)]
public sealed partial class StartingLocationSetupViewModel :
	ScreenViewModel<StartingLocationSetupMessage>,
	IScreenChangeMessageDefaultProvider
{
	private readonly IMapStorageAccess _storageAccess;

	[ObservableProperty]
	private MapInfo? _currentMapInfo;

	/// <summary>
	/// Shared by the Range and Row checks, so it holds the result of whichever was validated last;
	/// it is empty when that check passed.
	/// </summary>
	private string _errorMessage;

	[ObservableProperty]
	private int _maxRange;

	[ObservableProperty]
	private int _maxRow;

	[ObservableProperty]
	private int _minRange;

	[ObservableProperty]
	private int _minRow;

	/// <summary>
	/// Created on the first show and reused for every later show.
	/// </summary>
	private PlotSelectorMessage? _plotSelectorMessage;

	[ObservableProperty]
	private int _range;

	[ObservableProperty]
	private bool _rangeHasError;

	[ObservableProperty]
	private int _row;

	[ObservableProperty]
	private bool _rowHasError;

	public StartingLocationSetupViewModel(IMapStorageAccess storageAccess)
	{
		_storageAccess = storageAccess ?? throw new ArgumentNullException(nameof(storageAccess));

		// Matched by the unsubscribe in Dispose.
		_storageAccess.MapInfoUpdated += WhenMapInfoChanges;
	}

	public string ErrorMessage => _errorMessage;

	IScreenChangeMessage IScreenChangeMessageDefaultProvider.CreateScreenMessage()
	{
		return new StartingLocationSetupMessage();
	}

	public override async Task OnAppeared(StartingLocationSetupMessage message)
	{
		await base.OnAppeared(message);

		// Only get the map info when the view is shown
		CurrentMapInfo = await _storageAccess.CachedStorage.GetMapInfo();
		// MapContext can be null; in that case both error flags are set and the bounds are left as
		// they were.
		PopulatePositionProperties(_storageAccess.MapContext);
	}

	public static bool ValidateRange(string physicalRange, out string error, MapProjectContext? mapInfo = null)
	{
		if (!int.TryParse(physicalRange, out int rangeNumber))
		{
			error = string.Format(
				CultureInfo.CurrentCulture,
				Resource.HarvestSetupData_ValidateRange_range_must_be_a_number);
			return false;
		}

		return ValidateRange(rangeNumber, out error, mapInfo);
	}

	public static bool ValidateRange(int physicalRange, out string error, MapProjectContext? mapInfo = null)
	{
		// The arms are tried in order and the first match wins. With a null mapInfo, the
		// comparison against null is false, so only the negative check and the submap check apply.
		// With RangesDeep 20, a value of 21 fails and 20 passes, and 0 passes the first arm.
		error = physicalRange switch
		{
			< 0 =>
				Resource.HarvestSetupData_ValidateRange_Range_must_be_greater_than_or_equal_to_0_,

			var _ when physicalRange > mapInfo?.MapSize.RangesDeep =>
				Resource.HarvestSetupData_ValidateRange_Physical_range_must_be_less_than_ranges_deep_,

			var _ when SubMapInfo.IsRangeOutsideSubmap(physicalRange, mapInfo?.SubMapContext) =>
				Resource.DefaultSpatialLegendViewModel_OutsideSubmapDescription_Outside_submap,

			var _ =>
				string.Empty
		};

		// A check passes only when the chosen message is empty.
		return string.IsNullOrEmpty(error);
	}

	public static bool ValidateRow(string physicalRow, out string error, MapProjectContext? mapInfo = null)
	{
		if (!int.TryParse(physicalRow, out int rowNumber))
		{
			error = string.Format(
				CultureInfo.CurrentCulture,
				Resource.HarvestSetupData_ValidateRow_Physical_row_must_be_a_number_);
			return false;
		}

		return ValidateRow(rowNumber, out error, mapInfo);
	}

	public static bool ValidateRow(int physicalRow, out string error, MapProjectContext? mapInfo = null)
	{
		// Same order as for range, but checked against RowsWide; a null mapInfo skips the size
		// check.
		error = physicalRow switch
		{
			< 0 =>
				Resource.HarvestSetupData_ValidateRow_Physical_row_must_be_greater_than_or_equal_to_0_,

			var _ when physicalRow > mapInfo?.MapSize.RowsWide =>
				Resource.HarvestSetupData_ValidateRow_Physical_row_must_be_less_than_rows_wide_,

			var _ when SubMapInfo.IsRowOutsideSubmap(physicalRow, mapInfo?.SubMapContext) =>
				Resource.DefaultSpatialLegendViewModel_OutsideSubmapDescription_Outside_submap,

			var _ =>
				string.Empty
		};

		return string.IsNullOrEmpty(error);
	}

	/// <summary>
	/// Checks the current values against the current map context and discards the messages; the
	/// error flags are not changed.
	/// </summary>
	public bool IsValidLocation()
		=> ValidateRange(Range, out _, _storageAccess.MapContext) &&
			ValidateRow(Row, out _, _storageAccess.MapContext);

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);

		_storageAccess.MapInfoUpdated -= WhenMapInfoChanges;
	}

	[RelayCommand(CanExecute = nameof(CanShowPlotSelector))]
	private async Task ShowPlotSelector()
	{
		var position = new PlotPosition(Range, Row);
		// On later opens the existing lightbox gets the current position, and if it is already
		// showing the command does nothing.
		if (_plotSelectorMessage is null)
		{
			_plotSelectorMessage = new PlotSelectorMessage(position);
			_plotSelectorMessage.AfterHidden(async m => await WhenPlotSelectorLightboxHidden(m));

			await _plotSelectorMessage.Show();
		}
		else if (!_plotSelectorMessage.IsShowing)
		{
			_plotSelectorMessage.SelectedPlot = position;

			await _plotSelectorMessage.Show();
			_plotSelectorMessage.AfterHidden(async m => await WhenPlotSelectorLightboxHidden(m));
		}
	}

	private bool CanShowPlotSelector()
		=> true;

	private void PopulatePositionProperties(MapProjectContext mapContext)
	{
		// Without a context the bounds and current values keep their previous state and only the
		// error flags are set.
		if (mapContext is null)
		{
			RowHasError = true;
			RangeHasError = true;
			return;
		}

		RowHasError = false;
		RangeHasError = false;

		// With a submap its bounds apply, so StartRange 5 and EndRange 12 give MinRange 5,
		// MaxRange 12 and Range 5. Without one, the minimums are 1 and the maximums are the full
		// map size.
		MinRange = mapContext.SubMapContext?.MapBounds.StartRange ?? 1;
		MinRow = mapContext.SubMapContext?.MapBounds.StartRow ?? 1;
		MaxRange = mapContext.SubMapContext?.MapBounds.EndRange ?? mapContext.MapSize.RangesDeep;
		MaxRow = mapContext.SubMapContext?.MapBounds.EndRow ?? mapContext.MapSize.RowsWide;

		// If the value differs from the current one, the change hooks below run validation again
		// and can set the error flags back to true after they were cleared above.
		Range = mapContext.SubMapContext?.MapBounds.StartRange ?? mapContext.MapBounds.StartRange;
		Row = mapContext.SubMapContext?.MapBounds.StartRow ?? mapContext.MapBounds.StartRow;
	}

	/// <summary>
	/// Called by the generated Range setter after the value changes.
	/// </summary>
	partial void OnRangeChanged(int value)
	{
		RangeHasError = !ValidateRange(value, out _errorMessage, _storageAccess.MapContext);
	}

	partial void OnRowChanged(int value)
	{
		RowHasError = !ValidateRow(value, out _errorMessage, _storageAccess.MapContext);
	}

	private void WhenMapInfoChanges(object? sender, MapInfoUpdatedEventArgs e)
	{
		PopulatePositionProperties(_storageAccess.MapContext);
	}

	private Task WhenPlotSelectorLightboxHidden(PlotSelectorMessage message)
	{
		// A null selection leaves the position as it was; otherwise Range and Row are set one
		// after the other, and each is validated as it is set.
		var plotSelcted = message.SelectedPlot;
		if (plotSelcted is not null)
		{
			Range = plotSelcted.Range;
			Row = plotSelcted.Row;
		}

		return Task.CompletedTask;
	}
}
