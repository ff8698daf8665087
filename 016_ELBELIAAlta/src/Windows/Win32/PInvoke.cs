/*
 * Declares user32 and kernel32 imports and managed wrappers for three jobs: reading and writing
 * window long values with the entry point chosen by process bitness, reading and writing window
 * placement by pinning a WINDOWPLACEMENT, and querying volume information. A volume query flows
 * from the string-and-span overload, which pins its buffers, into the PCWSTR/PWSTR overload, which
 * clears, calls the native import and records the last error.
 */
using System.Runtime.InteropServices;

namespace Windows.Win32;
#pragma warning disable

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.228+ace19d4827.RR")]
internal static partial class PInvoke
{
    /// <summary>
    /// These take and return long, which matches the native pointer-sized value only in a 64-bit
    /// process; the wrappers below call the W pair only there.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW", ExactSpelling = true)]
    internal static extern long GetWindowLongPtrW(global::System.IntPtr hWnd, int nIndex);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW", ExactSpelling = true)]
    internal static extern long SetWindowLongPtrW(global::System.IntPtr hWnd, int nIndex, long dwNewLong);

    [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrA", ExactSpelling = true)]
    internal static extern long GetWindowLongPtrA(global::System.IntPtr hWnd, int nIndex);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrA", ExactSpelling = true)]
    internal static extern long SetWindowLongPtrA(global::System.IntPtr hWnd, int nIndex, long dwNewLong);

    /// <summary>
    /// Private, so reachable only through the two wrappers, which pass and return int.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetWindowLongW", ExactSpelling = true)]
    private static extern int GetWindowLong32W(global::System.IntPtr hWnd, int nIndex);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongW", ExactSpelling = true)]
    private static extern int SetWindowLong32W(global::System.IntPtr hWnd, int nIndex, int dwNewLong);

    /// <summary>
    /// These take a raw pointer; the wrappers below pin a managed struct and pass its address.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetWindowPlacement", ExactSpelling = true)]
    internal static extern unsafe global::Windows.Win32.Foundation.BOOL GetWindowPlacementNative(global::System.IntPtr __hWnd_native, global::Windows.Win32.WINDOWPLACEMENT* __lpwndpl_native);

    [DllImport("user32.dll", EntryPoint = "SetWindowPlacement", ExactSpelling = true)]
    internal static extern unsafe global::Windows.Win32.Foundation.BOOL SetWindowPlacementNative(global::System.IntPtr __hWnd_native, global::Windows.Win32.WINDOWPLACEMENT* __lpwndpl_native);

    /// <summary>
    /// The import does not ask the runtime to record the last error; the PCWSTR overload below
    /// clears and records it around this call.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "GetVolumeInformationW", ExactSpelling = true), DefaultDllImportSearchPaths((DllImportSearchPath)2048)]
    internal static extern unsafe global::Windows.Win32.Foundation.BOOL GetVolumeInformationNative(global::Windows.Win32.Foundation.PCWSTR __lpRootPathName_native, global::Windows.Win32.Foundation.PWSTR __lpVolumeNameBuffer_native, uint __nVolumeNameSize_native, uint* __lpVolumeSerialNumber_native, uint* __lpMaximumComponentLength_native, uint* __lpFileSystemFlags_native, global::Windows.Win32.Foundation.PWSTR __lpFileSystemNameBuffer_native, uint __nFileSystemNameSize_native);

    /// <summary>
    /// Chooses the import by process bitness: a 32-bit process calls the 32-bit W entry point and a 64-bit
    /// process calls the pointer-sized W entry point. The value is always passed and returned as long.
    /// </summary>
    internal static long SetWindowLongPtr(global::System.IntPtr hWnd, int nIndex, long dwNewLong)
    {
        if (!global::System.Environment.Is64BitProcess)
        {
            // unchecked keeps only the low 32 bits and never throws: 0x1_0000_0005 becomes 5,
            // while -2 stays -2.
            return SetWindowLong32W(hWnd, nIndex, unchecked((int)dwNewLong));
        }

        return SetWindowLongPtrW(hWnd, nIndex, dwNewLong);
    }

    internal static long GetWindowLongPtr(global::System.IntPtr hWnd, int nIndex)
    {
        if (!global::System.Environment.Is64BitProcess)
        {
            // The int widens to long with sign extension, so 0xFFFFFFFF comes back as -1, not
            // 4294967295.
            return GetWindowLong32W(hWnd, nIndex);
        }

        return GetWindowLongPtrW(hWnd, nIndex);
    }

    [global::System.ComponentModel.LocalizableAttribute(false)]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Interop.LibraryImportGenerator", "8.0.14.16921")]
    [global::System.Runtime.CompilerServices.SkipLocalsInitAttribute]
    internal static unsafe global::Windows.Win32.Foundation.BOOL GetWindowPlacement(global::System.IntPtr hWnd, out global::Windows.Win32.WINDOWPLACEMENT lpwndpl)
    {
        // SkipInit marks the out struct assigned without zeroing it, so its bytes are whatever the
        // native call leaves. The fixed block pins the caller's storage so the pointer stays valid
        // during the call.
        global::System.Runtime.CompilerServices.Unsafe.SkipInit(out lpwndpl);
        global::Windows.Win32.Foundation.BOOL __retVal;
        fixed (global::Windows.Win32.WINDOWPLACEMENT* __lpwndpl_native = &lpwndpl)
        {
            __retVal = GetWindowPlacementNative(hWnd, __lpwndpl_native);
        }
        return __retVal;
    }

    [global::System.ComponentModel.LocalizableAttribute(false)]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Interop.LibraryImportGenerator", "8.0.14.16921")]
    [global::System.Runtime.CompilerServices.SkipLocalsInitAttribute]
    internal static unsafe global::Windows.Win32.Foundation.BOOL SetWindowPlacement(global::System.IntPtr hWnd, in global::Windows.Win32.WINDOWPLACEMENT lpwndpl)
    {
        // The in parameter is a reference to the caller's struct, pinned so its address stays
        // valid for the call.
        fixed (global::Windows.Win32.WINDOWPLACEMENT* __lpwndpl_native = &lpwndpl)
        {
            return SetWindowPlacementNative(hWnd, __lpwndpl_native);
        }
    }

    [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.1.2600")]
    internal static unsafe global::Windows.Win32.Foundation.BOOL GetVolumeInformation(string lpRootPathName, global::System.Span<char> lpVolumeNameBuffer, uint* lpVolumeSerialNumber, uint* lpMaximumComponentLength, uint* lpFileSystemFlags, global::System.Span<char> lpFileSystemNameBuffer)
    {
        // Each span's Length is passed as that buffer's size in chars, so a 261-char span passes
        // 261. An empty span pins to a null pointer and a null string to a null root path. The
        // three uint pointers pass through unchanged and may be null.
        fixed (char* __fileSystemNameBuffer_native = &lpFileSystemNameBuffer.GetPinnableReference())
        fixed (char* __volumeNameBuffer_native = &lpVolumeNameBuffer.GetPinnableReference())
        fixed (char* __rootPathName_native = lpRootPathName)
            return GetVolumeInformation(__rootPathName_native, __volumeNameBuffer_native, (uint)lpVolumeNameBuffer.Length, lpVolumeSerialNumber, lpMaximumComponentLength, lpFileSystemFlags, __fileSystemNameBuffer_native, (uint)lpFileSystemNameBuffer.Length);
    }

    [global::System.Runtime.InteropServices.DefaultDllImportSearchPathsAttribute((global::System.Runtime.InteropServices.DllImportSearchPath)2048)]
    [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.1.2600")]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Interop.LibraryImportGenerator", "8.0.14.16921")]
    [global::System.Runtime.CompilerServices.SkipLocalsInitAttribute]
    internal static unsafe global::Windows.Win32.Foundation.BOOL GetVolumeInformation(
        global::Windows.Win32.Foundation.PCWSTR lpRootPathName,
        global::Windows.Win32.Foundation.PWSTR lpVolumeNameBuffer,
        uint nVolumeNameSize,
        [global::System.Runtime.InteropServices.Optional] uint* lpVolumeSerialNumber,
        [global::System.Runtime.InteropServices.Optional] uint* lpMaximumComponentLength,
        [global::System.Runtime.InteropServices.Optional] uint* lpFileSystemFlags,
        global::Windows.Win32.Foundation.PWSTR lpFileSystemNameBuffer,
        uint nFileSystemNameSize)
    {
        // Clears the thread's error first, so a value left by an earlier call can't pass for this
        // call's error.
        global::System.Runtime.InteropServices.Marshal.SetLastSystemError(0);
        global::Windows.Win32.Foundation.BOOL __retVal = global::Windows.Win32.PInvoke.GetVolumeInformationNative(lpRootPathName, lpVolumeNameBuffer, nVolumeNameSize, lpVolumeSerialNumber, lpMaximumComponentLength, lpFileSystemFlags, lpFileSystemNameBuffer, nFileSystemNameSize);
        // Read right after the native call, before anything else can overwrite it, then stored as
        // the P/Invoke last error so Marshal.GetLastPInvokeError returns it.
        int __lastError = global::System.Runtime.InteropServices.Marshal.GetLastSystemError();
        global::System.Runtime.InteropServices.Marshal.SetLastPInvokeError(__lastError);
        return __retVal;
    }
}
