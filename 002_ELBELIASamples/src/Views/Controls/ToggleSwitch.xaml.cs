/// <summary>
/// Interaction logic for ToggleSwitch.xaml
/// </summary>

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace ELBELIA.Samples.Views.Controls
{
    public partial class ToggleSwitch : UserControl
    {
        /// <summary>
        /// Serialises replacing and clearing _storyBoard between AnimateSwitch and
        /// OnAnimationComplete.
        /// </summary>
        private readonly object _animationLocker = new object();
        /// <summary>
        /// The running thumb storyboard, or null once it has completed.
        /// </summary>
        private Storyboard _storyBoard;
        #region Constructor
        /// <summary>
        /// IsLeftOptionSelected already defaults to false, so setting it raises no callback.
        /// Changing IsRightOptionSelected from false to true runs HandleRightOptionSelectionChange,
        /// which sets left to false again; that is no change, so no animation starts here.
        /// </summary>
        public ToggleSwitch()
        {
            InitializeComponent();

            IsLeftOptionSelected = false;
            IsRightOptionSelected = true;
            // The effect is created per instance because the property's default is null, and the
            // mouse handlers mutate its Color and Opacity in place.
            ThumbEffect = new DropShadowEffect
            {
                BlurRadius   = 10,
                Color        = Colors.Gray,
                Opacity      = 0.7,
                ShadowDepth  = 3.0
            };

            this.Thumb.MouseEnter += OnThumbMouseEnter;
            this.Thumb.MouseLeave += OnThumbMouseLeave;
            this.Thumb.MouseDown += OnThumbMouseDown;

            // The thumb's travel distance depends on the text widths, so any resize re-runs the
            // animation to the new end positions.
            this.LeftTextBlock.SizeChanged += OnTextBlockSizeChanged;
            this.RightTextBlock.SizeChanged += OnTextBlockSizeChanged;
        }

        private void OnTextBlockSizeChanged( object sender, SizeChangedEventArgs e )
        {
            AnimateSwitch();
        }

        #endregion

        #region Private Event Handlers

        /// <summary>
        /// The pressed look stays until the pointer leaves or re-enters the thumb, because no
        /// mouse-up handler restores it.
        /// </summary>
        private void OnThumbMouseDown( object sender, MouseButtonEventArgs e )
        {
            ThumbEffect.Color    = Colors.Black;
            ThumbEffect.Opacity  = 0.8;
        }

        private void OnThumbMouseLeave( object sender, MouseEventArgs e )
        {
            ThumbEffect.Color    = Colors.Gray;
            ThumbEffect.Opacity  = 0.7;
        }

        private void OnThumbMouseEnter( object sender, MouseEventArgs e )
        {
            ThumbEffect.Color    = Colors.DimGray;
            ThumbEffect.Opacity  = 0.75;
        }

        #endregion

        #region Private  Methods

        /// <summary>
        /// Static change callbacks required by the property metadata; they forward to the instance
        /// that changed.
        /// </summary>
        private static void OnRightOptionChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ( ( ToggleSwitch )d ).HandleRightOptionSelectionChange( e );
        }

        private static void OnLeftOptionChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ( ( ToggleSwitch )d ).HandleLeftOptionSelectionChange( e );
        }
        #endregion

        #region Dependency properties

        public static DependencyProperty RightTextProperty          =
            DependencyProperty.Register( "RightText", typeof( string ), typeof( ToggleSwitch ), new PropertyMetadata( null ) );

        public static DependencyProperty LeftTextProperty           =
            DependencyProperty.Register( "LeftText", typeof( string ), typeof( ToggleSwitch ), new PropertyMetadata( null ) );

        /// <summary>
        /// Both selection flags bind two-way by default, so a bound view-model flag updates in both
        /// directions.
        /// </summary>
        public static DependencyProperty IsRightOptionSelectedProperty =
            DependencyProperty.Register( "IsRightOptionSelected", typeof( bool ), typeof( ToggleSwitch ),
                new FrameworkPropertyMetadata( false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnRightOptionChanged ) );

        public static DependencyProperty IsLeftOptionSelectedProperty   =
            DependencyProperty.Register( "IsLeftOptionSelected", typeof( bool ), typeof( ToggleSwitch ),
                new FrameworkPropertyMetadata( false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnLeftOptionChanged ) );

        public static DependencyProperty CommandProperty                = 
            DependencyProperty.Register( "Command", typeof( ICommand ), typeof( ToggleSwitch ), new PropertyMetadata( null ) );

        public static DependencyProperty ThumbEffectProperty            =
            DependencyProperty.Register( "ThumbEffect", typeof( DropShadowEffect ), typeof( ToggleSwitch ), new PropertyMetadata( null ) );
        #endregion

        #region Public Properties

        public string RightText
        {
            set { SetValue( RightTextProperty, value ); }
            get { return ( string )GetValue( RightTextProperty ); }
        }

        public string LeftText
        {
            set { SetValue( LeftTextProperty, value ); }
            get { return ( string )GetValue( LeftTextProperty ); }
        }

        /// <summary>
        /// SetCurrentValue keeps any existing binding in place when the control flips the flag
        /// itself, whereas SetValue would replace the binding with a local value.
        /// </summary>
        public bool IsRightOptionSelected
        {
            set { SetCurrentValue( IsRightOptionSelectedProperty, value ); }
            get { return ( bool )GetValue( IsRightOptionSelectedProperty ); }
        }

        public bool IsLeftOptionSelected
        {
            set { SetCurrentValue( IsLeftOptionSelectedProperty, value ); }
            get { return ( bool )GetValue( IsLeftOptionSelectedProperty ); }
        }

        public ICommand Command
        {
            set { SetValue( CommandProperty, value ); }
            get { return ( ICommand )GetValue( CommandProperty ); }
        }

        public DropShadowEffect ThumbEffect
        {
            set { SetValue( ThumbEffectProperty, value ); }
            get { return ( DropShadowEffect )GetValue( ThumbEffectProperty ); }
        }
        #endregion


        /// <summary>
        /// Flipping left from false to true sets right to false via
        /// HandleLeftOptionSelectionChange. Right's callback then sets left to true, which is
        /// unchanged, so the chain stops, and the switch animates once.
        /// </summary>
        private void OnMouseClick( object sender, RoutedEventArgs e )
        {
            IsLeftOptionSelected = !IsLeftOptionSelected;
        }

        /// <summary>
        /// AnimateSwitch reads ActualWidth, which stays 0 until layout has run, so positions are
        /// recomputed here.
        /// </summary>
        private void OnLoad( object sender, RoutedEventArgs e )
        {
            AnimateSwitch();
        }

        /// <summary>
        /// Keeps the two flags complementary. Only the left handler animates, so a change that
        /// arrives on the right animates through the left change it triggers.
        /// </summary>
        void HandleRightOptionSelectionChange( DependencyPropertyChangedEventArgs changedArgs )
        {
            IsLeftOptionSelected = !( bool )changedArgs.NewValue;
        }

        void HandleLeftOptionSelectionChange( DependencyPropertyChangedEventArgs changedArgs )
        {
            IsRightOptionSelected = !( bool )changedArgs.NewValue;
            AnimateSwitch();
        }

        /// <summary>
        /// Example: text widths 40 and 60 give 60; with left text margins 5 and 10, a Thumb.Width
        /// of 30 and innerGrid margins of 2 and 2, the distance is 60+5+(10-30)+2+2 = 49.
        /// </summary>
        private void AnimateSwitch()
        {
            Duration duration = new Duration( TimeSpan.FromSeconds( 0.3 ) );
            double maxDistance = Math.Max( LeftTextBlock.ActualWidth, RightTextBlock.ActualWidth );

            maxDistance +=
                LeftTextBlock.Margin.Left +
                    ( LeftTextBlock.Margin.Right - Thumb.Width ) +
                    innerGrid.Margin.Left +
                    innerGrid.Margin.Right;

            ThicknessAnimation thicknessAnimation;
            DoubleAnimation rightTextMoveAnimation;
            DoubleAnimation leftTextMoveAnimation;

            // With left selected, the thumb's left margin moves to the distance, the right text
            // slides right by it and the left text returns to 0; otherwise all three reverse, the
            // left text going to -distance.
            if ( IsLeftOptionSelected )
            {
                // Start values are read from the current, possibly still animating, values, so a
                // toggle in mid-flight reverses from where things are.
                thicknessAnimation = new ThicknessAnimation( Thumb.Margin, new Thickness( maxDistance, 0, 0, 0 ), duration );
                rightTextMoveAnimation = new DoubleAnimation( RightTranslateTransform.X, maxDistance, duration );
                leftTextMoveAnimation = new DoubleAnimation( LeftTranslateTransform.X, 0, duration );
            }
            else
            {
                thicknessAnimation = new ThicknessAnimation( Thumb.Margin, new Thickness( 0, 0, 0, 0 ), duration );
                rightTextMoveAnimation = new DoubleAnimation( RightTranslateTransform.X, 0, duration );
                leftTextMoveAnimation = new DoubleAnimation( LeftTranslateTransform.X, -maxDistance, duration );
            }

            // All three animations share the duration and ease, so the texts and the thumb move
            // together.
            thicknessAnimation.EasingFunction = new SineEase();
            rightTextMoveAnimation.EasingFunction = new SineEase();
            leftTextMoveAnimation.EasingFunction = new SineEase();

            // Only the thumb margin runs in the storyboard; the two text transforms are animated
            // directly through BeginAnimation.
            Storyboard.SetTarget( thicknessAnimation, this.Thumb );
            Storyboard.SetTargetProperty( thicknessAnimation, new PropertyPath( MarginProperty ) );

            lock ( _animationLocker )
            {
                // The previous run is stopped only after its start values were captured above, so
                // the new run still begins from the thumb's current position.
                if ( _storyBoard != null )
                {
                    _storyBoard.Stop();
                }

                _storyBoard = new Storyboard();

                _storyBoard.Children.Add( thicknessAnimation );
                _storyBoard.Completed += OnAnimationComplete;

                RightTranslateTransform.BeginAnimation( TranslateTransform.XProperty, rightTextMoveAnimation );
                LeftTranslateTransform.BeginAnimation( TranslateTransform.XProperty, leftTextMoveAnimation );

                _storyBoard.Begin();
            }
        }

        /// <summary>
        /// Points the thumb shadow away from its travel direction once motion ends: 180 degrees
        /// (left) when the left option is selected, 0 (right) otherwise.
        /// </summary>
        private void OnAnimationComplete( object sender, EventArgs e )
        {
            lock ( _animationLocker )
            {
                _storyBoard = null;

                if ( IsLeftOptionSelected )
                {
                    ThumbEffect.Direction = 180;
                }
                else
                {
                    ThumbEffect.Direction = 0;
                }
            }
        }

        /// <summary>
        /// Marking the event handled keeps the press from bubbling to parent elements before the
        /// switch toggles.
        /// </summary>
        private void OnMouseDown( object sender, MouseButtonEventArgs e )
        {
            e.Handled = true;
            this.OnMouseClick( sender, e );
        }  
    }
}
