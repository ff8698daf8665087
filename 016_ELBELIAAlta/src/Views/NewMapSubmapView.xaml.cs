/*
 * A WPF view for the submap view model: it binds the view model as its DataContext, and once
 * loaded it waits until the view model exposes a PhysicalToDisplayConverter. It then hands that
 * converter and its Dispatcher to two operation objects found in its resources and refreshes four
 * numeric field bindings. DisplayRangeOperations and DisplayPlotOperations translate between
 * stored physical unsigned values and the display positions shown in those fields. Until the
 * converter is set, both fall back to the plain unsigned-integer behaviour of their base class.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using ELBELIA.Alta.ViewModels.Maps;

using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;

namespace ELBELIA.Alta.Views
{
    #region View
    [AutoView(typeof(NewMapSubmapViewModel))]
    public partial class NewMapSubmapView : UserControl, IView<NewMapSubmapViewModel>, IWinView<NewMapSubmapViewModel>
    {
        /// <summary>
        /// Set by BindViewModel; while null, ViewModel falls back to casting DataContext.
        /// </summary>
        private NewMapSubmapViewModel? _boundViewModel;

        #region UI Constructor
        /// <summary>
        /// Initializes a new instance of <see cref="NewMapSubmapView"/>
        /// </summary>
        public NewMapSubmapView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// With no view model yet it returns still subscribed, so a later Loaded can retry; once a
        /// view model exists it runs at most once.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var viewModel = ViewModel;
            if (viewModel is null)
            {
                return;
            }
            Loaded -= OnLoaded;
            
            // Initialize converters when view is loaded
            if (viewModel.PhysicalToDisplayConverter is not null)
            {
                // Called on the UI thread here, so Invoke runs SetPhysicalToDisplayConverter at
                // once, before returning.
                Dispatcher.Invoke(SetPhysicalToDisplayConverter);
                return;
            }
            
            // If not already initialized, subscribe to property changed to catch when it's set
            viewModel.PropertyChanged += ViewModelPropertyChanged;
        }
        #endregion

        /// <summary>
        /// Detaches both lifecycle handlers, so a later reload does not run OnLoaded again; the
        /// resource operations keep whatever converter they were already given.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;
            Unloaded -= OnUnloaded;
            if (ViewModel is not null)
            {
                ViewModel.PropertyChanged -= ViewModelPropertyChanged;
            }
        }

        /// <summary>
        /// Detaches itself on the first notification for PhysicalToDisplayConverter, so the
        /// converter is applied at most once this way.
        /// </summary>
        private void ViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NewMapSubmapViewModel.PhysicalToDisplayConverter))
            {
                ViewModel.PropertyChanged -= ViewModelPropertyChanged;
                Dispatcher.Invoke(SetPhysicalToDisplayConverter);
            }
        }

        /// <summary>
        /// FindResource throws if either key is missing from the resources in scope, so both
        /// operation objects must be declared there.
        /// </summary>
        private void SetPhysicalToDisplayConverter()
        {
            if (ViewModel.PhysicalToDisplayConverter is not null)
            {
                // Initialize converters - now they can be used
                var rangeOps = (DisplayRangeOperations)FindResource("DisplayRangeOperations");
                var plotOps = (DisplayPlotOperations)FindResource("DisplayPlotOperations");
                
                // Dispatcher is set before the converter because the operations check only the
                // converter for null and then use Dispatcher with a null-forgiving operator.
                rangeOps.Dispatcher = Dispatcher;
                rangeOps.PhysicalToDisplayConverter = ViewModel.PhysicalToDisplayConverter;
                
                plotOps.Dispatcher = Dispatcher;
                plotOps.PhysicalToDisplayConverter = ViewModel.PhysicalToDisplayConverter;
                
                // Update bindings now that converter is available
                NumericField_StartingRange.GetBindingExpression(DorneBex.Wpf.Controls.NumericField.ValueProperty).UpdateTarget();
                // UpdateTarget re-reads each source value through its binding, so values already
                // shown are converted again now that the converter is present.
                NumericField_StartingPlot.GetBindingExpression(DorneBex.Wpf.Controls.NumericField.ValueProperty).UpdateTarget();
                NumericField_EndingRange.GetBindingExpression(DorneBex.Wpf.Controls.NumericField.ValueProperty).UpdateTarget();
                NumericField_EndingPlot.GetBindingExpression(DorneBex.Wpf.Controls.NumericField.ValueProperty).UpdateTarget();
            }
        }

        #region IView
        /// <summary>
        /// Get the bound view model.
        /// </summary>
        public NewMapSubmapViewModel? ViewModel => _boundViewModel ?? SafeCastDataContext();

        /// <summary>
        /// Get the bound typed view model.
        /// </summary>
        IViewModel? DorneBex.Mvvm.IView.ViewModel => ViewModel;

        /// <summary>
        /// Bind the specified view model to this view instance.
        /// </summary>
        /// <param name="viewModel"> The view model to bind to this view instance. </param>
        public void BindViewModel(NewMapSubmapViewModel? viewModel)
        {
            // Unhooks the previous view model, which may have come from DataContext rather than a
            // prior bind, so it no longer reaches this view.
            if (ViewModel is not null)
            {
                ViewModel.Disposed -= WhenViewModelDisposed;
                ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
            }

            // DataContext is a dependency property that must be set on the owning thread, so
            // off-thread calls are marshalled through Dispatcher.Invoke.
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
        /// Handles binding the provided view model regardless of thread access. Always calls code directly.
        /// </summary>
        /// <returns> The view model instance, or null. </returns>
        private NewMapSubmapViewModel? SafeCastDataContext() => Dispatcher.CheckAccess() ? DataContext as NewMapSubmapViewModel : Dispatcher.Invoke(() => DataContext as NewMapSubmapViewModel);

        /// <summary>
        /// Bind the specified view model to this view instance.
        /// </summary>
        /// <param name="viewModel"> The view model to bind to this view instance. </param>
        void DorneBex.Mvvm.IView.BindViewModel(IViewModel? viewModel) => BindViewModel((NewMapSubmapViewModel?)viewModel);
        #endregion

        #region View Model Events
        /// <summary>
        /// Only detaches itself; the disposed instance stays in _boundViewModel and DataContext.
        /// </summary>
        private void WhenViewModelDisposed(object? sender, EventArgs e)
        {
            if (sender is not NewMapSubmapViewModel viewModel)
            {
                return;
            }

            viewModel.Disposed -= WhenViewModelDisposed;
        }

        private void WhenViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is not NewMapSubmapViewModel viewModel)
            {
                return;
            }

        }
        #endregion
    }
    #endregion

    /// <summary>
    /// Converter operations for display range conversions
    /// </summary>
    internal class DisplayRangeOperations : DorneBex.Wpf.Controls.UIntOperations
    {
        /// <summary>
        /// Converter calls run through this Dispatcher; SetPhysicalToDisplayConverter fills both
        /// properties on the UI thread.
        /// </summary>
        public Dispatcher? Dispatcher { get; set; }
        public Map.PhysicalToDisplayConverter? PhysicalToDisplayConverter { get; set; }

        /// <summary>
        /// Capped at int.MaxValue because every value passes through an int on its way to or from
        /// the converter.
        /// </summary>
        public override IComparable HardMaximum => (uint)int.MaxValue;

        /// <summary>
        /// Turns a stored physical range into its display position; value must be a boxed uint, or
        /// the unbox cast throws.
        /// </summary>
        public override object ConvertValueToInput(object value)
        {
            if (PhysicalToDisplayConverter is null)
            {
                return base.ConvertValueToInput(value);
            }

            // For example, 3000000000 clamps to 2147483647 so the int conversion cannot overflow.
            int range = Convert.ToInt32(Math.Clamp((uint)value, 0, int.MaxValue));
            int calculatedValue = Dispatcher!.Invoke(() => PhysicalToDisplayConverter.CalculateDisplayRangePositionUnchecked(range));
            // A negative display result, such as -1, becomes 0 so it fits the unsigned field.
            return Convert.ToUInt32(Math.Clamp(calculatedValue, 0, int.MaxValue));
        }

        /// <summary>
        /// Turns a typed display range back into a physical position, rounding the double result to
        /// the nearest whole value, so 4.6 becomes 5.
        /// </summary>
        public override object? TransformParsedInputToValue(object? parsedInput)
        {
            if (PhysicalToDisplayConverter is null)
            {
                return base.TransformParsedInputToValue(parsedInput);
            }

            double calculatedValue = Dispatcher!.Invoke(() => PhysicalToDisplayConverter.CalculatePhysicalRangePositionUnchecked(Convert.ToInt32(parsedInput)));
            // Math.Round defaults to rounding halves to even, so 2.5 gives 2; negative results
            // clamp to 0.
            return Convert.ToUInt32(Math.Clamp(Math.Round(calculatedValue), 0, int.MaxValue));
        }
    }

    /// <summary>
    /// Converter operations for display plot conversions
    /// </summary>
    internal class DisplayPlotOperations : DorneBex.Wpf.Controls.UIntOperations
    {
        /// <summary>
        /// Same roles as in DisplayRangeOperations, but these drive the plot fields through the
        /// converter's row methods.
        /// </summary>
        public Dispatcher? Dispatcher { get; set; }
        public Map.PhysicalToDisplayConverter? PhysicalToDisplayConverter { get; set; }

        /// <summary>
        /// Same cap as the range operations, for the same int round trip.
        /// </summary>
        public override IComparable HardMaximum => (uint)int.MaxValue;

        public override object ConvertValueToInput(object value)
        {
            if (PhysicalToDisplayConverter is null)
            {
                return base.ConvertValueToInput(value);
            }

            // Clamps the stored plot into int range before asking for its display row.
            int plot = Convert.ToInt32(Math.Clamp((uint)value, 0, int.MaxValue));
            int calculatedValue = Dispatcher!.Invoke(() => PhysicalToDisplayConverter.CalculateDisplayRowPositionUnchecked(plot));
            return Convert.ToUInt32(Math.Clamp(calculatedValue, 0, int.MaxValue));
        }

        public override object? TransformParsedInputToValue(object? parsedInput)
        {
            if (PhysicalToDisplayConverter is null)
            {
                return base.TransformParsedInputToValue(parsedInput);
            }

            // Converts the typed display row back to a physical row, which is then rounded and
            // clamped into 0 to int.MaxValue.
            double calculatedValue = Dispatcher!.Invoke(() => PhysicalToDisplayConverter.CalculatePhysicalRowPositionUnchecked(Convert.ToInt32(parsedInput)));
            return Convert.ToUInt32(Math.Clamp(Math.Round(calculatedValue), 0, int.MaxValue));
        }
    }
}
