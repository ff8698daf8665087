/*
 * Tells a short press from a long one on a templated element and runs a different command for
 * each. OnApplyTemplate hooks preview mouse down and up on the template child named "Main". A
 * press starts a one-shot dispatcher timer of HoldTime seconds. If the button is still down when
 * it ticks, HoldCommand runs and is recorded, so the following release skips ClickCommand. The two
 * bool fields carry this state between the three handlers, which all run on the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ELBELIA.Alta.Views.Controls
{
	[TemplatePart(Name = "MainRect", Type = typeof(System.Windows.Shapes.Rectangle))]
	public class ClickAndHoldButtonWrapper : Control
	{
		public static readonly DependencyProperty ButtonHolderProperty = DependencyProperty.Register("ButtonHolder", typeof(Button), typeof(ClickAndHoldButtonWrapper),
			new FrameworkPropertyMetadata(default(Button), FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty ClickCommandProperty = DependencyProperty.Register("ClickCommand", typeof(ICommand), typeof(ClickAndHoldButtonWrapper), new PropertyMetadata(default(ICommand)));

		public static readonly DependencyProperty HoldCommandProperty = DependencyProperty.Register("HoldCommand", typeof(ICommand), typeof(ClickAndHoldButtonWrapper), new PropertyMetadata(default(ICommand)));

		public static readonly DependencyProperty HoldTimeProperty = DependencyProperty.Register("HoldTime", typeof(double), typeof(ClickAndHoldButtonWrapper),
			new PropertyMetadata(default(double)));

		/// <summary>
		/// True between a press and its release; the tick checks it so that a timer firing after
		/// release does nothing.
		/// </summary>
		bool _mouseDown;
		/// <summary>
		/// Set once the hold command has run for the current press, and reset on every press.
		/// </summary>
		bool holdFired;
		ContentPresenter mainRect;
		DispatcherTimer holdTimer;

		public ClickAndHoldButtonWrapper()
		{
			// This runs for every instance, and any exception the override throws is discarded.
			try { DefaultStyleKeyProperty.OverrideMetadata(typeof(ClickAndHoldButtonWrapper), new FrameworkPropertyMetadata(typeof(ClickAndHoldButtonWrapper))); }
			catch { }
			// Sets a two-second hold in place of the registered default of zero, unless markup or
			// a binding sets another value.
			HoldTime = 2.0;
		}

		public Button ButtonHolder
		{
			get
			{
				return (Button)GetValue(ButtonHolderProperty);
			}

			set
			{
				SetValue(ButtonHolderProperty, value);
			}
		}

		public ICommand ClickCommand
		{
			get
			{
				return (ICommand)GetValue(ClickCommandProperty);
			}

			set
			{
				SetValue(ClickCommandProperty, value);
			}
		}

		public ICommand HoldCommand
		{
			get
			{
				return (ICommand)GetValue(HoldCommandProperty);
			}

			set
			{
				SetValue(HoldCommandProperty, value);
			}
		}

		public double HoldTime
		{
			get
			{
				return (double)GetValue(HoldTimeProperty);
			}

			set
			{
				SetValue(HoldTimeProperty, value);
			}
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			mainRect = GetTemplateChild("Main") as ContentPresenter;
			// Without this element no handlers are attached, so neither command can fire.
			if (mainRect is not null)
			{
				mainRect.PreviewMouseUp += Grid_MouseUp;
				mainRect.PreviewMouseDown += Grid_MouseDown;
			}
		}

		private void FireClickCommand()
		{
			// A routed command runs with itself as the parameter and the template element as the
			// target; if that element is missing, nothing runs.
			if (ClickCommand is RoutedCommand routedCommand)
			{
				if (mainRect is not null)
				{
					routedCommand.Execute(ClickCommand, mainRect);
					return;
				}
			}
			else
			{
				ClickCommand?.Execute(ClickCommand);
			}
		}

		private void FireHoldCommand()
		{
			if (HoldCommand is RoutedCommand routedCommand)
			{
				if (mainRect is not null)
				{
					routedCommand.Execute(HoldCommand, mainRect);
					return;
				}
			}
			else
			{
				HoldCommand?.Execute(HoldCommand);
			}
		}

		private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
		{
			_mouseDown = true;
			holdFired = false;

			// A new one-shot timer starts on every press; the timer from an earlier press is stopped
			// first.
			holdTimer?.Stop();
			var timer = new DispatcherTimer()
			{
				Interval = TimeSpan.FromSeconds(HoldTime)
			};
			timer.Tick += timer_Tick;
			holdTimer = timer;
			timer.Start();
		}

		private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
		{
			_mouseDown = false;
			// Example with HoldTime 2: releasing after 0.5 s runs ClickCommand; holding for 2.5 s
			// runs HoldCommand at the 2 s tick, and this release then runs nothing.
			if(holdFired is false)
			{
				FireClickCommand();
			}
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			var timer = sender as DispatcherTimer;
			timer?.Stop();
			if (_mouseDown)
			{
				holdFired = true;
				FireHoldCommand();
			}
		}
	}
}
