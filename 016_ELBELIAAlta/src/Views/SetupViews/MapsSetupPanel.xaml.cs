/*
 * Shows a tree of ISettingPanelItem as up to three drill-down columns: column 1 lists ItemsSource,
 * and picking an item with children fills the next column with those children. SelectedItem and
 * the three per-column selections are kept in step. A new SelectedItem is traced through the tree
 * so that its ancestors are selected, and a pick in a column is written back to SelectedItem. Each
 * change sets star ratios for the columns, then animates the column elements' pixel widths toward
 * them through a storyboard queue. The _preventRecurse and _stopAnimate flags keep the property
 * callbacks from re-entering the layout code.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Setup;

// ReSharper disable InconsistentNaming

namespace ELBELIA.Alta.Views.SetupViews
{
    /// <summary>
    ///     Interaction logic for MapsSetupPanel.xaml
    /// </summary>
    public partial class MapsSetupPanel : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Star or pixel width of the first column, set only from code through a private wrapper:
        /// the constructor, UpdateSelected, AnimateToWidths and the storyboard completion handler
        /// write it.
        /// </summary>
        public static DependencyProperty Column1WidthProperty =
            DependencyProperty.Register(
                nameof(Column1Width),
                typeof(GridLength),
                typeof(MapsSetupPanel),
                new PropertyMetadata(default(GridLength)));

        /// <summary>
        /// Width of the second column; it is zero whenever column 1 has no selection with children.
        /// </summary>
        public static DependencyProperty Column2WidthProperty =
            DependencyProperty.Register(
                nameof(Column2Width),
                typeof(GridLength),
                typeof(MapsSetupPanel),
                new PropertyMetadata(default(GridLength)));

        /// <summary>
        /// Width of the third column; it is zero until a column-2 item with children is selected.
        /// </summary>
        public static DependencyProperty Column3WidthProperty =
            DependencyProperty.Register(
                nameof(Column3Width),
                typeof(GridLength),
                typeof(MapsSetupPanel),
                new PropertyMetadata(default(GridLength)));

        #region Column Items

        /// <summary>
        /// Items listed in column 1; its setter is private and UpdateItemsSource assigns
        /// ItemsSource to it, so both hold the same sequence.
        /// </summary>
        public static DependencyProperty Column1ItemsProperty =
            DependencyProperty.Register(
                nameof(Column1Items),
                typeof(IEnumerable<ISettingPanelItem>),
                typeof(MapsSetupPanel),
                new PropertyMetadata(null));


        /// <summary>
        /// Selected item in column 1, two-way by default; its callback forwards the change to
        /// UpdateSelected with column number 1.
        /// </summary>
        public static DependencyProperty Column1SelectedItemProperty =
            DependencyProperty.Register(
                nameof(Column1SelectedItem),
                typeof(ISettingPanelItem),
                typeof(MapsSetupPanel),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnColumn1SelectedItemChanged));

        /// <summary>
        /// Children of the column-1 selection, assigned by UpdateSelected and SelectPath, or null
        /// when that item has no children.
        /// </summary>
        public static DependencyProperty Column2ItemsProperty =
            DependencyProperty.Register(
                nameof(Column2Items),
                typeof(IEnumerable<ISettingPanelItem>),
                typeof(MapsSetupPanel),
                new PropertyMetadata(null));


        /// <summary>
        /// Selected item in column 2; its callback calls UpdateSelected with column number 2, and
        /// clearing it to null collapses the layout back toward column 1.
        /// </summary>
        public static DependencyProperty Column2SelectedItemProperty =
            DependencyProperty.Register(
                nameof(Column2SelectedItem),
                typeof(ISettingPanelItem),
                typeof(MapsSetupPanel),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnColumn2SelectedItemChanged));

        /// <summary>
        /// Children of the column-2 selection, or null when there is nothing to drill into.
        /// </summary>
        public static DependencyProperty Column3ItemsProperty =
            DependencyProperty.Register(
                nameof(Column3Items),
                typeof(IEnumerable<ISettingPanelItem>),
                typeof(MapsSetupPanel),
                new PropertyMetadata(null));


        /// <summary>
        /// Selected item in column 3; its callback calls UpdateSelected with column number 3.
        /// </summary>
        public static DependencyProperty Column3SelectedItemProperty =
            DependencyProperty.Register(
                nameof(Column3SelectedItem),
                typeof(ISettingPanelItem),
                typeof(MapsSetupPanel),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnColumn3SelectedItemChanged));

        #endregion

        /// <summary>
        /// Root items of the tree, two-way by default; a change rebuilds all the columns through
        /// UpdateItemsSource.
        /// </summary>
        public static DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(
                nameof(ItemsSource),
                typeof(IEnumerable<ISettingPanelItem>),
                typeof(MapsSetupPanel),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnItemsSourceChanged));


        /// <summary>
        /// The item picked at any depth, two-way by default; setting it from outside selects the
        /// whole ancestor path in the columns.
        /// </summary>
        public static DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(
                nameof(SelectedItem),
                typeof(ISettingPanelItem),
                typeof(MapsSetupPanel),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnSelectedItemChanged));


        #region Headers

        /// <summary>
        /// Visibility of the first header, Visible by default; UpdateHeaderVisibility rewrites all
        /// three visibilities together whenever a header changes.
        /// </summary>
        public static DependencyProperty Column1HeaderVisibilityProperty =
            DependencyProperty.Register(
                nameof(Column1HeaderVisibility),
                typeof(Visibility),
                typeof(MapsSetupPanel),
                new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Content of the first column header; all three header properties share OnHeaderChanged.
        /// </summary>
        public static DependencyProperty Column1HeaderProperty =
            DependencyProperty.Register(
                nameof(Column1Header),
                typeof(object),
                typeof(MapsSetupPanel),
                new PropertyMetadata(null, OnHeaderChanged));

        public static DependencyProperty Column2HeaderVisibilityProperty =
            DependencyProperty.Register(
                nameof(Column2HeaderVisibility),
                typeof(Visibility),
                typeof(MapsSetupPanel),
                new PropertyMetadata(Visibility.Visible));

        public static DependencyProperty Column2HeaderProperty =
            DependencyProperty.Register(
                nameof(Column2Header),
                typeof(object),
                typeof(MapsSetupPanel),
                new PropertyMetadata(null, OnHeaderChanged));

        public static DependencyProperty Column3HeaderVisibilityProperty =
            DependencyProperty.Register(
                nameof(Column3HeaderVisibility),
                typeof(Visibility),
                typeof(MapsSetupPanel),
                new PropertyMetadata(Visibility.Visible));


        public static DependencyProperty Column3HeaderProperty =
            DependencyProperty.Register(
                nameof(Column3Header),
                typeof(object),
                typeof(MapsSetupPanel),
                new PropertyMetadata(null, OnHeaderChanged));

        #endregion

        /// <summary>
        /// Brush for the column lists; the metadata default is null, but the constructor sets
        /// white.
        /// </summary>
        public static DependencyProperty ListBackgroundProperty =
            DependencyProperty.Register(
                nameof(ListBackground),
                typeof(Brush),
                typeof(MapsSetupPanel),
                new PropertyMetadata(null));

        #endregion

        /// <summary>
        /// Storyboards that have been begun and not yet cleared, oldest first; a non-empty queue
        /// means an animation is running, and it is locked while entries are added.
        /// </summary>
        private readonly ConcurrentQueue<ColumnStoryboard> _runningStoryBoards = new ConcurrentQueue<ColumnStoryboard>();
        /// <summary>
        /// Animation length in seconds; MyStoryboardCompleted and SettingsSizeChanged set it to 0
        /// for a while to apply widths at once and then restore it.
        /// </summary>
        private double _animationTime = 0.33;
        /// <summary>
        /// Star widths saved by AnimateToWidths as the final layout, written back to the columns
        /// after a storyboard completes or on resize.
        /// </summary>
        private GridLength _col1BeforeAnimation;
        private GridLength _col2BeforeAnimation;
        private GridLength _col3BeforeAnimation;
        /// <summary>
        /// Set while UpdateSelected runs, because the column selection setters it calls raise
        /// callbacks that would call it again.
        /// </summary>
        private bool _preventRecurse;
        /// <summary>
        /// When set, AnimateToWidths returns at once, so star widths change with no pixel
        /// animation; it is raised around selection steps that a later step will overwrite.
        /// </summary>
        private bool _stopAnimate;

        public MapsSetupPanel()
        {
            InitializeComponent();
            // Starts with only column 1 showing: star 1 for it and zero for the others, also saved
            // as the widths to restore.
            _col1BeforeAnimation = Column1Width = new GridLength(1.0, GridUnitType.Star);
            _col2BeforeAnimation = Column2Width = new GridLength(0);
            _col3BeforeAnimation = Column3Width = new GridLength(0);
            ListBackground = new SolidColorBrush(Colors.White);
        }

        private GridLength Column1Width
        {
            get { return (GridLength)GetValue(Column1WidthProperty); }
            set { SetValue(Column1WidthProperty, value); }
        }

        private GridLength Column2Width
        {
            get { return (GridLength)GetValue(Column2WidthProperty); }
            set { SetValue(Column2WidthProperty, value); }
        }

        private GridLength Column3Width
        {
            get { return (GridLength)GetValue(Column3WidthProperty); }
            set { SetValue(Column3WidthProperty, value); }
        }

        /// <summary>
        ///     Items shown in the left column.
        /// </summary>
        public IEnumerable<ISettingPanelItem> ItemsSource
        {
            [DebuggerStepThrough]
            get { return (IEnumerable<ISettingPanelItem>)GetValue(ItemsSourceProperty); }

            set { SetValue(ItemsSourceProperty, value); }
        }

        public ISettingPanelItem SelectedItem
        {
            [DebuggerStepThrough]
            get { return (ISettingPanelItem)GetValue(SelectedItemProperty); }

            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Writes SelectedItem through SetValue the same way its public setter does.
        /// </summary>
        private void SetSelectedItem(ISettingPanelItem value)
        {
            SetValue(SelectedItemProperty, value);
        }

        public IEnumerable<ISettingPanelItem> Column1Items
        {
            [DebuggerStepThrough]
            get { return (IEnumerable<ISettingPanelItem>)GetValue(Column1ItemsProperty); }
            private set { SetValue(Column1ItemsProperty, value); }
        }

        public ISettingPanelItem Column1SelectedItem
        {
            [DebuggerStepThrough]
            get { return (ISettingPanelItem)GetValue(Column1SelectedItemProperty); }

            set { SetValue(Column1SelectedItemProperty, value); }
        }

        public IEnumerable<ISettingPanelItem> Column2Items
        {
            [DebuggerStepThrough]
            get { return (IEnumerable<ISettingPanelItem>)GetValue(Column2ItemsProperty); }
            private set { SetValue(Column2ItemsProperty, value); }
        }

        public ISettingPanelItem Column2SelectedItem
        {
            [DebuggerStepThrough]
            get { return (ISettingPanelItem)GetValue(Column2SelectedItemProperty); }

            set { SetValue(Column2SelectedItemProperty, value); }
        }

        public IEnumerable<ISettingPanelItem> Column3Items
        {
            [DebuggerStepThrough]
            get { return (IEnumerable<ISettingPanelItem>)GetValue(Column3ItemsProperty); }
            private set { SetValue(Column3ItemsProperty, value); }
        }

        public ISettingPanelItem Column3SelectedItem
        {
            [DebuggerStepThrough]
            get { return (ISettingPanelItem)GetValue(Column3SelectedItemProperty); }

            set { SetValue(Column3SelectedItemProperty, value); }
        }

        public Visibility Column1HeaderVisibility
        {
            [DebuggerStepThrough]
            get { return (Visibility)GetValue(Column1HeaderVisibilityProperty); }

            set { SetValue(Column1HeaderVisibilityProperty, value); }
        }

        public object Column1Header
        {
            [DebuggerStepThrough]
            get { return GetValue(Column1HeaderProperty); }

            set { SetValue(Column1HeaderProperty, value); }
        }

        public Visibility Column2HeaderVisibility
        {
            [DebuggerStepThrough]
            get { return (Visibility)GetValue(Column2HeaderVisibilityProperty); }

            set { SetValue(Column2HeaderVisibilityProperty, value); }
        }

        public object Column2Header
        {
            [DebuggerStepThrough]
            get { return GetValue(Column2HeaderProperty); }

            set { SetValue(Column2HeaderProperty, value); }
        }

        public Visibility Column3HeaderVisibility
        {
            [DebuggerStepThrough]
            get { return (Visibility)GetValue(Column3HeaderVisibilityProperty); }

            set { SetValue(Column3HeaderVisibilityProperty, value); }
        }

        public object Column3Header
        {
            [DebuggerStepThrough]
            get { return GetValue(Column3HeaderProperty); }

            set { SetValue(Column3HeaderProperty, value); }
        }

        public Brush ListBackground
        {
            [DebuggerStepThrough]
            get { return (Brush)GetValue(ListBackgroundProperty); }

            set { SetValue(ListBackgroundProperty, value); }
        }

        private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = d as MapsSetupPanel;
            if (s != null)
            {
                s.UpdateHeaderVisibility();
            }
        }

        /// <summary>
        /// Either every header is collapsed, when none of the three has content, or every header is
        /// visible, so the columns keep one header height.
        /// </summary>
        private void UpdateHeaderVisibility()
        {
            Visibility all;

            if (Column1Header == null && Column2Header == null && Column3Header == null)
            {
                all = Column3HeaderVisibility = Column2HeaderVisibility = Column1HeaderVisibility = Visibility.Collapsed;
            }
            else
            {
                all =
                    Column3HeaderVisibility =
                    Column2HeaderVisibility = Column1HeaderVisibility = Visibility.Visible;
            }
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = d as MapsSetupPanel;
            if (s != null)
            {
                s.OnSelectedItemChanged(e);
            }
        }

        /// <summary>
        /// Moves the IsLastSelected flag from the old item to the new one, then rebuilds the column
        /// selections for the new item. Animation is suppressed while the path is applied, and one
        /// UpdateSelected call then lays out for the column where the item was found. If the item
        /// is not in the tree the column is -1, and UpdateSelected only re-animates to the current
        /// widths.
        /// </summary>
        private void OnSelectedItemChanged(DependencyPropertyChangedEventArgs e)
        {
            _stopAnimate = true;
            if (e.NewValue != null)
            {
                ((ISettingPanelItem)e.NewValue).IsLastSelected = true;
            }
            if (e.OldValue != null)
            {
                ((ISettingPanelItem)e.OldValue).IsLastSelected = false;
            }
            // The search pushes the found item first and its ancestors as the recursion unwinds,
            // so the top of the stack is the column-1 ancestor.
            var selectionPath = new Stack<ISettingPanelItem>();
            var col = FindColumnAndGetSelectionPath((ISettingPanelItem)e.NewValue, 1, Column1Items, selectionPath);

            SelectPath(selectionPath);

            _stopAnimate = false;
            UpdateSelected(col, (ISettingPanelItem)e.NewValue);
        }

        /// <summary>
        /// Pops the path one column at a time: the item popped for column i becomes that column's
        /// selection and its children fill column i+1. Columns deeper than the path are cleared.
        /// For example, a stack A, B (A on top) selects A in column 1, B in column 2, and clears
        /// column 3. When more items remain after a pop, _stopAnimate is raised so the layout for
        /// the intermediate level does not animate.
        /// </summary>
        private void SelectPath(Stack<ISettingPanelItem> selectionPath)
        {
            for (var i = 1; i < 4; i++)
            {
                if (selectionPath.Count > 0)
                {
                    var item = selectionPath.Pop();
                    switch (i)
                    {
                        case 3:
                            Column3SelectedItem = item;
                            break;
                        case 2:
                        {
                            if (selectionPath.Count > 0)
                            {
                                _stopAnimate = true;
                            }
                            Column2SelectedItem = item;
                            // Column 3 is filled here because the callback for Column2SelectedItem
                            // may be skipped by _preventRecurse during an outer UpdateSelected.
                            Column3Items = item.Children;
                            _stopAnimate = false;
                        }
                            break;
                        case 1:
                        {
                            if (selectionPath.Count > 0)
                            {
                                _stopAnimate = true;
                            }
                            Column1SelectedItem = item;
                            Column2Items = item.Children;
                            _stopAnimate = false;
                        }
                            break;
                    }
                }
                else
                {
                    // Path is shorter than three levels; clearing the deeper column selections
                    // fires their callbacks with null, which reset those columns.
                    switch (i)
                    {
                        case 3:
                            Column3SelectedItem = null;
                            break;
                        case 2:
                            Column2SelectedItem = null;
                            break;
                        case 1:
                            Column1SelectedItem = null;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search for newValue by reference, starting at currentCol for the given
        /// children and one deeper for each level of Children. It returns the column where the item
        /// sits, or -1 when it is null or absent. For example, A in column 1 with child B with
        /// child C: searching C returns 3 and leaves the stack C, B, A with A on top. The search is
        /// not capped at three levels, so callers may get 4 or more. If the same item appears
        /// twice, the first found in depth-first order wins.
        /// </summary>
        private int FindColumnAndGetSelectionPath(ISettingPanelItem newValue, int currentCol,
            IEnumerable<ISettingPanelItem> children, Stack<ISettingPanelItem> selectionPath)
        {
            if (newValue == null)
            {
                return -1;
            }

            if (children != null)
            {
                foreach (var o in children)
                {
                    if (o == newValue)
                    {
                        selectionPath.Push(o);
                        return currentCol;
                    }
                    if (o.HasChildren)
                    {
                        var childSearch = FindColumnAndGetSelectionPath(newValue, currentCol + 1, o.Children,
                            selectionPath);
                        // A positive result means the item was found below o, so o is part of the
                        // path and is pushed after its descendants.
                        if (childSearch > 0)
                        {
                            selectionPath.Push(o);
                            return childSearch;
                        }
                    }
                }
            }

            return -1;
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = d as MapsSetupPanel;
            if (s != null)
            {
                s.UpdateItemsSource((IEnumerable<ISettingPanelItem>)e.NewValue);
            }
        }

        private static void OnColumn1SelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = d as MapsSetupPanel;
            if (s != null)
            {
                s.UpdateSelected(1, (ISettingPanelItem)e.NewValue);
            }
        }

        private static void OnColumn2SelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = d as MapsSetupPanel;
            if (s != null)
            {
                s.UpdateSelected(2, (ISettingPanelItem)e.NewValue);
            }
        }

        private static void OnColumn3SelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = d as MapsSetupPanel;
            if (s != null)
            {
                s.UpdateSelected(3, (ISettingPanelItem)e.NewValue);
            }
        }

        /// <summary>
        /// Sets the star ratios for the changed column, updates the deeper columns and
        /// SelectedItem, then animates from the widths on screen to the new ratios. The ActualWidth
        /// values are read before any width changes so the animation starts from the current pixel
        /// sizes. With an 800-pixel grid, a column-2 item with children gives 1:2:1, which is 200,
        /// 400 and 200 pixels.
        /// </summary>
        private void UpdateSelected(int columnChanged, ISettingPanelItem selectedItem)
        {
            if (_preventRecurse)
            {
                return;
            }
            _preventRecurse = true;
            var origCol1 = Column1.ActualWidth;
            var origCol2 = Column2.ActualWidth;
            var origCol3 = Column3.ActualWidth;
            // All column 3 (used to reset view)
            if (selectedItem == null || columnChanged < 1 || columnChanged > 3)
            {
                // A null selection or a column outside 1 to 3 lands here: null in column 1 shows
                // only column 1, null in column 2 shows columns 1 and 2 equally, null in column 3
                // gives 1:2:1, and any other column number keeps the current ratios.
                switch (columnChanged)
                {
                    case 1:
                        Column1Width = new GridLength(1, GridUnitType.Star);
                        Column2Width = new GridLength(0, GridUnitType.Star);
                        Column3Width = new GridLength(0, GridUnitType.Star);
                        break;
                    case 2:
                        Column1Width = new GridLength(1, GridUnitType.Star);
                        Column2Width = new GridLength(1, GridUnitType.Star);
                        Column3Width = new GridLength(0, GridUnitType.Star);
                        break;
                    case 3:
                        Column1Width = new GridLength(1, GridUnitType.Star);
                        Column2Width = new GridLength(2, GridUnitType.Star);
                        Column3Width = new GridLength(1, GridUnitType.Star);
                        break;
                }

                AnimateToWidths(origCol1, Column1Width, origCol2, Column2Width, origCol3, Column3Width);
                _preventRecurse = false;
                return;
            }
            switch (columnChanged)
            {
                case 3:
                    // column 3 selected, update widths to fix this and animate
                    Column1Width = new GridLength(1, GridUnitType.Star);
                    // A column-3 pick gives 1:1:2, widening the deepest column.
                    Column3Width = new GridLength(2, GridUnitType.Star);
                    Column2Width = new GridLength(1, GridUnitType.Star);
                    SetSelectedItem(selectedItem);
                    AnimateToWidths(origCol1, Column1Width, origCol2, Column2Width, origCol3, Column3Width);
                    break;
                case 2:
                    // column 2 selected, immediately reset column 3 to inactive and animate
                    Column3SelectedItem = null;
                    // A leaf hides column 3 entirely (1:2:0); an item with children fills column 3
                    // and shows it at 1:2:1.
                    if (selectedItem.HasChildren == false)
                    {
                        Column3Items = null;
                        Column3Width = new GridLength(0);

                        Column2Width = new GridLength(2, GridUnitType.Star);
                        Column1Width = new GridLength(1, GridUnitType.Star);
                    }
                    else
                    {
                        Column3Items = selectedItem.Children;
                        Column3Width = new GridLength(1, GridUnitType.Star);
                        Column2Width = new GridLength(2, GridUnitType.Star);
                        Column1Width = new GridLength(1, GridUnitType.Star);
                    }
                    SetSelectedItem(selectedItem);
                    AnimateToWidths(origCol1, Column1Width, origCol2, Column2Width, origCol3, Column3Width);
                    break;
                case 1:
                    // column 1 selected, immediately reset column 2 and 3 to inactive, then animate
                    Column2Width = new GridLength(0, GridUnitType.Star);
                    Column3Width = new GridLength(0, GridUnitType.Star);
                    Column2SelectedItem = null;
                    Column3Items = null;
                    if (selectedItem.HasChildren == false)
                    {
                        AnimateToWidths(origCol1, Column1Width, origCol2, Column2Width, origCol3, Column3Width);
                        SetSelectedItem(selectedItem);
                        Column2Items = null;
                        _preventRecurse = true;
                    }
                    else
                    {
                        // An item with children fills column 2 and lays out at 2:1:0, keeping
                        // column 3 hidden.
                        Column2Items = selectedItem.Children;
                        Column2Width = new GridLength(1, GridUnitType.Star);
                        Column1Width = new GridLength(2, GridUnitType.Star);
                        AnimateToWidths(origCol1, Column1Width, origCol2, Column2Width, origCol3, Column3Width);
                        SetSelectedItem(selectedItem);
                    }
                    break;
                default:
                    throw new InvalidOperationException(
                        Resource.SettingsPanel_UpdateSelected_Cannot_update_selected_item___Settings_panel_does_not_support_more_than_3_columns_);
            }
            _preventRecurse = false;
        }

        private void AnimateToWidths(double origCol1, GridLength column1Width, double origCol2, GridLength column2Width,
            double origCol3, GridLength column3Width)
        {
            // Callers raise _stopAnimate during intermediate steps, and the star widths just set
            // take effect without animation.
            if (_stopAnimate)
            {
                return;
            }
            // The three values are used as weights whatever their unit, and they must not all be
            // zero or the shares below divide by zero.
            Contract.Assume(column1Width.Value + column2Width.Value + column3Width.Value > double.Epsilon);
            // Each column's pixel target is its share of the outer grid, for example 2:1:0 on an
            // 800-pixel grid gives 533.3, 266.7 and 0.
            var col1 = OuterGrid.ActualWidth*(column1Width.Value/(column1Width.Value + column2Width.Value + column3Width.Value));
            var col2 = OuterGrid.ActualWidth*(column2Width.Value/(column1Width.Value + column2Width.Value + column3Width.Value));
            var col3 = OuterGrid.ActualWidth*(column3Width.Value/(column1Width.Value + column2Width.Value + column3Width.Value));

            // The pixel targets already match the widths on screen, so the star widths set by the
            // caller stand as they are.
            if (Math.Abs(origCol1 - col1) < double.Epsilon && Math.Abs(origCol2 - col2) < double.Epsilon &&
                Math.Abs(origCol3 - col3) < double.Epsilon)
            {
                return;
            }

            // Save final sizes
            _col1BeforeAnimation = column1Width;
            // These values are the final star layout, restored by MyStoryboardCompleted or
            // reapplied by SettingsSizeChanged.
            _col2BeforeAnimation = column2Width;
            _col3BeforeAnimation = column3Width;

            // Set columns to auto 
            Column1Width = new GridLength(0, GridUnitType.Auto);
            // With Auto columns the grid follows the Width of the Column1 to Column3 elements,
            // which the storyboard animates; star sizing would override those widths.
            Column2Width = new GridLength(0, GridUnitType.Auto);
            Column3Width = new GridLength(0, GridUnitType.Auto);

            AnimateToWidths(origCol1, col1, origCol2, col2, origCol3, col3);
        }

        /// <summary>
        /// Builds one DoubleAnimation for each column whose target differs from its current width,
        /// on that element's Width property, lasting _animationTime seconds. Columns that already
        /// match get no animation. Only the non-null animations go into the storyboard, which is
        /// then queued.
        /// </summary>
        private void AnimateToWidths(double origCol1, double col1, double origCol2, double col2, double origCol3,
            double col3)
        {
            DoubleAnimation column1Animation = null;
            DoubleAnimation column2Animation = null;
            DoubleAnimation column3Animation = null;
            if (Math.Abs(origCol1 - col1) > double.Epsilon)
            {
                column1Animation = new DoubleAnimation(origCol1, col1, new Duration(TimeSpan.FromSeconds(_animationTime)));
                Storyboard.SetTarget(column1Animation, Column1);
                Storyboard.SetTargetProperty(column1Animation, new PropertyPath(WidthProperty));
            }
            if (Math.Abs(origCol2 - col2) > double.Epsilon)
            {
                column2Animation = new DoubleAnimation(origCol2, col2, new Duration(TimeSpan.FromSeconds(_animationTime)));
                Storyboard.SetTarget(column2Animation, Column2);
                Storyboard.SetTargetProperty(column2Animation, new PropertyPath(WidthProperty));
            }
            if (Math.Abs(origCol3 - col3) > double.Epsilon)
            {
                column3Animation = new DoubleAnimation(origCol3, col3, new Duration(TimeSpan.FromSeconds(_animationTime)));
                Storyboard.SetTarget(column3Animation, Column3);
                Storyboard.SetTargetProperty(column3Animation, new PropertyPath(WidthProperty));
            }

            // The caller has returned early when every column already matches, so at least one
            // animation exists here.
            Contract.Assume(column1Animation != null || column2Animation != null || column3Animation != null);
            var myStoryboard = new Storyboard();
            if (column1Animation != null)
            {
                myStoryboard.Children.Add(column1Animation);
            }
            if (column2Animation != null)
            {
                myStoryboard.Children.Add(column2Animation);
            }
            if (column3Animation != null)
            {
                myStoryboard.Children.Add(column3Animation);
            }

            AddStoryboardToQueue(myStoryboard, column1Animation, column2Animation, column3Animation);
        }

        /// <summary>
        /// Starts the storyboard unless it moves no column by a pixel or more, or it equals the
        /// storyboard at the head of the queue. If a storyboard is queued, that head one is stopped
        /// before the new one begins. The new entry is then enqueued, and its Completed handler
        /// later clears the queue and restores star widths.
        /// </summary>
        private void AddStoryboardToQueue(Storyboard myStoryboard, DoubleAnimation column1Animation,
            DoubleAnimation column2Animation, DoubleAnimation column3Animation)
        {
            lock (_runningStoryBoards)
            {
                var newColumn = new ColumnStoryboard(myStoryboard, column1Animation, column2Animation, column3Animation);
                if (!newColumn.IsWorthAnimating)
                {
                    // If this storyboard is not worth animating...
                    return;
                }

                ColumnStoryboard lastColumn;
                // TryPeek reads the head of the queue, the oldest entry; equality compares the
                // From and To of the columns both sides animate.
                if (_runningStoryBoards.TryPeek(out lastColumn) && lastColumn == newColumn)
                {
                    // new animation equals the last animation, don't replace
                    return;
                }

                // Each started storyboard gets the handler, so every completion restores widths
                // and empties the queue.
                myStoryboard.Completed += MyStoryboardCompleted;
                // Animation will automatically start running because WPF removes the finished storyboards from the column
                // storyboards.
                if (_runningStoryBoards.Count == 0)
                {
                    myStoryboard.Begin();
                }
                else
                {
                    lastColumn.StoryBoard.Stop();
                    myStoryboard.Begin();
                }
                _runningStoryBoards.Enqueue(new ColumnStoryboard(myStoryboard, column1Animation, column2Animation, column3Animation));
            }
        }

        private void MyStoryboardCompleted(object sender, System.EventArgs e)
        {
            // Removes the finished entry, restores the saved star widths, and then clears any
            // other queued entries. It next recomputes the selection path from ItemsSource and
            // runs UpdateSelected again with zero duration, so the columns match SelectedItem even
            // if an earlier animation was cut short. The animation time is restored at the end.
            ColumnStoryboard deStoryboard;
            _runningStoryBoards.TryDequeue(out deStoryboard);
            // Restore sizes to be auto adjusted after animations are complete
            Column1Width = _col1BeforeAnimation;
            Column2Width = _col2BeforeAnimation;
            Column3Width = _col3BeforeAnimation;

            // After animation is complete, remove all animations in queue (in the case that we broke the animations beyond
            // repair). Set the current settings path without animation to get the correct settings path. This is responsibility of 
            // SettingsPanel and in the End must be fully responsible.
            DequeueAll();
            var selectionPath = new Stack<ISettingPanelItem>();
            var col = FindColumnAndGetSelectionPath(SelectedItem, 1, ItemsSource, selectionPath);
            var currentAnimationTime = _animationTime;
            // Zero duration makes any storyboard that UpdateSelected starts finish at once instead
            // of sliding.
            _animationTime = 0;
            UpdateSelected(col, SelectedItem);
            // Drops entries queued by the instant re-layout so the queue is empty for the next
            // user change.
            DequeueAll();
            _animationTime = currentAnimationTime;
        }

        /// <summary>
        /// Empties the queue without stopping the storyboards; it only forgets them, so the next
        /// AddStoryboardToQueue call starts fresh.
        /// </summary>
        private void DequeueAll()
        {
            while (_runningStoryBoards.IsEmpty == false)
            {
                // Empty the queue
                ColumnStoryboard col;
                _runningStoryBoards.TryDequeue(out col);
            }
        }

        /// <summary>
        /// Clears columns 2 and 3 and their selections with animation off, then shows the new roots
        /// in column 1. If the current SelectedItem lies within three levels of the new tree, its
        /// path and layout are restored; otherwise the column selections stay cleared.
        /// </summary>
        private void UpdateItemsSource(IEnumerable<ISettingPanelItem> newValue)
        {
            _stopAnimate = true;
            // Reset all columns
            Column2Items = null;
            Column3Items = null;
            Column2SelectedItem = null;
            Column3SelectedItem = null;

            Column1Items = newValue;
            _stopAnimate = false;
            var selectionPath = new Stack<ISettingPanelItem>();
            var col = FindColumnAndGetSelectionPath(SelectedItem, 1, Column1Items, selectionPath);
            // A result of -1 (absent or null) or 4 and deeper is skipped, since SelectPath and the
            // layout only handle three columns.
            if (col > 0 && col < 4)
            {
                SelectPath(selectionPath);
                UpdateSelected(col, SelectedItem);
            }
        }

        #region Animations

        /// <summary>
        /// Focusing column 1 with a selection clears deeper selections without animation, then
        /// re-runs the column-1 layout so column 1 is widened again.
        /// </summary>
        private void Column1GotFocus(object sender, RoutedEventArgs e)
        {
            if (Column1SelectedItem != null)
            {
                _stopAnimate = true;
                // Clear any and all sub items (this is important when moving the map to another project
                Column2SelectedItem = null;
                Column3SelectedItem = null;
                _stopAnimate = false;
                
                UpdateSelected(1, Column1SelectedItem);
            }
        }

        /// <summary>
        /// Same as for column 1, one level down: only column 3's selection is cleared before the
        /// column-2 layout is re-applied.
        /// </summary>
        private void Column2GotFocus(object sender, RoutedEventArgs e)
        {
            if (Column2SelectedItem != null)
            {
                _stopAnimate = true;
                // Clear any and all sub items (this is important when moving the map to another project
                Column3SelectedItem = null;
                _stopAnimate = false;

                UpdateSelected(2, Column2SelectedItem);
            }
        }

        private void Column3GotFocus(object sender, RoutedEventArgs e)
        {
            // Column 3 has nothing deeper to clear, so only its layout is re-applied.
            if (Column3SelectedItem != null)
            {
                UpdateSelected(3, Column3SelectedItem);
            }
        }

        #endregion

        /// <summary>
        /// On resize, the columns jump at once to the saved star ratios recomputed for the new grid
        /// width. A resize during a running animation is ignored, and the completion handler lays
        /// out afterwards.
        /// </summary>
        private void SettingsSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_runningStoryBoards.Count > 0)
            {
                // Ignore resize for the animation, since WPF refuses to disable this
                return;
            }
            var current = _animationTime;
            _animationTime = 0;
            AnimateToWidths(Column1.ActualWidth, _col1BeforeAnimation, Column2.ActualWidth, _col2BeforeAnimation,
                Column3.ActualWidth, _col3BeforeAnimation);
            _animationTime = current;
        }

        /// <summary>
        ///     Holds a storyboard together with the animations that move the columns to their new widths
        /// </summary>
        private class ColumnStoryboard
        {
            /// <summary>
            /// Either animation may be null when that column did not need to move.
            /// </summary>
            private readonly DoubleAnimation _column1Animation;
            private readonly DoubleAnimation _column2Animation;
            private readonly DoubleAnimation _column3Animation;

            public ColumnStoryboard(Storyboard myStoryboard, DoubleAnimation column1Animation, DoubleAnimation column2Animation,
                DoubleAnimation column3Animation)
            {
                StoryBoard = myStoryboard;
                _column1Animation = column1Animation;
                _column2Animation = column2Animation;
                _column3Animation = column3Animation;
            }

            /// <summary>
            /// The storyboard holding the non-null animations; AddStoryboardToQueue stops it when a
            /// newer one starts.
            /// </summary>
            public Storyboard StoryBoard { get; private set; }

            public bool IsWorthAnimating
            {
                // If the from and the to are less than a pixel apart, just abort animation
                get
                {
                    // A column counts only when its animation exists with both From and To set and
                    // they differ by at least one pixel, for example 200 to 200.6 does not count
                    // but 200 to 201 does.
                    if (_column1Animation != null && _column1Animation.To != null && _column1Animation.From != null &&
                        Math.Abs((_column1Animation.To - _column1Animation.From).Value) >= 1.0)
                    {
                        return true;
                    }
                    if (_column2Animation != null && _column2Animation.To != null && _column2Animation.From != null &&
                        Math.Abs((_column2Animation.To - _column2Animation.From).Value) >= 1.0)
                    {
                        return true;
                    }
                    if (_column3Animation != null && _column3Animation.To != null && _column3Animation.From != null &&
                        Math.Abs((_column3Animation.To - _column3Animation.From).Value) >= 1.0)
                    {
                        return true;
                    }
                    return false;
                }
            }

            #region Generated by ReSharper. These methods fix issues that CodeCheck has
            // generated by ReSharper, used to see if an animation is equal to the last, prevents
            // 2 animations running on the same path

            public bool Equals(ColumnStoryboard other)
            {
                // Equal when the other is this instance or holds the same three animation
                // instances. Otherwise, for each column that both sides animate, From and To must
                // match. A column animated by only one side is ignored, so a storyboard moving
                // columns 1 and 3 equals one moving only column 1 with the same From and To.
                if (ReferenceEquals(other, null))
                {
                    return false;
                }
                if (ReferenceEquals(this, other))
                {
                    return true;
                }
                if (Equals(other._column1Animation, _column1Animation) && Equals(other._column2Animation, _column2Animation) &&
                    Equals(other._column3Animation, _column3Animation))
                {
                    return true;
                }
                if (_column1Animation != null && other._column1Animation != null)
                {
                    if (other._column1Animation.To != _column1Animation.To)
                    {
                        return false;
                    }
                    if (other._column1Animation.From != _column1Animation.From)
                    {
                        return false;
                    }
                }
                if (_column2Animation != null && other._column2Animation != null)
                {
                    if (other._column2Animation.To != _column2Animation.To)
                    {
                        return false;
                    }
                    if (other._column2Animation.From != _column2Animation.From)
                    {
                        return false;
                    }
                }
                if (_column3Animation != null && other._column3Animation != null)
                {
                    if (other._column3Animation.To != _column3Animation.To)
                    {
                        return false;
                    }
                    if (other._column3Animation.From != _column3Animation.From)
                    {
                        return false;
                    }
                }
                return true;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                {
                    return false;
                }
                if (ReferenceEquals(this, obj))
                {
                    return true;
                }
                // Only an exact ColumnStoryboard type is compared; other types are never equal.
                if (obj.GetType() != typeof(ColumnStoryboard))
                {
                    return false;
                }
                return Equals((ColumnStoryboard)obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Combines the animation instances' hash codes with the multiplier 397, with
                    // null contributing 0; unchecked lets the product wrap on overflow.
                    var hashCode = (_column1Animation != null ? _column1Animation.GetHashCode() : 0);
                    hashCode = (hashCode*397) ^ (_column2Animation != null ? _column2Animation.GetHashCode() : 0);
                    hashCode = (hashCode*397) ^ (_column3Animation != null ? _column3Animation.GetHashCode() : 0);
                    return hashCode;
                }
            }

            public static bool operator ==(ColumnStoryboard left, ColumnStoryboard right)
            {
                // Static object.Equals handles null on either side before calling the overridden
                // Equals.
                return Equals(left, right);
            }

            public static bool operator !=(ColumnStoryboard left, ColumnStoryboard right)
            {
                return !Equals(left, right);
            }

            #endregion
        }
    }
}
