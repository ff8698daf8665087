using System;
using System.CodeDom.Compiler;

namespace Windows.Win32.UI.WindowsAndMessaging
{
	[Flags]
	[GeneratedCode("Microsoft.Windows.CsWin32", "0.2.164-beta+187018bf44")]
	internal enum WINDOWPLACEMENT_FLAGS : uint
	{
		WPF_ASYNCWINDOWPLACEMENT = 0x00000004,
		WPF_RESTORETOMAXIMIZED = 0x00000002,
		WPF_SETMINPOSITION = 0x00000001,
	}
}
