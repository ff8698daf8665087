/*
 * Binds a script to a plot collector so that the script's named functions run as the collector's
 * hooks. AttachToCollector prepares the script scope, copying module paths, variables and header
 * from the collector when it is a scripted device, and then calls the script's attach function.
 * Each hook method passes its arguments, in order, to the script function named by one of the
 * constants, and two collector events are routed to script functions in the same way.
 * DetachFromCollector undoes the event subscriptions and clears grain_gage, so each attach should
 * be matched by one detach.
 */
using System;
using ELBELIA.Devices;
using ELBELIA.Devices.Scripting;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using JS.Common.Logging;

namespace ELBELIA.Plugins.Scripting
{
	public class ScriptedAttachment : ScriptedPlugin, IPlotCollectorAttachment
	{
		#region Constants
		/// <summary>
		/// Each constant names a function that the loaded script is called through, so renaming one
		/// breaks scripts that define the old name.
		/// </summary>
		private const string AttachGrainGageMethodName = "attach_grain_gage";
		private const string DetachGrainGageMethodName = "detach_grain_gage";
		private const string HandleCollectionEnabledChangedMethodName = "handle_collection_enabled_changed";
		private const string HandleCollectionModeChangedMethodName = "handle_collection_mode_changed";
		private const string HandleEnterPressMethodName = "handle_enter_press";
		private const string PostCycleHookMethodName = "post_cycle_hook";
		private const string PostPlotHookMethodName = "post_plot_hook";
		private const string PostScriptHookMethodName = "post_script_hook";
		private const string PreCycleHookMethodName = "pre_cycle_hook";
		private const string PrePlotHookMethodName = "pre_plot_hook";
		private const string PreScriptHookMethodName = "pre_script_hook";
		private const string CompletePlotMethodName = "complete_plot";
		private const string CompleteCycleMethodName = "complete_cycle";
		#endregion Constants
		#region Fields
		/// <summary>
		/// Set while attached and null after detach; the mode-changed handler reads the mode from
		/// it.
		/// </summary>
		private IPlotCollector _collector;
		#endregion Fields

		public ScriptedAttachment(PluginConfiguration pluginConfiguration, ScriptConfiguration scriptConfiguration)
			: base(pluginConfiguration, scriptConfiguration)
		{
		}

		public void AttachToCollector(IPlotCollector collector)
		{
			// Reloads the plugin first when the script header has pending changes, so the scope
			// set up below belongs to the current script.
			if (ScriptHeader.HasChanges) { LoadPlugin(); }

			collector.CollectionEnabledChanged += WhenCollectionEnabledChanges;
			collector.CollectionModeChanged += WhenCollectionModeChanges;
			_collector = collector;

			IScriptedDevice scriptedDevice = collector as IScriptedDevice;
			if (scriptedDevice != null)
			{
				foreach (string modulePath in scriptedDevice.ScriptRunner.ModulePaths)
				{
					AddModulePath(modulePath);
				}

				if (scriptedDevice.ScriptRunner.Variables != null)
				{
					foreach (ScriptVariable variable in scriptedDevice.ScriptRunner.Variables)
					{
						// These names are skipped so the device's variables cannot replace this
						// attachment's own bindings: attachment is set in ConfigureScope and
						// grain_gage is set after this block.
						if (variable.VariableName == "logger" || variable.VariableName == "attachment" || variable.VariableName == "grain_gage")
						{
							continue;
						}

						ScriptVariable objectCopy = variable;
						WrapExecution(() => ScriptScope.SetVariable(objectCopy.VariableName, objectCopy.VariableObject));
					}
				}

				if (scriptedDevice.ScriptRunner.Header != null)
				{
					// The device's header runs inside this attachment's scope, so whatever it
					// defines is visible to the attachment script.
					WrapExecution(() => scriptedDevice.ScriptRunner.Header.Execute(ScriptScope, EngineWrapper));
				}
			}

			CreateScriptInstance();
			// grain_gage is bound after the instance is created and before attach_grain_gage runs,
			// so the script can reach the collector from its first call. This call uses
			// ExecuteMethod, while the hooks use TryExecuteMethod.
			WrapExecution(() => ScriptScope.SetVariable("grain_gage", collector));
			ExecuteMethod(AttachGrainGageMethodName);
		}

		public void CompleteCycle(int observer, int cycle, int completedCycles, bool flush)
		{
			TryExecuteMethod(CompleteCycleMethodName, observer, cycle, completedCycles, flush);
		}

		public void CompletePlot(int observer, int currentCycle, int completedCycles)
		{
			TryExecuteMethod(CompletePlotMethodName, observer, currentCycle, completedCycles);
		}

		public void DetachFromCollector(IPlotCollector collector)
		{
			// The script's detach function runs first, while grain_gage still refers to the
			// collector. Only after it returns are the events unhooked and the variable cleared.
			TryExecuteMethod(DetachGrainGageMethodName);
			collector.CollectionEnabledChanged -= WhenCollectionEnabledChanges;
			collector.CollectionModeChanged -= WhenCollectionModeChanges;
			_collector = null;
			WrapExecution(() => ScriptScope.SetVariable("grain_gage", null), true);
		}

		public void HandleEnterPress()
		{
			TryExecuteMethod(HandleEnterPressMethodName);
		}

		public void PostCycleHook(int observer, int cycle, int completedCycles, bool flush)
		{
			TryExecuteMethod(PostCycleHookMethodName, observer, cycle, completedCycles, flush);
		}

		public void PostPlotHook(int observer, int currentCycle, int completedCycles)
		{
			TryExecuteMethod(PostPlotHookMethodName, observer, currentCycle, completedCycles);
		}

		public void PostScriptHook(int observer, CycleScriptType scriptType, DeviceScriptStatus scriptStatus, int errorCode, Exception exception)
		{
			TryExecuteMethod(PostScriptHookMethodName, observer, scriptType, scriptStatus, errorCode, exception);
		}

		public void PreCycleHook(int observer, int cycle, int completedCycles, bool flush)
		{
			TryExecuteMethod(PreCycleHookMethodName, observer, cycle, completedCycles, flush);
		}

		public void PrePlotHook(int observer, int currentCycle, int cyclesCompleted)
		{
			TryExecuteMethod(PrePlotHookMethodName, observer, currentCycle, cyclesCompleted);
		}

		public void PreScriptHook(int observer, CycleScriptType scriptType)
		{
			TryExecuteMethod(PreScriptHookMethodName, observer, scriptType);
		}

		protected override void ConfigureEngine()
		{
			base.ConfigureEngine();
			// Adds an import to the script header so scripts can name InvalidGrainGageException
			// without importing it themselves.
			ScriptHeader.Add(new[] { "from ELBELIA.Devices import InvalidGrainGageException" });
		}

		protected override void ConfigureScope()
		{
			base.ConfigureScope();
			WrapExecution(() => ScriptScope.SetVariable("attachment", this));
		}

		private void WhenCollectionEnabledChanges(object sender, CollectionEnabledChangedArgs e)
		{
			TryExecuteMethod(HandleCollectionEnabledChangedMethodName, e.NewValue);
		}

		private void WhenCollectionModeChanges(object sender, EventArgs e)
		{
            // The mode comes from the stored collector, not from the sender, so nothing is sent to
            // the script when no collector is attached.
            if (_collector == null) return;
            TryExecuteMethod(HandleCollectionModeChangedMethodName, _collector.CollectionMode);
		}
	}
}
