namespace ELBELIA.Alta.Logging
{
  /// <summary>
  /// The level of harvest data saved to a map trait.
  /// </summary>
  public enum MapDataKind
  {
    Plot,
    Cycle,
    SubCycle,
  }
}
