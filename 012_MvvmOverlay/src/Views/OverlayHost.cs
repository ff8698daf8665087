/*
 * A Grid that stacks a lightbox layer and an overlay layer, each bound by property path to its
 * DataContext. The constructor registers an implicit template so that ViewWrapper content is shown
 * through a ContentControl bound to its Element. On initialization it fills ViewFactory and
 * ViewModelLocator from an OverlayHostViewModel DataContext when either is unset. It then adds the
 * lightbox child before the overlay child, so the overlay draws on top in the shared cell.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Converters;
using Mvvm.Overlay.Notification;
using Mvvm.Overlay.ViewModels;

namespace Mvvm.Overlay.Views
{
	public class OverlayHost : Grid
	{
		// Using a DependencyProperty as the backing store for ViewModelLocator.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty ViewModelLocatorProperty =
			DependencyProperty.Register("ViewModelLocator", typeof (IViewModelLocator), typeof (OverlayHost), new PropertyMetadata(null));
		// Using a DependencyProperty as the backing store for ViewFactory.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty ViewFactoryProperty =
			DependencyProperty.Register("ViewFactory", typeof (IViewFactory), typeof (OverlayHost), new PropertyMetadata(null));
		private ContentControl _lightboxContent;
		private ContentControl _overlayContent;

		public OverlayHost()
		{
			var fef = new FrameworkElementFactory(typeof (ContentControl));
			fef.SetBinding(ContentControl.ContentProperty, new Binding(ApplicationExtensions.GetPropertyName<ViewWrapper>(v => v.Element)));
			var dataTemplate = new DataTemplate(typeof (ViewWrapper)) {VisualTree = fef, DataType = typeof (ViewWrapper)};
			// DataTemplateKey comes from DataType, which is set just above; using it as the key
			// makes the template apply to ViewWrapper content inside this grid.
			if (dataTemplate.DataTemplateKey != null)
			{
				Resources.Add(dataTemplate.DataTemplateKey, dataTemplate);
			}
		}

		public IViewModelLocator ViewModelLocator
		{
			get { return (IViewModelLocator) GetValue(ViewModelLocatorProperty); }
			set { SetValue(ViewModelLocatorProperty, value); }
		}

		public IViewFactory ViewFactory
		{
			get { return (IViewFactory) GetValue(ViewFactoryProperty); }
			set { SetValue(ViewFactoryProperty, value); }
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			var vm = DataContext as OverlayHostViewModel;
			if (vm != null)
			{
				// If either property is missing, both are taken from the view model, which also
				// replaces a value already set on the other.
				if (ViewFactory == null || ViewModelLocator == null)
				{
					ViewFactory = vm.ViewFactory;
					ViewModelLocator = vm.Locator;
				}
			}

			// The order matters: later Grid children draw above earlier ones in the same cell.
			AddLightboxOverlayHost();
			AddOverlayHost();
		}

		private void AddOverlayHost()
		{
			_overlayContent = new ContentControl();
			_overlayContent.SetBinding(ContentControl.ContentProperty, ApplicationExtensions.GetPropertyName<OverlayHostViewModel>(vm => vm.Overlay));
			// The layer's Visibility follows the same Overlay value through
			// NullToVisibilityConverter.
			_overlayContent.SetBinding(VisibilityProperty,
				new Binding(ApplicationExtensions.GetPropertyName<OverlayHostViewModel>(vm => vm.Overlay)) {Converter = new NullToVisibilityConverter()});
			Children.Add(_overlayContent);
		}

		private void AddLightboxOverlayHost()
		{
			_lightboxContent = new ContentControl();
			// The path is built from LightboxHostViewModel property names as CurrentLightbox.View
			// and is resolved by name against whatever DataContext the host has.
			_lightboxContent.SetBinding(ContentControl.ContentProperty,
				$"{ApplicationExtensions.GetPropertyName<Lightboxes.LightboxHostViewModel>(vm => vm.CurrentLightbox)}.{ApplicationExtensions.GetPropertyName<Lightboxes.LightboxHostViewModel>(vm => vm.CurrentLightbox.View)}");
			Children.Add(_lightboxContent);
		}
	}
}
