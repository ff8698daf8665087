/*
 * Saves a window's position as text and restores it later. GetPlacement reads the native
 * WINDOWPLACEMENT structure for a handle and serializes it to UTF-8 XML with one shared
 * XmlSerializer. SetPlacement parses that XML back and applies it. The Window overloads only get
 * the WPF window's native handle through WindowInteropHelper and call the handle-based methods. An
 * empty string means nothing was read, and SetPlacement returns false for it.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Xml;
using System.Xml.Serialization;
using Windows.Win32;
using Windows.Win32.Foundation;

namespace ELBELIA.Alta;

public static class WindowPlacement
{
    private static readonly Encoding encoding = new UTF8Encoding();

    private static readonly XmlSerializer serializer =
        new XmlSerializer(typeof(WINDOWPLACEMENT));

    private const int SW_SHOWMINIMIZED = 2;
    private const int SW_SHOWNORMAL = 1;

    /// <summary>
    /// Get the window placement from the current window
    /// </summary>
    public static string GetPlacement(nint windowHandle)
    {
        // A failed call yields no placement, so an empty string is returned instead.
        if (!PInvoke.GetWindowPlacement(windowHandle, out var placement))
        {
            return string.Empty;
        }

        using var memoryStream = new MemoryStream();
        using var xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
        
        serializer.Serialize(xmlTextWriter, placement);
        var bytes = memoryStream.ToArray();
        return encoding.GetString(bytes);
    }

    public static string GetPlacement(this Window window)
    {
        var helper = new WindowInteropHelper(window);
        var handle = helper.Handle;

        return GetPlacement(handle);
    }

    /// <summary>
    /// Set the position of this window when shown
    /// </summary>
    public static bool SetPlacement(nint windowHandle, string placementXml)
    {
        if (string.IsNullOrEmpty(placementXml))
        {
            return false;
        }

        var bytes = encoding.GetBytes(placementXml);

        try
        {
            WINDOWPLACEMENT placement;
            using (var memoryStream = new MemoryStream(bytes))
            {
                placement = (WINDOWPLACEMENT) serializer.Deserialize(memoryStream);
            }

            // SetWindowPlacement needs length to equal the structure's native size, so it is set
            // here instead of taken from the text, and flags are cleared.
            placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            placement.flags  = 0;
            // A window saved while minimized comes back as a normal window: showCmd 2 becomes 1,
            // and other values pass through unchanged.
            placement.showCmd = (placement.showCmd == SW_SHOWMINIMIZED
                ? SW_SHOWNORMAL
                : placement.showCmd);

            // Its result is ignored, so true only means the XML parsed and the call was made.
            PInvoke.SetWindowPlacement(windowHandle, in placement);

            return true;
        }
        catch (InvalidOperationException)
        {
            // Deserialize reports malformed or mismatched XML as InvalidOperationException, which
            // turns into false.
            return false;
        }
    }

    public static bool SetPlacement(this Window window, string placementXml)
    {
        var helper = new WindowInteropHelper(window);
        var handle = helper.Handle;
        return SetPlacement(handle, placementXml);
    }
}
