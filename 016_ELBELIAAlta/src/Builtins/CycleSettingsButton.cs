/*
 * Provides the harvest-screen button that opens the countdown cycle setup through the injected
 * cycle state machine. It is enabled only while that machine is neither cycling nor in the Running
 * state, and any property change on the machine triggers a new clickability check.
 */
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.ViewModels;
using DorneBex.Core;
using DorneBex.Wpf;
using Microsoft.Extensions.Logging;
using System.ComponentModel;
using System.Threading.Tasks;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Builtins
{
    /// <summary>
    /// Shows the cycle settings
    /// </summary>
    [Injectable(InjectAs.Transient)]
    public sealed class CycleSettingsButton : HarvestButton
    {
        private readonly ICycleButtonStateMachine _button;

        public CycleSettingsButton(ICycleButtonStateMachine button, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            _button = button;
            Icon = ButtonIcons.Settings;
            DisplayName = Properties.Resource.Cycle_Settings;
            SortOrder = -1;

            // Subscribed for the button's lifetime, so every property change on the machine leads
            // to a new CanClick evaluation.
            _button.PropertyChanged += WhenButtonPropertyChanges;
        }

        public override bool IsExclusiveSelection => true;
        public override bool IsHarvestScreenRequester => false;
        public override string Name => "CycleSettings";

        protected override bool CanClick()
        {
            // A null machine, active cycling, or the Running state each disable the button; any
            // other state enables it.
            if (_button == null)
            {
                return false;
            }

            if (_button.IsCycling)
            {
                return false;
            }

            if (_button.ButtonState == CycleButtonState.Running)
            {
                return false;
            }

            return true;
        }

        protected override Task OnClick()
        {
            // Delegates to the machine's command; the returned task completes when that command
            // finishes.
            return _button.ShowCountdownCycleSetupCommand.ExecuteAsync();
        }

        private void WhenButtonPropertyChanges(object? sender, PropertyChangedEventArgs e)
        {
            // Conditionally disable / enable the button
            Command?.InvalidateCanExecute();
        }
    }
}
