/*
 * Turns an icon description (a Control, a ButtonIcons value or its name, or an
 * IconButtonViewModel) into a coloured Control. Convert resolves the icon through
 * TryConvertButtonIcon and ButtonIconConverter, and raises the static FindIcon event when that
 * yields nothing. It then colours the icon: view models get a live Foreground binding through
 * WrapperViewModel, and other values get a fixed brush from GetForegroundBrush. FindIconArgs
 * carries the value to FindIcon handlers and brings back the Control they supply.
 */
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Views.VectorImages;
using JS.Common.Logging;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ELBELIA.Alta.Views.Converters
{
    public class EnabledButtonIconConverter : IValueConverter
    {
        /// <summary>
        /// Application resource keys looked up by GetForegroundBrush; IconButtonStates.Defaults
        /// looks up the same strings.
        /// </summary>
        public const string SelectedForegroundResourceKey = "IconSelectedGradient";
        public const string DefaultForegroundResourceKey = "HeaderDarkGradient";

        /// <summary>
        /// Static, so its handlers are shared by every converter instance and stay referenced until
        /// removed; they are called with a null sender.
        /// </summary>
        public static event EventHandler<FindIconArgs> FindIcon;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            Control icon = null;
            // A Control passed in is not resolved further, only recoloured below.
            if (value is Control)
            {
                icon = (Control) value;
            }
            Brush brush = GetForegroundBrush(value, parameter);
            if (icon == null)
            {
                ButtonIcons icoEn;
                // An unresolvable view model yields its CustomContent without colouring; any other
                // unresolvable value goes on with icoEn set to None.
                if (!TryConvertButtonIcon(value, out icoEn))
                {
                    IconButtonViewModel vm = value as IconButtonViewModel;
                    if (vm != null)
                    {
                        return vm.CustomContent;
                    }
                }
                // Three outcomes are handled: a Control, which is coloured below; another non-null
                // object, which is returned as is; or null, which asks FindIcon handlers.
                var custom = ButtonIconConverter.Convert(icoEn, parameter);
                icon = custom as Control;
                if (icon == null)
                {
                    if (custom == null)
                    {
                        // Handlers receive the original value rather than the resolved enum, so
                        // they can also recognise strings or view models.
                        var args = new FindIconArgs(value);
                        RaiseFindIcon(args);
                        if (args.Icon != null)
                        {
                            icon = args.Icon;
                        }
                        else
                        {
                            // None is an expected miss, so only a named icon that cannot be found
                            // logs a warning; both cases return null.
                            if (icoEn != ButtonIcons.None)
                            {
                                ErrorLogger.WarnFormatted("Converter failed to find an icon for {0}, {1}", icoEn, value);
                            }
                            return null;
                        }
                    }
                    if (icon == null)
                    {
                        return custom;
                    }
                }
            }
            // For a view model, Foreground is bound rather than set, so it re-evaluates whenever
            // the wrapper reports a change. The parameter is an IconButtonStates when one was
            // given, otherwise the brush computed earlier.
            IconButtonViewModel vmb = value as IconButtonViewModel;
            if (vmb != null)
            {
                // Overwrites the DataContext of the icon, including a Control that was passed in
                // or supplied by FindIcon.
                icon.DataContext = new WrapperViewModel(vmb);
                object parm;
                if (parameter is IconButtonStates)
                {
                    parm = parameter;
                }
                else
                {
                    parm = brush;
                }
                icon.SetBinding(Control.ForegroundProperty,
                    new Binding("ViewModel")
                    {
                        Converter = new IconButtonForegroundConverter(),
                        ConverterParameter = parm
                    }
                );
            }
            else if (brush != null)
            {
                icon.Foreground = brush;
            }
            return icon;
        }

        /// <summary>
        /// Only OkIcon and QuestionMark map back; any other value gives null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is OkIcon)
            {
                return ButtonIcons.Ok;
            }
            if (value is QuestionMark)
            {
                return ButtonIcons.Help;
            }
            return null;
        }

        private static void RaiseFindIcon(FindIconArgs e)
        {
            EventHandler<FindIconArgs> handler = FindIcon;
            if (handler != null)
            {
                handler(null, e);
            }
        }

        /// <summary>
        /// Enum.TryParse here is case-sensitive and also accepts numeric strings, so "3" becomes
        /// (ButtonIcons)3. For a view model, a ButtonIcons CustomContent takes priority over Icon,
        /// and an Icon of None reports failure.
        /// </summary>
        public static bool TryConvertButtonIcon(object value, out ButtonIcons icon)
        {
            if (value is ButtonIcons)
            {
                icon = (ButtonIcons) value;
                return true;
            }
            if (value is string)
            {
                ButtonIcons resEn;
                // ReSharper disable once RedundantArgumentDefaultValue
                if (Enum.TryParse((string) value, out resEn))
                {
                    icon = resEn;
                    return true;
                }
                icon = ButtonIcons.None;
                return false;
            }
            IconButtonViewModel vmb = value as IconButtonViewModel;
            if (vmb != null)
            {
                if (vmb.CustomContent is ButtonIcons)
                {
                    icon = (ButtonIcons) vmb.CustomContent;
                    return true;
                }
                icon = vmb.Icon;
                if (icon == ButtonIcons.None)
                {
                    return false;
                }
                return true;
            }
            icon = ButtonIcons.None;
            return false;
        }

        /// <summary>
        /// A Brush parameter always wins, and an IconButtonStates parameter always ends at its
        /// Default. Otherwise a selected view model gets the selected gradient, and everything else
        /// gets the HeaderDarkGradient resource.
        /// </summary>
        private static Brush GetForegroundBrush(object value, object parameter)
        {
            Brush brush = null;
            IconButtonViewModel vm = value as IconButtonViewModel;
            if (vm != null)
            {
                if (parameter is IconButtonStates)
                {
                    IconButtonStates states = (IconButtonStates) parameter;
                    brush = states.GetBrush(vm);
                }
                if (brush == null && vm.IsSelected)
                {
                    // FindResource throws when the key is missing, so this null check only covers
                    // a resource that is not a Brush.
                    Brush selectedBrush = Application.Current.FindResource(SelectedForegroundResourceKey) as Brush;
                    if (selectedBrush != null)
                    {
                        brush = selectedBrush;
                    }
                }
            }
            if (parameter is Brush)
            {
                brush = (Brush) parameter;
            }
            else if (parameter is IconButtonStates)
            {
                brush = ((IconButtonStates) parameter).Default;
            }
            else if (brush == null)
            {
                brush = Application.Current.FindResource(DefaultForegroundResourceKey) as Brush;
            }
            return brush;
        }

        #region Nested type: WrapperViewModel

        /// <summary>
        /// Re-raises every property change of the wrapped view model as a change of ViewModel, so a
        /// binding on "ViewModel" runs its converter again even though the reference never changes.
        /// </summary>
        public class WrapperViewModel : ViewModelBase
        {
            private readonly IconButtonViewModel _vm;

            public WrapperViewModel(IconButtonViewModel vm)
            {
                if (vm == null)
                {
                    throw new ArgumentNullException("vm");
                }
                _vm = vm;
                _vm.PropertyChanged += WhenPropertyChanges;
            }

            public IconButtonViewModel ViewModel
            {
                get { return _vm; }
            }

            private void WhenPropertyChanges(object sender, PropertyChangedEventArgs e)
            {
                RaisePropertyChanged(() => ViewModel);
            }
        }

        #endregion
    }

    /// <summary>
    /// Passed to FindIcon handlers: Value is the input being converted, and a handler sets Icon to
    /// supply the Control; leaving it null makes Convert return null.
    /// </summary>
    public class FindIconArgs
    {
        private readonly object _value;

        public FindIconArgs(object value)
        {
            _value = value;
        }

        public object Value
        {
            get { return _value; }
        }

        public Control Icon { get; set; }
    }
}
