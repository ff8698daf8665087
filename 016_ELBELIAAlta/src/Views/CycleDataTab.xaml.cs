/*
 * Slides the panel horizontally by animating its Margin, so it moves in from or out past the left
 * edge. Enabling the control makes it visible and slides it to a left margin of 10. Disabling
 * slides it to -440 and collapses it once that finishes. A tab mouse-up toggles between the open
 * position and a closed position of -400 while leaving it visible. Every motion goes through
 * Animate, which starts a fresh storyboard from the current margin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ELBELIA.Alta.Views
{
    public partial class CycleDataTab
    {
        public CycleDataTab()
        {
            InitializeComponent();

            this.IsEnabledChanged += this.OnIsEnabledChanged;
        }

        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsEnabled)
            {
                this.AnimateVisible();
            }
            else
            {
                this.AnimateGone();
            }
        }

        private void AnimateGone()
        {
            // BackEase in EaseIn mode with amplitude .3 moves slightly the opposite way before
            // accelerating toward the target; Top, Right and Bottom are also driven to 0.
            var animation = new ThicknessAnimation(this.Margin, new Thickness(-440, 0, 0, 0), TimeSpan.FromSeconds(.5))
            {
                EasingFunction =
                    new BackEase()
                   {
                       Amplitude = .3,
                       EasingMode = EasingMode.EaseIn
                   }
            };
            animation.Completed += this.OnAnimateGoneComplete;
            this.Animate(animation);
        }

        private void OnAnimateGoneComplete(object sender, EventArgs e)
        {
            // Guards against collapsing a panel that was enabled again before this animation
            // completed.
            if (!this.IsEnabled)
            {
                this.Visibility = Visibility.Collapsed;
            }
        }

        private void AnimateVisible()
        {
            this.Visibility = Visibility.Visible;
            var animation = new ThicknessAnimation(this.Margin, new Thickness(10, 0, 0, 0), TimeSpan.FromSeconds(.5))
            {
                EasingFunction =
                    new BackEase()
                   {
                       Amplitude = .3,
                       EasingMode = EasingMode.EaseIn
                   }
            };
            
            this.Animate(animation);            
        }

        private void Animate(AnimationTimeline animation)
        {
            Storyboard.SetTarget(animation, this);
            Storyboard.SetTargetProperty(animation, new PropertyPath(MarginProperty));
            // Each call builds a new storyboard, and Begin's default handoff replaces any
            // animation already running on Margin. The end value is held afterwards, which is why
            // Margin reads the animated position.
            var storyboard = new Storyboard {Children = {animation}};
            storyboard.Begin();
        }

        private void OnTabMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A negative left margin means the tab is closed or hidden, so it opens; otherwise it
            // closes, e.g. Left 10 animates to -400.
            if (this.Margin.Left < 0)
            {
                this.AnimateTabOpen();
            }
            else
            {
                this.AnimateTabClose();
            }
        }

        private void AnimateTabOpen()
        {
            this.Visibility = Visibility.Visible;
            var animation = new ThicknessAnimation(this.Margin, new Thickness(10, 0, 0, 0), TimeSpan.FromSeconds(.5))
            {
                EasingFunction =
                    new BackEase()
                   {
                       Amplitude = .3,
                       EasingMode = EasingMode.EaseIn
                   }
            };

            this.Animate(animation);
        }

        private void AnimateTabClose()
        {
            this.Visibility = Visibility.Visible;
            var animation = new ThicknessAnimation(this.Margin, new Thickness(-400, 0, 0, 0), TimeSpan.FromSeconds(.5))
            {
                EasingFunction =
                    new BackEase()
                    {
                        Amplitude = .3,
                        EasingMode = EasingMode.EaseIn
                    }
            };

            this.Animate(animation);
        }
    }
}
