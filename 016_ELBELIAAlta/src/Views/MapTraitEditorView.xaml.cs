/*
 * Code-behind for the map trait editor control: it decides whether typed text may reach a numeric
 * text box, and binds a MapTraitEditorViewModel as the control's DataContext. BindViewModel
 * detaches handlers from whatever view model the ViewModel property currently yields. It then
 * stores the new one and attaches its Disposed and PropertyChanged handlers, moving onto the
 * control's dispatcher thread when called from another thread. ViewModel prefers the explicitly
 * bound instance and falls back to casting DataContext.
 */
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;
using ELBELIA.Alta.ViewModels.Maps;

using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELBELIA.Alta.Views;

/// <summary>
/// Interaction logic for <see cref="MapTraitEditorView"/>.
/// </summary>
[AutoView<MapTraitEditorViewModel>]
public partial class MapTraitEditorView : UserControl, IView<MapTraitEditorViewModel>, IWinView<MapTraitEditorViewModel>
{
    #region Fields

    /// <summary>
    /// Set only by BindViewModel; while it is null, ViewModel falls back to whatever DataContext
    /// holds.
    /// </summary>
    MapTraitEditorViewModel? _boundViewModel;

    #endregion

    #region Constructor

    public MapTraitEditorView()
    {
        InitializeComponent();
    }

    #endregion

    #region Event Callbacks

    /// <summary>
    /// Ensures that the text inserted into a text box observes the current culture and can correctly be coverted to a number.
    /// </summary>
    public void OnDecimalTextInput(object sender, TextCompositionEventArgs e)
    {
        // The handler works when attached directly to a TextBox or to a ContentControl wrapping
        // one; any other sender leaves the input untouched.
        if (sender is not TextBox textBox)
        {
            if (sender is not ContentControl contentControl || contentControl.Content is not TextBox childTextBox)
            {
                return;
            }
            else
            {
                textBox = childTextBox;
            }
        }

        // Text that already parses as a number under NumberStyles.Float in the current culture is
        // let through without further checks; that style allows a sign, a decimal point, an
        // exponent and surrounding whitespace.
        if (double.TryParse(e.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out _))
        {
            return;
        }

        var decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

        // A lone separator is rejected, by marking the event handled, only when the box already
        // contains one, so an empty box or a whole number can still take its first separator.
        if (e.Text == decimalSeparator)
        {
            if (!string.IsNullOrEmpty(textBox.Text) && textBox.Text.Contains(decimalSeparator))
            {
                e.Handled = true;
            }
        }
        else
        {
            // For a chunk ending in the separator, all separators are stripped; a length mismatch
            // means more than one was present, and the remainder must still parse. With '.' as
            // separator, '1.2.' strips to '12', and 2 + 1 ≠ 4, so it is rejected.
            if (e.Text.EndsWith(decimalSeparator))
            {
                var replacedString = e.Text.Replace(decimalSeparator, string.Empty);
                if (replacedString.Length + decimalSeparator.Length != e.Text.Length)
                {
                    e.Handled = true;
                }

                if (!double.TryParse(replacedString, NumberStyles.Float, CultureInfo.CurrentCulture, out _))
                {
                    e.Handled = true;
                }
            }
            else
            {
                // Anything else, such as letters, is rejected.
                e.Handled = true;
            }

        }
    }

    #endregion

    #region IView Support

    /// <inheritdoc />
    public new MapTraitEditorViewModel? ViewModel => _boundViewModel ?? SafeCastDataContext();

    /// <inheritdoc />
    IViewModel? DorneBex.Mvvm.IView.ViewModel => ViewModel;

    /// <inheritdoc />
    [MemberNotNull(nameof(_boundViewModel))]
    public void BindViewModel(MapTraitEditorViewModel viewModel)
    {
        // Handlers come off the previous view model first, whether it was bound explicitly or only
        // found in DataContext, so the old instance stops calling into this view.
        if (ViewModel is not null)
        {
            ViewModel.Disposed -= WhenViewModelDisposed;
            ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
        }

        // DataContext is a dependency property, so the assignment must run on the dispatcher's
        // thread; the Invoke below blocks until that is done.
        if (Dispatcher.CheckAccess())
        {
            _boundViewModel = viewModel;
            DataContext = viewModel;

            if (viewModel is not null)
            {
                viewModel.Disposed += WhenViewModelDisposed;
                viewModel.PropertyChanged += WhenViewModelPropertyChanged;
            }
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
                }
            });
        }
    }

    /// <summary>
    /// Reading DataContext also needs dispatcher access, hence the synchronous Invoke off-thread; a
    /// DataContext of any other type yields null.
    /// </summary>
    MapTraitEditorViewModel? SafeCastDataContext()
    {
        if (Dispatcher.CheckAccess())
        {
            return DataContext is MapTraitEditorViewModel dc ? dc : null;
        }
        else
        {
            return Dispatcher.Invoke(() => DataContext is MapTraitEditorViewModel dc ? dc : null);
        }
    }

    /// <summary>
    /// A view model of any other type makes this cast throw InvalidCastException.
    /// </summary>
    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) => BindViewModel((MapTraitEditorViewModel)viewModel);

    /// <summary>
    /// Detaches only the Disposed handler from the disposed instance; _boundViewModel and
    /// DataContext keep their values.
    /// </summary>
    void WhenViewModelDisposed(object? sender, EventArgs e)
    {
        if (sender is not MapTraitEditorViewModel viewModel)
        {
            return;
        }

        viewModel.Disposed -= WhenViewModelDisposed;
    }

    void WhenViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is not MapTraitEditorViewModel viewModel)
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

    event System.Windows.DependencyPropertyChangedEventHandler? IWinView.DataContextChanged
    {
        add => DataContextChanged += value;
        remove => DataContextChanged -= value;
    }

    event System.Windows.DependencyPropertyChangedEventHandler? IWinView.IsVisibleChanged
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

    event System.Windows.RoutedEventHandler? IWinView.Loaded
    {
        add => Loaded += value;
        remove => Loaded -= value;
    }

    bool IWinView.IsLoaded => IsLoaded;

    #endregion
}
