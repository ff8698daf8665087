namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// The part of a date the ten-key pad is editing.
/// </summary>
public enum DateElement
{
    None,
    Day,
    Month,
    Year
}
