/*
 * Keeps a multi-select list box and a bindable SelectedTraits list in step both ways. Selection
 * changes in the box are copied into the bound list, and assigning a new list replaces the box's
 * selection. A flag is set while the box's selection is rewritten from the list, which stops that
 * rewrite from being copied back.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views
{
  /// <summary>
  /// Interaction logic for TraitSelectorListbox.xaml
  /// </summary>
  public partial class TraitSelectorListbox
  {
    /// <summary>
    /// Registered under the name SelectedTraits and binds two-way by default.
    /// </summary>
    public static readonly DependencyProperty SelectionProperty = DependencyProperty.Register("SelectedTraits", typeof(IList), typeof(TraitSelectorListbox),
                                                                                         new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectionPropertyChangedCallback));

    private bool _updatingSelection;

    public TraitSelectorListbox()
    {
      BorderThickness = new Thickness(0);
      SelectionMode = SelectionMode.Multiple;

      InitializeComponent();
    }

    public IList SelectedTraits
    {
      get
      {
        return (IList) GetValue(SelectionProperty);
      }
      set
      {
        SetValue(SelectionProperty, value);
      }
    }

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
      base.OnSelectionChanged(e);

      // Without the flag, clearing SelectedItems in UpdateSelection would remove every item from
      // the list being applied.
      if (SelectedTraits == null || _updatingSelection)
        return;

      if (e.RemovedItems != null)
      {
        foreach (var item in e.RemovedItems)
        {
          SelectedTraits.Remove(item);
        }
      }

      if (e.AddedItems != null)
      {
        foreach (var item in e.AddedItems)
        {
          // Skips items the bound list already holds, so it gets no duplicates.
          if (!SelectedTraits.Contains(item))
            SelectedTraits.Add(item);
        }
      }
    }

    private static void OnSelectionPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var tsb = (TraitSelectorListbox) d;
      tsb.UpdateSelection(e.NewValue as IList);
    }

    private void UpdateSelection(IList selected)
    {
      if (selected == null)
        return;

      // The list is already the box's own selection, so there is nothing to copy.
      if (selected.Equals(SelectedItems))
        return;

      _updatingSelection = true;

      SelectedItems.Clear();

      foreach (var item in selected)
      {
        if (!SelectedItems.Contains(item))
          SelectedItems.Add(item);
      }

      _updatingSelection = false;
    }
  }
}
