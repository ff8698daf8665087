/*
 * Builds the view from the bound datasource collection: the header grid gets one plot header per
 * distinct plot position, and the main grid gets one inner grid per plot holding a cell view per
 * datasource. The dependency property is bound to the view model's Datasources, and UpdateForm
 * runs whenever that value or the DataContext changes. Plot headers are cached in _plotHeaders and
 * reused across updates, trimmed when there are fewer plots, while the main grid's contents are
 * rebuilt every time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ELBELIA.Alta.Views;

namespace ELBELIA.Devices.HM800
{
    public partial class RealTimeDataView : IView
    {
        public static readonly DependencyProperty RealTimeDatasourcesProperty =
            DependencyProperty.Register("RealTimeDatasources", typeof(IEnumerable<RealTimeDatasource>), typeof(RealTimeDataView),
            new PropertyMetadata(default(IEnumerable<RealTimeDatasource>), OnPropertyChanged));

        /// <summary>
        /// Kept in step with HeaderGrid's children and columns, so index n is the header for plot
        /// number n.
        /// </summary>
        private readonly IList<RealTimeDataPlotHeader> _plotHeaders = new List<RealTimeDataPlotHeader>();

        public RealTimeDataView()
        {
            InitializeComponent();

            SetBinding(RealTimeDatasourcesProperty, new Binding(ApplicationExtensions.GetPropertyName<RealTimeDataViewModel>(v => v.Datasources)));
            // A DataContext change rebuilds as well, so one change can run UpdateForm twice, once
            // from here and once from the binding's value change.
            DataContextChanged += OnDataContextChanged;

            // Marks both elements as shared-size scopes, so SharedSizeGroup columns within them
            // are sized together.
            Grid.SetIsSharedSizeScope(this, true);
            Grid.SetIsSharedSizeScope(MainGrid, true);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateForm();
        }

        public IEnumerable<RealTimeDatasource> RealTimeDatasources
        {
            get => (IEnumerable<RealTimeDatasource>)GetValue(RealTimeDatasourcesProperty);
            set => SetValue(RealTimeDatasourcesProperty, value);
        }

        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (RealTimeDataView)d;
            if (e.Property.Equals(RealTimeDatasourcesProperty))
                view.UpdateForm();
        }

        private void UpdateForm()
        {
            // A null or empty source clears both grids, including the cached column definitions
            // and plot headers.
            if (RealTimeDatasources == null || !RealTimeDatasources.Any())
            {
                _plotHeaders.Clear();
                MainGrid.Children.Clear();
                HeaderGrid.Children.Clear();
                MainGrid.ColumnDefinitions.Clear();
                HeaderGrid.ColumnDefinitions.Clear();
                return;
            }

            var rtds = RealTimeDatasources.ToList();

            // Groups datasources by DisplayPlotPosition, and a null position goes under the
            // empty-string key along with any "" position; "A", "A", null, "B" gives three plots
            // holding 2, 1 and 1 datasources, numbered in the dictionary's enumeration order.
            var plotRtds = new Dictionary<string, List<RealTimeDatasource>>();

            foreach (var rtd in rtds)
            {
                if (rtd.DisplayPlotPosition != null)
                {
                    if (plotRtds.ContainsKey(rtd.DisplayPlotPosition))
                        plotRtds[rtd.DisplayPlotPosition].Add(rtd);
                    else
                        plotRtds.Add(rtd.DisplayPlotPosition, new List<RealTimeDatasource> { rtd });
                }
                else if (plotRtds.ContainsKey(string.Empty))
                    plotRtds[string.Empty].Add(rtd);
                else
                    plotRtds.Add(string.Empty, new List<RealTimeDatasource> { rtd });
            }

            // Removes trailing headers with their header and main columns until one remains per
            // plot, so 4 cached headers and 2 plots remove 2.
            while (_plotHeaders.Count > plotRtds.Count)
            {
                HeaderGrid.Children.Remove(_plotHeaders.Last());
                HeaderGrid.ColumnDefinitions.Remove(HeaderGrid.ColumnDefinitions.Last());
                MainGrid.ColumnDefinitions.Remove(MainGrid.ColumnDefinitions.Last());
                _plotHeaders.Remove(_plotHeaders.Last());
            }

            MainGrid.Children.Clear();
            MainGrid.ColumnDefinitions.Clear();

            var plotNumber = 0;
            foreach (var plotRtd in plotRtds)
            {
                // True when no cached header exists at this index yet, so a new one is appended
                // together with its header column.
                if (_plotHeaders.Count - 1 < plotNumber)
                {
                    var plotHeader = new RealTimeDataPlotHeader
                    {
                        // ReSharper disable once PossibleMultipleEnumeration
                        DataContext = plotRtd.Value.First()
                    };
                    _plotHeaders.Add(plotHeader);

                    HeaderGrid.Children.Add(plotHeader);
                    HeaderGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    Grid.SetColumn(plotHeader, plotNumber);
                }
                else
                {
                    // A reused header only gets the plot's first datasource as its new
                    // DataContext.
                    _plotHeaders[plotNumber].DataContext = plotRtd.Value.First();
                }

                // Each datasource in the plot gets an equal-width column in the plot's own grid.
                var grid = new Grid();

                var rtdViewNumber = 0;
                foreach (var rtd in plotRtd.Value)
                {
                    var cellView = new RealTimeDatasourceView
                    {
                        DataContext = rtd
                    };

                    grid.ColumnDefinitions.Add(new ColumnDefinition());

                    grid.Children.Add(cellView);
                    Grid.SetColumn(cellView, rtdViewNumber);

                    rtdViewNumber++;
                }

                MainGrid.Children.Add(grid);
                MainGrid.ColumnDefinitions.Add(new ColumnDefinition());

                Grid.SetColumn(grid, plotNumber);
                Grid.SetRow(grid, 1);

                // Each plot after the first adds a right-aligned divider in the previous plot's
                // column, marking the boundary, so N plots get N − 1 dividers.
                if (plotNumber > 0)
                {
                    var dividerBorder = new Border
                    {
                        Width = 2,
                        Background = Brushes.DimGray,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        BorderBrush = Brushes.White, BorderThickness = new Thickness(1, 0, 0, 0), Opacity = .6
                    };
                    Grid.SetColumn(dividerBorder, plotNumber - 1);
                    MainGrid.Children.Add(dividerBorder);
                }

                plotNumber++;
            }
        }
    }
}
