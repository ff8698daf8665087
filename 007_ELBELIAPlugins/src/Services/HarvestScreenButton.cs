/*
 * A button that asks whoever listens on HarvestScreenHub to show a screen of view type T. The view
 * factory builds the screen once, when it is first needed, and the same screen is reused until
 * Cleanup. Clicking sends a request that carries this lazy getter and the optional hide callback.
 */
using System;
using ELBELIA.Alta.Views;

namespace ELBELIA.Plugins.Services
{
    public class HarvestScreenButton<T> 
        : HarvestButton where T : IView
    {
        #region Fields

        private readonly string _name;
        private readonly Action _onHideAction;
        private readonly IViewFactory _viewFactory;
        private IView _screen;

        #endregion Fields

        #region Constructors

        public HarvestScreenButton(string name, int sortOrder, ButtonIcons icon, IViewFactory viewFactory, Action onHideAction = null)
        {
            _name = name;
            _viewFactory = viewFactory;
            _onHideAction = onHideAction;
            SortOrder = sortOrder;
            Icon = System.Enum.Parse<DorneBex.Wpf.ButtonIcons>(icon.ToString());
        }

        #endregion Constructors

        #region Properties

        public override bool IsExclusiveSelection { get { return false; } }

        public override bool IsHarvestScreenRequester { get { return true; } }

        public override string Name { get { return _name; } }

        public IView Screen
        {
            get { return GetScreen(); }
        }

        #endregion Properties

        #region Methods

        protected override bool CanClick()
        {
            return true;
        }

        protected override System.Threading.Tasks.Task OnClick()
        {
            // GetScreen is passed as a delegate, so the view is built only if a handler asks for
            // it. The result of Send is not used.
            HarvestScreenRequest request = new HarvestScreenRequest(this, GetScreen, OnScreenHide);
            request.Send();
            return System.Threading.Tasks.Task.CompletedTask;
        }

        private IView GetScreen()
        {
            // Caches the first view from the factory, so Screen and every request share that one
            // view.
            return _screen ?? (_screen = _viewFactory.GetView<T>());
        }

        private void OnScreenHide()
        {
            if (_onHideAction != null)
                _onHideAction();
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // Clearing the cache means the next request builds a new view.
            _screen = null;
        }

        #endregion Methods
    }
}
