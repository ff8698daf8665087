/*
 * Creates views by reflection through each type's public parameterless constructor. GetView
 * accepts types that are IView directly, or any WPF FrameworkElement, which it wraps in
 * ViewWrapper. GetLightbox builds a view for a lightbox message and pairs it with a view model.
 */
using System;
using ELBELIA.Alta.Views;
using Mvvm.Overlay.Lightboxes;

namespace Mvvm.Overlay
{
    public class ViewFactory : ILightboxFactory, IViewFactory
    {
        public IView GetView(Type viewType)
        {
            var view = Activator.CreateInstance(viewType);
            if (view is IView)
                return (IView)view;
            var frameworkElement = view as System.Windows.FrameworkElement;
            if (frameworkElement != null)
                return new ViewWrapper(frameworkElement);
            ViewContextHub.Logger.WarnFormatted(string.Format("Failed to create IView from {0}", viewType));
            // Other types are logged and yield null rather than throwing.
            return null;
        }

        public IWindowView GetWindowView<T>() where T : IWindowView
        {
            return (IWindowView)Activator.CreateInstance<T>();
        }

        public Lightbox GetLightbox(LightboxMessage message)
        {
            var view = GetView(message.ViewType);
            ILightboxViewModel viewModel;
            // A view model supplied on the message replaces the view's own DataContext. Otherwise
            // the view's existing DataContext must implement ILightboxViewModel, or the cast
            // throws.
            if (message.LightboxViewModel != null)
            {
                viewModel = message.LightboxViewModel;
                view.DataContext = message.LightboxViewModel;
            }
            else viewModel = (ILightboxViewModel)view.DataContext;

            return new Lightbox(view, viewModel, message);
        }

        public IView GetView<T>() where T : IView
        {
            return (IView)Activator.CreateInstance<T>();
        }
    }
}
