#nullable enable

using System;
using System.Linq;
using System.Reactive.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.ViewModels.Spatial;
using DorneBex.Core;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.ViewModels;

public sealed partial class SpatialRangeRowInputHelper : ViewModelBase
{
	private readonly SpatialScreenViewModel _spatialScreenViewModel;

	[ObservableProperty]
	[ReactiveProperty]
	private int _range;

	[ObservableProperty]
	[ReactiveProperty]
	private int _row;

	private bool _ignoreChange;

	public SpatialRangeRowInputHelper(SpatialScreenViewModel spatialScreenViewModel)
	{
		// Held true through construction so the initial StartWith values and the first sync below
		// never reach SelectPlot.
		_ignoreChange = true;

		_spatialScreenViewModel = spatialScreenViewModel ?? throw new ArgumentNullException(nameof(spatialScreenViewModel));
		// CombineLatest + Where causes both Row and Range to be updated at the same time (otherwise the SelectPlot wouldn't have valid data).
		RangeObservable
			.CombineLatest(RowObservable, (range, row) => new PlotPosition(range, row))
			.Where(_ => !_ignoreChange)
			.Throttle(TimeSpan.FromMilliseconds(175), ReactiveSchedulers.ThrottleScheduler)
			.Synchronize()
			.SubscribeAsync(async position =>
			{
				try
				{
					// Set while SelectPlot runs so the Range/Row updates raised by
					// SelectedPlotChanged are filtered out instead of looping back into another
					// selection.
					_ignoreChange = true;
					await spatialScreenViewModel.SelectPlot(position);
				}
				finally
				{
					// Cleared in finally so a failing SelectPlot does not leave the helper
					// permanently ignoring user input.
					_ignoreChange = false;
				}
			})
			.DisposeWith(this);

		// We pick up the changes and make sure we update the range or row fields without causing a loop back to the selectpath
		spatialScreenViewModel.SelectedPlotChanged += WhenSelectedPlotChanges;

		// Sync it up now
		SynchronizeRangeRowWithSelectedPlot();

		// Only from here on do Range/Row edits produce selections, after Range and Row hold the
		// screen's current plot.
		_ignoreChange = false;
	}

	protected override void Dispose(bool disposing)
	{
		// Unsubscribe so the screen view model does not keep this helper alive or call it after
		// disposal.
		_spatialScreenViewModel.SelectedPlotChanged -= WhenSelectedPlotChanges;
		base.Dispose(disposing);
	}

	private void WhenSelectedPlotChanges(object? sender, SelectedPlotChangedEventArgs e)
	{
		SynchronizeRangeRowWithSelectedPlot();
	}
	private void SynchronizeRangeRowWithSelectedPlot()
	{
		Range = _spatialScreenViewModel.Range;
		Row = _spatialScreenViewModel.Row;
	}

	/// <summary>
	/// StartWith supplies the current value so CombineLatest can emit once only one of the two
	/// properties has changed.
	/// </summary>
	public IObservable<int> RangeObservable
		=> this.ObservePropertyChanged()
				.Where(x => x.PropertyName == nameof(Range))
				.Select(_ => Range)
				.StartWith(Range);

	public IObservable<int> RowObservable
		=> this.ObservePropertyChanged()
				.Where(x => x.PropertyName == nameof(Row))
				.Select(_ => Row)
				.StartWith(Row);
}
