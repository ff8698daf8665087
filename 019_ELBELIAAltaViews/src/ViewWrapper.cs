/*
 * Adapts any WPF FrameworkElement to IView by forwarding each property and event straight to the
 * wrapped element, keeping no state of its own besides that reference. Getters read the element
 * and setters write it at the time of the call, so values always reflect its current state.
 * Read-only members such as IsFocused, IsVisible, ActualWidth and ActualHeight expose the values
 * WPF computes. Event add and remove accessors attach handlers directly to the element, so
 * handlers receive the element as sender, not the wrapper. A handler must be removed with the same
 * delegate it was added with. Wrap is the entry point: it returns elements that already implement
 * IView unchanged and wraps only the rest.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace ELBELIA.Alta.Views
{
  /// <summary>
  /// Define Class <c>ViewWrapper</c> derive interface <c>IView</c>. 
  /// </summary>
  /// <seealso cref="IView"/>
  public class ViewWrapper : IView
  {
    private readonly FrameworkElement _element;

    /// <exception cref="ArgumentNullException"></exception>
    public ViewWrapper(FrameworkElement element)
    {
      // Null is rejected here so that every forwarding member can use _element without checks.
      if (element == null)
      {
        throw new ArgumentNullException("element");
      }

      _element = element;
    }


    public FrameworkElement Element
    {
      get { return _element; }
    }

    public bool IsEnabled
    {
      get { return _element.IsEnabled; }
      set { _element.IsEnabled = value; }
    }

    public event DependencyPropertyChangedEventHandler IsVisibleChanged
    {
      add { _element.IsVisibleChanged += value; }
      remove { _element.IsVisibleChanged -= value; }
    }

    public VerticalAlignment VerticalAlignment
    {
      get { return _element.VerticalAlignment; }
      set { _element.VerticalAlignment = value; }
    }

    public Thickness Margin
    {
      get { return _element.Margin; }
      set { _element.Margin = value; }
    }

    public bool IsFocused
    {
      get { return _element.IsFocused; }
    }

    public HorizontalAlignment HorizontalAlignment
    {
      get { return _element.HorizontalAlignment; }
      set { _element.HorizontalAlignment = value; }
    }

    /// <summary>
    /// This is the requested height, which is NaN when none was set; ActualHeight gives the
    /// rendered size.
    /// </summary>
    public double Height
    {
      get { return _element.Height; }
      set { _element.Height = value; }
    }

    public double MinWidth
    {
      get { return _element.MinWidth; }
      set { _element.MinWidth = value; }
    }

    public double MinHeight
    {
      get { return _element.MinHeight; }
      set { _element.MinHeight = value; }
    }

    public double MaxWidth
    {
      get { return _element.MaxWidth; }
      set { _element.MaxWidth = value; }
    }

    public double MaxHeight
    {
      get { return _element.MaxHeight; }
      set { _element.MaxHeight = value; }
    }

    public Visibility Visibility
    {
      get { return _element.Visibility; }
      set { _element.Visibility = value; }
    }

    /// <summary>
    /// This is the requested width, which is NaN when unset, unlike ActualWidth.
    /// </summary>
    public double Width
    {
      get { return _element.Width; }
      set { _element.Width = value; }
    }

    public object Tag
    {
      get { return _element.Tag; }
      set { _element.Tag = value; }
    }

    public event MouseButtonEventHandler MouseDown
    {
      add { _element.MouseDown += value; }
      remove { _element.MouseDown -= value; }
    }

    public event MouseEventHandler MouseEnter
    {
      add { _element.MouseEnter += value; }
      remove { _element.MouseEnter -= value; }
    }

    public event MouseEventHandler MouseLeave
    {
      add { _element.MouseLeave += value; }
      remove { _element.MouseLeave -= value; }
    }

    public event MouseButtonEventHandler MouseUp
    {
      add { _element.MouseUp += value; }
      remove { _element.MouseUp -= value; }
    }

    public bool IsVisible
    {
      get { return _element.IsVisible; }
    }

    public object DataContext
    {
      get { return _element.DataContext; }
      set { _element.DataContext = value; }
    }

    public event DependencyPropertyChangedEventHandler DataContextChanged
    {
      add { _element.DataContextChanged += value; }
      remove { _element.DataContextChanged -= value; }
    }

    /// <summary>
    /// This stays 0 until the element has been measured and arranged by layout.
    /// </summary>
    public double ActualWidth
    {
      get { return _element.ActualWidth; }
    }

    public double ActualHeight
    {
      get { return _element.ActualHeight; }
    }

    /// <summary>
    /// A null element is not an IView, so it reaches the constructor and causes an
    /// ArgumentNullException.
    /// </summary>
    public static IView Wrap(FrameworkElement element)
    {
      if (element is IView)
      {
        // The same object comes back, so repeated calls for an IView element yield one instance,
        // while a plain element gets a new wrapper on each call.
        return element as IView;
      }

      return new ViewWrapper(element);
    }
  }
}
