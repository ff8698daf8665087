namespace ELBELIA.Alta
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    using ELBELIA.Alta.Properties;
    using ELBELIA.Alta.ViewModels;
    using ELBELIA.Alta.Views;

    using Mvvm.Overlay.Lightboxes;

    /// <summary>
    /// The view factory.
    /// </summary>
    public class ViewFactory : ILightboxFactory, IViewFactory
    {
        /// <summary>
        /// Cached lightbox instances, kept until the Harvest view context is cleaned.
        /// </summary>
        private IView _navigationLocationLightbox;

        private IView _observations;

        public ViewFactory()
        {
            // Subscribes to a static event and never unsubscribes, so the hub keeps this factory
            // alive.
            ViewContextHub.ViewContextCleaned += this.WhenViewContextCleaned;
        }

        private IView NavigationRelocationLightbox
        {
            get
            {
                // Created once on first use and then reused, so its state carries over between
                // displays until the Harvest context is cleaned.
                return this._navigationLocationLightbox ?? (this._navigationLocationLightbox = this.GetView<NavigationLightbox>());
            }
        }

        private IView ObservationsLightbox
        {
            get
            {
                // Created directly rather than through GetView, and cached the same way.
                return this._observations ?? (this._observations = ViewWrapper.Wrap(new CombineObservationLightbox()));
            }
        }

        public IView GetView(Type viewType)
        {
            // Requires a public parameterless constructor. Otherwise Activator throws.
            var view = Activator.CreateInstance(viewType);
            var iview = view as IView;
            if (iview != null)
            {
                return iview;
            }

            // A type that is not an IView must be a FrameworkElement, or this cast throws
            // InvalidCastException.
            return new ViewWrapper((FrameworkElement)view);
        }

        public IWindowView GetWindowView<T>() where T : IWindowView
        {
            return (IWindowView)Activator.CreateInstance<T>();
        }

        public IView GetView<T>() where T : IView
        {
            return (IView)Activator.CreateInstance<T>();
        }

        public Lightbox GetLightbox(LightboxMessage message)
        {
            IView view;
            var melbevoMessage = message as IMelbevoLightboxMessage;
            if (melbevoMessage != null)
            {
                // Messages of the Melbevo-specific type are matched on their enum value and always
                // get a fresh view. ViewType is ignored for them.
                switch (melbevoMessage.MelbevoLightbox)
                {
                    case MelbevoLightbox.Firmware:
                        view = new FirmwareUpdatingLightbox();
                        break;
                    case MelbevoLightbox.MoistureCurve:
                        view = new MoistureCurveEditToolbox();
                        break;
                    case MelbevoLightbox.Calibration:
                        view = new CalibrationToolbox();
                        break;
                    case MelbevoLightbox.PlotSelector:
                        view = new PlotSelector();
                        break;
                    default:
                        // An enum value with no case here throws, rather than returning no
                        // lightbox.
                        throw new ArgumentOutOfRangeException();
                }
            }
            else if (message.ViewType != null)
            {
                // These two types return cached instances, so showing them again reuses the
                // earlier view.
                if (message.ViewType == typeof(CombineObservationLightbox))
                {
                    view = this.ObservationsLightbox;
                }
                else if (message.ViewType == typeof(NavigationLightbox))
                {
                    view = this.NavigationRelocationLightbox;
                }
                else
                {
                    view = this.GetView(message.ViewType);
                }
            }
            else
            {
                // ViewType is always null on this path, so the formatted message receives null.
                throw new InvalidOperationException(string.Format(Resource.UnableToFindLightbox, message.ViewType));
            }

            ILightboxViewModel vm;
            if (message.LightboxViewModel != null)
            {
                vm = message.LightboxViewModel;
                // A view model supplied with the message replaces the view's DataContext,
                // including on cached views.
                view.DataContext = message.LightboxViewModel;
            }
            else
            {
                // Without a supplied model, the view's DataContext is used. A null DataContext
                // passes through as null, while another type throws on the cast.
                vm = (ILightboxViewModel)view.DataContext;
            }

            return new Lightbox(view, vm, message);
        }

        private void WhenViewContextCleaned(object sender, ViewContext viewContext)
        {
            // Only the Harvest context drops the caches. Other contexts keep the same lightbox
            // instances.
            if (viewContext == MelbevoViewContext.Harvest)
            {
                _observations = null;
                _navigationLocationLightbox = null;
            }
        }

        /// <summary>
        /// The fake view.
        /// </summary>
        public class FakeView : IWindowView, IView
        {
            /// <summary>
            /// Gets or sets a value indicating whether is enabled.
            /// </summary>
            public bool IsEnabled { get; set; }

            /// <summary>
            /// Gets or sets the name.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// The mouse up.
            /// </summary>
            public event MouseButtonEventHandler MouseUp;

            /// <summary>
            /// The is visible changed.
            /// </summary>
            public event DependencyPropertyChangedEventHandler IsVisibleChanged;

            /// <summary>
            /// Gets or sets the actual height.
            /// </summary>
            public double ActualHeight { get; set; }

            /// <summary>
            /// Gets or sets the actual width.
            /// </summary>
            public double ActualWidth { get; set; }

            /// <summary>
            /// Gets or sets the data context.
            /// </summary>
            public object DataContext { get; set; }

            /// <summary>
            /// The data context changed.
            /// </summary>
            public event DependencyPropertyChangedEventHandler DataContextChanged;

            /// <summary>
            /// Gets or sets the height.
            /// </summary>
            public double Height { get; set; }

            /// <summary>
            /// Gets or sets the horizontal alignment.
            /// </summary>
            public HorizontalAlignment HorizontalAlignment { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether is focused.
            /// </summary>
            public bool IsFocused { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether is visible.
            /// </summary>
            public bool IsVisible { get; set; }

            /// <summary>
            /// Gets or sets the max height.
            /// </summary>
            public double MaxHeight { get; set; }

            /// <summary>
            /// Gets or sets the max width.
            /// </summary>
            public double MaxWidth { get; set; }

            /// <summary>
            /// Gets or sets the min height.
            /// </summary>
            public double MinHeight { get; set; }

            /// <summary>
            /// Gets or sets the min width.
            /// </summary>
            public double MinWidth { get; set; }

            /// <summary>
            /// Gets or sets the tag.
            /// </summary>
            public object Tag { get; set; }

            /// <summary>
            /// Gets or sets the vertical alignment.
            /// </summary>
            public VerticalAlignment VerticalAlignment { get; set; }

            /// <summary>
            /// Gets or sets the margin.
            /// </summary>
            public Thickness Margin { get; set; }

            /// <summary>
            /// The mouse leave.
            /// </summary>
            public event MouseEventHandler MouseLeave;

            /// <summary>
            /// The mouse enter.
            /// </summary>
            public event MouseEventHandler MouseEnter;

            /// <summary>
            /// The mouse down.
            /// </summary>
            public event MouseButtonEventHandler MouseDown;

            /// <summary>
            /// Gets or sets the visibility.
            /// </summary>
            public Visibility Visibility { get; set; }

            /// <summary>
            /// Gets or sets the width.
            /// </summary>
            public double Width { get; set; }

            /// <summary>
            /// The close.
            /// </summary>
            public void Close()
            {
            }

            /// <summary>
            /// The show.
            /// </summary>
            public void Show()
            {
            }

            /// <summary>
            /// The show dialog.
            /// </summary>
            /// <returns>
            /// The <see cref="bool?"/>.
            /// </returns>
            public bool? ShowDialog()
            {
                // Always reports the dialog as not accepted.
                return false;
            }

            /// <summary>
            /// The closed.
            /// </summary>
            public event EventHandler Closed;

            /// <summary>
            /// The activated.
            /// </summary>
            public event EventHandler Activated;

            /// <summary>
            /// The closing.
            /// </summary>
            public event System.ComponentModel.CancelEventHandler Closing;

            /// <summary>
            /// The deactivated.
            /// </summary>
            public event EventHandler Deactivated;
        }
    }
}
