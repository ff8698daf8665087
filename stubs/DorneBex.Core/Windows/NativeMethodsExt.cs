// Stands in for DorneBex.Core.Windows.NativeMethodsExt of the maker's core library: Win32 calls the program makes.
using System.Runtime.InteropServices;
using System.Text;

namespace DorneBex.Core.Windows
{
    public static class NativeMethodsExt
    {
        /// <summary>Reads the name, serial number and file system of the volume at <paramref name="rootPathName"/> (e.g. "C:\").</summary>
        [DllImport("kernel32.dll", EntryPoint = "GetVolumeInformationW", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetVolumeInformation(
            string rootPathName,
            StringBuilder volumeNameBuffer,
            int volumeNameSize,
            ref uint volumeSerialNumber,
            ref uint maximumComponentLength,
            ref uint fileSystemFlags,
            StringBuilder fileSystemNameBuffer,
            int fileSystemNameSize);
    }
}
