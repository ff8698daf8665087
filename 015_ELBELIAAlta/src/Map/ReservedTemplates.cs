namespace ELBELIA.Alta.Map
{
	/// <summary>
	/// ReservedTemplates
	/// </summary>
	public static class ReservedTemplates
	{
		#region Fields

		/// <summary>
		/// the harvest template name
		/// </summary>
		public static readonly string Harvest = "Harvest";

		/// <summary>
		/// the note taking template name
		/// </summary>
		public static readonly string NoteTaking = "NoteTaking";

		#endregion Fields
	}
}
