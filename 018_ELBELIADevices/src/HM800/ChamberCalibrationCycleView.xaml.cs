/*
 * Builds the columns of a calibration-cycle table at run time from the attached
 * ChamberCalibrationCycleViewModel: a header row in TopGrid and a matching row template for
 * CycleDataItemsControl. InvalidateGridColumns decides which columns exist, and AddDynamicColumn
 * places their headers. RebuildItemTemplate turns the same column list into a DataTemplate for
 * each row. RedistributeGridColumns then gives every header and row column one equal width, on
 * resizes and, through a flag, after the rows change. Changes to the view model's flags or
 * constituent list rebuild everything, and new cycle data scrolls the list to its end.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.VectorImages;
using ELBELIA.Devices.Plugin.H2.ViewModels;
using ELBELIA.Devices.Plugin.H2.Views;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Devices.HM800
{
    public partial class ChamberCalibrationCycleView : UserControl, IView
    {
        /// <summary>
        /// One table column: the factory for the cell placed in each row, the header grid column,
        /// and the header element shown above it.
        /// </summary>
        class DynamicColumn
        {
            public FrameworkElementFactory CycleItem { get; set; }
            public ColumnDefinition Definition { get; set; }
            public UIElement Header { get; set; }
        }

        /// <summary>
        /// Columns currently added to TopGrid, in display order. The list is cleared and refilled
        /// on every rebuild, so the old headers can be found and removed.
        /// </summary>
        private readonly List<DynamicColumn> _dynamicColumns = new List<DynamicColumn>();
        /// <summary>
        /// Set when the row collection changes, and cleared after the next layout pass has re-split
        /// the column widths.
        /// </summary>
        private bool _gridResizePending;

        public ChamberCalibrationCycleView()
        {
            DataContextChanged += OnDataContextChanged;

            InitializeComponent();

            // Does nothing unless the DataContext is already a ChamberCalibrationCycleViewModel;
            // otherwise the DataContextChanged handler builds the columns later.
            InvalidateGridColumns();
            (CycleDataItemsControl.Items as INotifyCollectionChanged).CollectionChanged += OnCycleDataChanged;
            CycleDataItemsControl.LayoutUpdated += OnCycleDataLayoutUpdated;
        }

        private void OnCycleDataLayoutUpdated(object sender, EventArgs e)
        {
            // Widths are applied on a layout pass rather than in the collection handler, so that
            // the containers for new rows can be found. Clearing the flag stops this from running
            // again on every later LayoutUpdated.
            if (_gridResizePending)
            {
                RedistributeGridColumns();
                _gridResizePending = false;
            }
        }

        private void OnCycleDataChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _gridResizePending = true;
        }

        private void InvalidateGridColumns()
        {
            // When no such view model is attached, the existing columns are left untouched.
            if (DataContext is ChamberCalibrationCycleViewModel vm)
            {
                // Earlier dynamic headers and definitions are taken out first; without this, each
                // rebuild would add a second copy of every column.
                foreach (var kvp in _dynamicColumns)
                {
                    TopGrid.ColumnDefinitions.Remove(kvp.Definition);
                    TopGrid.Children.Remove(kvp.Header);
                }

                _dynamicColumns.Clear();

                // A voltage text column bound to DisplayPlot appears only for moisture units that
                // have no constituents yet.
                if (vm.HasMoisture && !vm.ConstituentEntryViewModels.Any())
                {
                    AddDynamicColumn(CreateTextColumn("DisplayPlot", null, "Volt"));
                }

                // Column order is fixed: optional voltage, weight, moisture (with Moisture2 as its
                // reference), M2 moisture, test weight, then one column per constituent.
                AddDynamicColumn(
                    CreateImageColumn("Weight", null, Brushes.LimeGreen, new Weight()));

                if (vm.HasMoisture)
                {
                    AddDynamicColumn(
                        CreateImageColumn("Moisture", "Moisture2", Brushes.DodgerBlue, new Moisture()));
                }

                if (vm.HasM2Moisture)
                {
                    AddDynamicColumn(CreateImageColumn("Moisture", null, Brushes.DodgerBlue, new Moisture()));
                }

                if (vm.HasTestWeight)
                {
                    AddDynamicColumn(
                        CreateImageColumn("TestWeight", null, Brushes.DarkOrange, new TestWeight()));
                }

                foreach (var ev in vm.ConstituentEntryViewModels)
                {
                    // Constituent values bind through an indexer keyed by the lower-cased display
                    // name. For example, a constituent named "Protein" binds Constituents[protein]
                    // and ReferenceConstituents[protein], while its header still reads "Protein".
                    AddDynamicColumn(CreateTextColumn($"Constituents[{ev.DisplayName.ToLowerInvariant()}]",
                        $"ReferenceConstituents[{ev.DisplayName.ToLowerInvariant()}]", ev.DisplayName));
                }

                // The template is rebuilt only after the column list is final, because it reads
                // each column's cell factory and the column count.
                RebuildItemTemplate();
                RedistributeGridColumns();
            }
        }

        private void RebuildItemTemplate()
        {
            // Each row is a CycleDataRow wrapping a Grid. Column 0 holds the cycle number, and
            // dynamic column n sits in grid column n, matching the header positions set by
            // AddDynamicColumn.
            var dataTemplate = new DataTemplate();

            var root = new FrameworkElementFactory(typeof(CycleDataRow));
            var innerGrid = new FrameworkElementFactory(typeof(Grid));

            innerGrid.SetValue(Grid.IsSharedSizeScopeProperty, true);

            var templateCycleNumberColumn = new FrameworkElementFactory(typeof(ColumnDefinition));
            templateCycleNumberColumn.SetValue(ColumnDefinition.WidthProperty,
                new GridLength(1, GridUnitType.Star));
            templateCycleNumberColumn.SetValue(ColumnDefinition.SharedSizeGroupProperty, "Col0");
            innerGrid.AppendChild(templateCycleNumberColumn);

            var cycleNumberItem = new FrameworkElementFactory(typeof(CycleDataCycleNumberCell));
            cycleNumberItem.SetValue(Grid.ColumnProperty, 0);
            innerGrid.AppendChild(cycleNumberItem);

            // Starting width for each row column: the header width minus 25, split over the
            // dynamic columns plus the cycle-number column, and floored at 0 before first layout.
            // For example, ActualWidth 825 with 3 dynamic columns gives (825 - 25) / 4 = 200.
            var initialWidth = Math.Max(0.0, (TopGrid.ActualWidth - 25) / (_dynamicColumns.Count + 1));

            var col = 1;
            foreach (var columns in _dynamicColumns)
            {
                var templateCol = new FrameworkElementFactory(typeof(ColumnDefinition));
                templateCol.SetValue(ColumnDefinition.SharedSizeGroupProperty, $"Col{col}");
                templateCol.SetValue(ColumnDefinition.WidthProperty, new GridLength(initialWidth));

                innerGrid.AppendChild(templateCol);
                // col++ places the stored cell factories in grid columns 1, 2, 3 and so on, in
                // list order.
                columns.CycleItem.SetValue(Grid.ColumnProperty, col++);
                innerGrid.AppendChild(columns.CycleItem);
            }

            root.AppendChild(innerGrid);

            dataTemplate.VisualTree = root;
            // Assigning a new template makes the ItemsControl regenerate its rows with the new set
            // of columns.
            CycleDataItemsControl.ItemTemplate = dataTemplate;
        }

        private void RedistributeGridColumns()
        {
            // Every header column, fixed or dynamic, gets the same width: the grid width less 25,
            // divided by its column count. With ActualWidth 625 and 6 columns, each gets 100; a
            // width below 25 clamps to 0.
            var width = Math.Max(0.0, (TopGrid.ActualWidth - 25) / TopGrid.ColumnDefinitions.Count);

            foreach (var col in TopGrid.ColumnDefinitions)
            {
                col.Width = new GridLength(width);
            }
            
            // Each row's inner grid is given the same per-column width, so its cells line up under
            // the headers.
            for (var rowIndex = 0; rowIndex < CycleDataItemsControl.Items.Count; rowIndex++)
            {
                var presenter = (ContentPresenter) CycleDataItemsControl.ItemContainerGenerator.ContainerFromIndex(rowIndex);

                // Rows without a generated container, not yet measured, or without a visual child
                // are skipped and keep their template widths until a later pass.
                if (presenter == null || presenter.ActualWidth <= 0 || VisualTreeHelper.GetChildrenCount(presenter) <= 0)
                {
                    continue;
                }
                
                // The container's first visual child is expected to be the CycleDataRow from the
                // item template, whose Content is the row Grid.
                if (VisualTreeHelper.GetChild(presenter, 0) is CycleDataRow row && row.Content is Grid contentGrid)
                {
                    foreach (var col in contentGrid.ColumnDefinitions)
                    {
                        col.Width = new GridLength(width);
                    }
                }
            }
        }

        private void AddDynamicColumn(DynamicColumn column)
        {
            _dynamicColumns.Add(column);
            // The index is taken after the add, so the first dynamic header lands in grid column
            // 1, leaving column 0, which the row template uses for the cycle number.
            var index = _dynamicColumns.Count;
            column.Definition.SharedSizeGroup = "Col0";
            Grid.SetColumn(column.Header, index);
            TopGrid.ColumnDefinitions.Add(column.Definition);
            TopGrid.Children.Add(column.Header);
        }

        private DynamicColumn CreateImageColumn(string binding, string referenceBinding, Brush foreground,
            UserControl icon)
        {
            var cycleDataItem = new FrameworkElementFactory(typeof(CycleDataItem));
            // The path is resolved against each row item, because this factory becomes part of the
            // item template.
            cycleDataItem.SetBinding(CycleDataItem.ValueProperty, new Binding(binding));
            cycleDataItem.SetValue(Control.ForegroundProperty, foreground);
            cycleDataItem.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Stretch);

            if (referenceBinding != null)
            {
                cycleDataItem.SetBinding(CycleDataItem.ReferenceValueProperty, new Binding(referenceBinding));
            }

            if (referenceBinding != null)
            {
                cycleDataItem.SetBinding(CycleDataItem.ReferenceValueProperty, new Binding(referenceBinding));
            }
            else
            {
                cycleDataItem.SetValue(CycleDataItem.ReferenceValueProperty, string.Empty);
            }

            // The header icon takes the same brush as the cell values, with height 24 and a
            // 10-unit margin.
            icon.Foreground = foreground;
            icon.Height = 24;
            icon.Margin = new Thickness(10);

            var defn = new ColumnDefinition();
            defn.Width = new GridLength(1, GridUnitType.Star);

            return new DynamicColumn()
            {
                CycleItem = cycleDataItem,
                Definition = defn,
                Header = icon
            };
        }

        /// <summary>
        /// Works like CreateImageColumn but with black values and a size-18 text header. It is
        /// static because it touches no instance state.
        /// </summary>
        private static DynamicColumn CreateTextColumn(string binding, string referenceBinding, string text)
        {
            var cycleDataItem = new FrameworkElementFactory(typeof(CycleDataItem));
            cycleDataItem.SetBinding(CycleDataItem.ValueProperty, new Binding(binding));
            cycleDataItem.SetValue(Control.ForegroundProperty, Brushes.Black);
            cycleDataItem.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Stretch);

            if (referenceBinding != null)
            {
                cycleDataItem.SetBinding(CycleDataItem.ReferenceValueProperty, new Binding(referenceBinding));
            }
            else
            {
                // Without a reference path, the reference value is set to an empty string.
                cycleDataItem.SetValue(CycleDataItem.ReferenceValueProperty, string.Empty);
            }

            var head = new TextBlock();
            head.Text = text;
            head.HorizontalAlignment = HorizontalAlignment.Center;
            head.VerticalAlignment = VerticalAlignment.Center;
            head.FontSize = 18;
            head.Padding = new Thickness(5, 0, 5, 0);

            var defn = new ColumnDefinition();
            defn.Width = new GridLength(1, GridUnitType.Star);
            
            return new DynamicColumn()
            {
                CycleItem = cycleDataItem,
                Definition = defn,
                Header = head
            };
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Columns are rebuilt first, so the header and template match the new view model
            // before its events are hooked.
            InvalidateGridColumns();
            if (DataContext is ChamberCalibrationCycleViewModel vm)
            {
                // Adding or removing a constituent changes which columns exist, so it triggers a
                // full rebuild.
                vm.ConstituentEntryViewModels.CollectionChanged += OnConstituentsChanged;

                // Each change to the cycle data scrolls the list to its newest row; the scroll is
                // requested through BeginInvokeOnUI.
                vm.CycleData.CollectionChanged += (o, args) => Application.Current.BeginInvokeOnUI(() =>
                {
                    ScrollViewer.ScrollToEnd();
                });

                vm.PropertyChanged += ChamberVm_PropertyChanged;
            }
        }

        private void ChamberVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the three flags that decide which columns exist trigger a rebuild; changes to
            // other properties are ignored.
            if (e.PropertyName == nameof(ChamberCalibrationCycleViewModel.HasMoisture) ||
                e.PropertyName == nameof(ChamberCalibrationCycleViewModel.HasM2Moisture) ||
                e.PropertyName == nameof(ChamberCalibrationCycleViewModel.HasTestWeight))
            {
                // The rebuild edits TopGrid and the item template, so it is routed through
                // BeginInvokeOnUI.
                Application.Current.BeginInvokeOnUI(() => InvalidateGridColumns());
            }
        }

        private void OnConstituentsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            InvalidateGridColumns();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The scroll-bar margin is set before the widths are re-split for the new size.
            InvalidateColumnOffsets();
            RedistributeGridColumns();
        }

        private void InvalidateColumnOffsets()
        {
            // When the vertical scroll bar shows, the header gets a right margin equal to the
            // bar's width (ScrollViewer width minus viewport), e.g. 800 - 783 = 17, so the header
            // columns stay aligned with the narrowed rows.
            if (ScrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                TopGrid.Margin = new Thickness(0, 0,
                    ScrollViewer.ActualWidth - ScrollViewer.ViewportWidth, 0);
            }
            else
            {
                TopGrid.Margin = new Thickness(0);
            }
        }
    }
}
