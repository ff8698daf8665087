/*
 * Extends IView with Show, modal ShowDialog, Close and window events, and Closing uses
 * CancelEventHandler so handlers can cancel.
 */
using System;
using System.ComponentModel;

namespace ELBELIA.Alta.Views
{
    public interface IWindowView : IView
    {
        void Close();
        void Show();
        bool? ShowDialog();

        event EventHandler Closed;
        event EventHandler Activated;
        event CancelEventHandler Closing;
        event EventHandler Deactivated;
    }
}
