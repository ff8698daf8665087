/*
 * Holds one results-grid row for a plot, cycle or sub-sample, with its readings kept as display
 * strings. Primary readings are set at construction or from inside the assembly. The secondary
 * values Weight2, Moisture2 and TestWeight2 notify on change and also raise a change for This, so
 * bindings on the whole row re-evaluate. Assigning a non-null DeleteCommand turns ShowDelete on.
 * Both constituent dictionaries start empty.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Input;
using GalaSoft.MvvmLight;

namespace ELBELIA.Devices.HM800
{
    public class CycleInfo : ViewModelBase
    {
        private ICommand _deleteCommand;
        private string _displayCycleNumber2;

        private bool _isSelected;
        private string _moisture2;
        private int _plotNumber;
        private bool _showDelete;
        private string _testWeight2;
        private string _weight2;

        /// <summary>
        /// Values are stored as given, with no validation. When omitted, maxSubSampleCount defaults
        /// to 255, and observer and totalObservers default to 1.
        /// </summary>
        public CycleInfo(string displayPlot,
                         string displayCycleNumber,
                         string weight,
                         string moisture,
                         string testWeight,
                         bool isFlush,
                         bool meetsMinimumWeight,
                         bool showPlotColumn,
                         int plotNumber,
                         CycleType type,
                         int maxSubSampleCount = 255,
                         int observer = 1,
                         int totalObservers = 1)
        {
            ShowPlotColumn = showPlotColumn;
            MeetsMinimumWeight = meetsMinimumWeight;

            DisplayPlot = displayPlot;
            DisplayCycleNumber = displayCycleNumber;
            Weight = weight;
            Moisture = moisture;
            TestWeight = testWeight;
            IsFlush = isFlush;

            PlotNumber = plotNumber;
            Type = type;
            MaxSubSampleCount = maxSubSampleCount;
            Observer = observer;
            TotalObservers = totalObservers;

            // Both dictionaries start empty rather than null, so readers can enumerate them
            // straight away. Their public setters can still replace them, including with null.
            Constituents = new Dictionary<string,string>();
            ReferenceConstituents = new Dictionary<string, string>();
        }

        /// <summary>
        /// Auto-properties like these raise no change notification, so a bound view sees a later
        /// internal update only if something else makes it re-read.
        /// </summary>
        public string DisplayCycleNumber { get; }

        public string Weight { get; internal set; }
        public string Moisture { get; internal set; }
        public string M2Moisture { get; internal set; }
        public string TestWeight { get; internal set; }

        public Dictionary<string, string> Constituents { get; set; }
        public Dictionary<string, string> ReferenceConstituents { get; set; }

        public string DisplayPlot { get; internal set; }
        public bool IsFlush { get; }
        public bool MeetsMinimumWeight { get; private set; }
        public bool ShowPlotColumn { get; private set; }
        public int MaxSubSampleCount { get; private set; }

        public int PlotNumber
        {
            get { return _plotNumber; }
            set { Set(ref _plotNumber, value); }
        }

        public int Observer { get; set; }
        public int TotalObservers { get; set; }

        public CycleType Type { get; }

        /// <summary>
        /// Returns the row itself so a binding, template or converter can take the whole object.
        /// Raising a change for This makes those bindings read the row again.
        /// </summary>
        public CycleInfo This => this;

        /// <summary>
        /// Rows that are not flushes show an empty string.
        /// </summary>
        public string FlushString => IsFlush ? ELBELIA.Alta.Properties.Resource.CycleInfo_FlushString__Flush_ : string.Empty;

        public string DisplayCycleNumber2
        {
            get { return _displayCycleNumber2; }
            set { Set(ref _displayCycleNumber2, value); }
        }

        public string Weight2
        {
            get { return _weight2; }
            set
            {
                // Set returns true only when the new value differs from the old one, so Invalidate
                // runs only on a real change.
                if (Set(ref _weight2, value))
                {
                    Invalidate();
                }
            }
        }

        public string Moisture2
        {
            get { return _moisture2; }
            set
            {
                if (Set(ref _moisture2, value))
                {
                    Invalidate();
                }
            }
        }

        public string TestWeight2
        {
            get { return _testWeight2; }
            set
            {
                if (Set(ref _testWeight2, value))
                {
                    Invalidate();
                }
            }
        }

        public string OscF { get; internal set; }

        public string OscV { get; internal set; }
        public string ProbeTemperature { get; internal set; }

        public string Timestamp { get; internal set; }

        public string MoistureVoltage { get; internal set; }
        
        public bool IsSelected
        {
            get { return _isSelected; }
            set { Set(ref _isSelected, value); }
        }

        public ICommand DeleteCommand
        {
            get { return _deleteCommand; }
            set
            {
                if (Set(ref _deleteCommand, value))
                {
                    // ShowDelete switches on for a non-null command, but setting the command back
                    // to null leaves ShowDelete as it was.
                    if(value != null)
                        ShowDelete = true;
                }
            }
        }

        public bool ShowDelete
        {
            get { return _showDelete; }
            set { Set(ref _showDelete, value); }
        }

        public void Invalidate()
        {
            // The expression overload takes the property name "This" from the lambda, which
            // updates every binding that targets the row object.
            RaisePropertyChanged(() => This);
        }

        public enum CycleType
        {
            Plot,
            Cycle,
            SubSample
        }
    }

}
