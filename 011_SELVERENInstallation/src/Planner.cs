/*
 * Drives the bootstrapper engine's planning phase and chooses, for each package and MSI feature,
 * the state to request for a launch action. Plan records the action, subscribes handlers to the
 * bootstrapper's plan events and starts Engine.Plan. The engine then raises PlanPackageBegin and
 * PlanMsiFeature, whose handlers look the item up in the Bundle and write a state into the event
 * arguments. PlanComplete records the status, unsubscribes the handlers and signals a reset event
 * that WaitForCompletion blocks on. The decision methods are virtual so a subclass can change
 * them.
 */
using System;
using System.Threading;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace SELVEREN.Installation
{
    public class Planner
    {
        /// <summary>
        /// Manual-reset signal released by WhenPlanIsComplete. It stays signalled until the next
        /// Plan call resets it.
        /// </summary>
        private readonly ManualResetEvent _event = new ManualResetEvent(false);

        public Planner(BootstrapperApplication bootStrapper, Bundle bundle)
        {
            if (bootStrapper == null)
            {
                throw new ArgumentNullException("bootStrapper");
            }

            if (bundle == null)
            {
                throw new ArgumentNullException("bundle");
            }

            BootStrapper = bootStrapper;
            Bundle = bundle;
        }

        public bool PlanFailed { get; private set; }

        public int Status { get; private set; }

        protected BootstrapperApplication BootStrapper { get; private set; }

        protected Bundle Bundle { get; private set; }

        protected LaunchAction CurrentAction { get; private set; }

        /// <summary>
        /// Handlers are attached on each call and removed on PlanComplete, so a call after a
        /// completed plan does not stack duplicate handlers. The reset comes before Engine.Plan so
        /// WaitForCompletion waits for this run rather than returning on an earlier run's signal.
        /// </summary>
        public void Plan(LaunchAction action)
        {
            CurrentAction = action;
            AttachEvents();
            _event.Reset();
            BootStrapper.Engine.Plan(action);
        }

        /// <summary>
        /// Uninstall removes every feature. Install forces features flagged UIDisallowAbsent to
        /// Local and otherwise takes the requested state. Modify takes the requested state, and any
        /// other action, such as Repair, keeps the feature's current state.
        /// </summary>
        protected virtual FeatureState GetFeatureState(PackageFeature feature)
        {
            switch (CurrentAction)
            {
                case LaunchAction.Uninstall:
                    return FeatureState.Absent;

                case LaunchAction.Install:
                    if (feature.Attributes.HasFlag(FeatureAttributes.UIDisallowAbsent))
                    {
                        return FeatureState.Local;
                    }

                    return feature.RequestedInstallState;

                case LaunchAction.Modify:
                    return feature.RequestedInstallState;

                default:
                    return feature.CurrentState;
            }
        }

        /// <summary>
        /// Prerequisites are checked before the action, so for them even Uninstall yields Present.
        /// For other packages, Install and Modify both request Present, Repair requests Repair, and
        /// any unlisted action requests None.
        /// </summary>
        protected virtual RequestState GetPackageRequestState(Package package)
        {
            if (package.IsPrerequisite)
            {
                return RequestState.Present;
            }

            switch (CurrentAction)
            {
                case LaunchAction.Uninstall:
                    return RequestState.Absent;

                case LaunchAction.Install:
                    return RequestState.Present;

                case LaunchAction.Modify:
                    return RequestState.Present;

                case LaunchAction.Repair:
                    return RequestState.Repair;

                default:
                    return RequestState.None;
            }
        }

        protected virtual void HandleMsiFeaturePlan(PackageFeature feature, PlanMsiFeatureEventArgs args)
        {
            args.State = GetFeatureState(feature);
        }

        protected virtual void HandlePlanPackageBegin(Package package, PlanPackageBeginEventArgs args)
        {
            args.State = GetPackageRequestState(package);
        }

        protected virtual void WhenPlanBegins(object sender, PlanBeginEventArgs e)
        {
        }

        protected virtual void WhenPlanIsComplete(object sender, PlanCompleteEventArgs e)
        {
            // Status is overwritten on each run, and a negative engine status sets PlanFailed.
            Status = e.Status;
            if (e.Status < 0)
            {
                PlanFailed = true;
            }

            // Handlers are detached before the event is set, so a caller released by the wait that
            // starts a new Plan does not find the old handlers still attached.
            DetachEvents();
            _event.Set();
        }

        protected virtual void WhenPlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
        {
            // A package the Bundle cannot find keeps whatever state the engine put in the
            // arguments.
            var package = Bundle.FindPackage(e.PackageId);
            if (package != null)
            {
                HandlePlanPackageBegin(package, e);
            }
        }

        protected virtual void WhenPlanPackageComplete(object sender, PlanPackageCompleteEventArgs e)
        {
        }

        protected virtual void WhenPlanRelatedBundle(object sender, PlanRelatedBundleEventArgs e)
        {
        }

        protected virtual void WhenPlanTargetMsiPackage(object sender, PlanTargetMsiPackageEventArgs e)
        {
        }

        private void AttachEvents()
        {
            BootStrapper.PlanBegin += WhenPlanBegins;
            BootStrapper.PlanComplete += WhenPlanIsComplete;
            BootStrapper.PlanMsiFeature += WhenPlanMsiFeature;
            BootStrapper.PlanPackageBegin += WhenPlanPackageBegin;
            BootStrapper.PlanPackageComplete += WhenPlanPackageComplete;
            BootStrapper.PlanRelatedBundle += WhenPlanRelatedBundle;
            BootStrapper.PlanTargetMsiPackage += WhenPlanTargetMsiPackage;
        }

        private void DetachEvents()
        {
            BootStrapper.PlanBegin -= WhenPlanBegins;
            BootStrapper.PlanComplete -= WhenPlanIsComplete;
            BootStrapper.PlanMsiFeature -= WhenPlanMsiFeature;
            BootStrapper.PlanPackageBegin -= WhenPlanPackageBegin;
            BootStrapper.PlanPackageComplete -= WhenPlanPackageComplete;
            BootStrapper.PlanRelatedBundle -= WhenPlanRelatedBundle;
            BootStrapper.PlanTargetMsiPackage -= WhenPlanTargetMsiPackage;
        }

        /// <summary>
        /// Uses the same lookup-then-handle pattern as packages; this handler stays private, and
        /// HandleMsiFeaturePlan is the overridable step.
        /// </summary>
        private void WhenPlanMsiFeature(object sender, PlanMsiFeatureEventArgs e)
        {
            var feature = Bundle.FindFeature(e.FeatureId);
            if (feature != null)
            {
                HandleMsiFeaturePlan(feature, e);
            }
        }

        /// <summary>
        ///     Blocks until planning has concluded.
        /// </summary>
        public void WaitForCompletion()
        {
            // Returns at once if the current run has already completed, because the event stays
            // set.
            _event.WaitOne();
        }
    }
}
