using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Devices.HM800.Modules;
using Mvvm.Overlay;
using Mvvm.Overlay.Lightboxes;

namespace ELBELIA.Devices.HM800
{
    #region NodeIdConfiguratorViewModel

    /// <summary>
    /// NodeIdConfiguratorViewModel
    /// </summary>
    public class NodeIdConfiguratorViewModel : LightboxViewModel<NodeIdConfiguratorViewModel.NodeIdMessage>
    {
        #region Variables

        private IList<ModuleViewModel> _modules;

        private ICommand _okCommand;
        #endregion

        #region Class NodeIdMessage:LightboxMessage<NodeIdConfigurator> {}
        /// <summary>
        /// NodeIdMessage
        /// </summary>
        /// <remarks>
        /// Inherits from
        /// Mvvm.Overlay.Lightboxes.LightboxMessage(NodeIdConfigurtor)
        /// </remarks>
        public class NodeIdMessage : LightboxMessage<NodeIdConfigurator>
        {
            #region Attributes

            private readonly List<ModuleViewModel> _deviceModules;
            private readonly ModuleConfigurationType _deviceType;
            private readonly IDeviceLogger _logger;
            #endregion

            #region Methods

            /// <summary>
            /// Initializes a new instance of the <see cref="NodeIdMessage"/> class.
            /// </summary>
            /// <param name="deviceModules">The device modules.</param>
            /// <param name="deviceType">Type of the device.</param>
            /// <param name="logger">The logger.</param>
            public NodeIdMessage(List<ModuleViewModel> deviceModules, ModuleConfigurationType deviceType, IDeviceLogger logger)
            {
                _deviceModules = deviceModules;
                _deviceType = deviceType;
                _logger = logger;

                // Links this message to NodeIdConfiguratorViewModel, whose OnLightboxLoad receives
                // this message.
                ViewModelType = typeof(NodeIdConfiguratorViewModel);
            }

            /// <summary>
            /// Gets the module list.
            /// </summary>
            /// <value>
            /// The module list.
            /// </value>
            public IReadOnlyList<ModuleViewModel> DeviceModules
            {
                get
                {
                    // AsReadOnly wraps the same list without copying it, so later changes to the
                    // caller's list show through.
                    return _deviceModules.AsReadOnly();
                }
            }

            /// <summary>
            /// Gets the type of the device.
            /// </summary>
            /// <value>
            /// The type of the device.
            /// </value>
            public ModuleConfigurationType DeviceType
            {
                get
                {
                    return _deviceType;
                }
            }

            /// <summary>
            /// Gets the logger.
            /// </summary>
            /// <value>
            /// The logger.
            /// </value>
            public IDeviceLogger Logger
            {
                get
                {
                    return _logger;
                }
            }
            #endregion
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets or sets the modules.
        /// </summary>
        /// <value>
        /// The modules.
        /// </value>
        public IList<ModuleViewModel> Modules
        {
            get
            {
                return _modules;
            }

            set
            {
                _modules = value;

                RaisePropertyChanged("Modules");
            }
        }

        /// <summary>
        /// Gets the ok command.
        /// </summary>
        /// <value>
        /// The ok command.
        /// </value>
        public ICommand OkCommand
        {
            get
            {
                // The command is created once and cached. CanSelectOk always returns true, so OK
                // is always enabled.
                return _okCommand ?? (_okCommand = new RelayCommand(SelectOk, CanSelectOk));
            }
        }

        private bool CanSelectOk()
        {
            return true;
        }

        /// <summary>
        /// async void: exceptions raised after the first await do not reach the command's caller.
        /// </summary>
        private async void SelectOk()
        {
            Hm800ModuleNodeIdChanger hm800ModuleNodeIdChanger = new Hm800ModuleNodeIdChanger(CurrentLightboxMessage.DeviceType, CurrentLightboxMessage.Logger);
            List<ModuleConfiguratation> configuratations = new List<ModuleConfiguratation>();
            // Only enabled modules whose computed address differs from their current one are
            // reconfigured. The address pairs are taken on the UI thread before the background
            // work starts.
            foreach (ModuleViewModel reconfigurableModule in Modules)
            {
                if (reconfigurableModule.Module.IsEnabled && reconfigurableModule.HasChanges)
                {
                    configuratations.Add(new ModuleConfiguratation
                    {
                        CurrentModuleAddress = reconfigurableModule.NodeId,
                        Module = reconfigurableModule.Module,
                        NewModuleAddress = reconfigurableModule.NewAddress,
                    });
                }
            }

            var msg = ProgressOverlayMessage.Show(null, true);
            // Runs on a pool thread because WaitAll with several handles is not allowed on the STA
            // UI thread. This also keeps the UI responsive behind the progress overlay.
            await System.Threading.Tasks.Task.Run(() =>
            {
                // Serial numbers are requested from the same modules chosen above. A module whose
                // request gives null or no wait handle is not waited on.
                var serialReplies = from module in Modules where module.Module.IsEnabled && module.HasChanges select module.Module.RetrieveSerialNumber(null) into deviceCommandResult where deviceCommandResult != null && deviceCommandResult.CommandWaitHandle != null select deviceCommandResult.CommandWaitHandle;
                var waitHandles = serialReplies.ToArray();
                // If no module gives a wait handle, Reconfigure is not called at all, even when
                // the configuration list has entries.
                if (waitHandles.Length > 0)
                {
                    // Waits at most 4000 ms, and the result is ignored, so reconfiguration runs
                    // whether or not every reply arrived. WaitAll accepts at most 64 handles.
                    System.Threading.WaitHandle.WaitAll(waitHandles, 4000);
                    hm800ModuleNodeIdChanger.Reconfigure(configuratations, false);
                }
            });
            // The overlay is hidden and the lightbox closed only after the background work has
            // finished.
            msg.RequestHide();
            HideLightbox(LightboxResult.NoData);
        }

        /// <summary>
        /// Called when [lightbox load]. Must be overridden to get the message for the current view model
        /// </summary>
        /// <param name="msg">Message  object inherited from LightboxMessage which will allow to pass messages to the view model.</param>
        protected override void OnLightboxLoad(NodeIdMessage msg)
        {
            // Copies the modules into a separate list, so changes to Modules do not alter the
            // message's list.
            var mc = new List<ModuleViewModel>(msg.DeviceModules);
            Modules = mc;
        }
        #endregion
    }
    #endregion
}
