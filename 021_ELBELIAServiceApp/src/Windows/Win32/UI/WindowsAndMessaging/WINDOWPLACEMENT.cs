namespace Windows.Win32.UI.WindowsAndMessaging
{
  /// <summary>
  /// Show state and restored, minimized and maximized positions of a window.
  /// </summary>
  [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.2.164-beta+187018bf44")]
  internal partial struct WINDOWPLACEMENT
  {
    internal uint length;
    internal global::Windows.Win32.UI.WindowsAndMessaging.WINDOWPLACEMENT_FLAGS flags;
    internal global::Windows.Win32.UI.WindowsAndMessaging.SHOW_WINDOW_CMD showCmd;
    internal global::System.Drawing.Point ptMinPosition;
    internal global::System.Drawing.Point ptMaxPosition;
    internal global::Windows.Win32.Foundation.RECT rcNormalPosition;
  }
}
