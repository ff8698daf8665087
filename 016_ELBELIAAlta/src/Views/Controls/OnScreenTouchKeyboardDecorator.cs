/*
 * Shows the system touch keyboard when a text box or password box inside the decorator gets
 * keyboard focus on a machine with a touch screen, and moves the child up so the focused field
 * stays above the keyboard. Focus starts a 250 ms timer. On each tick the code asks the input pane
 * for the keyboard's screen rectangle and raises KeyboardShowingChanged when the visibility or the
 * needed shift changes. Unless a handler marks the event handled, it then applies the shift as the
 * child's render transform. The timer stops once the keyboard is gone and no text field has focus,
 * or when the decorator unloads.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace ELBELIA.Alta.Views.Controls
{
    /// <summary>
    /// Shows the system touch keyboard while a text field inside it has keyboard focus on a touch
    /// screen, and moves its content up while the keyboard covers the focused field.
    /// </summary>
    public class OnScreenTouchKeyboardDecorator : Decorator
    {
        private static readonly Guid FrameworkInputPaneClsid = new("D5120AA3-46BA-44C5-822D-CA8092C1FC72");
        private readonly TranslateTransform _shift = new();
        /// <summary>
        /// Background priority runs each poll after pending input and rendering work.
        /// </summary>
        private readonly DispatcherTimer _timer = new(DispatcherPriority.Background) { Interval = TimeSpan.FromMilliseconds(250) };
        private IFrameworkInputPane? _inputPane;
        private bool _isShowing;
        private TouchKeyboardService? _keyboard;
        private bool _textFocused;

        public OnScreenTouchKeyboardDecorator()
        {
            _timer.Tick += (_, _) => UpdateOcclusion();
            Loaded += WhenLoaded;
            Unloaded += (_, _) => _timer.Stop();
            // Passing true means focus events that a child already marked handled still reach the
            // decorator.
            AddHandler(Keyboard.GotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(WhenGotKeyboardFocus), true);
            AddHandler(Keyboard.LostKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(WhenLostKeyboardFocus), true);
        }

        /// <summary>Raised when the keyboard appears, goes or moves the content; a handler that sets Handled keeps the content where it is.</summary>
        internal event EventHandler<KeyboardShowingChangedEventArgs>? KeyboardShowingChanged;

        private static bool IsTextInput(object? element) => element is TextBoxBase or PasswordBox;

        private static bool HasTouchScreen() => Tablet.TabletDevices.Cast<TabletDevice>().Any(d => d.Type == TabletDeviceType.Touch);

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            // Setup runs only once, and only when the decorator sits in a Win32 window; otherwise
            // _keyboard stays null and focus changes show nothing.
            if (_keyboard != null || PresentationSource.FromVisual(this) is not HwndSource source) return;

            _keyboard = new TouchKeyboardService(source.Handle);
            try
            {
                _inputPane = Activator.CreateInstance(Type.GetTypeFromCLSID(FrameworkInputPaneClsid)!) as IFrameworkInputPane;
            }
            catch (Exception)
            {
                // Without the input pane the keyboard is still shown, the content just is not moved.
                _inputPane = null;
            }
        }

        private void WhenGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The flag is updated before the touch and service checks, so the timer still knows
            // whether a text field holds focus.
            _textFocused = IsTextInput(e.NewFocus);
            if (!_textFocused || _keyboard == null || !HasTouchScreen()) return;

            _keyboard.Show();
            _timer.Start();
        }

        private void WhenLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When focus moves from one text field straight to another, the keyboard stays up.
            if (!IsTextInput(e.OldFocus) || IsTextInput(e.NewFocus)) return;

            _textFocused = false;
            if (_isShowing) _keyboard?.Hide();
        }

        private void UpdateOcclusion()
        {
            // Any nonzero result from GetLocation is treated as no usable rectangle, and the
            // current shift is left as it is.
            if (_inputPane == null || _inputPane.GetLocation(out var location) != 0)
            {
                if (!_textFocused) _timer.Stop();
                return;
            }

            var visible = location.Right > location.Left && location.Bottom > location.Top;
            _keyboard?.UpdateState(visible);

            var occluded = Rect.Empty;
            var shift = 0d;
            if (visible)
            {
                occluded = new Rect(PointFromScreen(new Point(location.Left, location.Top)), PointFromScreen(new Point(location.Right, location.Bottom)));
                if (_textFocused && Keyboard.FocusedElement is FrameworkElement focused && IsAncestorOf(focused))
                {
                    // The field's place without the current shift decides how far the content must move.
                    var bottom = focused.TransformToAncestor(this).Transform(new Point(0, focused.ActualHeight)).Y - _shift.Y;
                    // For example, a field whose unshifted bottom is at 600 and a keyboard top at
                    // 450 give a shift of 150; a field above the keyboard gives 0.
                    shift = Math.Max(0, bottom - occluded.Top);
                }
            }

            // _shift.Y stores the negated shift, so this compares the new shift with the one
            // already applied.
            if (visible != _isShowing || shift != -_shift.Y)
            {
                var args = new KeyboardShowingChangedEventArgs(occluded, shift, visible);
                KeyboardShowingChanged?.Invoke(this, args);
                _isShowing = visible;
                if (!args.Handled && Child != null)
                {
                    _shift.Y = -shift;
                    // This replaces any render transform the child had before.
                    Child.RenderTransform = _shift;
                }
            }

            if (!visible && !_textFocused) _timer.Stop();
        }
    }
}
