/*
 * Shows a tree of setting items as two side-by-side lists: the first column lists the top-level
 * items, and the second lists the children of the chosen top-level item, sliding open or shut with
 * a width animation. Every selection change funnels into UpdateSelectedItem, whether it comes from
 * SelectedItem, either column's selection, focus or a new ItemsSource. UpdateSelectedItem finds
 * the item's depth in the tree, sets both columns along its ancestor path and then decides whether
 * column 2 should show. The _preventRecurse flag stops the callbacks fired by those assignments
 * from re-entering, and _stopAnimate suppresses animation while intermediate steps are applied.
 * Animation requests are queued so that one storyboard starts at a time, and its completion
 * handler snaps column 2 to the width the final selection needs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using System.Windows.Media.Animation;
using ELBELIA.Alta.Setup;

namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// Interaction logic for TwoColumnListBox.xaml
    /// </summary>
    public partial class TwoColumnListBox
    {
        /// <summary>
        /// Direction of the column 2 width animation requested from AnimateColumn2.
        /// </summary>
        private enum ColumnAnimation
        {
            Show,
            Collapse
        }
        
        /// <summary>
        /// Root of the item tree; a new value rebuilds both columns and looks for the current
        /// SelectedItem in it.
        /// </summary>
        public static DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable<ISettingPanelItem>), 
                typeof(TwoColumnListBox), 
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnItemsSourceChanged));

        /// <summary>
        /// The item chosen anywhere in the tree; outside changes are routed through
        /// UpdateSelectedItem.
        /// </summary>
        public static DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(ISettingPanelItem), 
                typeof(TwoColumnListBox), 
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnSelectedItemChanged));
        
        public static DependencyProperty Column1WidthProperty =
            DependencyProperty.Register("Column1Width", typeof(double), typeof(TwoColumnListBox), 
                new PropertyMetadata(double.NaN));

        /// <summary>
        /// Column 1's selected item; setting it, even internally, raises
        /// OnColumn1SelectedItemChanged.
        /// </summary>
        public static DependencyProperty Column1SelectedProperty =
            DependencyProperty.Register("Column1Selected", typeof(ISettingPanelItem), typeof(TwoColumnListBox),
                    new PropertyMetadata(null, OnColumn1SelectedItemChanged));
        
        /// <summary>
        /// Children of the column 1 item, filled by SelectPath and UpdateSelectedItem.
        /// </summary>
        public static DependencyProperty Column2ItemsSourceProperty =
            DependencyProperty.Register("Column2ItemsSource", typeof(IEnumerable<ISettingPanelItem>), 
                typeof(TwoColumnListBox), new PropertyMetadata(null));
        
        public static DependencyProperty Column2WidthProperty =
            DependencyProperty.Register("Column2Width", typeof(double), typeof(TwoColumnListBox),
                new PropertyMetadata(double.NaN));
        
        public static DependencyProperty Column2SelectedItemProperty =
            DependencyProperty.Register("Column2SelectedItem", typeof(ISettingPanelItem), typeof(TwoColumnListBox),
                new PropertyMetadata(null, OnColumn2SelectedItemChanged));
        
        public static DependencyProperty Column1GridWidthProperty =
            DependencyProperty.Register("Column1GridWidth", typeof(GridLength), typeof(TwoColumnListBox), 
                new PropertyMetadata(default(GridLength)));
        
        public static DependencyProperty Column2ExpandedWidthProperty =
            DependencyProperty.Register("Column2ExpandedWidth", typeof(double), typeof(TwoColumnListBox),
                new PropertyMetadata(double.NaN));

        /// <summary>
        /// Starts signaled so the first wait in AnimateColumn2 returns at once; it is reset while a
        /// storyboard's completion handler runs and set again when the handler ends.
        /// </summary>
        private readonly ManualResetEvent _animationEvent = new ManualResetEvent(true);
        /// <summary>
        /// Target widths of requested animations; a storyboard is started only by the request that
        /// found this queue empty, and the completion handler drains it.
        /// </summary>
        private readonly ConcurrentQueue<int> _currentAnimationQueue = new ConcurrentQueue<int>();

        /// <summary>
        /// Set while UpdateSelectedItem runs, so the callbacks raised by its own property
        /// assignments return without re-entering.
        /// </summary>
        private bool _preventRecurse;
        /// <summary>
        /// When true, AnimateColumn2 does nothing; set around assignments whose animation a later
        /// step would replace.
        /// </summary>
        private bool _stopAnimate;

        public TwoColumnListBox()
        {
            InitializeComponent();
        }

        public IEnumerable<ISettingPanelItem> ItemsSource
        {
            get => (IEnumerable<ISettingPanelItem>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public ISettingPanelItem SelectedItem
        {
            get => (ISettingPanelItem)GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public double Column1Width
        {
            get => (double)GetValue(Column1WidthProperty);
            set => SetValue(Column1WidthProperty, value);
        }

        public ISettingPanelItem Column1Selected
        {
            get => (ISettingPanelItem)GetValue(Column1SelectedProperty);
            set => SetValue(Column1SelectedProperty, value);
        }

        public IEnumerable<ISettingPanelItem> Column2ItemsSource
        {
            get => (IEnumerable<ISettingPanelItem>)GetValue(Column2ItemsSourceProperty);
            set => SetValue(Column2ItemsSourceProperty, value);
        }

        public double Column2Width
        {
            get => (double)GetValue(Column2WidthProperty);
            set => SetValue(Column2WidthProperty, value);
        }

        public ISettingPanelItem Column2SelectedItem
        {
            get => (ISettingPanelItem)GetValue(Column2SelectedItemProperty);
            set => SetValue(Column2SelectedItemProperty, value);
        }

        public GridLength Column1GridWidth
        {
            get => (GridLength)GetValue(Column1GridWidthProperty);
            set => SetValue(Column1GridWidthProperty, value);
        }

        public double Column2ExpandedWidth
        {
            get => (double)GetValue(Column2ExpandedWidthProperty);
            set => SetValue(Column2ExpandedWidthProperty, value);
        }

        /// <summary>
        /// Focusing a column re-applies that column's selection so it becomes SelectedItem again,
        /// even when the column's own selection did not change.
        /// </summary>
        private void Column1GotFocus(object sender, RoutedEventArgs e)
        {
            UpdateSelectedItem(Column1Selected);
        }

        private void Column2GotFocus(object sender, RoutedEventArgs e)
        {
            UpdateSelectedItem(Column2SelectedItem);
        }

        /// <summary>
        /// This fires when the 'ItemSource' dependency property of the list box is set from outside.
        /// This happens when the list is re-created outside
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TwoColumnListBox twoColumn)
                twoColumn.UpdateItemsSource((IEnumerable<ISettingPanelItem>)e.NewValue);
        }

        /// <summary>
        /// Clears column 2 with animation suppressed, then looks for the previous SelectedItem in
        /// the new tree. Only when it is found at depth 1 to 3 are the columns and selection
        /// restored; otherwise the columns stay cleared.
        /// </summary>
        private void UpdateItemsSource(IEnumerable<ISettingPanelItem> newValue)
        {
            _stopAnimate = true;
            Column2ItemsSource = null;
            // Clearing this raises the column 2 callback with null, which only removes the
            // highlight marker from the current SelectedItem.
            Column2SelectedItem = null;
            // Reassigning the value the callback just received raises no further callback, because
            // a dependency property only notifies on a change.
            ItemsSource = newValue;
            _stopAnimate = false;
            var selectionPath = new Stack<ISettingPanelItem>();
            var foundColumn = FindColumnAndGetSelectionPath(SelectedItem, 1, ItemsSource, selectionPath);
            if (foundColumn > 0 && foundColumn < 4)
            {
                SelectPath(selectionPath);
                UpdateSelectedItem(SelectedItem);
            }
        }

        /// <summary>
        /// Finds the column number a particular item belongs to
        /// </summary>
        /// <returns>Column that item is in or -1 if not found</returns>
        private static int FindColumnAndGetSelectionPath(ISettingPanelItem newValue, int currentCol,
            IEnumerable<ISettingPanelItem> children, Stack<ISettingPanelItem> selectionPath)
        {
            // Depth-first search comparing by reference. On a match the item is pushed, then each
            // ancestor is pushed as the recursion unwinds, so the top of the stack is the column 1
            // item. Example: C under B under top-level A returns 3, with pop order A, B, C. A null
            // target or an absent item returns -1 and leaves the stack unchanged.
            if (newValue == null) return -1;
            if (children != null)
                foreach (var child in children)
                {
                    if (child == newValue)
                    {
                        selectionPath.Push(child);
                        return currentCol;
                    }

                    if (!child.HasChildren) continue;
                    var col = FindColumnAndGetSelectionPath(newValue, currentCol + 1, child.Children,
                        selectionPath);
                    // A negative result means the item is not in this branch, so the search moves
                    // on to the next sibling.
                    if (col <= 0) continue;
                    selectionPath.Push(child);
                    return col;
                }
            return -1;
        }

        /// <summary>
        /// Pops at most two items: the first goes to Column1Selected and supplies
        /// Column2ItemsSource, and the second goes to Column2SelectedItem. A column with no item
        /// left is cleared, so an empty path, as for an item not found, clears both. Items deeper
        /// than column 2 stay on the stack.
        /// </summary>
        private void SelectPath(Stack<ISettingPanelItem> selectionPath)
        {
            for (var i = 1; i < 3; i++)
            {
                if (selectionPath.Count > 0)
                    switch (i)
                    {
                        case 1:
                            var col1Item = selectionPath.Pop();
                            // If more path remains, this column's selection is an intermediate
                            // step, so its animation is suppressed.
                            if (selectionPath.Count > 0)
                                _stopAnimate = true;
                            // Raises OnColumn1SelectedItemChanged, which returns at once while
                            // UpdateSelectedItem holds _preventRecurse.
                            Column1Selected = col1Item;
                            Column2ItemsSource = col1Item.Children;
                            _stopAnimate = false;
                            break;
                        case 2:
                            var col2Item = selectionPath.Pop();
                            if (selectionPath.Count > 0)
                                _stopAnimate = true;
                            Column2SelectedItem = col2Item;
                            _stopAnimate = false;
                            break;
                    }
                else
                    switch (i)
                    {
                        case 1:
                            Column1Selected = null;
                            break;
                        case 2:
                            Column2SelectedItem = null;
                            break;
                    }
            }
        }

        /// <summary>
        /// This fires when the 'SelectedItem' dependency property of the list box is set from outside.
        /// This happens when the list is re-created outside supplying a new initial value
        /// </summary>
        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TwoColumnListBox twoColumn)) return;
            if (e.NewValue == e.OldValue) return;
            // The old item loses its marker here because UpdateSelectedItem only clears the marker
            // of the current SelectedItem, which is already the new value by this point.
            if (e.OldValue != null && e.OldValue is ISettingPanelItem)
                ((ISettingPanelItem) e.OldValue).IsLastSelected = false;
            twoColumn.UpdateSelectedItem((ISettingPanelItem)e.NewValue);
        }

        private void UpdateSelectedItem(ISettingPanelItem newValue)
        {
            const int parentColumn = 1;
            const int leafColumn = 2;
            
            // Guards against re-entry: SelectPath and the SelectedItem assignment below raise
            // callbacks that call back into this method.
            if (_preventRecurse) return;
            _preventRecurse = true;
            
            if(SelectedItem != null)
                SelectedItem.IsLastSelected = false;
            
            if(newValue != null)
            {
                var selectionPath = new Stack<ISettingPanelItem>();
                // SelectPath runs before the range check, so an item found deeper than column 2
                // still updates both columns, and an item not found clears them.
                var foundColumn = FindColumnAndGetSelectionPath(newValue, 1, ItemsSource, selectionPath);
                SelectPath(selectionPath);
                
                // Only items in column 1 or 2 become SelectedItem; anything else clears it.
                if (foundColumn < parentColumn || foundColumn > leafColumn)
                {
                    SelectedItem = null;
                    // Reset before the early return so later selections are not ignored.
                    _preventRecurse = false;
                    return;
                }

                newValue.IsLastSelected = true;
                SelectedItem = newValue;
                
                // A parent shows its children in column 2; a top-level leaf empties and collapses
                // column 2; a column 2 leaf keeps column 2 open beside it.
                if (newValue.HasChildren)
                {
                    Column2ItemsSource = newValue.Children;
                    AnimateColumn2(ColumnAnimation.Show);
                }
                else if (foundColumn != leafColumn)
                {
                    Column2ItemsSource = null;
                    AnimateColumn2(ColumnAnimation.Collapse);
                }
                else
                    AnimateColumn2(ColumnAnimation.Show);
            }
            _preventRecurse = false;
        }

        /// <summary>
        /// Requests a width animation of Column2Grid between zero and the list box's current width.
        /// </summary>
        private void AnimateColumn2(ColumnAnimation state)
        {
            if(_stopAnimate) return;
            var from = 0d;
            var to = 0d;
            var column2ListBoxActualW = Column2ListBox.ActualWidth;

            switch (state)
            {
                case ColumnAnimation.Show:
                    // Show runs only when the grid is exactly zero wide and Collapse only when it
                    // is not, so a repeated request in the same direction is dropped.
                    if (Math.Abs(Column2Grid.ActualWidth - 0) >= double.Epsilon) return;
                    from = 0;
                    to = column2ListBoxActualW;
                    break;
                case ColumnAnimation.Collapse:
                    if (Math.Abs(Column2Grid.ActualWidth - 0) < double.Epsilon) return;
                    from = column2ListBoxActualW;
                    to = 0;
                    break;
            }

            // A change under one pixel is skipped, for example a Show while Column2ListBox has not
            // been laid out and its ActualWidth is 0.
            if (Math.Abs(from - to) < 1) return;

            // Waits at most 500 ms for the event, then proceeds whether or not it was set.
            _animationEvent.WaitOne(500);
            _currentAnimationQueue.Enqueue(Convert.ToInt32(to));

            // Later requests are only recorded until the completion handler drains the queue.
            // Example: a Show followed by a Collapse before the first finishes leaves a count of
            // 2, so the Collapse starts no storyboard of its own.
            if (_currentAnimationQueue.Count == 1)
            {
                var storyboard = CreateStoryBoard(@from, to, 0.4);
                storyboard.Completed += MyStoryboardCompleted;
                storyboard.Begin();
            }
        }

        /// <summary>
        /// Animates Column2Grid's Width with sine easing; a duration of 0 jumps straight to the end
        /// value. Under WPF's default fill behavior, the end width is held after completion.
        /// </summary>
        private Storyboard CreateStoryBoard(double from, double to, double seconds)
        {
            var doubleAnimation = new DoubleAnimation(from, to, new Duration(TimeSpan.FromSeconds(seconds)))
            {
                EasingFunction = new SineEase()
            };
            Storyboard.SetTarget(doubleAnimation, Column2Grid);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(WidthProperty));
            return new Storyboard
            {
                Children = { doubleAnimation }
            };
        }

        /// <summary>
        /// Drains the pending requests without using their targets. It then sets column 2 to what
        /// the final SelectedItem needs: opened to the list width for an item with children, or
        /// shut for a leaf outside column 2.
        /// </summary>
        private void MyStoryboardCompleted(object sender, EventArgs e)
        {
            _animationEvent.Reset();
            if (_currentAnimationQueue.Count > 0)
            {
                DequeueAll();
                if (SelectedItem != null)
                {
                    if (SelectedItem.HasChildren)
                    {
                        if (Column2Grid.ActualWidth < 1)
                        {
                            // Zero seconds and no Completed handler, so this correction applies at
                            // once and queues no further work.
                            var storyboard = CreateStoryBoard(Column2Grid.ActualWidth, Column2ListBox.ActualWidth, 0);
                            storyboard.Begin();
                        }
                    }
                    else
                    {
                        var selectionPath = new Stack<ISettingPanelItem>();
                        var foundColumn = FindColumnAndGetSelectionPath(SelectedItem, 1, ItemsSource, selectionPath);
                        if (Column2Grid.ActualWidth > 1 && foundColumn != 2)
                        {
                            var storyboard = CreateStoryBoard(Column2Grid.ActualWidth, 0, 0);
                            storyboard.Begin();
                        }
                    }
                }
            }

            // Releases waiting AnimateColumn2 calls; this also runs when the queue was already
            // empty.
            _animationEvent.Set();
        }

        /// <summary>
        /// Empties the queue, returning the last target removed, or -1 when it was already empty.
        /// </summary>
        private int DequeueAll()
        {
            var retVal = -1;
            while (!_currentAnimationQueue.IsEmpty)
                _currentAnimationQueue.TryDequeue(out retVal);
            return retVal;
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        private static void OnColumn1SelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Same-value changes are ignored; otherwise the column's choice becomes the candidate
            // for SelectedItem, unless UpdateSelectedItem is already running.
            if (d is TwoColumnListBox twoColumn && e.NewValue != e.OldValue)
                twoColumn.UpdateSelectedItem((ISettingPanelItem)e.NewValue);
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        private static void OnColumn2SelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Works the same as column 1: a column 2 leaf keeps column 2 open, and a column 2
            // parent would fall outside the allowed depth after SelectPath.
            if (d is TwoColumnListBox twoColumn && e.NewValue != e.OldValue)
                twoColumn.UpdateSelectedItem((ISettingPanelItem)e.NewValue);
        }
    }
}
