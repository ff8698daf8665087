/*
 * Code-behind for a WPF view that lays out real-time data sources in columns, one column per plot
 * position. RealTimeDatasources is bound to the view model's Datasources, and changes to it or to
 * DataContext call UpdateForm. UpdateForm groups the sources, keeps one header per group in
 * HeaderGrid, and rebuilds MainGrid with a nested grid per group. Headers are reused across
 * updates with only their DataContext swapped, while MainGrid content is recreated every time.
 */
using ELBELIA.Alta.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Devices.HM800
{
    public partial class RealTimeDataView : IView
    {
        /// <summary>
        /// The default value is null, and OnPropertyChanged is registered as the change callback so
        /// that every new value rebuilds the layout.
        /// </summary>
        public static readonly DependencyProperty RealTimeDatasourcesProperty =
            DependencyProperty.Register("RealTimeDatasources", typeof (IEnumerable<RealTimeDatasource>),
                typeof (RealTimeDataView), new PropertyMetadata(null, OnPropertyChanged));

        /// <summary>
        /// Header i sits in HeaderGrid column i and matches the i-th group of the latest update, so
        /// this list's length is the number of header columns.
        /// </summary>
        private readonly IList<RealTimeDataPlotHeader> _plotHeaders = new List<RealTimeDataPlotHeader>(); 

        public RealTimeDataView()
        {
            InitializeComponent();
            // The binding path comes from the lambda and resolves against the DataContext, which
            // is why a DataContext change also triggers an update.
            SetBinding(RealTimeDatasourcesProperty,
                new Binding(ApplicationExtensions.GetPropertyName<RealTimeDataViewModel>(v => v.Datasources)));
            DataContextChanged += OnDataContextChanged;
            // Shared size scopes on the view and on MainGrid let columns inside them with the same
            // SharedSizeGroup share widths.
            Grid.SetIsSharedSizeScope(this, true);
            Grid.SetIsSharedSizeScope(MainGrid, true);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateForm();
        }

        public IEnumerable<RealTimeDatasource> RealTimeDatasources
        {
            get { return (IEnumerable<RealTimeDatasource>) GetValue(RealTimeDatasourcesProperty); }
            set { SetValue(RealTimeDatasourcesProperty, value); }
        }

        static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RealTimeDataView view = (RealTimeDataView) d;
            if (e.Property.Equals(RealTimeDatasourcesProperty))
            {
                view.UpdateForm();
            }
        }

        private void UpdateForm()
        {
            // With no data sources, both grids are emptied. The header list is cleared too,
            // so the next update creates its headers again.
            if (RealTimeDatasources == null || !RealTimeDatasources.Any())
            {
                _plotHeaders.Clear();
                MainGrid.Children.Clear();
                HeaderGrid.Children.Clear();
                MainGrid.ColumnDefinitions.Clear();
                HeaderGrid.ColumnDefinitions.Clear();
                return;
            }
            List<RealTimeDatasource> datasources = RealTimeDatasources.ToList();

            // Group per plots
            Dictionary<string, List<RealTimeDatasource>> plots = new Dictionary<string, List<RealTimeDatasource>>();
            // Sources with no DisplayPlotPosition share the empty-string group. For example,
            // positions "A", null, "A" give "A" with the first and third sources and "" with the
            // second.
            foreach (RealTimeDatasource datasource in datasources)
            {
                if (datasource.DisplayPlotPosition != null)
                {
                    if (plots.ContainsKey(datasource.DisplayPlotPosition))
                    {
                        plots[datasource.DisplayPlotPosition].Add(datasource);
                    } 
                    else
                    {
                        plots.Add(datasource.DisplayPlotPosition, new List<RealTimeDatasource>() { datasource });
                    }
                }
                else 
                {
                    if (plots.ContainsKey(string.Empty))
                    {
                        plots[string.Empty].Add(datasource);
                    }
                    else
                    {
                        plots.Add(string.Empty, new List<RealTimeDatasource>() { datasource });
                    }
                }
            }

            // Update headers
            while (_plotHeaders.Count > plots.Count)
            {
                HeaderGrid.Children.Remove(_plotHeaders.Last());
                HeaderGrid.ColumnDefinitions.Remove(HeaderGrid.ColumnDefinitions.Last());
                MainGrid.ColumnDefinitions.Remove(MainGrid.ColumnDefinitions.Last());
                _plotHeaders.Remove(_plotHeaders.Last());
            }
            MainGrid.Children.Clear();
            MainGrid.ColumnDefinitions.Clear();
            
            int plotIndex = 0;
            foreach (KeyValuePair<string, List<RealTimeDatasource>> plot in plots)
            {
                // A new header is created only when this group's index is past the existing
                // headers, and it takes the group's first source as its DataContext.
                if (_plotHeaders.Count - 1 < plotIndex)
                {
                    RealTimeDataPlotHeader header = new RealTimeDataPlotHeader()
                    {
                        DataContext = plot.Value.First()
                    };
                    _plotHeaders.Add(header);
                    HeaderGrid.Children.Add(header);
                    HeaderGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    Grid.SetColumn(header, plotIndex);
                }
                else
                {
                    _plotHeaders[plotIndex].DataContext = plot.Value.First();
                }

                // Populate RealTimeGrid
                Grid g = new Grid();
                int datasourceIndex = 0;
                foreach (RealTimeDatasource datasource in plot.Value)
                {
                    RealTimeDatasourceView view = new RealTimeDatasourceView() { DataContext = datasource };
                    g.ColumnDefinitions.Add(new ColumnDefinition());
                    g.Children.Add(view);
                    Grid.SetColumn(view, datasourceIndex);
                    datasourceIndex++;
                }

                MainGrid.Children.Add(g);
                MainGrid.ColumnDefinitions.Add(new ColumnDefinition());
                Grid.SetColumn(g, plotIndex);
                Grid.SetRow(g, 1);
                // Each plot after the first adds a separator placed in the previous column and
                // aligned right, so it sits on the boundary between the two plots; three plots
                // give lines in columns 0 and 1.
                if (plotIndex > 0)
                {
                    Border line = new Border()
                    {
                        Width = 2,
                        Background = Brushes.DimGray,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        BorderBrush = Brushes.White,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        Opacity = 0.6
                    };
                    Grid.SetColumn(line, plotIndex - 1);
                    MainGrid.Children.Add(line);
                }
                plotIndex++;
            }
        }
    }
}
