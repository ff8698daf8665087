/*
 * Carries one request to show a harvest screen from a button to whichever manager takes it. Send
 * raises the hub event synchronously. A listener takes the request by calling HandleRequest, so
 * Send returns true only if a listener did so during that call.
 */
using System;
using ELBELIA.Alta.Views;
using JS.Common.Logging;

namespace ELBELIA.Plugins.Services
{
    public class HarvestScreenRequest
    {
        #region Fields

        private readonly HarvestButton _button;
        private readonly Func<IView> _showScreenFunction;
        private readonly Action _onHideAction;

        #endregion Fields

        #region Constructors

        public HarvestScreenRequest(HarvestButton button, Func<IView> showScreenFunction, Action onHideAction)
        {
            if (button == null)
            {
                throw new ArgumentNullException("button");
            }

            if ((showScreenFunction == null))
            {
                throw new ArgumentNullException("showScreenFunction");
            }

            _button = button;
            _showScreenFunction = showScreenFunction;
            _onHideAction = onHideAction;
        }

        #endregion Constructors

        #region Properties

        public HarvestButton Button
        {
            get { return _button; }
        }

        public IHarvestScreenManager Handler { get; private set; }

        public bool Handled
        {
            get { return Handler != null; }
        }

        #endregion Properties

        #region Methods

        public IView GetScreen()
        {
            // Calls the supplied function each time; any caching is left to that function.
            return _showScreenFunction.Invoke();
        }

        public void Hide()
        {
            // The hide callback is optional; without one, Hide does nothing.
            if (_onHideAction != null)
                _onHideAction();
        }

        public bool Send()
        {
            HarvestScreenHub.Send(this);

            return Handled;
        }

        public void HandleRequest(IHarvestScreenManager handler)
        {
            if (Handled)
            {
                // A second handler is logged but still replaces the first, so the last handler to
                // call this holds the request.
                ErrorLogger.WarnFormatted("Harvest screen request made by {0} that was already handled previously", Button.Name);
            }

            Handler = handler;
        }
        #endregion Methods
    }
}
