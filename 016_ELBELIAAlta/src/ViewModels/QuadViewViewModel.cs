/*
 * Wraps an IQuadView for binding, forwarding its name, icon, display name, visibility and view
 * creation, and adds an instance limit and a superscript flag. Two wrappers are equal when their
 * wrapped views are equal, and the hash code is the wrapped view's, so wrappers around the same
 * view compare and hash alike. Comparison against any other IQuadView falls back to matching Name,
 * Icon and IsSingleInstance.
 */
using System;
using ELBELIA.Alta.Views;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;
using GalaSoft.MvvmLight;
using JS.Common.Logging;

namespace ELBELIA.Alta.ViewModels
{
    public class QuadViewViewModel : ViewModelBase, IQuadView, IEquatable<QuadViewViewModel>
    {
        private readonly IQuadView _quadView;
        private bool _showInstanceSuperScript;

        public QuadViewViewModel(IQuadView quadView)
        {
            _quadView = quadView;
            // A single-instance view gets a limit of 1. The "Map" check runs afterwards, so a view
            // named "Map" ends at 2 even when it is single-instance. Any other view keeps the
            // default of 0 with the superscript off.
            if (_quadView.IsSingleInstance)
            {
                ShowInstanceSuperScript = true;
                AllowedInstances = 1;
            }

            if (_quadView.Name == "Map")
            {
                AllowedInstances = 2;
                ShowInstanceSuperScript = true;
            }
        }

        /// <summary>
        /// Name and Icon are compared with their own Equals, so other must not be null and this
        /// wrapper's Name and Icon must be non-null.
        /// </summary>
        public bool Equals(IQuadView other)
        {
            if (Name.Equals(other.Name))
            {
                if (Icon.Equals(other.Icon))
                {
                    return IsSingleInstance.Equals(other.IsSingleInstance);
                }
                return false;
            }
            return false;
        }

        public bool Equals(QuadViewViewModel other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Delegates to object.Equals on the two wrapped views, which handles nulls before
            // calling the wrapped view's Equals.
            return Equals(_quadView, other._quadView);
        }

        public bool IsSingleInstance
        {
            get { return _quadView.IsSingleInstance; }
        }

        public string Name
        {
            get { return _quadView.Name; }
        }

        public object Icon
        {
            get { return _quadView.Icon; }
        }

        public string DisplayName
        {
            get
            {
                return _quadView.DisplayName;
            }
        }

        public IView CreateView(IViewFactory viewFactory, IViewModelLocator locator, IApplicationServiceProvider serviceProvider, ILogger logger)
        {
            return _quadView.CreateView(viewFactory, locator, serviceProvider, logger);
        }

        public bool SupportsConfiguration(IPluginHost pluginHost, IApplicationServiceProvider serviceProvider)
        {
            return _quadView.SupportsConfiguration(pluginHost, serviceProvider);
        }

        public bool IsVisible {
            get
            {
                return _quadView.IsVisible;
            }

            // The value is written through to the wrapped view before notifying, so bindings read
            // the new value back from it.
            set
            {
                _quadView.IsVisible = value;
                RaisePropertyChanged("IsVisible");
            }
        }

		public IQuadView QuadView
		{
			get { return _quadView; }
		}

        public int AllowedInstances { get; set; }

		public bool ShowInstanceSuperScript
        {
            get { return _showInstanceSuperScript; }
            set 
            { 
                // MVVM Light's Set raises PropertyChanged only when the value actually changes.
                Set(ref _showInstanceSuperScript, value);
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // A different runtime type, such as a bare IQuadView or a subclass, is compared field
            // by field through Equals(IQuadView). An object that is not an IQuadView returns
            // false.
            if (obj.GetType() != GetType())
            {
                var quadViewObj = obj as IQuadView;
                return quadViewObj != null && Equals(quadViewObj);
            }
            return Equals((QuadViewViewModel) obj);
        }

        public override int GetHashCode()
        {
            return _quadView != null ? _quadView.GetHashCode() : 0;
        }

        /// <summary>
        /// object.Equals handles null on either side before reaching the Equals(object) override.
        /// </summary>
        public static bool operator ==(QuadViewViewModel left, QuadViewViewModel right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(QuadViewViewModel left, QuadViewViewModel right)
        {
            return !object.Equals(left, right);
        }
    }
}
