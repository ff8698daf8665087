/*
 * Immutable event data holding an occluded rectangle, a shift amount and a showing flag, all set
 * once by the constructor.
 */
using System.ComponentModel;
using System.Windows;

namespace ELBELIA.Alta.Views.Controls;

/// <summary>
/// Inheriting HandledEventArgs adds a settable Handled flag, initially false, that handlers can
/// set.
/// </summary>
internal class KeyboardShowingChangedEventArgs : HandledEventArgs
{
    public KeyboardShowingChangedEventArgs(Rect occludedRect, double currentShift, bool isShowing)
    {
        OccludedRect = occludedRect;
        CurrentShift = currentShift;
        IsShowing = isShowing;
    }

    public double CurrentShift { get; }
    public bool IsShowing { get; }
    public Rect OccludedRect { get; }
}
