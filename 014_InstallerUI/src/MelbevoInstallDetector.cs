/*
 * Extends the installation library's Detector so that each Burn detection callback it overrides is
 * written to the installer log. Every override calls the base method first and then records the
 * event's ids, states, results or statuses through the injected logger. The three Process
 * overrides also receive the matching package or feature from the bundle model. When that value is
 * null, they log the raw id from the engine's arguments instead. MelbevoInstaller.GetDetector
 * builds this class with the static Logger, so it must be created after Initialize has assigned
 * that logger.
 */
using System;
using JS.Common.Logging;
using SELVEREN.Installation;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI
{
	public class MelbevoInstallDetector : Detector
	{
		#region private fields

		/// <summary>
		/// Always non-null after construction, so no handler needs its own null check.
		/// </summary>
		private readonly ILogger _logger;

		#endregion private fields

		#region Constructors

		public MelbevoInstallDetector(BootstrapperApplication bootstrapper,
									 Bundle bundle,
									 ILogger logger)
			: base(bootstrapper, bundle)
		{
			// Failing here means a detector built before Logger exists throws
			// ArgumentNullException at once, instead of failing at the first detection event.
			if (logger == null)
			{
				throw new ArgumentNullException(nameof(logger));
			}

			_logger = logger;
		}

		#endregion Constructors

		#region Method Overrides

		protected override void WhenDetectionBegins(object sender, DetectBeginEventArgs e)
		{
			// Base processing runs before logging, so the logged values are whatever the base left
			// in the arguments. Every override in this class keeps the same base-then-log order.
			base.WhenDetectionBegins(sender, e);
			_logger.Info("Detection beginning.");
			_logger.InfoFormatted("Bundle: {0}", Bundle);
			_logger.InfoFormatted("Number of packages to detect: {0}", e.PackageCount);
			// The boolean chooses one of two fixed messages. Neither has a placeholder, so
			// InfoFormatted gets no format arguments.
			_logger.InfoFormatted(e.Installed ? "The bundle is installed." : "The bundle is not installed.");
			_logger.InfoFormatted("Dection Result: {0}", e.Result);
		}

		protected override void WhenDetectionCompletes(object sender, DetectCompleteEventArgs e)
		{
			base.WhenDetectionCompletes(sender, e);
			_logger.Info("Detection complete.");
			// Status is the engine's numeric status code for the whole detection pass, logged as a
			// raw value.
			_logger.InfoFormatted("Status of dection: {0}", e.Status);
		}

		/// <summary>
		/// Each forward-compatible bundle the engine reports gets its own block of log lines,
		/// identified by BundleId and BundleTag.
		/// </summary>
		protected override void WhenForwardCompatibleBundleIsDetected(object sender, DetectForwardCompatibleBundleEventArgs e)
		{
			base.WhenForwardCompatibleBundleIsDetected(sender, e);
			_logger.Info("Detecting forward compatible bundle.");
			_logger.InfoFormatted("Forward compatible bundle Id: {0}", e.BundleId);
			_logger.InfoFormatted("Forward compatible bundle Tag: {0}", e.BundleTag);
			_logger.InfoFormatted(e.PerMachine ? "The forward compatible bundle is per machine." : "The forward compatible bundle is per user.");
			_logger.InfoFormatted("Forward compatible bundle Relation Type: {0}", e.RelationType);
			_logger.InfoFormatted("Forward compatible bundle Version: {0}", e.Version);
			_logger.InfoFormatted("Forward compatible bundle Detection Result: {0}", e.Result);
		}

		/// <summary>
		/// Called once per MSI feature. PackageId ties the feature back to the entries logged for
		/// its owning package.
		/// </summary>
		protected override void WhenMsiFeatureIsDetected(object sender, DetectMsiFeatureEventArgs e)
		{
			base.WhenMsiFeatureIsDetected(sender, e);
			_logger.Info("Detecting an msi feature.");
			_logger.InfoFormatted("Feature Id: {0}", e.FeatureId);
			_logger.InfoFormatted("Package Id: {0}", e.PackageId);
			_logger.InfoFormatted("Feature State: {0}", e.State);
			_logger.InfoFormatted("Feature Detection Result: {0}", e.Result);
		}

		protected override void WhenPackageDetectionBegins(object sender, DetectPackageBeginEventArgs e)
		{
			base.WhenPackageDetectionBegins(sender, e);
			_logger.Info("Detecting a package.");
			_logger.InfoFormatted("Package Id: {0}", e.PackageId);
			_logger.InfoFormatted("Package Detection Result: {0}", e.Result);
		}

		protected override void WhenPackageDetectionCompletes(object sender, DetectPackageCompleteEventArgs e)
		{
			base.WhenPackageDetectionCompletes(sender, e);
			_logger.Info("Package detection complete.");
			_logger.InfoFormatted("Package Id: {0}", e.PackageId);
			_logger.InfoFormatted("Package State: {0}", e.State);
			_logger.InfoFormatted("Package Status: {0}", e.Status);
		}

		protected override void WhenPriorBundleIsDetected(object sender, DetectPriorBundleEventArgs e)
		{
			base.WhenPriorBundleIsDetected(sender, e);
			_logger.Info("Detecting prior bundle.");
			_logger.InfoFormatted("Prior bundle Id: {0}", e.BundleId);
			_logger.InfoFormatted("Prior bundle Detection Result: {0}", e.Result);
		}

		/// <summary>
		/// Operation is the engine's intended action for the related bundle, such as an upgrade or
		/// a removal. It is logged next to the relation type and version.
		/// </summary>
		protected override void WhenRelatedBundleIsDetected(object sender, DetectRelatedBundleEventArgs e)
		{
			base.WhenRelatedBundleIsDetected(sender, e);
			_logger.Info("Detecting related bundle.");
			_logger.InfoFormatted("Related Bundle Tag: {0}", e.BundleTag);
			_logger.InfoFormatted("Related Bundle Operation: {0}", e.Operation);
			_logger.InfoFormatted(e.PerMachine ? "The Related bundle is per machine." : "The Related bundle is per user.");
			_logger.InfoFormatted("Related Bundle Product Code: {0}", e.ProductCode);
			_logger.InfoFormatted("Related Bundle Relation Type: {0}", e.RelationType);
			_logger.InfoFormatted("Related Bundle Version: {0}", e.Version);
			_logger.InfoFormatted("Related Bundle Detection Result: {0}", e.Result);
		}

		protected override void WhenRelatedMsiPackageIsDetected(object sender, DetectRelatedMsiPackageEventArgs e)
		{
			base.WhenRelatedMsiPackageIsDetected(sender, e);
			_logger.Info("Detecting related msi package.");
			_logger.InfoFormatted("Related Package Id: {0}", e.PackageId);
			_logger.InfoFormatted("Related Package Operation: {0}", e.Operation);
			_logger.InfoFormatted(e.PerMachine ? "The Related Package is per machine." : "The Related Package is per user.");
			_logger.InfoFormatted("Related Package Product Code: {0}", e.ProductCode);
			_logger.InfoFormatted("Related Package Version: {0}", e.Version);
			_logger.InfoFormatted("Related Package Detection Result: {0}", e.Result);
		}

		protected override void WhenTargetMsiPackageIsDetected(object sender, DetectTargetMsiPackageEventArgs e)
		{
			base.WhenTargetMsiPackageIsDetected(sender, e);
			_logger.Info("Detecting target msi package.");
			_logger.InfoFormatted("Target package Id: {0}", e.PackageId);
			_logger.InfoFormatted("Target package Product Code: {0}", e.ProductCode);
			_logger.InfoFormatted("Target package Detection Result: {0}", e.Result);
		}

		/// <summary>
		/// Update detection is logged as its own begin/complete pair, keyed by UpdateLocation.
		/// </summary>
		protected override void WhenUpdateDetectionBegins(object sender, DetectUpdateBeginEventArgs e)
		{
			base.WhenUpdateDetectionBegins(sender, e);
			_logger.Info("Starting update detection.");
			_logger.InfoFormatted("Update location: {0}", e.UpdateLocation);
			_logger.InfoFormatted("Update detection result: {0}", e.Result);
		}

		protected override void WhenUpdateDetectionCompletes(object sender, DetectUpdateCompleteEventArgs e)
		{
			base.WhenUpdateDetectionCompletes(sender, e);
			_logger.Info("Completed update detection.");
			_logger.InfoFormatted("Update location: {0}", e.UpdateLocation);
			_logger.InfoFormatted("Update detection status: {0}", e.Status);
		}

		/// <summary>
		/// feature is the bundle-model entry matched to args.FeatureId, or null if none matched. In
		/// the null case the raw FeatureId is logged, so unmatched features still show up in the
		/// log.
		/// </summary>
		protected override void ProcessMsiFeatureDetection(PackageFeature feature, DetectMsiFeatureEventArgs args)
		{
			base.ProcessMsiFeatureDetection(feature, args);

			if (feature != null)
			{
				_logger.InfoFormatted("Processing package feature: {0}", feature);
			}
			else
			{
				_logger.InfoFormatted("Package {0} not found in bundle.", args.FeatureId);
			}
		}

		/// <summary>
		/// Same pattern for packages: a non-null package is logged as an object, and a null one
		/// falls back to args.PackageId.
		/// </summary>
		protected override void ProcessPackageDetectionBegins(Package package, DetectPackageBeginEventArgs args)
		{
			base.ProcessPackageDetectionBegins(package, args);

			if (package != null)
			{
				_logger.InfoFormatted("Processing package begin: {0}", package);
			}
			else
			{
				_logger.InfoFormatted("Package {0} not found in bundle.", args.PackageId);
			}
		}

		protected override void ProcessPackageDetectionCompletes(Package package, DetectPackageCompleteEventArgs args)
		{
			base.ProcessPackageDetectionCompletes(package, args);

			if (package != null)
			{
				_logger.InfoFormatted("Processing package complete: {0}", package);
			}
			else
			{
				_logger.InfoFormatted("Package {0} not found in bundle.", args.PackageId);
			}
		}

		#endregion Method Overrides
	}
}
