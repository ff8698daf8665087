/*
 * Exposes a WPF control through the plugin IView interface, aliased in the usings to the Wpf
 * plugin type. Each explicit member forwards to the inherited property or event of the same name,
 * adding no checks or state.
 */
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using IView = ELBELIA.Alta.Plugins.Wpf.IView;

namespace ELBELIA.Alta.Views {
	public partial class HarvestSetupView : IView {
		public HarvestSetupView() {
			this.InitializeComponent();
		}

		#region Implementation of IView

		/// <summary>
		/// Assigning a different object raises DataContextChanged, which interface subscribers
		/// receive through the forwarded event below.
		/// </summary>
		object IView.DataContext
		{
			get { return this.DataContext; }
			set { this.DataContext = value; }
		}

		event DependencyPropertyChangedEventHandler IView.DataContextChanged
		{
			add { this.DataContextChanged += value; }
			remove { this.DataContextChanged -= value; }
		}

		object IView.Tag
		{
			get { return this.Tag; }
			set { this.Tag = value; }
		}

		/// <summary>
		/// Read-only because WPF computes ActualWidth and ActualHeight during layout; before the
		/// first layout pass both read zero.
		/// </summary>
		double IView.ActualWidth
		{
			get { return this.ActualWidth; }
		}

		double IView.ActualHeight
		{
			get { return this.ActualHeight; }
		}

		/// <summary>
		/// Values pass straight to WPF, which throws on invalid sizes such as a negative MinWidth.
		/// </summary>
		double IView.MinWidth
		{
			get { return this.MinWidth; }
			set { this.MinWidth = value; }
		}

		double IView.MaxWidth
		{
			get { return this.MaxWidth; }
			set { this.MaxWidth = value; }
		}

		double IView.MinHeight
		{
			get { return this.MinHeight; }
			set { this.MinHeight = value; }
		}

		double IView.MaxHeight
		{
			get { return this.MaxHeight; }
			set { this.MaxHeight = value; }
		}

		bool IView.IsFocused
		{
			get { return this.IsFocused; }
		}

		bool IView.IsVisible
		{
			get { return this.IsVisible; }
		}

		Visibility IView.Visibility
		{
			get { return this.Visibility; }
			set { this.Visibility = value; }
		}

		System.Windows.HorizontalAlignment IView.HorizontalAlignment
		{
			get { return this.HorizontalAlignment; }
			set { this.HorizontalAlignment = value; }
		}

		System.Windows.VerticalAlignment IView.VerticalAlignment
		{
			get { return this.VerticalAlignment; }
			set { this.VerticalAlignment = value; }
		}

		System.Windows.Thickness IView.Margin
		{
			get { return this.Margin; }
			set { this.Margin = value; }
		}

		/// <summary>
		/// Handlers added through the interface attach to the control's own routed event, so
		/// removing one through either route detaches the same handler.
		/// </summary>
		event System.Windows.Input.MouseButtonEventHandler IView.MouseDown {
			add { this.MouseDown += value; }
			remove { this.MouseDown -= value; }
		}

		event System.Windows.Input.MouseButtonEventHandler IView.MouseUp {
			add { this.MouseUp += value; }
			remove { this.MouseUp -= value; }
		}

		event DependencyPropertyChangedEventHandler IView.IsVisibleChanged {
			add { this.IsVisibleChanged += value; }
			remove { this.IsVisibleChanged -= value; }
		}

		#endregion
	}
}
