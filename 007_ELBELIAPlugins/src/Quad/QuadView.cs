/*
 * Describes one view a plugin offers in the quad display and builds that view on demand.
 * CreateView asks the view factory for a T and, when ViewModelType is set, binds a view model
 * resolved from the locator. SupportsConfiguration offers the entry only while the host's
 * navigation order is one of the orders given at construction. Two entries are equal when their
 * single-instance flag, name and icon match, whatever their generic type, display name, orders or
 * visibility. GetHashCode uses the same three values, so entries can serve as dictionary keys.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight;
using ELBELIA.Alta;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.Views;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;
using JS.Common.Logging;

namespace ELBELIA.Plugins.Quad
{
    public class QuadView<T> : IQuadView, ICleanup, IEquatable<QuadView<T>> where T : IView
    {
        private readonly string _displayName;
        private readonly bool _isSingleInstance;
        private readonly string _name;
        private readonly NavigationOrder[] _supportedOrders;


        /// <summary>
        /// The form with no order: the view is offered while harvesting.
        /// </summary>
        public QuadView(ButtonIcons icon, string name, string displayName, bool isSingleInstance)
            : this(icon, name, displayName, isSingleInstance, NavigationOrder.Harvest)
        {
        }

        /// <summary>
        /// Passes the order both as the first order and inside the extra array, so the stored list
        /// holds it twice; membership tests are unaffected by the repeat.
        /// </summary>
        public QuadView(ButtonIcons icon, string name, string displayName, bool isSingleInstance, NavigationOrder supportedOrder)
            : this(icon, name, displayName, isSingleInstance, supportedOrder, new[] { supportedOrder })
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QuadView{T}"/> class.
        /// </summary>
        /// <param name="icon">The icon.</param>
        /// <param name="name">The name.</param>
        /// <param name="isSingleInstance">if set to <c>true</c> [is single instance].</param>
        /// <param name="supportedOrders">The supported orders.</param>
        public QuadView(ButtonIcons icon, string name, string displayName, bool isSingleInstance, NavigationOrder supportedOrder, params NavigationOrder[] supportedOrders)
            : this((object)icon, name, displayName, isSingleInstance, supportedOrder, supportedOrders)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QuadView{T}"/> class.
        /// </summary>
        /// <param name="icon">The icon.</param>
        /// <param name="name">The name.</param>
        /// <param name="isSingleInstance">if set to <c>true</c> [is single instance].</param>
        /// <param name="supportedOrders">The supported orders.</param>
        protected QuadView(object icon, string name, string displayName, bool isSingleInstance, NavigationOrder supportedOrder, params NavigationOrder[] supportedOrders)
        {
            // The name takes part in equality and hashing, so it must be present. The display name
            // and icon may be null.
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            IsVisible = true;
            Icon = icon;
            _isSingleInstance = isSingleInstance;
            _name = name;
            _displayName = displayName;

            // Merges the orders: Harvest with extras { A, B } gives { Harvest, A, B }. An explicit
            // null array leaves just { Harvest }.
            var orders = new[] { supportedOrder };

            if (supportedOrders != null)
            {
                orders = orders.Concat(supportedOrders).ToArray();
            }

            _supportedOrders = orders;
        }

        /// <summary>
        /// When null, CreateView keeps whatever DataContext the factory gave the view.
        /// </summary>
        public System.Type ViewModelType
        {
            get;
            set;
        }

        /// <summary>
        /// Compares through the interface members, so an entry of another class or generic type
        /// counts as equal if its flag, name and icon match.
        /// </summary>
        public bool Equals(IQuadView other)
        {
            return _isSingleInstance.Equals(other.IsSingleInstance) && string.Equals(_name, other.Name) && object.Equals(Icon, other.Icon);
        }

        public bool Equals(QuadView<T> other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return _isSingleInstance.Equals(other._isSingleInstance) && string.Equals(_name, other._name) && object.Equals(Icon, other.Icon);
        }

        public bool IsSingleInstance
        {
            get
            {
                return _isSingleInstance;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public object Icon
        {
            get;
            protected set;
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
        }

        /// <summary>
        /// Keeps a view model already on the view only if its runtime type is exactly
        /// ViewModelType. A subclass or any other type is replaced by one resolved from the locator
        /// in the Harvest context.
        /// </summary>
        public virtual IView CreateView(IViewFactory viewFactory, IViewModelLocator locator, IApplicationServiceProvider serviceProvider, ILogger logger)
        {
            var view = viewFactory.GetView<T>();

            if (ViewModelType != null)
            {
                if (view.DataContext == null || view.DataContext.GetType() != ViewModelType)
                {
                    view.DataContext = locator.GetFromKernel(ViewModelType, MelbevoViewContext.Harvest);
                }
            }

            return view;
        }

        public virtual bool SupportsConfiguration(IPluginHost pluginHost, IApplicationServiceProvider serviceProvider)
        {
            return _supportedOrders.Contains(pluginHost.NavigationOrder);
        }


        /// <summary>
        /// Starts true and is left out of equality and hashing.
        /// </summary>
        public bool IsVisible
        {
            get;
            set;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // This compares references: obj is typed object, so the overloaded == for QuadView<T>
            // does not apply.
            if (this == obj)
            {
                return true;
            }
            // A different runtime type falls back to the interface comparison; the same runtime
            // type uses the typed one.
            if (obj.GetType() != this.GetType())
            {
                var quadView = obj as IQuadView;
                return quadView != null && this.Equals(quadView);
            }
            return this.Equals((QuadView<T>)obj);
        }

        public override int GetHashCode()
        {
            // Mixes the three equality fields with the factor 397. For a single-instance entry,
            // true hashes to 1, giving ((397 ^ name hash) * 397) ^ icon hash.
            return ((_isSingleInstance.GetHashCode() * 397) ^ (_name != null ? _name.GetHashCode() : 0)) * 397 ^ (Icon != null ? Icon.GetHashCode() : 0);
        }

        public virtual void Cleanup()
        {
        }

        /// <summary>
        /// Static object.Equals returns true for two nulls and false when only one side is null;
        /// otherwise it calls the overridden Equals(object).
        /// </summary>
        public static bool operator ==(QuadView<T> left, QuadView<T> right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(QuadView<T> left, QuadView<T> right)
        {
            return !Equals(left, right);
        }
    }
}
