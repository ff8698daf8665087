/*
 * Code-behind for the form overlay view. It exposes a ViewModel dependency property, typed
 * FormOverlayViewModel with a null default, so XAML bindings and styles can set it.
 */
using System.Windows;
using ELBELIA.Alta.Views;
using Mvvm.Overlay.ViewModels;

namespace Mvvm.Overlay.Views
{
	/// <summary>
	/// Interaction logic for FormOverlay.xaml
	/// </summary>
	public partial class FormOverlay : IView
	{
		public static readonly DependencyProperty ViewModelProperty =
			DependencyProperty.Register("ViewModel", typeof (FormOverlayViewModel), typeof (FormOverlay), new PropertyMetadata(null));

		public FormOverlay()
		{
			InitializeComponent();
		}

		public FormOverlayViewModel ViewModel
		{
			get { return (FormOverlayViewModel) GetValue(ViewModelProperty); }
			set { SetValue(ViewModelProperty, value); }
		}
	}
}
