// Stands in for GongSolutions.Wpf.DragDrop.IDropInfo (gong-wpf-dragdrop): what is being dragged over or dropped on a drop target, and the handler's answer.
using System.Windows;

namespace GongSolutions.Wpf.DragDrop;

public interface IDropInfo
{
    /// <summary>
    /// The dragged data; for a drag from outside the application, its <see cref="IDataObject"/>.
    /// </summary>
    object Data { get; }

    DragDropEffects Effects { get; set; }

    /// <summary>
    /// Set by a handler that leaves the drag to other targets.
    /// </summary>
    bool NotHandled { get; set; }
}
