// Stands in for GongSolutions.Wpf.DragDrop.DragDrop (gong-wpf-dragdrop): the attached properties that make an element a drop target and route its drag events to a drop handler.
using System.Windows;

namespace GongSolutions.Wpf.DragDrop;

public static class DragDrop
{
    public static readonly DependencyProperty IsDropTargetProperty =
        DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

    public static readonly DependencyProperty DropHandlerProperty =
        DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

    public static bool GetIsDropTarget(UIElement element) => (bool)element.GetValue(IsDropTargetProperty);

    public static void SetIsDropTarget(UIElement element, bool value) => element.SetValue(IsDropTargetProperty, value);

    public static IDropTarget? GetDropHandler(UIElement element) => (IDropTarget?)element.GetValue(DropHandlerProperty);

    public static void SetDropHandler(UIElement element, IDropTarget? value) => element.SetValue(DropHandlerProperty, value);

    private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement element)
        {
            return;
        }

        element.PreviewDragEnter -= OnDragEnter;
        element.PreviewDragOver -= OnDragOver;
        element.PreviewDragLeave -= OnDragLeave;
        element.PreviewDrop -= OnDrop;
        element.AllowDrop = (bool)e.NewValue;
        if ((bool)e.NewValue)
        {
            element.PreviewDragEnter += OnDragEnter;
            element.PreviewDragOver += OnDragOver;
            element.PreviewDragLeave += OnDragLeave;
            element.PreviewDrop += OnDrop;
        }
    }

    private static void OnDragEnter(object sender, DragEventArgs e) => Handle(sender, e, (h, i) => h.DragEnter(i));

    private static void OnDragOver(object sender, DragEventArgs e) => Handle(sender, e, (h, i) => h.DragOver(i));

    private static void OnDragLeave(object sender, DragEventArgs e) => Handle(sender, e, (h, i) => h.DragLeave(i));

    private static void OnDrop(object sender, DragEventArgs e) => Handle(sender, e, (h, i) => h.Drop(i));

    /// <summary>
    /// Hands the event to the element's drop handler; unless the handler leaves it (NotHandled), its effects answer the drag.
    /// </summary>
    private static void Handle(object sender, DragEventArgs e, Action<IDropTarget, IDropInfo> call)
    {
        if (sender is not UIElement element || GetDropHandler(element) is not { } handler)
        {
            return;
        }

        var dropInfo = new DropInfo(e);
        call(handler, dropInfo);
        if (!dropInfo.NotHandled)
        {
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }
    }
}
