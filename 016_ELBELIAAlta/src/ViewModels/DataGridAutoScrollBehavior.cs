/*
 * Attaches to a DataGrid and scrolls its newly selected row into view. It subscribes to
 * SelectionChanged when attached and unsubscribes when detached, so a grid never keeps a detached
 * behavior alive.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ELBELIA.Alta.ViewModels;

public class DataGridAutoScrollBehavior : Behavior<DataGrid>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.SelectionChanged += DataGridSelectionChanged;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject.SelectionChanged -= DataGridSelectionChanged;
    }

    private void DataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var grid = sender as DataGrid;
        if (grid?.SelectedItem != null)
        {
            // The scroll is queued at Background priority so it runs after the pending layout.
            // Without this, a row that has just been added may not have a container yet.
            grid.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                                                             {
                                                                                 grid.UpdateLayout();
                                                                                 // The selection is read again inside the callback
                                                                                 // because it may have been cleared or changed before
                                                                                 // the queued work ran.
                                                                                 var selectedItem = grid.SelectedItem;
                                                                                 if (selectedItem != null)
                                                                                 {
                                                                                     grid.ScrollIntoView(selectedItem);
                                                                                 }
                                                                             }));
        }
    }
}
