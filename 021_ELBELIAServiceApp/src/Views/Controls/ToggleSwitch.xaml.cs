/*
 * Implements a two-option switch whose thumb slides between a left and a right label with a
 * 0.3-second sine-eased animation. Two flags that bind two-way, IsLeftOptionSelected and
 * IsRightOptionSelected, are kept opposite by their change callbacks. Any change to the left flag,
 * whether made directly or through the right one, triggers AnimateSwitch. The slide distance is
 * recomputed from the label widths on load and whenever a label resizes. Mouse handlers on the
 * thumb restyle its drop shadow, and OnMouseDown flips the selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace ELBELIA.ServiceApp.Views.Controls
{
    /// <summary>
    /// Interaction logic for ToggleSwitch.xaml
    /// </summary>
    public partial class ToggleSwitch
    {
        public static DependencyProperty RightTextProperty = DependencyProperty.Register("RightText", typeof(string), typeof(ToggleSwitch), new PropertyMetadata(null));

        public static DependencyProperty LeftTextProperty = DependencyProperty.Register("LeftText", typeof(string), typeof(ToggleSwitch), new PropertyMetadata(null));

        /// <summary>
        /// Both selection flags bind two-way by default, and their change callbacks keep them
        /// opposite to each other.
        /// </summary>
        public static DependencyProperty IsRightOptionSelectedProperty = DependencyProperty.Register("IsRightOptionSelected", typeof(bool), typeof(ToggleSwitch), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnRightOptionChanged));

        public static DependencyProperty IsLeftOptionSelectedProperty = DependencyProperty.Register("IsLeftOptionSelected", typeof(bool), typeof(ToggleSwitch), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnLeftOptionChanged));

        public static DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ToggleSwitch), new PropertyMetadata(null));

        public static DependencyProperty ThumbEffectProperty = DependencyProperty.Register("ThumbEffect", typeof(DropShadowEffect), typeof(ToggleSwitch), new PropertyMetadata(null));

        /// <summary>
        /// Serialises access to _storyBoard between AnimateSwitch and OnAnimationComplete.
        /// </summary>
        private readonly object _animationLocker = new();
        private Storyboard? _storyBoard;

        public ToggleSwitch()
        {
            InitializeComponent();

            // The left flag is already false by default, so no callback fires. Setting the right
            // flag to true fires its callback, which sets left to false again and so changes
            // nothing. No animation runs here; the first one comes from OnLoad.
            IsLeftOptionSelected = false;
            IsRightOptionSelected = true;

            ThumbEffect = new DropShadowEffect { BlurRadius = 10, Color = Colors.Gray, Opacity = 0.7, ShadowDepth = 3 };

            Thumb.MouseEnter += OnThumbMouseEnter;
            Thumb.MouseLeave += OnThumbMouseLeave;
            Thumb.MouseDown += OnThumbMouseDown;
            LeftTextBlock.SizeChanged += OnTextBlockSizeChanged;
            RightTextBlock.SizeChanged += OnTextBlockSizeChanged;
        }

        public string RightText
        {
            get => (string)GetValue(RightTextProperty);
            set => SetValue(RightTextProperty, value);
        }

        public string LeftText
        {
            get => (string)GetValue(LeftTextProperty);
            set => SetValue(LeftTextProperty, value);
        }

        public bool IsRightOptionSelected
        {
            get => (bool)GetValue(IsRightOptionSelectedProperty);
            // SetCurrentValue changes the value without replacing a binding that the consumer has
            // set on the property.
            set => SetCurrentValue(IsRightOptionSelectedProperty, value);
        }

        public bool IsLeftOptionSelected
        {
            get => (bool)GetValue(IsLeftOptionSelectedProperty);
            set => SetCurrentValue(IsLeftOptionSelectedProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public DropShadowEffect ThumbEffect
        {
            get => (DropShadowEffect)GetValue(ThumbEffectProperty);
            set => SetValue(ThumbEffectProperty, value);
        }

        private void OnTextBlockSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The slide distance depends on the label widths, so it is recomputed whenever either
            // label resizes.
            AnimateSwitch();
        }

        private void OnThumbMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The shared shadow is changed in place: Gray at 0.7 normally, DimGray at 0.75 on
            // hover, Black at 0.8 when pressed. The pressed look stays until the mouse leaves the
            // thumb.
            ThumbEffect.Color = Colors.Black;
            ThumbEffect.Opacity = 0.8;
        }

        private void OnThumbMouseLeave(object sender, MouseEventArgs e)
        {
            ThumbEffect.Color = Colors.Gray;
            ThumbEffect.Opacity = 0.7;
        }

        private void OnThumbMouseEnter(object sender, MouseEventArgs e)
        {
            ThumbEffect.Color = Colors.DimGray;
            ThumbEffect.Opacity = 0.75;
        }

        private static void OnRightOptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ToggleSwitch)d).HandleRightOptionSelectionChange(e);
        }

        private static void OnLeftOptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ToggleSwitch)d).HandleLeftOptionSelectionChange(e);
        }

        private void OnMouseClick(object sender, RoutedEventArgs e)
        {
            IsLeftOptionSelected = !IsLeftOptionSelected;
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            AnimateSwitch();
        }

        private void HandleRightOptionSelectionChange(DependencyPropertyChangedEventArgs changedArgs)
        {
            // WPF skips the callback when a value does not change, which ends the mutual updates
            // after one round. Example: a binding sets right to false, so left becomes true;
            // left's callback then sets right to false again, which changes nothing, and animates.
            IsLeftOptionSelected = !(bool)changedArgs.NewValue;
        }

        private void HandleLeftOptionSelectionChange(DependencyPropertyChangedEventArgs changedArgs)
        {
            // Only this side animates, so a change that starts on either flag runs AnimateSwitch
            // exactly once.
            IsRightOptionSelected = !(bool)changedArgs.NewValue;
            AnimateSwitch();
        }

        private void AnimateSwitch()
        {
            var duration = new Duration(TimeSpan.FromSeconds(0.3));
            // The slide distance is the wider label plus the left label's margins and the inner
            // grid's margins, minus the thumb width. Example: labels 40 and 60 wide, left label
            // margins 5 and 5, thumb 20 and grid margins 2 and 2 give 60 + 5 + (5 - 20) + 2 + 2 =
            // 54.
            var maxTextBlockWidth = Math.Max(LeftTextBlock.ActualWidth, RightTextBlock.ActualWidth);
            maxTextBlockWidth += LeftTextBlock.Margin.Left + (LeftTextBlock.Margin.Right - Thumb.Width) + innerGrid.Margin.Left + innerGrid.Margin.Right;
            ThicknessAnimation knobMarginAnimation;
            DoubleAnimation rightTextBlockAnimation;
            DoubleAnimation leftTextBlockAnimation;

            // With the left option selected, the thumb's left margin grows to the distance and the
            // right label shifts right by it. Otherwise the thumb margin returns to zero and the
            // left label shifts to -54 in the example.
            if (IsLeftOptionSelected)
            {
                // The from-values are the current positions, which may be mid-animation, so an
                // interrupted slide continues from where it is.
                knobMarginAnimation = new ThicknessAnimation(Thumb.Margin, new Thickness(maxTextBlockWidth, 0, 0, 0), duration);
                rightTextBlockAnimation = new DoubleAnimation(RightTranslateTransform.X, maxTextBlockWidth, duration);
                leftTextBlockAnimation = new DoubleAnimation(LeftTranslateTransform.X, 0, duration);
            }
            else
            {
                knobMarginAnimation = new ThicknessAnimation(Thumb.Margin, new Thickness(0, 0, 0, 0), duration);
                rightTextBlockAnimation = new DoubleAnimation(RightTranslateTransform.X, 0, duration);
                leftTextBlockAnimation = new DoubleAnimation(LeftTranslateTransform.X, -maxTextBlockWidth, duration);
            }

            var easing = new SineEase();

            knobMarginAnimation.EasingFunction = easing;
            rightTextBlockAnimation.EasingFunction = easing;
            leftTextBlockAnimation.EasingFunction = easing;

            // Only the thumb margin runs through the storyboard. The label transforms are animated
            // directly with BeginAnimation, which replaces any animation already running on those
            // properties.
            Storyboard.SetTarget(knobMarginAnimation, Thumb);
            Storyboard.SetTargetProperty(knobMarginAnimation, new PropertyPath(MarginProperty));

            lock (_animationLocker)
            {
                if (_storyBoard is not null)
                {
                    // The previous storyboard is stopped before a new one replaces it in the
                    // field.
                    _storyBoard.Stop();
                }

                _storyBoard = new Storyboard();
                _storyBoard.Children.Add(knobMarginAnimation);
                _storyBoard.Completed += OnAnimationComplete;

                RightTranslateTransform.BeginAnimation(TranslateTransform.XProperty, rightTextBlockAnimation);
                LeftTranslateTransform.BeginAnimation(TranslateTransform.XProperty, leftTextBlockAnimation);
                _storyBoard.Begin();
            }
        }

        private void OnAnimationComplete(object sender, EventArgs e)
        {
            lock (_animationLocker)
            {
                _storyBoard = null;
                // Points the shadow to the left (180) when the left option is selected, and to the
                // right (0) otherwise.
                ThumbEffect.Direction = IsLeftOptionSelected ? 180 : 0;
            }
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops it from bubbling to parent elements before the
            // selection is flipped.
            e.Handled = true;
            OnMouseClick(sender, e);
        }
    }
}
