/*
 * Code-behind for a WPF note-taking grid that shows one column per collector of the bound
 * CollectorPiece and one row per trait, with a value editor in every cell plus column headers, row
 * headers and an identifier widget. Changes to CollectorPiece and TraitsToCollect, the pagination
 * commands, and MaxTraitRows (through EnsurePaginationVisible) all lead into UpdateForm. Under a
 * one-slot semaphore, UpdateForm either builds the grid from scratch or reuses the existing
 * editors and re-targets them. When there are more traits than MaxTraitRows, only the window
 * CurrentPageMin..CurrentPageMax is shown, with up and down pagination rows around it, and moving
 * editor focus shifts that window. The screen subscribes to the view model's notes navigator in
 * OnViewModelBound and unsubscribes when the Harvest view context is cleaned.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using AsyncAwaitBestPractices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.ViewModels.NoteTaking;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;
using static ELBELIA.Alta.UserNotificationPost;

namespace ELBELIA.Alta.Views;

[AutoView(typeof(NoteTakingScreenViewModel))]
public partial class NoteTakingScreen : IView<NoteTakingScreenViewModel>, IWinView<NoteTakingScreenViewModel>
{
    //
    // Dependency properties
    //

    public static readonly DependencyProperty CollectorPieceProperty = DependencyProperty.Register("CollectorPiece", typeof(ICollectorPiece), typeof(NoteTakingScreen), new PropertyMetadata(null, OnCollectorPieceDependencyPropertyChanged));

    /// <summary>
    /// Its change callback reruns UpdateForm. The list order sets the row order, and CurrentPageMin
    /// and CurrentPageMax are indexes into this list.
    /// </summary>
    public static readonly DependencyProperty TraitsToCollectProperty = DependencyProperty.Register("TraitsToCollect", typeof(IList<Trait>), typeof(NoteTakingScreen), new PropertyMetadata(null, OnTraitsToCollectDependencyPropertyChanged));

    /// <summary>
    /// Defaults to Box. Its callback passes the new order straight to the notes navigator and does
    /// not redraw the grid.
    /// </summary>
    public static readonly DependencyProperty CollectionOrderProperty = DependencyProperty.Register("CollectionOrder", typeof(NoteTakingCollectionOrder), typeof(NoteTakingScreen), new PropertyMetadata(NoteTakingCollectionOrder.Box, OnCollectionOrderDependencyPropertyChanged));

    /// <summary>
    /// Defaults to 5 visible trait rows. The constructor binds it to the view model's
    /// TraitsPerPage, and UpdateForm resets it to 5 whenever it falls outside 1 to 10.
    /// </summary>
    public static readonly DependencyProperty MaxTraitRowsProperty = DependencyProperty.Register(nameof(MaxTraitRows), typeof(int), typeof(NoteTakingScreen), new PropertyMetadata(5, OnMaxTraitRowsDependencyPropertyChanged));

    //
    // Fields
    //

    private const double RowHeaderBackgroundWidth = 165d;

    /// <summary>
    /// Column 0 of MainGrid, which holds the row headers. It is kept so OnScreenSizeChanged can
    /// hold its MaxWidth at a quarter of the screen width.
    /// </summary>
    private ColumnDefinition? _rowHeaderDefinition;

    /// <summary>
    /// Row 0 of MainGrid, which holds the column headers. Its MaxHeight is likewise held at a
    /// quarter of the screen height.
    /// </summary>
    private RowDefinition? _columnHeaderDefinition;

    /// <summary>
    /// Column header view models in collector order, so index i belongs to grid column i + 1 and to
    /// CollectorPiece.Collectors[i]. Recycling relies on this alignment.
    /// </summary>
    private List<NoteTakingPlotColumnHeaderViewModel>? _columnHeaders;

    /// <summary>
    /// One slot only, so overlapping UpdateForm calls from property callbacks, pagination and focus
    /// changes run one at a time and never interleave their grid edits.
    /// </summary>
    private readonly SemaphoreSlim _updateLock = new(1, 1);

    /// <summary>
    /// Taken from the bound view model. It holds ValueEditors in collector-major order and raises
    /// the focus, end and back events handled here.
    /// </summary>
    private INoteTakingNavigator? _notesNavigator;

    /// <summary>
    /// One row header per trait, in TraitsToCollect order. UpdateForm compares this count with the
    /// trait count to decide whether the grid can be reused.
    /// </summary>
    private List<NoteTakingTraitRowHeader>? _rowHeaders;

    private NoteTakingScreenViewModel? _viewModel;

    //
    //

    public NoteTakingScreen()
    {
        InitializeComponent();

        // Both handlers stay attached until WhenViewContextCleaned removes them.
        MainGrid.LayoutUpdated += OnMainGridLayoutUpdated;
        SizeChanged += OnScreenSizeChanged;

        // Registered on the screen itself so it sees focus leaving any child. Cleanup removes it
        // again.
        Keyboard.AddPreviewLostKeyboardFocusHandler(this, OnKeyboardFocusChanged);
        Loaded += OnLoaded;

        // The binding path resolves against DataContext, so the page size follows whichever view
        // model BindViewModel sets later.
        SetBinding(MaxTraitRowsProperty, nameof(NoteTakingScreenViewModel.TraitsPerPage));
    }

    //
    // Declarations
    //

    public event EventHandler? ReachedEnd;

    //
    // Properties
    //

    public ICollectorPiece? CollectorPiece
    {
        get => (ICollectorPiece?)GetValue(CollectorPieceProperty);
        set => SetValue(CollectorPieceProperty, value);
    }

    /// <summary>
    /// Inclusive index into TraitsToCollect of the last visible trait row. A value of 0 makes
    /// UpdateForm reset the window to 0..MaxTraitRows - 1.
    /// </summary>
    public int CurrentPageMax { get; set; }

    /// <summary>
    /// Inclusive index of the first visible trait row. A negative value also makes UpdateForm reset
    /// the window.
    /// </summary>
    public int CurrentPageMin { get; set; }

    public int MaxTraitRows
    {
        get => (int)GetValue(MaxTraitRowsProperty);
        set => SetValue(MaxTraitRowsProperty, value);
    }

    public NoteTakingCollectionOrder NoteTakingCollectionOrder
    {
        get => (NoteTakingCollectionOrder)GetValue(CollectionOrderProperty);
        set => SetValue(CollectionOrderProperty, value);
    }

    /// <summary>
    /// True when there are more traits than visible rows, e.g. 8 traits with MaxTraitRows 5. It
    /// reads Count directly, and every caller here checks TraitsToCollect for null first.
    /// </summary>
    public bool RequiresPagination => TraitsToCollect.Count > MaxTraitRows;

    public IList<Trait>? TraitsToCollect
    {
        get => (IList<Trait>?)GetValue(TraitsToCollectProperty);
        set => SetValue(TraitsToCollectProperty, value);
    }

    /// <summary>
    /// Passed to every row header as its trait selection.
    /// </summary>
    private ITraitSelection? TemplateEditor => ViewModel!.TemplateContext;

    //
    // Methods
    //

    private void AddPaginateDownButton()
    {
        // Appends a 36-unit row after the visible trait rows. Because it is added last, its index
        // is the row count minus one.
        MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(36d) });
        // The same pagination button, flipped vertically about its centre so it reads as the
        // downward counterpart of the up button.
        NoteTakingPaginationButton button = new()
        {
            RenderTransformOrigin = new Point(0.5, 0.5),
            RenderTransform = new ScaleTransform { ScaleY = -1d },
            Command = PaginateDownCommand
        };
        // Spans the header column plus one column per collector.
        Grid.SetColumnSpan(button, CollectorPiece.Collectors.Count + 1);
        Grid.SetRow(button, MainGrid.RowDefinitions.Count - 1);
        Panel.SetZIndex(button, 1);
        MainGrid.Children.Add(button);
        if (!RequiresPagination)
        {
            return;
        }
        // A thin line along the top of the down-button row. It starts at column 1 so it does not
        // cross the row-header column.
        var separator = new Rectangle
        {
            VerticalAlignment = VerticalAlignment.Top,
            Height = 1d,
            Stroke = Brushes.DimGray,
            StrokeThickness = 0.5,
            Opacity = 0.6
        };
        Grid.SetColumnSpan(separator, CollectorPiece.Collectors.Count + 1);
        Grid.SetRow(separator, MainGrid.RowDefinitions.Count - 1);
        Grid.SetColumn(separator, 1);
        Panel.SetZIndex(separator, 2);
        MainGrid.Children.Add(separator);
    }

    private void AddPaginateUpButton()
    {
        // BuildFormFromScratch calls this right after adding header row 0, so the new row, and the
        // button set into it, is row 1.
        MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(36d) });
        NoteTakingPaginationButton button = new() { Command = PaginateUpCommand };
        Grid.SetColumnSpan(button, CollectorPiece.Collectors.Count + 1);
        Grid.SetRow(button, 1);
        Panel.SetZIndex(button, 99);
        MainGrid.Children.Add(button);
    }

    /// <summary>
    /// Builds the whole grid: the header column and row, then a column of editors for each
    /// collector with one editor per trait, then the headers and the id selector. Returns the first
    /// editor view model whose Update reported existing data, or null, for ShowExistingDataWarning.
    /// </summary>
    private async Task<NoteTakingTraitValueViewModel?> BuildFormFromScratch()
    {
        NoteTakingTraitValueViewModel? result = null;
        
        // A star width of 1.1, kept between RowHeaderBackgroundWidth and a quarter of the current
        // width.
        MainGrid.ColumnDefinitions.Add(_rowHeaderDefinition = new ColumnDefinition
        {
            MaxWidth = ActualWidth * 0.25,
            Width = new GridLength(1.1, GridUnitType.Star),
            MinWidth = RowHeaderBackgroundWidth
        });
        MainGrid.RowDefinitions.Add(_columnHeaderDefinition = new RowDefinition { MaxHeight = ActualHeight * 0.25, Height = GridLength.Auto });
        var valueEditors = new List<INoteTakingEditor>();
        // Row definitions, row separators and the pagination rows are shared by all collector
        // columns, so they are added only while the first collector is laid out.
        var sharedRowsAdded = false;

        // Editors are appended collector by collector and trait by trait. With 2 collectors and 3
        // traits, ValueEditors[4] is collector 1, trait 1, and UpdateAndRecycleExistingForm walks
        // the same order.
        foreach (var collector in CollectorPiece.Collectors)
        {
            MainGrid.ColumnDefinitions.Add(new ColumnDefinition());
            var rowOffset = 0;
            if (RequiresPagination)
            {
                if (!sharedRowsAdded)
                {
                    AddPaginateUpButton();
                }

                rowOffset++;
            }

            foreach (var trait in TraitsToCollect)
            {
                var editor = new NoteTakingTraitValueEditor();
                // Each cell gets its own view model from the locator in the Harvest context.
                var viewModel = ViewModel.ViewModelLocator.GetViewModel<NoteTakingTraitValueViewModel>(MelbevoViewContext.Harvest);
                // Item2 of the returned pair is a task that is started only after the editor has
                // been added to the grid.
                var value = await _viewBuilder.InitializeViewWithLifecycle(editor, viewModel);
                var task = value.Item2;

                // Update pairs the editor with this collector and trait and reports whether the
                // cell already has data. Only the first such view model is kept.
                var hasData = await viewModel.Update(collector, trait, _notesNavigator);
                if (hasData && result == null)
                {
                    result = viewModel;
                }

                valueEditors.Add(editor);
                // rowOffset already counts the up-button row when paging, so the first trait lands in
                // row 2 when paged and row 1 otherwise.
                Grid.SetRow(editor, rowOffset + 1);
                Grid.SetColumn(editor, MainGrid.ColumnDefinitions.Count - 1);
                rowOffset++;

                // Editors outside the page are still created and added, only collapsed, so
                // ValueEditors holds one entry for every collector and trait pair.
                if (RequiresPagination && !IsTraitVisible(trait))
                {
                    editor.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // A row definition is added only for visible traits of the first collector. A
                    // paged grid therefore has a header row, an up row, the visible trait rows and
                    // a down row, which is the MaxTraitRows + 3 that UpdateForm checks for.
                    if (!sharedRowsAdded)
                    {
                        MainGrid.RowDefinitions.Add(new RowDefinition());
                        var rowSeparator = new Rectangle
                        {
                            VerticalAlignment = VerticalAlignment.Top,
                            Height = 1d,
                            Stroke = Brushes.DimGray,
                            StrokeThickness = 0.5,
                            Opacity = 0.6
                        };
                        Grid.SetColumnSpan(rowSeparator, CollectorPiece.Collectors.Count + 1);
                        Grid.SetRow(rowSeparator, MainGrid.RowDefinitions.Count - 1);
                        Grid.SetColumn(rowSeparator, 1);
                        MainGrid.Children.Add(rowSeparator);
                    }
                }

                MainGrid.Children.Add(editor);
                task.SafeFireAndForget();
            }

            // A vertical line on the right edge of this collector's column, spanning from row 1
            // down across the trait rows.
            var columnSeparator = new Rectangle
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                Width = 1d,
                StrokeThickness = 0.5,
                Stroke = Brushes.DimGray,
                Opacity = 0.6
            };
            Grid.SetRowSpan(columnSeparator, TraitsToCollect.Count + 1);
            Grid.SetColumn(columnSeparator, MainGrid.ColumnDefinitions.Count - 1);
            Grid.SetRow(columnSeparator, 1);
            MainGrid.Children.Add(columnSeparator);

            // The down button is added after the first collector's trait rows, so it becomes the
            // last row.
            if (RequiresPagination && !sharedRowsAdded)
            {
                AddPaginateDownButton();
            }

            sharedRowsAdded = true;
        }

        // The navigator receives the editor list only after every cell exists.
        _notesNavigator.ValueEditors = valueEditors;

        _columnHeaders = new();

        // Column 0 is the row-header column, so the header in column i shows Collectors[i - 1].
        for (var i = 1; i < MainGrid.ColumnDefinitions.Count; i++)
        {
            // Create column headers.
            var newColumnHeader = new NoteTakingPlotColumnHeader();
            var viewModel = ViewModel.ViewModelLocator.GetViewModel<NoteTakingPlotColumnHeaderViewModel>(DorneBex.Mvvm.ViewContextHub.CurrentContext);
            var value = await _viewBuilder.InitializeViewWithLifecycle(newColumnHeader, viewModel);

            var task = value.Item2;
            viewModel.Plot = CollectorPiece.Collectors[i - 1];
            MainGrid.Children.Add(newColumnHeader);
            Grid.SetColumn(newColumnHeader, i);

            _columnHeaders.Add(viewModel);
            
            task.SafeFireAndForget();
        }

        _rowHeaders = new();
        
        for (var i = 0; i < TraitsToCollect.Count; i++)
        {
            // Create row headers.
            var rowHeader = new NoteTakingTraitRowHeader();
            var viewModel = ViewModel.ViewModelLocator.GetViewModel<NoteTakingTraitRowHeaderViewModel>(DorneBex.Mvvm.ViewContextHub.CurrentContext);
            var value = await _viewBuilder.InitializeViewWithLifecycle(rowHeader, viewModel);

            var task = value.Item2;
            viewModel.Trait = TraitsToCollect[i];
            viewModel.TraitSelection = TemplateEditor;

            // Uses the same row formula as the editors: trait i sits in row i + 1, or in row i + 2
            // when the up-button row exists.
            var rowOffset = RequiresPagination ? 2 : 1;

            Grid.SetRow(rowHeader, i + rowOffset);
            _rowHeaders.Add(rowHeader);

            MainGrid.Children.Add(rowHeader);

            // Visibility follows the current window. For example, with window 0..4, trait 6 is
            // collapsed.
            if (i < CurrentPageMin || i > CurrentPageMax)
            {
                rowHeader.Visibility = Visibility.Collapsed;
            }
            else
            {
                rowHeader.Visibility = Visibility.Visible;
            }

            task.SafeFireAndForget();
        }
        
        // No grid position is set here, so the attached defaults put it in row 0, column 0 unless
        // the control sets its own.
        var currentIdWidget = new NoteTakingIdSelector();
        var idViewModel = ViewModel.ViewModelLocator.GetViewModel<IdentifierSelectionViewModel>(DorneBex.Mvvm.ViewContextHub.CurrentContext);
        var values = await _viewBuilder.InitializeViewWithLifecycle(currentIdWidget, idViewModel);
        var idSelectorTask = values.Item2;

        MainGrid.Children.Add(currentIdWidget);

        // Index 0 exists because UpdateForm calls this only after confirming there is at least one
        // collector and one trait.
        _notesNavigator.ValueEditors[0].SetFocus();

        idSelectorTask.SafeFireAndForget();

        return result;
    }

    /// <summary>
    /// True while traits remain below the window. With 8 traits, the window 3..7 cannot move down
    /// any further.
    /// </summary>
    private bool CanPaginateDown()
    {
        return TraitsToCollect != null && CurrentPageMax < TraitsToCollect.Count - 1;
    }

    /// <summary>
    /// True while the window starts after trait 0.
    /// </summary>
    private bool CanPaginateUp()
    {
        return TraitsToCollect != null && CurrentPageMin > 0;
    }

    private void Cleanup()
    {
        // Clean up events and references in the related view model:
        if (_notesNavigator != null)
        {
            // These removals mirror the three subscriptions made in OnViewModelBound.
            _notesNavigator.ReachedEnd -= OnNotesNavigatorReachedEnd;
            _notesNavigator.CurrentEditorChanged -= OnCurrentNoteTakingEditorChanged;
            _notesNavigator.NavigateBackRequested -= OnNavigateBackRequest;
        }

        DorneBex.Mvvm.ViewContextHub.ViewContextCleaned -= WhenViewContextCleaned;
        // Removes the handler registered in the constructor.
        Keyboard.RemovePreviewLostKeyboardFocusHandler(this, OnKeyboardFocusChanged);
    }

    private void ClearAndShowErrorOverlay()
    {
        // Emptying the definitions makes UpdateForm take the build-from-scratch path, which it
        // chooses whenever either definition collection is empty.
        MainGrid.Children.Clear();
        MainGrid.ColumnDefinitions.Clear();
        MainGrid.RowDefinitions.Clear();

        MainGrid.Visibility = Visibility.Hidden;
        ErrorOverlay.Visibility = Visibility.Visible;

        // While MainGrid is empty, OnMainGridLayoutUpdated stops resizing the header backgrounds,
        // so they fall back to these fixed quarter-star sizes.
        ColumnHeaderBackgroundRowDefinition.Height = new GridLength(0.25, GridUnitType.Star);
        RowHeaderBackgroundColumnDefinition.Width = new GridLength(0.25, GridUnitType.Star);
    }

    /// <summary>
    /// Moves the window so the given editor's trait is visible, then redraws. If the trait is
    /// already inside a window of the right size, nothing is redrawn.
    /// </summary>
    private async Task EnsurePaginationVisible(INoteTakingEditor? current)
    {
        if (TraitsToCollect == null)
        {
            return;
        }

        if (current?.ViewModel == null)
        {
            return;
        }

        // The index is -1 when the trait is not in the list. That sets CurrentPageMin negative
        // below, which makes UpdateForm reset the window to the start.
        var index = TraitsToCollect.IndexOf(current.ViewModel.Trait);
        if (CurrentPageMax >= index && CurrentPageMin <= index)
        {
            // A window of exactly MaxTraitRows rows, e.g. 0..4 for 5 rows, needs no change.
            if (CurrentPageMax - CurrentPageMin == MaxTraitRows - 1)
            {
                return;
            }

            // This shouldn't happen but is an invalid state.
            CurrentPageMin = 0;
            // Reached when the trait is inside a window of the wrong size, such as after
            // MaxTraitRows changes from 5 to 7 while the window is 0..4. The window restarts at 0,
            // and the checks below still move it if the trait now falls outside.
            CurrentPageMax = MaxTraitRows - 1;
        }

        // Scrolling up puts the trait on the first row. For example, index 1 with window 3..7 and
        // 5 rows gives 1..5.
        if (index < CurrentPageMin)
        {
            CurrentPageMin = index;
            CurrentPageMax = index + MaxTraitRows - 1;
        }
        else if (index > CurrentPageMax)
        {
            // Scrolling down puts the trait on the last row. For example, index 9 with 5 rows
            // gives 5..9.
            CurrentPageMax = index;
            CurrentPageMin = index - (MaxTraitRows - 1);
        }

        // Awaited after the window changes, so UpdateForm lays out rows for the new range.
        await UpdateForm();
    }

    private bool IsTraitVisible(Trait trait)
    {
        if (TraitsToCollect is null) return false;

        // A trait is visible when its index lies inside the inclusive window. A trait not in the
        // list has index -1 and is hidden whenever CurrentPageMin is 0 or more.
        var index = TraitsToCollect.IndexOf(trait);
        if (index < CurrentPageMin || index > CurrentPageMax)
        {
            return false;
        }

        return true;
    }

    private void OnCurrentNoteTakingEditorChanged(object? sender, CurrentEditorChangedEventArgs e)
    {
        if (e.Current != null)
        {
            // Queued on the dispatcher so the identifier texts are set on the UI thread. The three
            // values are fetched one after another, and then the window moves to show the new
            // editor.
            Dispatcher.BeginInvoke(async () =>
            {
                CurrentFocusId1.Text = await e.Current.ViewModel.GetId1Value();
                CurrentFocusId2.Text = await e.Current.ViewModel.GetId2Value();
                CurrentFocusId3.Text = await e.Current.ViewModel.GetId3Value();

                await EnsurePaginationVisible(e.Current);
            });
        }
    }

    private void OnKeyboardFocusChanged(object sender, KeyboardFocusChangedEventArgs e)
    {
        var needsToFocus = false;
        if (_notesNavigator?.Current == null)
        {
            needsToFocus = true;
        }
        else if (_notesNavigator.Current.ViewModel?.TraitData != null)
        {
            if (!_notesNavigator.Current.ViewModel.TraitData.HasFocus)
            {
                needsToFocus = true;
            }
        }

        if (needsToFocus)
        {
            _ = e.NewFocus as TextBox;
        }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Once the screen is loaded, focus goes back to the navigator's current editor if there is
        // one.
        _notesNavigator?.Current?.SetFocus();
    }

    private void OnMainGridLayoutUpdated(object? sender, EventArgs e)
    {
        // Copies the measured size of MainGrid's header row and column onto the background
        // definitions so the backgrounds line up with the headers. Skipped while the grid is
        // empty.
        if (MainGrid.ColumnDefinitions.Count > 0 && MainGrid.RowDefinitions.Count > 0)
        {
            ColumnHeaderBackgroundRowDefinition.Height = new GridLength(MainGrid.RowDefinitions[0].ActualHeight);
            RowHeaderBackgroundColumnDefinition.Width = new GridLength(MainGrid.ColumnDefinitions[0].ActualWidth);
            RowHeaderBackgroundColumnDefinition.MinWidth = RowHeaderBackgroundWidth;

            BottomRowHeaderBackgroundColumnDefinition.Width = new GridLength(MainGrid.ColumnDefinitions[0].ActualWidth);
            BottomRowHeaderBackgroundColumnDefinition.MinWidth = RowHeaderBackgroundWidth;
        }
    }

    private async void OnNavigateBackRequest(object sender, AsyncEventArgs e)
    {
        // The move to the previous position runs inside e.HandleAsync, the same pattern used for
        // the end and identifier events.
        await e.HandleAsync(async () =>
        {
            await ViewModel!.MoveNavigatorPrevious();
        });
    }

    private async void OnNotesNavigatorReachedEnd(object sender, AsyncEventArgs e)
    {
        // Subscribers to this view's ReachedEnd receive the navigator's own event args before the
        // view model moves on.
        ReachedEnd?.Invoke(this, e);

        // In collector-major order, the last editor is the bottom trait of the last collector.
        // DelayNextUpdate is called on its trait data before the navigator moves to the next
        // position.
        var lastEditor = _notesNavigator.ValueEditors.Last();
        lastEditor.ViewModel.TraitData.DelayNextUpdate();

        await e.HandleAsync(async () =>
        {
            await ViewModel!.MoveNavigatorNext();
        });
    }

    private void OnScreenSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Both definitions are null until the first build. After that, they stay capped at a
        // quarter of the screen as it resizes.
        if (_rowHeaderDefinition != null)
        {
            _rowHeaderDefinition.MaxWidth = ActualWidth * 0.25;
        }

        if (_columnHeaderDefinition != null)
        {
            _columnHeaderDefinition.MaxHeight = ActualHeight * 0.25;
        }
    }

    private async void OnSelectedIdsChanged(object? sender, AsyncEventArgs e)
    {
        // There is nothing to show until a view model has supplied the navigator.
        if (_notesNavigator == null)
        {
            return;
        }

        // Identifiers come from the focused editor, or from the first editor when none is current.
        // With no editors at all, the event is ignored.
        NoteTakingTraitValueViewModel? vm;
        if (_notesNavigator.Current is null)
        {
            var firstEditor = _notesNavigator.ValueEditors.FirstOrDefault();
            if (firstEditor is null)
            {
                return;
            }
            // This should never be null in the app
            vm = firstEditor.ViewModel;
        }
        else
        {
            vm = _notesNavigator.Current.ViewModel;
        }

        await e.HandleAsync(async () =>
        {
            var id1Text = await vm.GetId1Value();
            var id2Text = await vm.GetId2Value();
            var id3Text = await vm.GetId3Value();

            // The values are fetched inside HandleAsync and then written on the UI thread through
            // a blocking Dispatcher.Invoke.
            Dispatcher.Invoke(() =>
            {
                CurrentFocusId1.Text = id1Text;
                CurrentFocusId2.Text = id2Text;
                CurrentFocusId3.Text = id3Text;
            });
        });
    }

    /// <summary>
    /// The toolkit generates PaginateDownCommand from this method, gated by CanPaginateDown. The
    /// down button in the grid uses that command.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanPaginateDown))]
    private void PaginateDown()
    {
        // Shifts the window down by one trait, e.g. 0..4 to 1..5, and redraws without awaiting.
        CurrentPageMax++;
        CurrentPageMin++;
        UpdateForm().SafeFireAndForget();
    }

    [RelayCommand(CanExecute = nameof(CanPaginateUp))]
    private void PaginateUp()
    {
        // Shifts the window up by one trait, e.g. 1..5 to 0..4.
        CurrentPageMax--;
        CurrentPageMin--;
        UpdateForm().SafeFireAndForget();
    }

    /// <summary>
    /// Reuses the existing editors and headers in place. It re-pairs any editor whose collector or
    /// trait has changed and moves visible rows to fit the current window. Returns the first
    /// re-paired view model that has data, or null.
    /// </summary>
    private async Task<NoteTakingTraitValueViewModel?> UpdateAndRecycleExistingForm()
    {
        NoteTakingTraitValueViewModel? hasExistingData = null;
        var valueEditorCount = 0;
        foreach (var collector in CollectorPiece.Collectors)
        {
            foreach (var trait in TraitsToCollect)
            {
                // Editors are read back in the collector-major order BuildFormFromScratch used, so
                // the column and row-header counts that UpdateForm checks must still match.
                var editor = (NoteTakingTraitValueEditor)_notesNavigator.ValueEditors[valueEditorCount];
                // Get the true position of the trait in the Traits list.
                var listIndex = TraitsToCollect.IndexOf(trait);
                if (!IsTraitVisible(trait))
                {
                    editor.Visibility = Visibility.Collapsed;
                }
                else
                {
                    editor.Visibility = Visibility.Visible;
                    var rowOffset = RequiresPagination ? 1 : 0;
                    // The row is the position within the window, plus one for the header row, plus
                    // one more for the up row when paging. For example, index 4 with window 3..7
                    // while paging lands in row 3.
                    Grid.SetRow(editor, listIndex - CurrentPageMin + 1 + rowOffset);
                }

                var vm = editor.ViewModel;

                valueEditorCount++;

                // Only editors whose pairing changed are updated, so existing data is reported
                // only for cells that now show a different collector or trait.
                if (vm.Trait != trait || vm.Plot != collector)
                {
                    var editorHasData = await vm.Update(collector, trait, _notesNavigator);
                    if (editorHasData && hasExistingData == null)
                    {
                        hasExistingData = vm;
                    }
                }
            }
        }

        // _columnHeaders has one entry per collector here, because the column count was checked
        // against the collector count.
        for (var i = 0; i < CollectorPiece.Collectors.Count; i++)
        {
            _columnHeaders[i].Plot = CollectorPiece.Collectors[i];
        }

        // Row headers get their trait again, with the same visibility rule and row formula as the
        // editors.
        for (var j = 0; j < TraitsToCollect.Count; j++)
        {
            var element = _rowHeaders[j];
            var vm = (NoteTakingTraitRowHeaderViewModel)element.DataContext;
            vm.Trait = TraitsToCollect[j];
            if (j < CurrentPageMin || j > CurrentPageMax)
            {
                element.Visibility = Visibility.Collapsed;
            }
            else
            {
                element.Visibility = Visibility.Visible;
                var rowOffset = RequiresPagination ? 1 : 0;
                Grid.SetRow(element, j - CurrentPageMin + 1 + rowOffset);
            }
        }

        // Focus goes to the current editor unless it is the last one. Otherwise it goes to the
        // previous editor if that is visible and not last, then to the first visible editor in the
        // current collector's column, and finally to the first editor.
        if (_notesNavigator.Current != null && _notesNavigator.ValueEditors.IndexOf(_notesNavigator.Current) != _notesNavigator.ValueEditors.Count - 1)
        {
            _notesNavigator.Current.SetFocus();
        }
        else if (_notesNavigator.Previous != null && IsTraitVisible(_notesNavigator.Previous.ViewModel.Trait) && _notesNavigator.ValueEditors.IndexOf(_notesNavigator.Previous) != _notesNavigator.ValueEditors.Count - 1)
        {
            _notesNavigator.Previous.SetFocus();
        }
        else if (CollectorPiece != null && CollectorPiece.CurrentCollector != null)
        {
            foreach (INoteTakingEditor editor in _notesNavigator.ValueEditors)
            {
                if (IsTraitVisible(editor.ViewModel.Trait) && editor.ViewModel != null &&
                    editor.ViewModel.Plot == CollectorPiece.CurrentCollector)
                {
                    editor.SetFocus();
                    break;
                }
            }

        }
        else
        {
            _notesNavigator.ValueEditors[0].SetFocus();
        }

        return hasExistingData;
    }

    /// <summary>
    /// The single entry point for redrawing. It checks the inputs, normalises the window, chooses
    /// between rebuilding and recycling, and shows the existing-data warning for the result.
    /// </summary>
    private async Task UpdateForm()
    {
        // The lock is held through a using scope for the whole method. The MaxTraitRows reset
        // below raises a callback that redraws through EnsurePaginationVisible, and that redraw
        // waits here until this call finishes.
        using var x = await _updateLock.WaitAsyncAsDisposable();

        // As a form is repainted I've found the method can attempt to run multiple times.
        // Moving the grids to the point where the trait value is filled in is too late as
        // conflicting actions have already been triggered to put the GUI into an invalid state.
        if (MaxTraitRows < 1 || MaxTraitRows > 10) this.SetCurrentValue(MaxTraitRowsProperty, 5);

        // Missing inputs leave an empty grid with an overlay message. A null trait list takes
        // precedence over a null collector piece.
        if (CollectorPiece == null || TraitsToCollect == null)
        {
            ClearAndShowErrorOverlay();
            ErrorOverlayTextBlock.Text = TraitsToCollect == null
                ? Resource.NoteTakingScreen_UpdateForm_No_traits_to_collect
                : Resource.NoteTakingScreen_UpdateForm_No_plots_in_collection;

            return;
        }

        // A collector piece with no collectors gets the no-plots message.
        if (CollectorPiece.Collectors == null || CollectorPiece.Collectors.Count == 0)
        {
            ClearAndShowErrorOverlay();
            ErrorOverlayTextBlock.Text = Resource.NoteTakingScreen_UpdateForm_No_plots_in_collection;

            return;
        }

        if (TraitsToCollect.Count == 0)
        {
            ClearAndShowErrorOverlay();
            ErrorOverlayTextBlock.Text = Resource.NoteTakingScreen_UpdateForm_No_traits_to_collect;

            return;
        }

        // A new collector piece sets CurrentPageMax to 0, so this starts the window at
        // 0..MaxTraitRows - 1, e.g. 0..4.
        if (CurrentPageMax == 0 || CurrentPageMin < 0)
        {
            CurrentPageMax = MaxTraitRows - 1;
            CurrentPageMin = 0;
        }

        // Any shape mismatch clears the grid so it is rebuilt. For example, 3 collectors need 4
        // columns, and an unpaged grid with 6 traits needs 7 rows.
        if (MainGrid.ColumnDefinitions.Count - 1 != CollectorPiece.Collectors.Count)
        {
            ClearAndShowErrorOverlay();
        }
        else if (_rowHeaders == null || _rowHeaders.Count != TraitsToCollect.Count)
        {
            ClearAndShowErrorOverlay();
        }
        else if (MainGrid.RowDefinitions.Count - 1 != TraitsToCollect.Count)
        {
            // A paged grid has fewer rows than traits: the header, the up button, MaxTraitRows
            // trait rows and the down button, e.g. 8 rows for 5.
            if (!RequiresPagination || MainGrid.RowDefinitions.Count != MaxTraitRows + 3)
            {
                ClearAndShowErrorOverlay();
            }
        }

        // The overlay that ClearAndShowErrorOverlay showed for a shape mismatch is hidden again,
        // because a grid is built next.
        MainGrid.Visibility = Visibility.Visible;
        ErrorOverlay.Visibility = Visibility.Collapsed;
        NoteTakingTraitValueViewModel? hasExistingData;
        // Empty definitions, whether from a first call or from the clear above, mean the grid is
        // built from scratch.
        if (MainGrid.ColumnDefinitions.Count == 0 || MainGrid.RowDefinitions.Count == 0)
        {
            hasExistingData = await BuildFormFromScratch();
        }
        else
        {
            hasExistingData = await UpdateAndRecycleExistingForm();
        }

        // Warns about the first cell found with existing data, if there is one.
        ShowExistingDataWarning(hasExistingData);
    }

    private static void OnCollectionOrderDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // This runs as soon as OnViewModelBound sets the binding, so it relies on _notesNavigator
        // having been assigned just before.
        var screen = (NoteTakingScreen)d;
        screen._notesNavigator.ChangeCollectionOrder(screen.NoteTakingCollectionOrder).SafeFireAndForget();
    }

    private static void OnCollectorPieceDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var screen = (NoteTakingScreen)d;
        // An equal piece is ignored. Otherwise, setting CurrentPageMax to 0 flags the window for a
        // reset before the redraw.
        if (e.OldValue != null && e.OldValue.Equals(e.NewValue)) return;
        screen.CurrentPageMax = 0;
        screen.UpdateForm().SafeFireAndForget();
    }

    private static void OnMaxTraitRowsDependencyPropertyChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var screen = (NoteTakingScreen)d;
        // Re-centres on the current editor, or on the previous one when none is current. With
        // neither, EnsurePaginationVisible returns without redrawing.
        screen.EnsurePaginationVisible(screen._notesNavigator?.Current ?? screen._notesNavigator?.Previous).SafeFireAndForget();
    }

    private static void OnTraitsToCollectDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var screen = (NoteTakingScreen)d;
        // Every new trait list triggers a redraw, which rebuilds the grid if the trait count no
        // longer matches.
        screen.UpdateForm().SafeFireAndForget();
    }
    
    /// <summary>
    /// Sends a warning that names the trait and its value when the cell has a non-blank string
    /// value or is delayed.
    /// </summary>
    private static void ShowExistingDataWarning(NoteTakingTraitValueViewModel? hasExistingData)
    {
        if (hasExistingData != null)
        {
            if (!string.IsNullOrWhiteSpace(hasExistingData.TraitData.StringValue) || hasExistingData.TraitData.IsDelayed)
            {
                // A delayed cell reports the value of its current trait data instead of its string
                // value. If that value is null, no warning is sent.
                var value = hasExistingData.TraitData.IsDelayed
                    ? hasExistingData.TraitData.CurrentTraitData?.Value!
                    : hasExistingData.TraitData.StringValue;
                if (value == null)
                {
                    return;
                }

                // Uses the trait's display name when present, otherwise its name.
                SendWarning(string.Format(Resource.TraitHasExistingNoteTakingDataFormat, hasExistingData.Trait.DisplayName ?? hasExistingData.Trait.Name, value), Resource.ExistingDataWarning);
            }
        }
    }

    private void WhenViewContextCleaned(object? sender, ViewContextCleanEventArgs e)
    {
        // Only the Harvest context, the one the editor view models are created in, tears this
        // screen down.
        if (e.Context != MelbevoViewContext.Harvest)
        {
            return;
        }

        // Unsubscribing and clearing happen on the UI thread. Cleanup then removes the navigator
        // handlers and the keyboard handler.
        Dispatcher.SafeBeginInvoke(() =>
        {
            if (_viewModel != null)
            {
                _viewModel.SelectedIdsChanged -= OnSelectedIdsChanged;
            }
            
            DorneBex.Mvvm.ViewContextHub.ViewContextCleaned -= WhenViewContextCleaned;
            MainGrid.LayoutUpdated -= OnMainGridLayoutUpdated;
            SizeChanged -= OnScreenSizeChanged;
            _notesNavigator.ReachedEnd -= OnNotesNavigatorReachedEnd;
            _notesNavigator.CurrentEditorChanged -= OnCurrentNoteTakingEditorChanged;
            _viewModel = null;
            _columnHeaders = null;
            _rowHeaders = null;
            // Clearing DataContext leaves the bindings set in OnViewModelBound with no source.
            DataContext = null;

            Cleanup();
        });
    }

    #region IWinView<NoteTakingScreenViewModel> and IView

    /// <summary>
    /// A backing field for the <see cref="ViewModel"/> property.
    /// </summary>
    private NoteTakingScreenViewModel? _boundViewModel;

    /// <inheritdoc/>
    public new NoteTakingScreenViewModel? ViewModel => _boundViewModel ?? this.SafeCastDataContext();

    /// <inheritdoc cref="DorneBex.Mvvm.IView.ViewModel"/>
    IViewModel? DorneBex.Mvvm.IView.ViewModel => ViewModel;

    /// <inheritdoc/>
    public void BindViewModel(NoteTakingScreenViewModel? viewModel)
    {
        // Handlers on the previously bound view model are removed first, so a rebind leaves only
        // one set of subscriptions.
        if (ViewModel is not null)
        {
            ViewModel.Disposed -= WhenViewModelDisposed;
            ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
        }

        // DataContext and the bindings set in OnViewModelBound must change on the UI thread. Calls
        // from other threads go through Dispatcher.Invoke, which blocks until binding is done.
        if (this.Dispatcher.CheckAccess())
        {
            _boundViewModel = viewModel;
            this.DataContext = viewModel;
            if (viewModel is not null)
            {
                viewModel.Disposed += WhenViewModelDisposed;
                viewModel.PropertyChanged += WhenViewModelPropertyChanged;
                OnViewModelBound(viewModel);
            }
        }
        else
        {
            this.Dispatcher.Invoke(() =>
            {
                _boundViewModel = viewModel;
                this.DataContext = viewModel;
                if (viewModel is not null)
                {
                    viewModel.Disposed += WhenViewModelDisposed;
                    viewModel.PropertyChanged += WhenViewModelPropertyChanged;
                    OnViewModelBound(viewModel);
                }
            });
        }
    }

    private NoteTakingScreenViewModel? SafeCastDataContext()
    {
        // DataContext can only be read on the UI thread, so other threads read it through a
        // blocking Dispatcher.Invoke.
        if (this.Dispatcher.CheckAccess())
        {
            return this.DataContext as NoteTakingScreenViewModel;
        }
        else
        {
            return this.Dispatcher.Invoke<NoteTakingScreenViewModel?>(() => this.DataContext as NoteTakingScreenViewModel);
        }
    }

    /// <summary>
    /// An explicitly implemented method of <see cref="DorneBex.Mvvm.IView.BindViewModel(IViewModel)"/> that can be used by other code without knowledge of the converted type
    /// of this view model.
    /// </summary>
    /// <remarks>This method calls <see cref="BindViewModel(NoteTakingScreenViewModel)"/>.</remarks>
    /// <param name="viewModel">The view model to bind to this <see cref="IView"/>.</param>
    /// <exception cref="InvalidCastException">Thrown when the given view model is not a view model of type <see cref="NoteTakingScreenViewModel"/>.</exception>
    void DorneBex.Mvvm.IView.BindViewModel(IViewModel? viewModel)
    {
        // A null passes the cast and clears the binding: the old handlers are removed and
        // DataContext becomes null.
        this.BindViewModel((NoteTakingScreenViewModel?)viewModel);
    }

    /// <summary>
    /// A private handler attached to whatever the last view model bound to this view was so that the bound field can be cleared when the view model is disposed.
    /// </summary>
    /// <remarks>The <see cref="BindViewModel(NoteTakingScreenViewModel?)"/> method and <see cref="ViewModel"/> property will no longer work when the view model is disposed.</remarks>
    /// <param name="sender">The object calling this method (should be a <see cref="NoteTakingScreenViewModel"/> instance).</param>
    /// <param name="e">Additional event arguments provided by the calling <see cref="ViewModelBase.Disposed"/> event.</param>
    private void WhenViewModelDisposed(object? sender, EventArgs e)
    {
        if (sender is not NoteTakingScreenViewModel viewModel)
        {
            return;
        }

        viewModel.Disposed -= WhenViewModelDisposed;
    }

    /// <summary>
    /// A private handler attached to whatever the last view model bound to this view.
    /// </summary>
    /// <remarks>The <see cref="BindViewModel(NoteTakingScreenViewModel?)"/> method and <see cref="ViewModel"/> property will no longer work when the view model is disposed.</remarks>
    /// <param name="sender">The object calling this method (should be a <see cref="NoteTakingScreenViewModel"/> instance).</param>
    /// <param name="e">Additional event arguments provided by the calling <see cref="ObservableObject.PropertyChanged"/> event.</param>
    private void WhenViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is not NoteTakingScreenViewModel viewModel)
        {
            return;
        }
    }

    private void OnViewModelBound(NoteTakingScreenViewModel viewModel)
    {
        // The builder and navigator must be in place before the bindings below are set, because
        // each binding can fire a property callback that builds editors or calls the navigator
        // straight away.
        _viewBuilder = new WinViewBuilder(viewModel.ViewFactory, viewModel.ViewModelLocator);
        _notesNavigator = viewModel.NotesNavigator;
        _notesNavigator.ReachedEnd += OnNotesNavigatorReachedEnd;
        _notesNavigator.CurrentEditorChanged += OnCurrentNoteTakingEditorChanged;
        _notesNavigator.NavigateBackRequested += OnNavigateBackRequest;

        // These bindings resolve against DataContext, which BindViewModel has already set to this
        // view model.
        this.SetBinding(CollectorPieceProperty, new Binding(nameof(viewModel.CollectorPiece)));
        this.SetBinding(TraitsToCollectProperty, new Binding(nameof(viewModel.Traits)));
        this.SetBinding(CollectionOrderProperty, new Binding(nameof(viewModel.NoteTakingCollectionOrder)));
        viewModel.SelectedIdsChanged += OnSelectedIdsChanged;
        // Lets the screen tear itself down once the Harvest context is cleaned.
        DorneBex.Mvvm.ViewContextHub.ViewContextCleaned += WhenViewContextCleaned;
    }

    /// <summary>
    /// The view builder used to assist in view linking and initialization.
    /// </summary>
    private WinViewBuilder _viewBuilder = null!;

    /// <inheritdoc/>
    double IWinView.ActualHeight => this.ActualHeight;

    /// <inheritdoc/>
    double IWinView.ActualWidth => this.ActualWidth;

    /// <inheritdoc/>
    double IWinView.Height { get => this.Height; set => this.Height = value; }

    /// <inheritdoc/>
    HorizontalAlignment IWinView.HorizontalAlignment { get => this.HorizontalAlignment; set => this.HorizontalAlignment = value; }

    /// <inheritdoc/>
    bool IWinView.IsFocused => this.IsFocused;

    /// <inheritdoc/>
    bool IWinView.IsVisible => this.IsVisible;

    /// <inheritdoc/>
    event DependencyPropertyChangedEventHandler IWinView.DataContextChanged { add { this.DataContextChanged += value; } remove { this.DataContextChanged -= value; } }

    /// <inheritdoc/>
    event DependencyPropertyChangedEventHandler IWinView.IsVisibleChanged { add { this.IsVisibleChanged += value; } remove { this.IsVisibleChanged -= value; } }

    /// <inheritdoc/>
    event MouseButtonEventHandler IWinView.MouseDown { add { this.MouseDown += value; } remove { this.MouseDown -= value; } }

    /// <inheritdoc/>
    event MouseButtonEventHandler IWinView.MouseUp { add { this.MouseUp += value; } remove { this.MouseUp -= value; } }

    /// <inheritdoc/>
    event RoutedEventHandler IWinView.Loaded { add { this.Loaded += value; } remove { this.Loaded -= value; } }

    /// <inheritdoc/>
    Thickness IWinView.Margin { get => this.Margin; set => this.Margin = value; }

    /// <inheritdoc/>
    double IWinView.MaxHeight { get => this.MaxHeight; set => this.MaxHeight = value; }

    /// <inheritdoc/>
    double IWinView.MaxWidth { get => this.MaxWidth; set => this.MaxWidth = value; }

    /// <inheritdoc/>
    double IWinView.MinHeight { get => this.MinHeight; set => this.MinHeight = value; }

    /// <inheritdoc/>
    double IWinView.MinWidth { get => this.MinWidth; set => this.MinWidth = value; }

    /// <inheritdoc/>
    object? IWinView.Tag { get => this.Tag; set => this.Tag = value; }

    /// <inheritdoc/>
    VerticalAlignment IWinView.VerticalAlignment { get => this.VerticalAlignment; set => this.VerticalAlignment = value; }

    /// <inheritdoc/>
    Visibility IWinView.Visibility { get => this.Visibility; set => this.Visibility = value; }

    /// <inheritdoc/>
    double IWinView.Width { get => this.Width; set => this.Width = value; }

    /// <inheritdoc/>
    bool IWinView.IsLoaded => this.IsLoaded;

    #endregion
}
