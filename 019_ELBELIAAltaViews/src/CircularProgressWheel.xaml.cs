/*
 * A spinner made of ten ellipses, C0 to C9, arranged on a circle, whose opacities are rotated by a
 * timer so a pattern appears to travel around the ring. HandleLoaded positions the ellipses.
 * HandleVisibleChanged starts the timer when the control becomes visible and stops it when hidden,
 * and HandleUnloaded stops it. Fill and LabelText are dependency properties that trigger a
 * re-render when changed, defaulting to a black brush and a connecting message.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace ELBELIA.Alta.Views
{
    public partial class CircularProgressWheel : IView
    {
        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof (Brush), typeof (CircularProgressWheel),
                                        new FrameworkPropertyMetadata(
                                            Brushes.Black,
                                            FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty LabelTextProperty =
           DependencyProperty.Register("LabelText", typeof(string), typeof(CircularProgressWheel),
                                       new FrameworkPropertyMetadata(
                                           "Connecting...",
                                           FrameworkPropertyMetadataOptions.AffectsRender));

        private readonly DispatcherTimer animationTimer;

        public CircularProgressWheel()
        {
            InitializeComponent();

            // Ticks every 75 ms at ContextIdle priority, below input and rendering, so the spin
            // yields to other UI work; the timer is created stopped.
            animationTimer =
                new DispatcherTimer(DispatcherPriority.ContextIdle, Dispatcher) {Interval = new TimeSpan(0, 0, 0, 0, 75)};
        }

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        private void HandleAnimationTick(object sender, EventArgs e)
        {
            // Shifts each opacity one slot down the index order and wraps C0's value to C9, so the
            // pattern moves one position per tick and repeats every ten ticks.
            var first = C0.Opacity;

            C0.Opacity = C1.Opacity;
            C1.Opacity = C2.Opacity;
            C2.Opacity = C3.Opacity;
            C3.Opacity = C4.Opacity;
            C4.Opacity = C5.Opacity;
            C5.Opacity = C6.Opacity;
            C6.Opacity = C7.Opacity;
            C7.Opacity = C8.Opacity;
            C8.Opacity = C9.Opacity;
            C9.Opacity = first;
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            const double radiansPerPosition = (2*Math.PI)/10;

            SetPosition(C0, Math.PI, 0, radiansPerPosition);
            SetPosition(C1, Math.PI, 1, radiansPerPosition);
            SetPosition(C2, Math.PI, 2, radiansPerPosition);
            SetPosition(C3, Math.PI, 3, radiansPerPosition);
            SetPosition(C4, Math.PI, 4, radiansPerPosition);
            SetPosition(C5, Math.PI, 5, radiansPerPosition);
            SetPosition(C6, Math.PI, 6, radiansPerPosition);
            SetPosition(C7, Math.PI, 7, radiansPerPosition);
            SetPosition(C8, Math.PI, 8, radiansPerPosition);
            SetPosition(C9, Math.PI, 9, radiansPerPosition);
        }

        private void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            Stop();
        }

        private void HandleVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Skipped in the designer so the timer never runs there.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            if ((bool) e.NewValue)
            {
                Start();
            }
            else
            {
                Stop();
            }
        }

        private void SetPosition(Ellipse ellipse, double offset, double posOffSet, double step)
        {
            // Positions lie on a circle of radius 50 around (50, 50), starting from the offset of
            // π. Index 0 gives sin π = 0 and cos π = -1, so Left 50, Top 0; index 1 (angle π +
            // 0.628) gives Left about 20.6, Top about 9.5.
            ellipse.SetValue(Canvas.LeftProperty, 50 + Math.Sin(offset + posOffSet * step) * 50);
            ellipse.SetValue(Canvas.TopProperty, 50 + Math.Cos(offset + posOffSet * step) * 50);
        }

        private void Start()
        {
            // The Tick subscription is tied to Start and Stop rather than the constructor, so a
            // stopped wheel holds no handler.
            animationTimer.Tick += HandleAnimationTick;
            animationTimer.Start();
        }

        private void Stop()
        {
            animationTimer.Stop();
            animationTimer.Tick -= HandleAnimationTick;
        }
    }
}
