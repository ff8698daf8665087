#nullable enable
using System;
using System.Runtime.InteropServices;
using System.Windows;

using Windows.Foundation;

namespace ELBELIA.Alta.Views.Controls;


/// <summary>
/// Interface for the Microsoft Touch Keyboard and Hand writing panel.
/// </summary>
[ComImport]
[Guid("37C994E7-432B-4834-A2F7-DCE1F13B834B")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface ITipInvocation
{
    /// <summary>
    /// The method order in these COM interfaces must match the native vtable; moving or removing
    /// one breaks calls.
    /// </summary>
    void Toggle(IntPtr hwnd);
}

/// <summary>
/// Interface for the Microsoft Touch Keyboard and Hand writing panel.
/// </summary>
[ComImport]
[Guid("5752238B-24F0-495A-82F1-2FD593056796")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IFrameworkInputPane
{
    /// <summary>
    /// PreserveSig returns the HRESULT instead of throwing, so callers must check it; the cookie
    /// from Advise is what Unadvise needs.
    /// </summary>
    [PreserveSig]
    int Advise([In] IntPtr pWindow, [In] uint @event, [Out] out uint adviseCookie);
    [PreserveSig]
    int AdviseWithHresult([In] IntPtr pWindow, [In] uint @event, [Out] out uint adviseCookie);
    [PreserveSig]
    int Unadvise([In] uint adviseCookie);
    /// <summary>
    /// The native RECT: screen edges in pixels, not a WPF Rect; callers convert it.
    /// </summary>
    [PreserveSig]
    int GetLocation([Out] out RECT prcInputPane);
}

/// <summary>
/// Gives the window the touch keyboard covers and the covered area in WPF coordinates.
/// </summary>
internal delegate void TouchKeyboardVisibilityHandler(Window occludedWindow, System.Windows.Rect occludedRect);
