/*
 * Immutable pairing of a WedgeAction with an optional value, plus shared Manual and None instances
 * whose value is null.
 */
namespace ELBELIA.Plugins
{
    public class WedgeResponse
    {
        public WedgeResponse(WedgeAction action, object value)
        {
            Action = action;
            Value = value;
        }

        private static WedgeResponse _manualResponse;
        public static WedgeResponse Manual
        {
            // Built on first read and reused after that; None below works the same way.
            get { return _manualResponse ?? (_manualResponse = new WedgeResponse(WedgeAction.Manual, null)); }
        }

        private static WedgeResponse _noneResponse;
        public static WedgeResponse None
        {
            get { return _noneResponse ?? (_noneResponse = new WedgeResponse(WedgeAction.None, null)); }
        }

        public WedgeAction Action { get; private set; }
        public object Value { get; private set; }
    }
}
