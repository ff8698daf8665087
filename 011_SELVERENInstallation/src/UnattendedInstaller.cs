/*
 * Runs a bundle plan and apply without a UI and reports the outcome as a Windows Installer
 * ActionResult. The constructor subscribes to the bootstrapper's apply, cache, execute, error and
 * plan-complete events for the object's lifetime. PlanAndApply asks Planner to plan and then
 * blocks. The PlanComplete handler starts Engine.Apply, and ApplyComplete sets the result and
 * releases the wait. Along the way the handlers log progress, pass errors and progress through the
 * engine's embedded calls, and ignore files-in-use prompts.
 */
using System;
using System.Threading;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using JS.Common.Logging;

namespace SELVEREN.Installation
{
    public class UnattendedInstaller
    {
        public UnattendedInstaller(BootstrapperApplication bootstrapper, Planner planner, ILogger logger)
        {
            if (bootstrapper == null)
            {
                throw new ArgumentNullException("bootstrapper");
            }

            if (planner == null)
            {
                throw new ArgumentNullException("planner");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            _bootstrapper = bootstrapper;
            _planner = planner;
            _logger = logger;

            // These subscriptions are never removed. They stay active for every later PlanAndApply
            // on this instance and run alongside Planner's own plan handlers on the same
            // bootstrapper.
            _bootstrapper.ExecuteMsiMessage += WhenExecuteMsiMessage;
            _bootstrapper.ApplyBegin += WhenApplyBegins;
            _bootstrapper.ApplyComplete += WhenApplyCompletes;
            _bootstrapper.Error += WhenErrorOccurs;
            _bootstrapper.ExecuteComplete += WhenExecuteComplete;
            _bootstrapper.ExecuteProgress += WhenExecuteProgressChanges;
            _bootstrapper.CacheAcquireBegin += WhenCacheAcquireBegins;
            _bootstrapper.CacheAcquireComplete += WhenCacheAcquireIsComplete;
            _bootstrapper.CacheBegin += WhenCacheBegins;
            _bootstrapper.CachePackageBegin += WhenCachePackageBegins;
            _bootstrapper.CachePackageComplete += WhenCachePackageIsComplete;
            _bootstrapper.CacheComplete += WhenCacheIsComplete;
            _bootstrapper.ExecuteFilesInUse += WhenFilesAreInUse;
            _bootstrapper.PlanComplete += WhenPlanCompletes;
        }

        /// <summary>
        /// The event is reset and the error flag cleared before planning, so an earlier run can
        /// neither release this wait nor fail this run. The call blocks the calling thread until
        /// ApplyComplete arrives.
        /// </summary>
        public ActionResult PlanAndApply(LaunchAction launchAction)
        {
            _event.Reset();
            _errorOccurred = false;
            _logger.InfoFormatted("Beginning unattended {0}.", launchAction.ToString().ToLowerInvariant());
            _planner.Plan(launchAction);
            // PlanComplete does not release this wait; only WhenApplyCompletes sets the event
            // after Apply, so the wait covers both phases.
            _event.WaitOne();

            return _result;
        }

        private readonly ManualResetEvent _event = new ManualResetEvent(false);
        private readonly BootstrapperApplication _bootstrapper;
        private readonly Planner _planner;
        /// <summary>
        /// Set by any Error event during a run, and it makes the run a failure even when apply
        /// reports a non-negative status.
        /// </summary>
        private bool _errorOccurred;
        private readonly ILogger _logger;
        private ActionResult _result;

        private void WhenApplyBegins(object sender, ApplyBeginEventArgs e)
        {
            _logger.Info("Beginning apply of packages.");
        }

        /// <summary>
        /// With an earlier Error event and a final status of 0 the result is Failure; with no
        /// errors and status 0 it is Success; any negative status gives Failure. _result is written
        /// before Set so the waiting thread reads this run's value.
        /// </summary>
        private void WhenApplyCompletes(object sender, ApplyCompleteEventArgs e)
        {
            if (_errorOccurred || e.Status < 0)
            {
                _result = ActionResult.Failure;
            }
            else
            {
                _result = ActionResult.Success;
            }

            _event.Set();
        }

        /// <summary>
        /// The cache handlers only log the engine's event fields and change no result.
        /// </summary>
        private void WhenCacheAcquireBegins(object sender, CacheAcquireBeginEventArgs e)
        {
            _logger.Info("Cache acquire beginning.");
            _logger.InfoFormatted("Package Container ID: {0}.", e.PackageOrContainerId);
            _logger.InfoFormatted("Operation: {0}.", e.Operation);
            _logger.InfoFormatted("Payload ID: {0}.", e.PayloadId);
            _logger.InfoFormatted("Source: {0}.", e.Source);
            _logger.InfoFormatted("Results: {0}.", e.Result);
        }

        private void WhenCacheAcquireIsComplete(object sender, CacheAcquireCompleteEventArgs e)
        {
            _logger.Info("Cache acquire complete.");
            _logger.InfoFormatted("Package Container ID: {0}.", e.PackageOrContainerId);
            _logger.InfoFormatted("Payload ID: {0}.", e.PayloadId);
            _logger.InfoFormatted("Status: {0}.", e.Status);
            _logger.InfoFormatted("Results: {0}.", e.Result);
        }

        private void WhenCacheBegins(object sender, CacheBeginEventArgs e)
        {
            _logger.Info("Cache beginning.");
        }

        private void WhenCacheIsComplete(object sender, CacheCompleteEventArgs e)
        {
            _logger.Info("Cache acquire complete.");
        }

        private void WhenCachePackageBegins(object sender, CachePackageBeginEventArgs e)
        {
            _logger.InfoFormatted("Caching Package: {0}.", e.PackageId);
            _logger.InfoFormatted("Number Of Payloads To Cache: {0}.", e.CachePayloads);
            _logger.InfoFormatted("Package Cache Size: {0}.", e.PackageCacheSize);
            _logger.InfoFormatted("Result: {0}.", e.Result);
        }

        private void WhenCachePackageIsComplete(object sender, CachePackageCompleteEventArgs e)
        {
            _logger.InfoFormatted("Finished Caching Package: {0}.", e.PackageId);
            _logger.InfoFormatted("Status: {0}.", e.Status);
            _logger.InfoFormatted("Result: {0}.", e.Result);
        }

        private void WhenErrorOccurs(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
        {
            // The flag is set first, so the failure is recorded before any of the calls that
            // follow can throw.
            _errorOccurred = true;
            // The error is passed on through the engine with its code, message and UI hint, as
            // well as being logged below.
            _bootstrapper.Engine.SendEmbeddedError(e.ErrorCode, e.ErrorMessage, e.UIHint);
            _logger.Error("An error occurred.");
            _logger.ErrorFormatted("Error Message: {0}.", e.ErrorMessage);
            _logger.ErrorFormatted("Error Type: {0}.", e.ErrorType);
            _logger.ErrorFormatted("Error Code: {0}.", e.ErrorCode);
            _logger.ErrorFormatted("Package With Error: {0}.", e.PackageId);
            _logger.Info("Data");
            foreach (var o in e.Data)
            {
                _logger.Info(o);
            }
            _logger.ErrorFormatted("UIHint: {0}.", e.UIHint);
            _logger.ErrorFormatted("Result: {0}.", e.Result);
        }

        private void WhenExecuteComplete(object sender, ExecuteCompleteEventArgs e)
        {
            _logger.Info("Execution complete.");
        }

        private void WhenExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            _logger.Info("Executing MSI.");
            _logger.InfoFormatted("Message: {0}", e.Message);
            _logger.InfoFormatted("Message Type: {0}", e.MessageType);
            _logger.Info("Data");
            foreach (var o in e.Data)
            {
                _logger.Info(o);
            }
            _logger.InfoFormatted("Display Parameters: {0}", e.DisplayParameters);
            _logger.InfoFormatted("Package Id: {0}", e.PackageId);
            _logger.InfoFormatted("Result: {0}", e.Result);
        }

        private void WhenExecuteProgressChanges(object sender, ExecuteProgressEventArgs e)
        {
            // Only forwards the percentages and logs nothing, so the log does not get a line for
            // every progress tick.
            _bootstrapper.Engine.SendEmbeddedProgress(e.ProgressPercentage, e.OverallPercentage);
        }

        private void WhenFilesAreInUse(object sender, ExecuteFilesInUseEventArgs e)
        {
            // Ignore lets execution carry on past files in use instead of waiting for a choice
            // that an unattended run cannot make.
            e.Result = Result.Ignore;
        }

        private void WhenPlanCompletes(object sender, PlanCompleteEventArgs e)
        {
            // Apply starts on every plan completion this handler sees, whatever its status, and
            // with a zero window handle because there is no owner window.
            _bootstrapper.Engine.Apply(IntPtr.Zero);
        }
    }
}
