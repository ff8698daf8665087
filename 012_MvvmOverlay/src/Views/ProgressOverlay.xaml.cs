/*
 * Code-behind for a view implementing IView: it loads its XAML content, exposes a ViewModel
 * dependency property typed ProgressOverlayViewModel, and reports that type as ViewModelType.
 */
using System.Windows;
using ELBELIA.Alta.Views;
using Mvvm.Overlay.ViewModels;

namespace Mvvm.Overlay.Views
{
	/// <summary>
	/// Interaction logic for ProgressOverlay.xaml
	/// </summary>
	public partial class ProgressOverlay : IView
	{
		public static readonly DependencyProperty ViewModelProperty =
			DependencyProperty.Register("ViewModel", typeof (ProgressOverlayViewModel), typeof (ProgressOverlay), new PropertyMetadata(null));
		public ProgressOverlay()
		{
			InitializeComponent();
		}

		public ProgressOverlayViewModel ViewModel
		{
			get { return (ProgressOverlayViewModel) GetValue(ViewModelProperty); }
			set { SetValue(ViewModelProperty, value); }
		}

		/// <summary>
		/// The same type is returned whatever the ViewModel property currently holds.
		/// </summary>
		public System.Type ViewModelType => typeof(ProgressOverlayViewModel);
	}
}
