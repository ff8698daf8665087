/*
 * Extends the chart library's SimpleDataset with a nullable copy of the y values, so blank points
 * can be told apart from real ones. Each add method writes both stores, then hands
 * NotifyDatasetUpdate to the application's InvokeOnUI, which raises DatasetUpdated. Deleting
 * removes the point from both stores and logs a failure rather than throwing it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using com.quinncurtis.chart2dwpf;
using JS.Common.Logging;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Alta.Graphing
{
    public class GraphDataset : SimpleDataset
    {
        public delegate void VisibilityChangedEventArgs(GraphDataset sender, Visibility newVisibility);
        public event VisibilityChangedEventArgs VisibilityChanged;

        public event EventHandler DatasetUpdated;

        public new ChartAttribute ChartAttributes { get; private set; }

        private Visibility _visibility;
        /// <summary>
        /// One entry per point, in step with the base y data; blank points are null here.
        /// </summary>
        private readonly List<double?> _yValues;
        private readonly Microsoft.Extensions.Logging.ILogger _logger;


        public GraphDataset(string sname, double[] x, double[] y, ChartAttribute attributes)
            : base(sname, x, y)
        {
            ChartAttributes = attributes;
            MaximumDisparity = double.MaxValue;
            _yValues = new List<double?>();
            foreach (var d in y)
            {
                _yValues.Add(d);
            }
        }

        public GraphDataset(string sname, double[] x, double[] y, ChartAttribute attributes, double maximumDisparity)
            : this(sname, x, y, attributes)
        {
            ChartAttributes = attributes;
            MaximumDisparity = maximumDisparity;
        }

        /// <summary>
        /// The program's form: the logger takes the errors this dataset reports.
        /// </summary>
        public GraphDataset(string sname, double[] x, double[] y, ChartAttribute attributes, Microsoft.Extensions.Logging.ILogger logger)
            : this(sname, x, y, attributes)
        {
            _logger = logger;
        }

        public Visibility Visibility
        {
            get { return _visibility; }
            // Raises VisibilityChanged on every set, even when the value is unchanged.
            set { _visibility = value; if (VisibilityChanged != null) VisibilityChanged(this, _visibility); }
        }

        public IList<string> LabelsList { get; set; }

        public double MaximumDisparity { get; set; }

        public void AddDataPoint(double x, double y)
        {
            _yValues.Add(y);
            // Only the base x is shifted: with XOffset 5, AddDataPoint(2, 8) stores x 7 in the
            // base and 8 in the list.
            base.AddDataPoint(x + XOffset, y);
            NotifyDispatcherUpdate();
        }

        private void NotifyDatasetUpdate()
        {
            var handler = DatasetUpdated;
            handler?.Invoke(this, EventArgs.Empty);
        }

        public void AddDataPoint(string plotX, double y)
        {
            _yValues.Add(y);
            // With 3 points and XOffset 0 the new x is 4. Only this overload adds labels, so
            // LabelsList matches the points only if every point came in this way.
            base.AddDataPoint(base.XData.Length + XOffset + 1 , y);
            if (LabelsList == null)
            {
                LabelsList = new List<string>();
            }

            LabelsList.Add(plotX);
            NotifyDispatcherUpdate();
        }

        private void NotifyDispatcherUpdate()
        {
            var app = Application.Current;
            app.InvokeOnUI(NotifyDatasetUpdate);
        }

        public double XOffset { get; set; }

        public void AddBlankDataPoint()
        {
            _yValues.Add(null);
            // The base stores double.MaxValue where the nullable list stores null.
            base.AddDataPoint(base.XData.Length + XOffset + 1, double.MaxValue);
            NotifyDispatcherUpdate();
        }

        public void DeleteDataPoint(int index)
        {
            try
            {
                // The list goes first, so a bad index throws before the base is touched; the catch
                // logs it and nothing escapes. Deleting raises no DatasetUpdated.
                _yValues.RemoveAt(index);
                base.DeleteDataPoint(index);
            }
            catch (Exception ex)
            {
                if (_logger != null) { Microsoft.Extensions.Logging.LoggerExtensions.LogError(_logger, ex, ex.Message); }
                else { ErrorLogger.Error(ex.Message, ex); }
            }
        }

        public ReadOnlyCollection<double?> GetYDataList()
        {
            // Wraps the live list, so points added later show through it.
            return new ReadOnlyCollection<double?>(_yValues);
        }

    }
}
