/*
 * Defines two independent vocabularies for the installer: an enum of install sections and a class
 * of view-name string constants.
 */
namespace InstallerUI
{
	public enum InstallSection
	{
		/// <summary>
		/// The values are implicit, running from InstallPath = 0 to Eula = 8, so reordering the
		/// members changes them.
		/// </summary>
		InstallPath,
		OptionalFeatureSelect,
		InstallProgress,
		Uninstall,
		Repair,
		Error,
		Finish,
		Upgrade,
		Eula
	}

	public static class InstallViews
	{
		public const string Confirm = "Confirm";
		public const string Eula = "Eula";
		public const string Exit = "Exit";
		public const string FeatureSelect = "FeatureSelect";
		public const string InstallDirectory = "InstallDirectory";
		public const string Launch = "Launch";
		public const string Progress = "Progress";
	}
}
