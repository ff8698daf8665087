/*
 * Extends the library's Planner to log each planning callback and to decide, by package id,
 * whether a prerequisite package is requested. The When overrides call the base first and then log
 * states, actions and results. GetPackageRequestState returns None or Present for known ids, based
 * on OS bitness, OS version and the current launch action, and passes every other id to the base
 * rule. MelbevoInstaller.GetUnattendedInstaller builds this class with the shared Logger.
 */
using JS.Common.Logging;
using SELVEREN.Installation;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;

namespace InstallerUI
{
	public class MelbevoPlanner : Planner
	{
		#region private fields

		private readonly ILogger _logger;

		#endregion private fields

		#region Constructors

		public MelbevoPlanner(BootstrapperApplication bootStrapper, Bundle bundle, ILogger logger)
			: base(bootStrapper, bundle)
		{
			// The null check guarantees every override can log without checking the logger.
			if (logger == null)
			{
				throw new ArgumentNullException(nameof(logger));
			}

			_logger = logger;
		}

		#endregion Constructors

		#region Overrides

		protected override void WhenPlanBegins(object sender, PlanBeginEventArgs e)
		{
			base.WhenPlanBegins(sender, e);
			_logger.Info("Planning started.");
			_logger.InfoFormatted("Package count: {0}", e.PackageCount);
		}

		protected override void WhenPlanIsComplete(object sender, PlanCompleteEventArgs e)
		{
			base.WhenPlanIsComplete(sender, e);
			_logger.Info("Planning complete.");
			_logger.InfoFormatted("Plan Status: {0}", e.Status);
		}

		protected override void WhenPlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
		{
			base.WhenPlanPackageBegin(sender, e);
			_logger.InfoFormatted("Planning for {0} package started.", e.PackageId);
			_logger.InfoFormatted("Package State: {0}", e.State);
			_logger.InfoFormatted("Package Result: {0}", e.Result);
		}

		protected override void WhenPlanPackageComplete(object sender, PlanPackageCompleteEventArgs e)
		{
			base.WhenPlanPackageComplete(sender, e);
			_logger.InfoFormatted("Planning for {0} package complete.", e.PackageId);
			_logger.InfoFormatted("Package State: {0}", e.State);
			_logger.InfoFormatted("Requested State: {0}", e.Requested);
			_logger.InfoFormatted("Rollback Action: {0}", e.Rollback);
			// Rollback and Execute are the actions the engine planned for this package, logged
			// after the base has handled the event.
			_logger.InfoFormatted("Execute Action: {0}", e.Execute);
			_logger.InfoFormatted("Status: {0}", e.Status);
		}

		protected override void WhenPlanRelatedBundle(object sender, PlanRelatedBundleEventArgs e)
		{
			base.WhenPlanRelatedBundle(sender, e);
			_logger.InfoFormatted("Planning related bundle {0}", e.BundleId);
			_logger.InfoFormatted("Related Bundle State {0}", e.State);
			_logger.InfoFormatted("Result {0}", e.Result);
		}

		protected override void WhenPlanTargetMsiPackage(object sender, PlanTargetMsiPackageEventArgs e)
		{
			base.WhenPlanTargetMsiPackage(sender, e);
			_logger.InfoFormatted("Planning Target MSI Packaged {0}", e.PackageId);
			_logger.InfoFormatted("Target MSI Product Code: {0}", e.ProductCode);
			_logger.InfoFormatted("Target MSI State: {0}", e.State);
			_logger.InfoFormatted("Result {0}", e.Result);
		}

		protected override RequestState GetPackageRequestState(Package package)
		{
			// Matching is exact and case-sensitive on the string id. An id that is not listed
			// reaches the default branch.
			switch(package.Id)
			{
				case "WMDC86":
					// The 32-bit variant is requested only on a 32-bit OS that passes
					// IsVistaOrNewer. For example, a 64-bit OS gives None, and a 32-bit OS that
					// fails the version check also gives None.
					if (Environment.Is64BitOperatingSystem || !EnvironmentHelper.IsVistaOrNewer)
					{
						return RequestState.None;
					}
					return RequestState.Present;
				case "WMDC64":
					// This mirrors the case above, with the bitness test inverted. On a machine
					// that passes IsVistaOrNewer exactly one of the two variants is Present, and
					// on one that fails it neither is.
					if (!Environment.Is64BitOperatingSystem || !EnvironmentHelper.IsVistaOrNewer)
					{
						return RequestState.None;
					}
					return RequestState.Present;
				case "ActiveSync":
					// Only major version 5 qualifies, so a system reporting 6.0 or later gets
					// None.
					if (Environment.OSVersion.Version.Major >= 5 && Environment.OSVersion.Version.Major < 6)
					{
						return RequestState.Present;
					}
					return RequestState.None;
				case "SSCERuntime86":
					// The 32-bit runtime is always requested. The 64-bit one is added only on a
					// 64-bit OS, so a 64-bit machine gets both.
					return RequestState.Present;
				case "SSCERuntime64":
					if(!Environment.Is64BitOperatingSystem)
					{
						return RequestState.None;
					}
					return RequestState.Present;
				case "FTDI86":
					// During uninstall neither driver package is requested. For other actions
					// exactly one is Present: 86 on a 32-bit OS, 64 on a 64-bit OS.
					if (CurrentAction == LaunchAction.Uninstall)
					{
						return RequestState.None;
					}
					if (!Environment.Is64BitOperatingSystem)
					{
						return RequestState.Present;
					}
					return RequestState.None;
				case "FTDI64":
					if (CurrentAction == LaunchAction.Uninstall)
					{
						return RequestState.None;
					}
					if (!Environment.Is64BitOperatingSystem)
					{
						return RequestState.None;
					}
					return RequestState.Present;
				case "SyncCore86":
				case "SyncDatabase86":
				case "SyncServices86":
					// These three return Present for every launch action, including uninstall,
					// unlike the FTDI cases.
					return RequestState.Present;
				default:
					// Any other package keeps the decision made by the base Planner.
					return base.GetPackageRequestState(package);
			}
		}

		#endregion Overrides
	}
}
