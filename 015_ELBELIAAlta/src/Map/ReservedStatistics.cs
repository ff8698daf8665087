namespace ELBELIA.Alta.Map
{
	/// <summary>
	/// A list of all of the statistic names that are reserved for use by the system code
	/// </summary>
	public static class ReservedStatistics
	{
		#region Fields

		/// <summary>
		/// The standard yield statistic
		/// </summary>
		public static readonly Statistic Yield = new Statistic("Yield", Properties.Resource.Yield);

		#endregion Fields
	}
}
