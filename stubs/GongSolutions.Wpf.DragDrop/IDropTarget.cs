// Stands in for GongSolutions.Wpf.DragDrop.IDropTarget (gong-wpf-dragdrop): the handler of drags over and drops on an element.
namespace GongSolutions.Wpf.DragDrop;

public interface IDropTarget
{
    void DragEnter(IDropInfo dropInfo);

    void DragOver(IDropInfo dropInfo);

    void DragLeave(IDropInfo dropInfo);

    void Drop(IDropInfo dropInfo);
}
