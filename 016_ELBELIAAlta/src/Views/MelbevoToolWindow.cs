using System.Windows;

namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// A small window that floats over the main window: kept on top, with a tool window frame and
    /// no taskbar entry.
    /// </summary>
    public class MelbevoToolWindow : MelbevoWindow
    {
        public MelbevoToolWindow()
        {
            WindowStyle = WindowStyle.ToolWindow;
            ShowInTaskbar = false;
            Topmost = true;
        }
    }
}
