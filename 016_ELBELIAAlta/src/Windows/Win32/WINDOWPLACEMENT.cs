#nullable enable
using System;
using System.Windows;
using System.Windows.Interop;

using Windows.Win32.Foundation;
using ELBELIA.Alta;

namespace Windows.Win32;

/// <summary>
/// Managed copy of the Win32 WINDOWPLACEMENT; the default sequential layout maps fields by
/// position, so their order matters.
/// </summary>
[Serializable]
public struct WINDOWPLACEMENT
{
    public int length;
    public int flags;
    public int showCmd;
    public POINT minPosition;
    public POINT maxPosition;
    public RECT normalPosition;
}
