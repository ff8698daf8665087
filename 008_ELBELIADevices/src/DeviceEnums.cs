using System;

namespace ELBELIA.Devices
{
    /// <summary>
    /// How a plot collector collects plots.
    /// </summary>
    public enum CollectionMode
    {
        None,
        Normal,
        Standard,
        Legacy,
        Advanced,
        Harvest,
        Plot,
        PlotCollection,
        Strip,
        StripPlot,
        Flush,
        Glean,
        Manual,
        Auto,
        Diagnostic,
        Calibration,
        Verification,
        Subsample,
        SampleCollection,
        HopperAndSubSampler,
        SemiCont,
        OnePlusOne,
        MassFlow,
        Shake,
        Trip,
        Arm,
        Level,
        Weight,
        Point,
        TimePointEntry,
        IndividualCycle,
        Sequential
    }

    /// <summary>
    /// How a grain gage obtains its test weight.
    /// </summary>
    public enum TestWeightType
    {
        None,
        NotSupported,
        Unavailable,
        Auto,
        Voltage,
        Analog,
        Raw,
        Direct,
        Calculated,
        Constant,
        Volumetric,
        Internal,
        External,
        OnBoard,
        Stationary,
        ContinuousProcess,
        HopperAndSubSampler,
        EM,
        W1,
        GrainWizard,
        BushelTub
    }

    /// <summary>
    /// What a cycle request made while a cycle runs does: wait for a manual request, offer to
    /// abort, abort on a mode change, or queue automatically.
    /// </summary>
    public enum CycleQueuingMode
    {
        ManualRequest,
        PromptToAbort,
        AbortOnModeChange,
        Automatically
    }

    /// <summary>
    /// The state of a set of DSP tilt calibration coefficients.
    /// </summary>
    public enum CalibrationStatus
    {
        Unknown,
        Uncalibrated,
        Calibrated,
        IsCalibrated = Calibrated,
        Suspect,
        Invalid
    }

    /// <summary>
    /// The kinds of tare a grain gage performs.
    /// </summary>
    public enum TareType
    {
        Weight,
        Moisture,
        TestWeight,
        LevelDetect
    }

    /// <summary>
    /// Whether a moisture reading is needed.
    /// </summary>
    public enum MoistureRequirementType
    {
        NotRequired,
        Required,
        Recoverable,
        Never,
        Electromagnetic
    }

    /// <summary>
    /// Kind of grain gage data (per plot, cycle or sub-cycle).
    /// </summary>
    public enum GrainGageDataType
    {
        Plot,
        Default = Plot,
        PlotSummary = Plot,
        Cycle,
        Final = Cycle,
        Full = Cycle,
        SubCycle,
        Sub = SubCycle,
        SubSampleData = SubCycle,
        LoadCell = SubCycle,
        Moisture,
        PrimaryMoisture
    }

    /// <summary>
    /// Locks that hold back the start of a cycle or plot.
    /// </summary>
    [Flags]
    public enum CycleLock
    {
        None = 0,
        Evacuation = 1,
        CycleStart = 2,
        PlotStart = 4,
        CycleEvac = 8,
        Evac = Evacuation,
        EvacDelay = Evacuation,
        StartCycle = CycleStart,
        StartPlot = PlotStart,
        LockCycleEvac = CycleEvac,
        SubSampleDelay = CycleEvac
    }

    /// <summary>
    /// How values of several cycles are combined into one plot value.
    /// </summary>
    public enum AggregationMode
    {
        Average,
        Sum,
        First
    }

    /// <summary>
    /// Grain model used by the M2 moisture calculation; the numbers are the device's.
    /// </summary>
    public enum GrainModel
    {
        [InvariantName("Unknown")]
        Unknown = -1,

        [InvariantName("None")]
        None = 0,

        NotDefined = None,

        NotConfigured = None,

        Unselected = None,

        AllInvalid = None,

        Low = None,

        [InvariantName("BaseGrain")]
        BaseGrain = 1
    }
}
