namespace ELBELIA.Alta.Navigation
{
    /// <summary>
    /// Direction of travel over the map: Up and Down change the range, Left and Right the row.
    /// </summary>
    public enum NavigationDirection
    {
        Up,
        Down,
        Left,
        Right,
        North = Up,
        South = Down,
        West = Left,
        East = Right
    }
}
