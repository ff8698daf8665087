/*
 * Walks WPF element trees. One method enumerates visual descendants of a given type, one climbs
 * logical parents to the topmost element, and one yields successive parents by trying the logical,
 * visual, content and inheritance-context links in turn.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELBELIA.Alta
{
  public static class VisualChildHelper
  {
    public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
    {
      if (depObj != null)
      {
        // The search is depth-first and lazy: each matching child is yielded before its own
        // descendants, which are searched whether or not the child matched.
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
        {
          DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
          if (child is T)
          {
            yield return (T) child;
          }

          foreach (T childOfChild in FindVisualChildren<T>(child))
          {
            yield return childOfChild;
          }
        }
      }
    }

    // Finds top parent have no parent
    public static FrameworkElement FindTopParent(FrameworkElement frameworkElement)
    {
      if (frameworkElement == null)
      {
        return null;
      }
      if (frameworkElement.Parent == null)
      {
        return frameworkElement;
      }
      // A parent that is not a FrameworkElement becomes null here, so the call returns null rather
      // than the last element reached.
      return FindTopParent((frameworkElement.Parent as FrameworkElement));
    }

    // Returns other dependency objects that this element refers to as
    // its parent based on a heuristic
    public static IEnumerable<DependencyObject> GetParents(DependencyObject child)
    {
      while (child != null)
      {
        DependencyObject previous = LogicalTreeHelper.GetParent(child);

        if (previous == null)
        {
          if (child is FrameworkElement)
            previous = VisualTreeHelper.GetParent(child);

          if (previous == null)
          {
            ContentElement contentElement = child as ContentElement;

            if (contentElement != null)
              previous = ContentOperations.GetParent(contentElement);
          }

          // As a last resort, the non-public InheritanceContext property is read by reflection.
          if (previous == null)
            previous = InheritanceContextProp.GetValue(child, null) as DependencyObject;
        }

        child = previous;

        // The loop yields before testing, so the sequence always ends with a null entry.
        yield return previous;
      }
    }

    private static readonly PropertyInfo InheritanceContextProp = typeof(DependencyObject).GetProperty("InheritanceContext", BindingFlags.NonPublic | BindingFlags.Instance);
  }
}
