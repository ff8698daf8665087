// Stands in for GongSolutions.Wpf.DragDrop.DropInfo (gong-wpf-dragdrop): the drop information built from a WPF drag event.
using System.Windows;

namespace GongSolutions.Wpf.DragDrop;

public class DropInfo : IDropInfo
{
    public DropInfo(DragEventArgs e)
    {
        Data = e.Data;
        Effects = DragDropEffects.None;
    }

    public object Data { get; }

    public DragDropEffects Effects { get; set; }

    public bool NotHandled { get; set; }
}
