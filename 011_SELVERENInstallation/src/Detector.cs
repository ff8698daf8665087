/*
 * Runs the engine's detect phase synchronously and records its results on a Bundle. Detect
 * subscribes to the engine's detect events, starts detection and blocks on a ManualResetEvent
 * until DetectComplete arrives. At that point the handlers are removed and the event is set.
 * Handlers look up the reported feature or package by id and store its current state, while
 * bundle-level events set Installed and Operation. Every handler is virtual, and the Process
 * methods let subclasses act on the matched object.
 */
using System.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace SELVEREN.Installation
{
    public class Detector
    {
        /// <summary>
        /// Starts unsignalled. Only WhenDetectionCompletes sets it, which releases Detect.
        /// </summary>
        private readonly ManualResetEvent _event = new ManualResetEvent(false);

        public Detector(BootstrapperApplication bootstrapper, Bundle bundle)
        {
            this.Bootstrapper = bootstrapper;
            this.Bundle = bundle;
        }

        protected BootstrapperApplication Bootstrapper { get; private set; }

        protected Bundle Bundle { get; private set; }

        public void Detect()
        {
            // Reset first so a second Detect call waits again instead of passing an event left set
            // by the previous run. Handlers are attached before Engine.Detect so no early event is
            // missed. WaitOne has no timeout, so this call does not return if DetectComplete never
            // fires.
            this._event.Reset();
            this.AttachEvents();
            this.Bootstrapper.Engine.Detect();
            this._event.WaitOne();
        }

        protected virtual void AttachEvents()
        {
            this.Bootstrapper.DetectBegin += this.WhenDetectionBegins;
            this.Bootstrapper.DetectComplete += this.WhenDetectionCompletes;
            this.Bootstrapper.DetectMsiFeature += this.WhenMsiFeatureIsDetected;
            this.Bootstrapper.DetectPackageBegin += this.WhenPackageDetectionBegins;
            this.Bootstrapper.DetectPackageComplete += this.WhenPackageDetectionCompletes;
            this.Bootstrapper.DetectPriorBundle += this.WhenPriorBundleIsDetected;
            this.Bootstrapper.DetectRelatedBundle += this.WhenRelatedBundleIsDetected;
            this.Bootstrapper.DetectRelatedMsiPackage += this.WhenRelatedMsiPackageIsDetected;
            this.Bootstrapper.DetectTargetMsiPackage += this.WhenTargetMsiPackageIsDetected;
            this.Bootstrapper.DetectForwardCompatibleBundle += this.WhenForwardCompatibleBundleIsDetected;
            this.Bootstrapper.DetectUpdateBegin += this.WhenUpdateDetectionBegins;
            this.Bootstrapper.DetectUpdateComplete += this.WhenUpdateDetectionCompletes;
        }

        /// <summary>
        /// Must mirror AttachEvents exactly. A handler left attached would be added a second time
        /// by the next Detect and would then run twice per event.
        /// </summary>
        protected virtual void DetachEvents()
        {
            this.Bootstrapper.DetectBegin -= this.WhenDetectionBegins;
            this.Bootstrapper.DetectComplete -= this.WhenDetectionCompletes;
            this.Bootstrapper.DetectMsiFeature -= this.WhenMsiFeatureIsDetected;
            this.Bootstrapper.DetectPackageBegin -= this.WhenPackageDetectionBegins;
            this.Bootstrapper.DetectPackageComplete -= this.WhenPackageDetectionCompletes;
            this.Bootstrapper.DetectPriorBundle -= this.WhenPriorBundleIsDetected;
            this.Bootstrapper.DetectRelatedBundle -= this.WhenRelatedBundleIsDetected;
            this.Bootstrapper.DetectRelatedMsiPackage -= this.WhenRelatedMsiPackageIsDetected;
            this.Bootstrapper.DetectTargetMsiPackage -= this.WhenTargetMsiPackageIsDetected;
            this.Bootstrapper.DetectForwardCompatibleBundle -= this.WhenForwardCompatibleBundleIsDetected;
            this.Bootstrapper.DetectUpdateBegin -= this.WhenUpdateDetectionBegins;
            this.Bootstrapper.DetectUpdateComplete -= this.WhenUpdateDetectionCompletes;
        }

        /// <summary>
        /// feature is null when FindFeature found no match, and the event is then ignored.
        /// </summary>
        protected virtual void ProcessMsiFeatureDetection(PackageFeature feature, DetectMsiFeatureEventArgs args)
        {
            if (feature != null)
            {
                feature.CurrentState = args.State;
            }
        }

        protected virtual void ProcessPackageDetectionBegins(Package package, DetectPackageBeginEventArgs args)
        {
        }

        protected virtual void ProcessPackageDetectionCompletes(Package package, DetectPackageCompleteEventArgs args)
        {
            if (package != null)
            {
                package.CurrentState = args.State;
            }
        }

        /// <summary>
        /// Takes the engine's own view of whether this bundle is installed.
        /// WhenRelatedBundleIsDetected can later raise it to true.
        /// </summary>
        protected virtual void WhenDetectionBegins(object sender, DetectBeginEventArgs e)
        {
            this.Bundle.Installed = e.Installed;
        }

        protected virtual void WhenDetectionCompletes(object sender, DetectCompleteEventArgs e)
        {
            // Detaching before Set means no further detect events reach this instance once Detect
            // returns. The next Detect can then attach again without doubling the handlers.
            this.DetachEvents();
            this._event.Set();
        }

        protected virtual void WhenForwardCompatibleBundleIsDetected(object sender, DetectForwardCompatibleBundleEventArgs e)
        {

        }

        protected virtual void WhenMsiFeatureIsDetected(object sender, DetectMsiFeatureEventArgs e)
        {
            // Maps the engine's feature id back onto the Bundle's object, and the result may be
            // null.
            var feature = this.Bundle.FindFeature(e.FeatureId);
            this.ProcessMsiFeatureDetection(feature, e);
        }

        protected virtual void WhenPackageDetectionBegins(object sender, DetectPackageBeginEventArgs e)
        {
            var package = this.Bundle.FindPackage(e.PackageId);
            this.ProcessPackageDetectionBegins(package, e);
        }

        protected virtual void WhenPackageDetectionCompletes(object sender, DetectPackageCompleteEventArgs e)
        {
            var package = this.Bundle.FindPackage(e.PackageId);
            this.ProcessPackageDetectionCompletes(package, e);
        }

        protected virtual void WhenPriorBundleIsDetected(object sender, DetectPriorBundleEventArgs e)
        {
        }

        protected virtual void WhenRelatedBundleIsDetected(object sender, DetectRelatedBundleEventArgs e)
        {
            // An upgrade relation counts as installed even if DetectBegin reported false.
            if (e.RelationType == RelationType.Upgrade)
            {
                this.Bundle.Installed = true;
            }

            // Overwritten for each related bundle reported, so with several bundles the last one
            // wins.
            this.Bundle.Operation = e.Operation;
        }

        protected virtual void WhenRelatedMsiPackageIsDetected(object sender, DetectRelatedMsiPackageEventArgs e)
        {
        }

        protected virtual void WhenTargetMsiPackageIsDetected(object sender, DetectTargetMsiPackageEventArgs e)
        {
        }

        protected virtual void WhenUpdateDetectionBegins(object sender, DetectUpdateBeginEventArgs e)
        {
        }

        protected virtual void WhenUpdateDetectionCompletes(object sender, DetectUpdateCompleteEventArgs e)
        {
        }
    }
}
