/*
 * Helpers around the WiX Burn engine. The typed variable reads report a missing variable instead
 * of throwing. PlanAndApply runs a Planner to completion and throws InstallerException with the
 * planner's status if planning failed. Otherwise it passes the given window handle to
 * Engine.Apply.
 */
using System;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Exception=System.Exception;

namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
    public static class EngineExtensions
    {
        /// <summary>
        /// Returns false and an empty string when the variable is not defined.
        /// </summary>
        public static bool TryGetStringVariable(this Engine engine, string variableName, out string value)
        {
            if (engine.StringVariables.Contains(variableName))
            {
                value = engine.StringVariables[variableName];
                return true;
            }

            value = String.Empty;
            return false;
        }

        public static bool TryGetNumericVariable(this Engine engine, string variableName, out long value)
        {
            // All three helpers check presence in StringVariables and then read the typed
            // collection. A missing variable gives 0 here, and null in the version helper.
            if (engine.StringVariables.Contains(variableName))
            {
                value = engine.NumericVariables[variableName];
                return true;
            }

            value = 0;
            return false;
        }

        public static bool TryGetVersionVariable(this Engine engine, string variableName, out Version value)
        {
            if (engine.StringVariables.Contains(variableName))
            {
                value = engine.VersionVariables[variableName];
                return true;
            }

            value = null;
            return false;
        }
    }
}


namespace SELVEREN.Installation
{
    public static class BootstrapperExtensions
    {
        public static void PlanAndApply(
            this BootstrapperApplication bootstrapper,
            Planner customPlanner,
            LaunchAction launchAction,
            IntPtr windowHandle)
        {
            // Planning must finish before Apply, so WaitForCompletion blocks until the planner
            // reports completion. A failed plan throws, so Apply never runs.
            customPlanner.Plan(launchAction);
            customPlanner.WaitForCompletion();
            if (customPlanner.PlanFailed)
                throw new InstallerException($"Failed to plan the installation. Error code: {customPlanner.Status}");
            bootstrapper.Engine.Apply(windowHandle);
        }

        public static void PlanAndApply(
            this BootstrapperApplication bootstrapper,
            Bundle bundle,
            LaunchAction launchAction,
            IntPtr windowHandle)
        {
            // Same steps, with a Planner built from the bundle.
            Planner planner = new Planner(bootstrapper, bundle);
            planner.Plan(launchAction);
            planner.WaitForCompletion();
            if (planner.PlanFailed)
                throw new InstallerException($"Failed to plan the installation. Error code: {planner.Status}");
            bootstrapper.Engine.Apply(windowHandle);
        }
    }
}
