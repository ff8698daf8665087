/*
 * Builds a WPF grid with one column per plot position and one row per trait, listing harvest
 * traits first and then regular traits. Changing any of the three dependency properties starts
 * UpdateForm without waiting for it, and a semaphore lets only one pass run at a time. Each pass
 * reuses existing plot headers and trait cells by index and only sets their new data. It adds
 * whatever is missing, trims what is left over, and rebuilds the vertical column dividers. A
 * single horizontal line is kept between the two trait groups across passes.
 */
using AsyncAwaitBestPractices;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.ViewModels;
using DorneBex;
using DorneBex.Core;
using DorneBex.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DorneBex.Wpf;

namespace ELBELIA.Alta.Views;

/// <summary>
/// Interaction logic for TemplateDataView.xaml
/// </summary>
[AutoView(typeof(TemplateDataFormViewModel))]
public partial class TemplateDataView : UserControl, IView<TemplateDataFormViewModel>
{
	#region Private Members

	/// <summary>
	/// Property callbacks do not wait for UpdateForm, so overlapping passes could interleave at
	/// their awaits; this lock lets them run one at a time.
	/// </summary>
	private readonly SemaphoreSlim _formLock = new(1, 1);
	private readonly IList<TemplateDataPlotPositionHeader> _plotHeaders = new List<TemplateDataPlotPositionHeader>();
	/// <summary>
	/// Indexed as [column][row]: one list of trait cells per plot column, in row order.
	/// </summary>
	private readonly IList<List<TemplateDataTraitCellView>> _traitCells = new List<List<TemplateDataTraitCellView>>();
	/// <summary>
	/// Kept across passes and excluded from the per-pass removal of Border children, so only this
	/// line survives a rebuild.
	/// </summary>
	private Border? _harvestTraitSeparator;
	private WinViewBuilder? _winViewBuilder;

	#endregion

	/// <summary>
	/// All three properties share one callback, so a change to any of them rebuilds the whole form.
	/// </summary>
	public static readonly DependencyProperty PlotsProperty = DependencyProperty.Register(nameof(Plots), typeof(ICollection<PlotPosition>), typeof(TemplateDataView), new PropertyMetadata(null, OnPlotsPropertyChangedCallback));

	public static readonly DependencyProperty TraitsProperty = DependencyProperty.Register(nameof(Traits), typeof(ICollection<Trait>), typeof(TemplateDataView), new PropertyMetadata(null, OnPlotsPropertyChangedCallback));

	public static readonly DependencyProperty HarvestTraitsProperty = DependencyProperty.Register(nameof(HarvestTraits), typeof(ICollection<Trait>), typeof(TemplateDataView), new PropertyMetadata(null, OnPlotsPropertyChangedCallback));

	public TemplateDataView()
	{
		InitializeComponent();
	}

	#region Properties

	public ICollection<Trait>? HarvestTraits
	{
		get => (ICollection<Trait>?)GetValue(HarvestTraitsProperty);
		set => SetValue(HarvestTraitsProperty, value);
	}

	public ICollection<PlotPosition>? Plots
	{
		get => (ICollection<PlotPosition>?)GetValue(PlotsProperty);
		set => SetValue(PlotsProperty, value);
	}

	public ICollection<Trait>? Traits
	{
		get => (ICollection<Trait>?)GetValue(TraitsProperty);
		set => SetValue(TraitsProperty, value);
	}

	partial void OnViewModelBound(TemplateDataFormViewModel viewModel)
	{
		// UpdateForm also creates the builder if it is still null, so a bound view model is not
		// strictly required before the first update.
		_winViewBuilder = new WinViewBuilder(viewModel.ViewFactory, viewModel.ViewModelLocator);
	}

	partial void OnViewModelUnbound(TemplateDataFormViewModel viewModel)
	{
		_winViewBuilder = null;
	}

	private static void OnPlotsPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
	{
		var view = (TemplateDataView)dependencyObject;
		// The callback is synchronous, so the async rebuild is started and not awaited.
		view.UpdateForm().SafeFireAndForget();
	}

	/// <summary>
	/// Requires _traitCells[column] to exist already, which UpdateForm ensures before it adds any
	/// rows.
	/// </summary>
	private async Task AddNewTraitCell(PlotPosition plot, Trait trait, int column, int row, GridUnitType height)
	{
		TemplateDataTraitCellView? cell;
		// If this column has no cell at this row yet, a new one is created; otherwise the cached
		// cell is reused and only updated.
		if (_traitCells[column].Count <= row)
		{
			cell = new TemplateDataTraitCellView { VerticalAlignment = VerticalAlignment.Top };
			(DorneBex.Mvvm.IView view, Task task) traitCellData = await _winViewBuilder!.InitializeViewWithLifecycle(cell, ViewModel!.ViewModelLocator.GetViewModel<TemplateDataTraitCellViewModel>());
			Task viewLifecycleTask = traitCellData.task;

			_mainGrid.Children.Add(cell);
			_traitCells[column].Add(cell);

			// The lifecycle task starts only after the cell is in the grid and in the cache.
			viewLifecycleTask.SafeFireAndForget();
		}
		else
		{
			cell = _traitCells[column][row];
		}
		// Both new and reused cells get the current trait and plot here.
		await cell.ViewModel!.Update(trait, plot);

		Grid.SetColumn(cell, column);
		Grid.SetRow(cell, row);

		// Row height...
		if (_mainGrid.RowDefinitions.Count <= row)
		{
			// Rows are filled in order from 0, so at most one definition is added per call, and
			// later columns reuse rows added for column 0.
			_mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, height) });
		}

		if (Traits != null && Traits.Count > 0)
		{
			// The last row takes the remaining space. For example, with Traits [A, B], B's row
			// gets Star and A's row gets the given height. If Traits is null or empty, the last
			// harvest trait's row gets Star instead.
			_mainGrid.RowDefinitions[row].Height = trait.Equals(Traits.Last()) ? new GridLength(1, GridUnitType.Star) : new GridLength(1, height);
		}
		else
		{
			_mainGrid.RowDefinitions[row].Height = trait.Equals(HarvestTraits!.Last()) ? new GridLength(1, GridUnitType.Star) : new GridLength(1, height);
		}
	}

	private async Task UpdateForm()
	{
		// View model hasnt loaded more than likely
		if (ViewModel == null)
			return;

		// Covers the case where this runs before OnViewModelBound has created the builder.
		_winViewBuilder ??= new WinViewBuilder(ViewModel.ViewFactory, ViewModel.ViewModelLocator);

		using IDisposable _ = await _formLock.WaitAsyncAsDisposable();

		// With no plots, or with both trait lists null, everything is cleared, including the
		// caches, so the next pass rebuilds from scratch.
		if (Plots == null || !Plots.Any() || HarvestTraits == null && Traits == null)
		{
			_mainGrid.Children.Clear();
			_headerGrid.Children.Clear();
			_mainGrid.RowDefinitions.Clear();
			_mainGrid.ColumnDefinitions.Clear();
			_headerGrid.ColumnDefinitions.Clear();
			_plotHeaders.Clear();
			_traitCells.Clear();
			_harvestTraitSeparator = null;
			return;
		}

		if (HarvestTraits != null && Traits != null && HarvestTraits.Count == 0 && Traits.Count == 0)
		{
			// When both lists are present but empty, the existing layout is left as it is.
			return;
		}

		// Remove items, likely plots got smaller :(
		while (_plotHeaders.Count > Plots.Count())
		{
			_headerGrid.Children.Remove(_plotHeaders.Last());
			// The header, the column definitions of both grids and the cache are removed together
			// so that their counts stay aligned.
			_headerGrid.ColumnDefinitions.Remove(_headerGrid.ColumnDefinitions.Last());
			_mainGrid.ColumnDefinitions.Remove(_mainGrid.ColumnDefinitions.Last());
			_plotHeaders.Remove(_plotHeaders.Last());
		}

		while (_traitCells.Count > Plots.Count())
		{
			_mainGrid.RowDefinitions.Remove(_mainGrid.RowDefinitions.Last());
			// For each column list beyond the plot count, the last row definition is dropped and
			// that column's cells are removed from the grid.
			List<TemplateDataTraitCellView>? cells = _traitCells.LastOrDefault();
			if (cells != null)
			{
				_traitCells.Remove(cells);
				foreach (TemplateDataTraitCellView cell in cells)
				{
					_mainGrid.Children.Remove(cell);
				}
			}
		}

		// Vertical dividers are rebuilt on every pass, so every Border except the harvest
		// separator is removed first.
		IList<Border> borders = _mainGrid.Children.OfType<Border>().Where(child => !child.Equals(_harvestTraitSeparator)).ToList();
		foreach (Border border in borders)
		{
			_mainGrid.Children.Remove(border);
		}

		int column = 0;
		foreach (PlotPosition plot in Plots)
		{
			// True when no header exists yet for this column index.
			if (_plotHeaders.Count - 1 < column)
			{
				TemplateDataPlotPositionHeader plotHeader = new();

				TemplateDataPlotHeaderViewModel plotHeaderViewModel = ViewModel.ViewModelLocator.GetViewModel<TemplateDataPlotHeaderViewModel>();
				plotHeaderViewModel.PhysicalPlot = plot;
				(DorneBex.Mvvm.IView view, Task task) plotHeaderData = await _winViewBuilder.InitializeViewWithLifecycle(plotHeader, plotHeaderViewModel);
				Task viewLifecycleTask = plotHeaderData.task;

				_plotHeaders.Add(plotHeader);

				_headerGrid.Children.Add(plotHeader);

				_headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
				_mainGrid.ColumnDefinitions.Add(new ColumnDefinition());

				Grid.SetColumn(plotHeader, column);

				viewLifecycleTask.SafeFireAndForget();
			}
			else
			{
				_plotHeaders[column].ViewModel!.PhysicalPlot = plot;
			}

			// Each divider sits on the right edge of the previous column. With 3 plots, dividers
			// go in columns 0 and 1, and none after the last column.
			if (column > 0)
			{
				Border verticalTraitSeparator = new()
				{
					Width = 2,
					HorizontalAlignment = HorizontalAlignment.Right,
					Opacity = 0.6,
					BorderThickness = new Thickness(1, 0, 0, 0),
				};
				verticalTraitSeparator.SetResourceReference(Control.BorderBrushProperty, "MaterialDesign.Brush.Divider");

				// Spans every trait row. For example, 2 harvest traits and 3 traits give a span of
				// 5.
				int rowSpan = 0;
				if (HarvestTraits != null)
					rowSpan += HarvestTraits.Count;
				if (Traits != null)
					rowSpan += Traits.Count;

				if (rowSpan > 0)
				{
					Grid.SetRowSpan(verticalTraitSeparator, rowSpan);
				}
				Grid.SetColumn(verticalTraitSeparator, column - 1);

				_mainGrid.Children.Add(verticalTraitSeparator);
			}

			if (_traitCells.Count <= column)
			{
				_traitCells.Add(new List<TemplateDataTraitCellView>());
			}

			int row = 0;
			if (HarvestTraits != null)
			{
				foreach (Trait trait in HarvestTraits)
				{
					await AddNewTraitCell(plot, trait, column, row, GridUnitType.Auto);

					row++;
				}
			}
			if (Traits != null && Traits.Count > 0)
			{
				// Add Separator
				if (_harvestTraitSeparator == null)
				{
					_harvestTraitSeparator = new Border
					{
						Height = 2,
						BorderThickness = new Thickness(0, 1, 0, 0),
						VerticalAlignment = VerticalAlignment.Top,
					};
					_harvestTraitSeparator.SetResourceReference(Control.BorderBrushProperty, "MaterialDesign.Brush.Foreground");

					_mainGrid.Children.Add(_harvestTraitSeparator);
				}
				// The row index equals the harvest trait count here, and the line is aligned to
				// the top, so it is drawn along the top of the first regular trait row across all
				// plot columns.
				Grid.SetRow(_harvestTraitSeparator, row);
				Grid.SetColumnSpan(_harvestTraitSeparator, Plots.Count());

				_harvestTraitSeparator.Visibility = Visibility.Visible;
			}
			else
			{
				if (_harvestTraitSeparator != null)
				{
					_harvestTraitSeparator.Visibility = Visibility.Collapsed;
				}
			}

			if (Traits != null)
			{
				foreach (Trait trait in Traits)
				{
					await AddNewTraitCell(plot, trait, column, row, GridUnitType.Auto);

					row++;
				}
			}

			// For example, 2 harvest traits and 3 traits give 5. A column still holding 7 cells
			// from an earlier pass loses its last 2 in the loop below.
			int expectedTraitCelLCount = 0;
			if (HarvestTraits != null)
				expectedTraitCelLCount += HarvestTraits.Count;
			if (Traits != null)
				expectedTraitCelLCount += Traits.Count;

			// Trims leftover cells when the trait list shrank. Row definitions are removed only
			// while more remain than the expected count, so rows are trimmed once for all columns.
			while (_traitCells[column].Count > expectedTraitCelLCount && _mainGrid.RowDefinitions.Count > 0)
			{
				if (_mainGrid.RowDefinitions.Count > expectedTraitCelLCount)
					_mainGrid.RowDefinitions.Remove(_mainGrid.RowDefinitions.Last());

				TemplateDataTraitCellView lastCell = _traitCells[column].Last();
				_mainGrid.Children.Remove(lastCell);
				_traitCells[column].Remove(lastCell);
			}

			column++;
		}
	}

	#endregion
}
