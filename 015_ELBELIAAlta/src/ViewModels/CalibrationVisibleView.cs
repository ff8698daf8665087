namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// Which part of the calibration wizard is shown.
    /// </summary>
    public enum CalibrationVisibleView
    {
        None,
        Loading,
        Calibration,
        Diagnostics,
        Error
    }
}
