/*
 * A list box item with a bindable IsPressed flag. The flag is set when a mouse button goes down
 * over the item and cleared on release or when the pointer leaves, so templates and triggers can
 * show a pressed state.
 */
namespace ELBELIA.Alta.Views;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

public class QuadBarItem : ListBoxItem
{
    public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register(
        nameof(IsPressed), typeof(bool), typeof(QuadBarItem),
        new PropertyMetadata(false));

    public bool IsPressed
    {
        get => (bool)GetValue(IsPressedProperty);
        set => SetValue(IsPressedProperty, value);
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        base.OnMouseDown(e);
        SetValue(IsPressedProperty, true);
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        base.OnMouseLeave(e);
        // Clearing on leave keeps the flag from staying true when the button is released outside
        // the item, where this item gets no mouse-up.
        SetValue(IsPressedProperty, false);
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        base.OnMouseUp(e);
        SetValue(IsPressedProperty, false);
    }
}
