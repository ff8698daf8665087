using DorneBex.Core.IO;
using GongSolutions.Wpf.DragDrop;

namespace ELBELIA.Alta;

/// <summary>
/// A screen or dialog that takes a file dropped on the window before the share service does.
/// </summary>
public interface IFileDropHandler
{
    /// <summary>
    /// Handles the dropped file; false leaves it to the next handler.
    /// </summary>
    bool Drop(IDropInfo dropInfo, FilePath file);
}
