using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Wpf;
using ELBELIA.Alta.ViewModels;

namespace ELBELIA.Alta.Views;

[AutoView<QuadScreenViewModel>]
public partial class QuadScreen : IView<QuadScreenViewModel>
{
    Orientation _orientation;

    /// <summary>
    /// Contstructor.
    /// </summary>
    public QuadScreen()
    {
        InitializeComponent();

        // Orientation is first decided on Loaded, because ActualWidth and ActualHeight are zero
        // until the first layout pass.
        Loaded += WhenViewLoads;
    }

    /// <summary>
    /// Called when render size is changed.
    /// </summary>
    /// <param name="sizeInfo">Size info.</param>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);

        // Every size change re-runs the shape test, but a rebuild happens only when the
        // orientation flips.
        InvalidateView();
    }

    private void ChangeOrientation(Orientation orientation)
    {
        // Sizes are read before any pane is detached, since removing the panes from the tree drops
        // their actual sizes.
        var dimensions = new QuadDimensions
        { // existing sizes when the view was last displayed in a previous orientation
            Quad1 = new(Quad1Content.ActualWidth, Quad1Content.ActualHeight),
            Quad2 = new(Quad2Content.ActualWidth, Quad2Content.ActualHeight),
            Quad3 = new(Quad3Content.ActualWidth, Quad3Content.ActualHeight),
            Quad4 = new(Quad4Content.ActualWidth, Quad4Content.ActualHeight)
        };

        _orientation = orientation;

        // Clearing MainGrid detaches its child grids. Each pane and splitter can have only one
        // parent, so this must happen before they are re-added to the new grids.
        MainGrid.Children.Clear();
        MainGrid.ColumnDefinitions.Clear();
        MainGrid.RowDefinitions.Clear();

        switch (orientation)
        {
            case Orientation.Horizontal:
                SetupHorizontalOrientation(dimensions);
                break;

            case Orientation.Vertical:
                SetupVerticalOrientation(dimensions);
                break;

            default:
                // Only the two Orientation values have a layout.
                throw new ArgumentOutOfRangeException(nameof(orientation), orientation, null);
        }
    }

    private void InvalidateView()
    {
        // Shape test biased toward the side-by-side layout. For example, 790 wide by 800 tall
        // gives 810 > 800, so the layout is Horizontal; 780 by 800 gives 800, which is not
        // greater, so it is Vertical. A square always counts as Horizontal.
        var orientation = ActualWidth + 20 > ActualHeight ? Orientation.Horizontal : Orientation.Vertical;

        // _orientation starts at the enum default, Horizontal. A first check that finds a wide
        // shape keeps the side-by-side layout from the XAML and rebuilds nothing. Only a change of
        // shape tears the grid down.
        if (orientation != _orientation)
        {
            ChangeOrientation(orientation);
        }
    }

    /// <summary>
    /// The stacked layout is rejected when both panes of a row are zero width, or when any of the
    /// four widths is not a star size. The caller then falls back to equal shares.
    /// </summary>
    private bool IsVerticalArragementValid(QuadScreenViewModel viewModel)
    {
        if (viewModel.Quad1Width.Value.Equals(0d))
        {
            if (viewModel.Quad2Width.Value.Equals(0d))
            {
                return false;
            }
        }

        if (viewModel.Quad3Width.Value.Equals(0d))
        {
            if (viewModel.Quad4Width.Value.Equals(0d))
            {
                return false;
            }
        }

        if (!viewModel.Quad1Width.IsStar || !viewModel.Quad2Width.IsStar || !viewModel.Quad3Width.IsStar || !viewModel.Quad4Width.IsStar)
        {
            return false;
        }

        return true;
    }

    private void OnQuadSizingUpdated(object sender, EventArgs e)
    {
        InvalidateView();
    }

    partial void OnViewModelBound(QuadScreenViewModel viewModel)
    {
        // Sizing changes from the view model rerun the same orientation check as a resize.
        viewModel.QuadSizingUpdated += OnQuadSizingUpdated;
    }

    partial void OnViewModelUnbound(QuadScreenViewModel viewModel)
    {
        // Unsubscribing keeps a view model that outlives this view from holding onto it.
        viewModel.QuadSizingUpdated -= OnQuadSizingUpdated;
    }

    private void SetupHorizontalOrientation(QuadDimensions dimensions)
    {
        var column1 = new ColumnDefinition();
        var column2 = new ColumnDefinition();

        MainGrid.ColumnDefinitions.Add(column1);
        // This Auto column sizes to the 24-unit splitter between the two star columns.
        MainGrid.ColumnDefinitions.Add(new() { Width = new(0, GridUnitType.Auto) });
        MainGrid.ColumnDefinitions.Add(column2);

        column1.SetBinding(ColumnDefinition.WidthProperty, new Binding("QuadLeftWidth") { Mode = BindingMode.TwoWay });
        column2.SetBinding(ColumnDefinition.WidthProperty, new Binding("QuadRightWidth") { Mode = BindingMode.TwoWay });

        var parent = CenterVerticalSplitter.Parent as Grid;

        // clear the center splitter parent in case it was another grid
        parent?.Children.Clear();

        // add the center splitter to the main grid for this layout
        MainGrid.Children.Add(CenterVerticalSplitter);

        var leftGrid = new Grid();
        var row1 = new RowDefinition();
        var row2 = new RowDefinition();

        leftGrid.RowDefinitions.Add(row1);
        leftGrid.RowDefinitions.Add(new() { Height = new(0, GridUnitType.Auto) });
        leftGrid.RowDefinitions.Add(row2);

        row1.SetBinding(RowDefinition.HeightProperty, new Binding("Quad1Height") { Mode = BindingMode.TwoWay });
        row2.SetBinding(RowDefinition.HeightProperty, new Binding("Quad2Height") { Mode = BindingMode.TwoWay });

        // clear the left splitter parent in case it was another grid
        parent = LeftHorizontalSplitter.Parent as Grid;
        // Clearing the whole old parent also detaches its other children. A later pane whose
        // parent was that grid then finds a null or empty parent, and the null-conditional call
        // covers that case.
        parent?.Children.Clear();

        // add the left splitter to the left grid for this layout
        leftGrid.Children.Add(LeftHorizontalSplitter);
        Grid.SetRow(LeftHorizontalSplitter, 1);

        // clear quad parent in case they are another grid
        parent = Quad1Content.Parent as Grid;
        parent?.Children.Clear();
        leftGrid.Children.Add(Quad1Content);

        parent = Quad3Content.Parent as Grid;
        parent?.Children.Clear();
        leftGrid.Children.Add(Quad3Content);

        // add the left grid to the main grid
        MainGrid.Children.Add(leftGrid);

        var rightGrid = new Grid();

        row1 = new();
        row2 = new();

        rightGrid.RowDefinitions.Add(row1);
        rightGrid.RowDefinitions.Add(new() { Height = new(0, GridUnitType.Auto) });
        rightGrid.RowDefinitions.Add(row2);

        row1.SetBinding(RowDefinition.HeightProperty, new Binding("Quad3Height") { Mode = BindingMode.TwoWay });
        row2.SetBinding(RowDefinition.HeightProperty, new Binding("Quad4Height") { Mode = BindingMode.TwoWay });

        // clear the right splitter parent in case it was another grid
        parent = RightHorizontalSplitter.Parent as Grid;
        parent?.Children.Clear();

        // add the right splitter to the right grid for this layout
        rightGrid.Children.Add(RightHorizontalSplitter);
        Grid.SetRow(RightHorizontalSplitter, 1);

        // In the stacked layout this splitter becomes a column splitter, so every sizing property
        // is set back here. The left splitter is a row splitter in both layouts and needs no such
        // reset.
        RightHorizontalSplitter.ResizeDirection = GridResizeDirection.Rows;
        RightHorizontalSplitter.Tag = Orientation.Horizontal;
        RightHorizontalSplitter.Height = 24;
        RightHorizontalSplitter.Width = double.NaN;
        RightHorizontalSplitter.HorizontalAlignment = HorizontalAlignment.Stretch;
        RightHorizontalSplitter.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetRow(RightHorizontalSplitter, 1);

        // clear quad parent in case they are another grid
        parent = Quad2Content.Parent as Grid;
        parent?.Children.Clear();
        rightGrid.Children.Add(Quad2Content);

        parent = Quad4Content.Parent as Grid;
        parent?.Children.Clear();
        rightGrid.Children.Add(Quad4Content);

        // add the right grid to the main grid
        MainGrid.Children.Add(rightGrid);
        // The left grid stays in the default column 0, so only the right grid needs a column set.
        Grid.SetColumn(rightGrid, 2);
    }

    private void SetupVerticalOrientation(QuadDimensions dimensions)
    {
        var row1 = new RowDefinition();
        var row2 = new RowDefinition();

        MainGrid.RowDefinitions.Add(row1);
        MainGrid.RowDefinitions.Add(new() { Height = new(0, GridUnitType.Auto) });
        MainGrid.RowDefinitions.Add(row2);

        row1.SetBinding(RowDefinition.HeightProperty, new Binding("QuadTopHeight") { Mode = BindingMode.TwoWay });
        row2.SetBinding(RowDefinition.HeightProperty, new Binding("QuadBottomHeight") { Mode = BindingMode.TwoWay });

        var parent = LeftHorizontalSplitter.Parent as Grid;

        // clear the left splitter parent in case it was another grid
        parent?.Children.Clear();

        // add the left splitter direclty to main grid for this layout
        MainGrid.Children.Add(LeftHorizontalSplitter);
        Grid.SetRow(LeftHorizontalSplitter, 1);

        var topGrid = new Grid();
        var column1 = new ColumnDefinition();
        var column2 = new ColumnDefinition();

        topGrid.ColumnDefinitions.Add(column1);
        topGrid.ColumnDefinitions.Add(new() { Width = new(0, GridUnitType.Auto) });
        topGrid.ColumnDefinitions.Add(column2);

        column1.SetBinding(ColumnDefinition.WidthProperty, new Binding("Quad1Width") { Mode = BindingMode.TwoWay });
        column2.SetBinding(ColumnDefinition.WidthProperty, new Binding("Quad2Width") { Mode = BindingMode.TwoWay });

        // clear the center splitter parent in case it was another grid
        parent = CenterVerticalSplitter.Parent as Grid;
        parent?.Children.Clear();

        // add the center splitter to the top grid for this layout
        topGrid.Children.Add(CenterVerticalSplitter);
        // Attached Row and Column values stay on each element across rebuilds. In a grid without
        // matching definitions the index is clamped to the last one, so leftover values such as
        // Column 2 do no harm there.
        Grid.SetColumn(CenterVerticalSplitter, 1);

        // clear quad parent in case they are another grid
        parent = Quad1Content.Parent as Grid;
        parent?.Children.Clear();
        topGrid.Children.Add(Quad1Content);

        parent = Quad2Content.Parent as Grid;
        parent?.Children.Clear();
        topGrid.Children.Add(Quad2Content);
        Grid.SetColumn(Quad2Content, 2);

        // add the top grid to the main grid
        MainGrid.Children.Add(topGrid);

        var bottomGrid = new Grid();

        column1 = new();
        column2 = new();

        bottomGrid.ColumnDefinitions.Add(column1);
        bottomGrid.ColumnDefinitions.Add(new() { Width = new(0, GridUnitType.Auto) });
        bottomGrid.ColumnDefinitions.Add(column2);

        column1.SetBinding(ColumnDefinition.WidthProperty, new Binding("Quad3Width") { Mode = BindingMode.TwoWay });
        column2.SetBinding(ColumnDefinition.WidthProperty, new Binding("Quad4Width") { Mode = BindingMode.TwoWay });

        // clear the right splitter parent in case it was another grid
        parent = RightHorizontalSplitter.Parent as Grid;
        parent?.Children.Clear();

        // This splitter is turned into a vertical bar that sits between Quad3 and Quad4. Its
        // height returns to NaN so it stretches with the row.
        RightHorizontalSplitter.ResizeDirection = GridResizeDirection.Columns;
        RightHorizontalSplitter.Tag = Orientation.Vertical;
        RightHorizontalSplitter.Height = double.NaN;
        RightHorizontalSplitter.Width = 24;
        RightHorizontalSplitter.HorizontalAlignment = HorizontalAlignment.Center;
        RightHorizontalSplitter.VerticalAlignment = VerticalAlignment.Stretch;
        Grid.SetColumn(RightHorizontalSplitter, 1);

        // add the right splitter to the bottom grid for this layout
        bottomGrid.Children.Add(RightHorizontalSplitter);

        // clear quad parent in case they are another grid
        parent = Quad3Content.Parent as Grid;
        parent?.Children.Clear();
        bottomGrid.Children.Add(Quad3Content);

        parent = Quad4Content.Parent as Grid;
        parent?.Children.Clear();
        bottomGrid.Children.Add(Quad4Content);
        Grid.SetColumn(Quad4Content, 2);

        // add the bottom grid to the main grid
        MainGrid.Children.Add(bottomGrid);
        // The bottom grid takes row 2, below the Auto splitter row; the top grid stays in row 0.
        Grid.SetRow(bottomGrid, 2);

        // This runs after the new columns and rows are bound, so the reset values reach the
        // freshly built definitions. It is skipped when the DataContext is not a
        // QuadScreenViewModel.
        if (DataContext is QuadScreenViewModel viewModel && !IsVerticalArragementValid(viewModel))
        {   // resetting the surrent grid sizing to equal star portions

            viewModel.QuadTopHeight = new(1, GridUnitType.Star);
            viewModel.QuadBottomHeight = new(1, GridUnitType.Star);
            viewModel.Quad1Width = new(1, GridUnitType.Star);
            viewModel.Quad2Width = new(1, GridUnitType.Star);
            viewModel.Quad3Width = new(1, GridUnitType.Star);
            viewModel.Quad4Width = new(1, GridUnitType.Star);
        }

        System.Diagnostics.Trace.WriteLine($"{Quad2Content.HorizontalAlignment} {Quad2Content.VerticalAlignment}");
    }

    private void WhenViewLoads(object sender, RoutedEventArgs e)
    {
        InvalidateView();
    }

    /// <summary>
    /// Snapshot of each pane's size as it was in the previous orientation.
    /// </summary>
    private struct QuadDimensions
    {
        public Size Quad1 { get; set; }
        public Size Quad2 { get; set; }
        public Size Quad3 { get; set; }
        public Size Quad4 { get; set; }
    }
}
