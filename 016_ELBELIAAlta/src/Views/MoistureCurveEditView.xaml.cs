/*
 * Code-behind for the moisture curve editor: it keeps one GridView column for each constituent
 * name in the view model's Constituents collection, and each column shows ConstituentData[name]
 * for its row. The columns are re-synced when that collection raises CollectionChanged and when a
 * new view model is bound. BindViewModel moves the Disposed, PropertyChanged and CollectionChanged
 * handlers from the old view model to the new one on the dispatcher thread, then rebuilds the
 * columns. GridViewColumnVisibilityManager adds an attached IsVisible flag for columns and spreads
 * the list's width evenly over the visible ones; it runs on load, on resize and after each sync.
 */
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;
using ELBELIA.Alta.ViewModels;

using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace ELBELIA.Alta.Views;

/// <summary>
/// Interaction logic for <see cref="MoistureCurveEditView"/>.
/// </summary>
[AutoView<MoistureCurveEditViewModel>]
public partial class MoistureCurveEditView : UserControl, IView<MoistureCurveEditViewModel>, IWinView
{
    #region Caches

    /// <summary>
    /// Maps each constituent name to its generated column, so InvalidateConstituents adds and
    /// removes only the columns that changed.
    /// </summary>
    readonly Dictionary<string, GridViewColumn> _constituentColumns;

    MoistureCurveEditViewModel? _boundViewModel;

    #endregion

    #region Constructor

    public MoistureCurveEditView()
    {
        InitializeComponent();

        // Must exist before InvalidateConstituents runs, since that method reads and writes it.
        _constituentColumns = [];

        InvalidateConstituents();

        // Only a view model that is already the DataContext at construction gets this
        // subscription; later ones are hooked up by BindViewModel.
        if (DataContext is MoistureCurveEditViewModel vm)
        {
            ((INotifyCollectionChanged)vm.Constituents).CollectionChanged += OnConstituentsChanged;
        }
    }

    private void InvalidateConstituents()
    {
        if (DataContext is MoistureCurveEditViewModel vm && vm.Constituents is not null)
        {
            // Materialised with ToArray so the dictionary is not modified while this query is
            // still enumerating it.
            var shouldRemove = _constituentColumns.Where(p => !vm.Constituents.Contains(p.Key)).ToArray();

            foreach (var column in shouldRemove)
            {
                _constituentColumns.Remove(column.Key);
                GridView.Columns.Remove(column.Value);
            }

            // Where is evaluated lazily, so a name added to the dictionary inside the loop filters
            // out its later duplicates; ['Water', 'Water'] yields a single column.
            foreach (var constituent in vm.Constituents.Where(c => !_constituentColumns.ContainsKey(c)))
            {
                var column = new GridViewColumn()
                {
                    DisplayMemberBinding = new Binding($"ConstituentData[{constituent}]"),
                };

                // The header is created first so its default Foreground can be copied onto the
                // TextBlock; long names are trimmed with an ellipsis.
                var header = new GridViewColumnHeader();
                var content = new TextBlock()
                {
                    Text = constituent,
                    Foreground = header.Foreground,
                    Padding = new(2, 0, 2, 0),
                    Margin = new(1),
                    TextTrimming = TextTrimming.CharacterEllipsis,
                };

                header.Content = content;

                column.Header = header;

                _constituentColumns.Add(constituent, column);
                GridView.Columns.Add(column);
            }

            // Widths are recomputed after every sync so that new columns share the available
            // width.
            GridViewColumnVisibilityManager.UpdateGridView(GridView);
        }
    }

    #endregion

    #region Data Sizing

    private void ListViewLoaded(object sender, RoutedEventArgs e)
    {
        GridViewColumnVisibilityManager.UpdateGridView(GridView);
    }

    private void ListViewSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Width changes of 2 or less are ignored: going from 500 to 501.5 does nothing, while 500
        // to 503 redistributes the columns using the list's new ActualWidth.
        if (e.WidthChanged)
        {
            if (Math.Abs(e.NewSize.Width - e.PreviousSize.Width) > 2.0)
            {
                GridViewColumnVisibilityManager.UpdateGridView(GridView, (sender as FrameworkElement)?.ActualWidth);
            }
        }
    }

    #endregion

    #region Event Handling

    void OnConstituentsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        InvalidateConstituents();
    }

    private void OnM2TabClicked(object sender, RoutedEventArgs e)
    {
        // Reads DataContext directly, so a click does nothing unless DataContext holds a
        // MoistureCurveEditViewModel.
        if (DataContext is MoistureCurveEditViewModel vm)
        {
            vm.ShowM2Settings();
        }
    }

    #endregion

    #region IView Support

    /// <inheritdoc />
    public new MoistureCurveEditViewModel? ViewModel => _boundViewModel ?? SafeCastDataContext();

    /// <inheritdoc />
    IViewModel? DorneBex.Mvvm.IView.ViewModel => ViewModel;

    /// <inheritdoc />
    [MemberNotNull(nameof(_boundViewModel))]
    public void BindViewModel(MoistureCurveEditViewModel viewModel)
    {
        // The old Constituents subscription is dropped along with the other handlers, so changes
        // to a previous view model's collection no longer rebuild this grid.
        if (ViewModel is not null)
        {
            ViewModel.Disposed -= WhenViewModelDisposed;
            ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
            if (ViewModel.Constituents is INotifyCollectionChanged oldConstituents) oldConstituents.CollectionChanged -= OnConstituentsChanged;
        }

        if (Dispatcher.CheckAccess())
        {
            _boundViewModel = viewModel;
            DataContext = viewModel;

            if (viewModel is not null)
            {
                viewModel.Disposed += WhenViewModelDisposed;
                viewModel.PropertyChanged += WhenViewModelPropertyChanged;
                if (viewModel.Constituents is INotifyCollectionChanged newConstituents) newConstituents.CollectionChanged += OnConstituentsChanged;
            }

            // Runs after DataContext changes so the columns reflect the new view model's
            // constituents.
            InvalidateConstituents();
        }
        else
        {
            Dispatcher.Invoke(() =>
            {
                _boundViewModel = viewModel;
                DataContext = viewModel;

                if (viewModel is not null)
                {
                    viewModel.Disposed += WhenViewModelDisposed;
                    viewModel.PropertyChanged += WhenViewModelPropertyChanged;
                    if (viewModel.Constituents is INotifyCollectionChanged newConstituents) newConstituents.CollectionChanged += OnConstituentsChanged;
                }

                InvalidateConstituents();
            });
        }
    }

    /// <summary>
    /// Reading DataContext needs dispatcher access, so off-thread calls block on Invoke; a
    /// DataContext of any other type yields null.
    /// </summary>
    MoistureCurveEditViewModel? SafeCastDataContext()
    {
        if (Dispatcher.CheckAccess())
        {
            return DataContext is MoistureCurveEditViewModel dc ? dc : null;
        }
        else
        {
            return Dispatcher.Invoke(() => DataContext is MoistureCurveEditViewModel dc ? dc : null);
        }
    }

    /// <summary>
    /// A view model of another type makes this cast throw InvalidCastException.
    /// </summary>
    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) => BindViewModel((MoistureCurveEditViewModel)viewModel);

    /// <summary>
    /// Detaches only the Disposed handler; the binding and the other subscriptions stay in place.
    /// </summary>
    void WhenViewModelDisposed(object? sender, EventArgs e)
    {
        if (sender is not MoistureCurveEditViewModel viewModel)
        {
            return;
        }

        viewModel.Disposed -= WhenViewModelDisposed;
    }

    void WhenViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is not MoistureCurveEditViewModel viewModel)
        {
            return;
        }
    }

    #endregion

    #region Implicit IWinView Members

    /// <summary>
    /// Each IWinView member forwards to the same-named member of this control.
    /// </summary>
    double IWinView.ActualHeight => ActualHeight;

    double IWinView.ActualWidth => ActualWidth;

    double IWinView.Height { get => Height; set => Height = value; }

    System.Windows.HorizontalAlignment IWinView.HorizontalAlignment { get => HorizontalAlignment; set => HorizontalAlignment = value; }

    bool IWinView.IsFocused => IsFocused;

    bool IWinView.IsVisible => IsVisible;

    System.Windows.Thickness IWinView.Margin { get => Margin; set => Margin = value; }

    double IWinView.MaxHeight { get => MaxHeight; set => MaxHeight = value; }

    double IWinView.MaxWidth { get => MaxWidth; set => MaxWidth = value; }

    double IWinView.MinHeight { get => MinHeight; set => MinHeight = value; }

    double IWinView.MinWidth { get => MinWidth; set => MinWidth = value; }

    object? IWinView.Tag { get => Tag; set => Tag = value; }

    System.Windows.VerticalAlignment IWinView.VerticalAlignment { get => VerticalAlignment; set => VerticalAlignment = value; }

    System.Windows.Visibility IWinView.Visibility { get => Visibility; set => Visibility = value; }

    double IWinView.Width { get => Width; set => Width = value; }

    event DependencyPropertyChangedEventHandler? IWinView.DataContextChanged
    {
        add => DataContextChanged += value;
        remove => DataContextChanged -= value;
    }

    event DependencyPropertyChangedEventHandler? IWinView.IsVisibleChanged
    {
        add => IsVisibleChanged += value;
        remove => IsVisibleChanged -= value;
    }

    event MouseButtonEventHandler? IWinView.MouseDown
    {
        add => MouseDown += value;
        remove => MouseDown -= value;
    }

    event MouseButtonEventHandler? IWinView.MouseUp
    {
        add => MouseUp += value;
        remove => MouseUp -= value;
    }

    event RoutedEventHandler? IWinView.Loaded
    {
        add => Loaded += value;
        remove => Loaded -= value;
    }

    bool IWinView.IsLoaded => IsLoaded;

    #endregion
}

public class GridViewColumnVisibilityManager
{
    /// <summary>
    /// Attached to GridViewColumn instances; it defaults to true, so a column counts as visible
    /// unless set otherwise, and each change triggers OnIsVisibleChanged.
    /// </summary>
    public static readonly DependencyProperty IsVisibleProperty =
        DependencyProperty.RegisterAttached("IsVisible", typeof(bool),
        typeof(GridViewColumnVisibilityManager), new UIPropertyMetadata(true, OnIsVisibleChanged));

    public static bool GetIsVisible(DependencyObject obj)
    {
        return (bool)obj.GetValue(IsVisibleProperty);
    }

    public static void SetIsVisible(DependencyObject obj, bool value)
    {
        obj.SetValue(IsVisibleProperty, value);
    }

    /// <summary>
    /// With no positive width given, the width of the first ListView found by
    /// VisualChildHelper.GetParents is used. When there is a positive width and at least one
    /// visible column, each visible column gets width / visibleCount − 4 and each hidden one gets
    /// 0; for example, 600 across 3 visible columns gives 196 each. Otherwise the widths are left
    /// unchanged.
    /// </summary>
    public static void UpdateGridView(GridView gridView, double? width = null)
    {
        int visibleColumns = gridView.Columns.Count(GetIsVisible);
        if (width is null or <= 0) width = VisualChildHelper.GetParents(gridView).OfType<ListView>().FirstOrDefault()?.ActualWidth;

        if (width > 0 && visibleColumns > 0)
        {
            var newWidth = width.Value / visibleColumns;
            newWidth -= 4;
            foreach (GridViewColumn column in gridView.Columns)
                column.Width = (GetIsVisible(column)) ? newWidth : 0;
        }
    }

    /// <summary>
    /// Re-runs the width split for the first GridView found among the column's parents, so toggling
    /// one column resizes its siblings; targets that are not columns are ignored.
    /// </summary>
    private static void OnIsVisibleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        if (obj is GridViewColumn column)
        {
            var elements = VisualChildHelper.GetParents(column);

            if (elements.OfType<GridView>().FirstOrDefault() is GridView gridView)
            {
                UpdateGridView(gridView);
            }
        }
    }
}
