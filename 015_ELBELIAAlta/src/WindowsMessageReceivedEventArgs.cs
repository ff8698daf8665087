/*
 * Carries one window message to handlers, with its handle, message numbers, sending view and a
 * settable Handled flag. It decodes device-change messages into three flags once, at construction.
 */
using System;
using ELBELIA.Alta.Views;

namespace ELBELIA.Alta
{
  public class WindowsMessageReceivedEventArgs
  {
    private readonly IntPtr _windowHandle;
    private readonly int _msg;
    private readonly IntPtr _wparam;
    private readonly IntPtr _lparam;
    private readonly IWindowView _sender;
    private readonly bool _deviceChange;
    private readonly bool _usbDeviceAdded;
    private readonly bool _usbDeviceRemoved;

    public WindowsMessageReceivedEventArgs(IntPtr windowHandle, int msg, IntPtr wparam, IntPtr lparam, bool handled, IWindowView sender)
    {
      _windowHandle = windowHandle;
      _msg = msg;
      _wparam = wparam;
      _lparam = lparam;
      _sender = sender;
      Handled = handled;

      // Only message 537 sets DeviceChange; any other message leaves all three device flags false.
      if (msg != 537) return;

      _deviceChange = true;

      // Within message 537, wparam 32768 sets UsbDeviceAdded and 32772 sets UsbDeviceRemoved; any
      // other wparam leaves both false.
      switch ((int)wparam)
      {
        case 32768:
          _usbDeviceAdded = true;
          break;
        case 32772:
          _usbDeviceRemoved = true;
          break;
      }
    }
    public bool UsbDeviceAdded
    {
      get
      {
        return _usbDeviceAdded;
      }
    }

    public bool UsbDeviceRemoved
    {
      get
      {
        return _usbDeviceRemoved;
      }
    }

    public bool DeviceChange
    {
      get
      {
        return _deviceChange;
      }
    }

    public IntPtr WindowHandle
    {
      get
      {
        return _windowHandle;
      }
    }

    public int Msg
    {
      get
      {
        return _msg;
      }
    }

    public IntPtr Wparam
    {
      get
      {
        return _wparam;
      }
    }

    public IntPtr Lparam
    {
      get
      {
        return _lparam;
      }
    }

    /// <summary>
    /// Starts from the constructor's value and stays settable by handlers.
    /// </summary>
    public bool Handled { get; set; }

    public IWindowView Sender
    {
      get
      {
        return _sender;
      }
    }
  }
}
