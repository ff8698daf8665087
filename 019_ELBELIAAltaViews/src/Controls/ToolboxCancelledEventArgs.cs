using System;

namespace ELBELIA.Alta.Views.Controls
{
    /// <summary>
    /// Passed along when a toolbox or lightbox is asked to close. A handler sets StopClose to keep
    /// it open; Ok and Discard, when given, replace the handler's own save and discard actions.
    /// </summary>
    public class ToolboxCancelledEventArgs : EventArgs
    {
        public bool StopClose { get; set; }

        public Action Ok { get; set; }

        public Action Discard { get; set; }
    }
}
