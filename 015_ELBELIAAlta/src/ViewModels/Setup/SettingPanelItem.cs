/*
 * Base for every node of the setup panel tree, giving each node a lazily built child list and a
 * lazily built view. Subclasses supply GetChildren and OnCreateView, and the Children and View
 * properties call them on first access and cache the result. Cleanup tears down loaded children
 * and drops both caches, so the next access rebuilds them. Selection is signalled through
 * IsLastSelected or OnSelected, and both lead to the OnItemSelected hook.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Setup;
using GalaSoft.MvvmLight;
using JS.Common.Logging;
using System.Linq.Expressions;

namespace ELBELIA.Alta.ViewModels.Setup
{
    public abstract class SettingPanelItem : ViewModelBase, ISettingPanelItem
    {
        private readonly IViewFactory _viewFactory;
        private readonly ILogger _logger;
        private IList<ISettingPanelItem> _children;
        private bool _isLastSelected;
        private object _view;
        private IEnumerable<IconButtonViewModel> _buttons;

        public abstract bool HasChildren { get; }
        public abstract string DisplayName { get; }

        protected SettingPanelItem(IViewFactory factory, ILogger logger)
        {
            _viewFactory = factory;
            _logger = logger;
        }

        protected abstract IList<ISettingPanelItem> GetChildren();
        protected abstract object OnCreateView();

        public ILogger Logger { get { return _logger; } }

        public IViewFactory ViewFactory { get { return _viewFactory; } }

        public IEnumerable<ISettingPanelItem> Children
        {
            get
            {
                // The null-coalescing cache does not remember a null result from GetChildren, so
                // GetChildren then runs again on every access.
                return _children ?? (_children = PopulateChildren());
            }
        }

        protected bool ChildrenLoaded
        {
            get;
            private set;
        }

        protected bool ViewLoaded
        {
            get;
            private set;
        }

        private IList<ISettingPanelItem> PopulateChildren()
        {
            // ChildrenLoaded tells Cleanup that children exist and need cleaning; it is set before
            // GetChildren runs.
            ChildrenLoaded = true;
            return GetChildren();
        }

        public bool IsLastSelected
        {
            get
            {
                return _isLastSelected;
            }

            set
            {
                var lastVal = _isLastSelected;

                _isLastSelected = value;

                // OnItemSelected fires only on a false-to-true change: setting true twice runs it
                // once, and no property change is raised.
                if (_isLastSelected && _isLastSelected != lastVal)
                    OnItemSelected();
            }
        }

        public virtual string Name
        {
            get { return DisplayName; }
        }

        public virtual string SubTitle
        {
            get { return null; }
        }

        public virtual int? Order
        {
            get { return null; }
        }

        public object View
        {
            get
            {
                // Built on first read; Cleanup clears it so the next read creates a fresh view.
                return _view ?? (_view = GetView());
            }
        }

        private bool _isVisible = true;
        public virtual bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            protected set
            {
                _isVisible = value;
                RaisePropertyChanged(()=>IsVisible);
            }
        }

        public IEnumerable<IconButtonViewModel> Buttons
        {
            get
            {
                return _buttons;
            }
            protected set
            {
                _buttons = value;
                RaisePropertyChanged(()=>Buttons);
            }
        }

        private object GetView()
        {
            var view = OnCreateView();
            // ViewLoaded is set before OnViewLoaded so that overrides of the hook already see it
            // as true.
            ViewLoaded = true;
            OnViewLoaded(view);
            return view;
        }

        protected virtual void OnViewLoaded(object view)
        {
        }

        protected virtual void OnItemSelected()
        {
        }

        public ValueTask OnSelected()
        {
            // Unlike IsLastSelected, this calls the hook on every call and returns an already
            // completed ValueTask.
            OnItemSelected();
            return default;
        }

        /// <summary>
        /// Gets a SetupDescriptionView from the factory and fills its Title and Description when
        /// its DataContext is a SetupDescriptionViewModel; otherwise the view is returned as is.
        /// </summary>
        protected IView CreateGenericDescriptionView(string title, string description)
        {
            var view = ViewFactory.GetView<SetupDescriptionView>();
            var viewModel = view.DataContext as SetupDescriptionViewModel;

            if (viewModel != null)
            {
                viewModel.Title = DisplayName;
                viewModel.Description = description;
            }
            return view;
        }

        /// <summary>
        /// Like the text variant, but sets arbitrary Content and whether it can scroll instead of a
        /// description string.
        /// </summary>
        protected IView CreateGenericDescriptionView(string title, object content, bool canScroll)
        {
            var view = ViewFactory.GetView<SetupDescriptionView>();
            var viewModel = view.DataContext as SetupDescriptionViewModel;

            if (viewModel != null)
            {
                viewModel.Title = DisplayName;
                viewModel.Content = content;
                viewModel.CanScroll = canScroll;
            }
            return view;
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // Checking ChildrenLoaded first avoids building children through Children only to
            // clean them up.
            if (HasChildren && ChildrenLoaded)
            {
                foreach (var child in Children)
                {
                    if (child != null)
                        child.Cleanup();
                }
                ChildrenLoaded = false;
                // Resetting both lets a later Children read rebuild the list from GetChildren.
                _children = null;
            }
            _view = null;
        }

        public void Dispose()
        {
            // Dispose only runs Cleanup, so a later Children or View read rebuilds them.
            Cleanup();
        }
    }
}
