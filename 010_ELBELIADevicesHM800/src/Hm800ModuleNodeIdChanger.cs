/*
 * Checks for HM800 modules on the CAN bus through a DoubleGrainGage that holds one set of module
 * objects at left-side node IDs and one set at right-side node IDs. A scan asks every module on
 * both sides for its serial number at once, waits up to 4 seconds, and sorts the modules that
 * answered into LeftFoundModules and RightFoundModules. The configuration type then decides which
 * modules must have answered to set the mode to Left or Right. Reconfigure sends new node IDs,
 * hard-resets the modules that accepted them, and can rescan to confirm the move. A scan must run
 * first, because the reconfigure methods read their modules from the gage that the scan set.
 */
namespace ELBELIA.Devices.HM800
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Alta.Properties;
    using HM800.CAN.IO;
    using HM800.Modules;

    /// <summary>
    /// Detects whether a single grain gage's modules answer at left-side or right-side node IDs,
    /// and readdresses them to swap sides. Found-module lists are cleared at the start of each
    /// scan.
    /// </summary>
    public class Hm800ModuleNodeIdChanger
    {
        private readonly List<HM800Module> _leftFoundModules;
        private readonly IDeviceLogger _logger;
        private readonly List<HM800Module> _rightFoundModules;
        /// <summary>
        /// FindModules writes this field. It becomes Left or Right when exactly one side answered
        /// with all required modules, and Unknown on every error outcome. It is left unchanged for
        /// a configuration type with no case in the switch.
        /// </summary>
        private ModuleConfigurationMode _graingageModuleConfigurationMode;
        private ModuleConfigurationType _graingageModuleConfigurationType;
        /// <summary>
        /// Built by CreateSelectedDevice or passed into ScanForModules. Both FindModules and the
        /// reconfigure methods read their module objects from it.
        /// </summary>
        private DoubleGrainGage _hm;

        public Hm800ModuleNodeIdChanger(ModuleConfigurationType configurationType, IDeviceLogger logger)
        {
            _leftFoundModules = new List<HM800Module>();
            _rightFoundModules = new List<HM800Module>();
            CurrentGraingageModuleConfigurationType = configurationType;
            _logger = logger;
        }

        public ModuleConfigurationMode CurrentGraingageModuleConfigurationMode
        {
            get { return _graingageModuleConfigurationMode; }
            set { _graingageModuleConfigurationMode = value; }
        }

        public ModuleConfigurationType CurrentGraingageModuleConfigurationType
        {
            get { return _graingageModuleConfigurationType; }
            set
            {
                // Any assignment disposes the current gage, even one with the same type, so the
                // next scan without an argument builds a gage for the new type. The constructor
                // also runs this setter, but _hm is still null at that point.
                _graingageModuleConfigurationType = value;
                if (_hm != null)
                {
                    _hm.Dispose();
                    _hm = null;
                }
            }
        }

        /// <summary>
        /// The same list instance is kept for the object's lifetime, and only its contents are
        /// replaced at each scan. A caller that holds the reference therefore sees later results.
        /// </summary>
        public List<HM800Module> LeftFoundModules
        {
            get { return _leftFoundModules; }
        }

        public List<HM800Module> RightFoundModules
        {
            get { return _rightFoundModules; }
        }

        /// <summary>
        /// Only errors set this value, and a later successful scan does not clear it, so it can
        /// describe an earlier failure.
        /// </summary>
        public string ErrorStatusMessage { get; private set; }

        private void FindModules()
        {
            _leftFoundModules.Clear();
            _rightFoundModules.Clear();
            var findLeftSideModules = new Dictionary<HM800Module, IDeviceCommandResult>();
            var findRightSideModules = new Dictionary<HM800Module, IDeviceCommandResult>();
            // Every request is sent before any wait begins, so all modules on both sides are
            // queried at the same time.
            foreach (var module in _hm.RightGrainGage.Dispatcher.Modules.OfType<HM800Module>())
            {
                findRightSideModules.Add(module, module.RetrieveSerialNumber());
            }

            foreach (var module in _hm.LeftGrainGage.Dispatcher.Modules.OfType<HM800Module>())
            {
                findLeftSideModules.Add(module, module.RetrieveSerialNumber());
            }

            // The result of WaitAll is not checked. When the 4000 ms run out, each module is
            // judged afterwards by its own CompletedSuccessfully flag.
            WaitHandle.WaitAll(
                findLeftSideModules.Values.Union(findRightSideModules.Values)
                .Select(commandResult => commandResult.CommandWaitHandle).ToArray(), 4000);

            // Only modules that answered within the wait are added to a found list.
            foreach (var result in findLeftSideModules.Where(result => result.Value.CompletedSuccessfully))
            {
                _leftFoundModules.Add(result.Key);
                result.Value.Dispose();
            }

            foreach (var result in findRightSideModules.Where(result => result.Value.CompletedSuccessfully))
            {
                _rightFoundModules.Add(result.Key);
                result.Value.Dispose();
            }

            // Worked example for H2: the left actuator 1 and analog modules answer and nothing
            // answers on the right, so the mode is Left. Other left modules, such as the console,
            // are not required. If only the left analog module answers, the counts are 1 and 0, so
            // the case falls through to the not-all-modules message.
            switch (_graingageModuleConfigurationType)
            {
                    default :
                    return;
                    case ModuleConfigurationType.HighCap:
                    case ModuleConfigurationType.H2:
                    if (_leftFoundModules.Contains(_hm.LeftGrainGage.ActuatorModule1) &&
                        _leftFoundModules.Contains(_hm.LeftGrainGage.AnalogModule) && _rightFoundModules.Count == 0)
                    {
                        _graingageModuleConfigurationMode = ModuleConfigurationMode.Left;
                        return;
                    }

                    if (_rightFoundModules.Contains(_hm.RightGrainGage.ActuatorModule1) &&
                        _rightFoundModules.Contains(_hm.RightGrainGage.AnalogModule) && _leftFoundModules.Count == 0)
                    {
                        _graingageModuleConfigurationMode = ModuleConfigurationMode.Right;
                        return;
                    }

                    // Any answer on both sides is reported as an error, even when one side is
                    // complete.
                    if (_leftFoundModules.Count > 0 && _rightFoundModules.Count > 0)
                    {
                        ErrorStatusMessage = Resource.Only1GraingageCanBeConnected;
                        RaiseErrorOccured(new ErrorEventArgs(ErrorStatusMessage));
                        _graingageModuleConfigurationMode = ModuleConfigurationMode.Unknown;
                        return;
                    }

                    if ((_leftFoundModules.Count == 0 && _rightFoundModules.Count == 0))
                    {
                        ErrorStatusMessage = Resource.NoGrainGageFound;
                        RaiseErrorOccured(new ErrorEventArgs(ErrorStatusMessage));
                        _graingageModuleConfigurationMode = ModuleConfigurationMode.Unknown;
                        return;
                    }

                    // Reached when only one side answered but a required module on it did not.
                    ErrorStatusMessage = Resource.NotAllModulesFoundForHighCapConfigurationType;
                    RaiseErrorOccured(new ErrorEventArgs(ErrorStatusMessage));
                    _graingageModuleConfigurationMode = ModuleConfigurationMode.Unknown;
                    return;

                    // Requires the same modules as HighCap and H2, plus the BDS module. The casts
                    // throw InvalidCastException if a gage side is not a BDSDevice.
                    // CreateSelectedDevice builds BDS sides for this type.
                    case ModuleConfigurationType.HighCapBds :
                    if (_leftFoundModules.Contains(_hm.LeftGrainGage.ActuatorModule1) &&
                        _leftFoundModules.Contains(_hm.LeftGrainGage.AnalogModule) &&
                        _leftFoundModules.Contains(((BDSDevice)_hm.LeftGrainGage).BDSModule) &&
                        _rightFoundModules.Count == 0)
                    {
                        _graingageModuleConfigurationMode = ModuleConfigurationMode.Left;
                        return;
                    }

                    if (_rightFoundModules.Contains(_hm.RightGrainGage.ActuatorModule1) &&
                        _rightFoundModules.Contains(_hm.RightGrainGage.AnalogModule) &&
                        _rightFoundModules.Contains(((BDSDevice)_hm.RightGrainGage).BDSModule) && _leftFoundModules.Count == 0)
                    {
                        _graingageModuleConfigurationMode = ModuleConfigurationMode.Right;
                        return;
                    }

                    if ((_leftFoundModules.Count > 0 && _rightFoundModules.Count > 0))
                    {
                        ErrorStatusMessage = Resource.Only1GraingageCanBeConnected;
                        RaiseErrorOccured(new ErrorEventArgs(ErrorStatusMessage));
                        _graingageModuleConfigurationMode = ModuleConfigurationMode.Unknown;
                        return;
                    }

                    if ((_leftFoundModules.Count == 0 && _rightFoundModules.Count == 0))
                    {
                        ErrorStatusMessage = Resource.NoGrainGageFound;
                        RaiseErrorOccured(new ErrorEventArgs(ErrorStatusMessage));
                        _graingageModuleConfigurationMode = ModuleConfigurationMode.Unknown;
                        return;
                    }

                    ErrorStatusMessage = Resource.NotAllModulesFoundForHighCapConfigurationType;
                    RaiseErrorOccured(new ErrorEventArgs(ErrorStatusMessage));
                    _graingageModuleConfigurationMode = ModuleConfigurationMode.Unknown;
                    return;
            }
        }

        public Task ScanForModulesAsync(DoubleGrainGage grainGage = null)
        {
            // The whole scan runs on a thread-pool thread, including the blocking wait of up to 4
            // seconds. Any exception comes back through the returned Task.
            return Task.Run(() => ScanForModules(grainGage));
        }

        /// <summary>
        /// With no gage passed, one is built for the current type and enabled. A passed gage is
        /// used as given and is not enabled here.
        /// </summary>
        public void ScanForModules(DoubleGrainGage grainGage = null)
        {  
            if(grainGage == null)
            {
                CreateSelectedDevice();
                if(!_hm.IsEnabled)
                {
                    _hm.Enable();  
                }
            }
            else
            {
                // The passed gage becomes _hm, so later reconfigure calls and the disposal in the
                // type setter act on it.
                _hm = grainGage;   
            }

            FindModules();
        }

        public void Reconfigure(List<ModuleConfiguratation> modules, bool validateModuleChange)
        {  
            // The dictionary is keyed by module, so Add throws ArgumentException if the same
            // module appears twice in the list.
            var moduleSubmitDictionary = new Dictionary<HM800Module, IDeviceCommandResult>();
            var resetTasks = new List<IDeviceCommandResult>();

            foreach (var moduleToConfigure in modules)
            {
                moduleSubmitDictionary.Add(moduleToConfigure.Module, moduleToConfigure.Module.SetNodeId(moduleToConfigure.NewModuleAddress));
            }

            // Waits up to 4 seconds for the set-node-id acknowledgements. A timeout is not
            // reported here; it only leaves that module's result unsuccessful.
            WaitHandle.WaitAll(moduleSubmitDictionary.Values.Select(commandResult => commandResult.CommandWaitHandle).ToArray(), 4000);

            Thread.Sleep(2000);
            // Only modules whose SetNodeId completed successfully are hard-reset. The others are
            // not reset and get no result in resetTasks.
            foreach (var result in moduleSubmitDictionary.Where(result => result.Value.CompletedSuccessfully))
            {
                result.Value.Dispose();
                resetTasks.Add(result.Key.ResetHard());
            }

            moduleSubmitDictionary.Clear();

            var commandResults = resetTasks.Select(commandResult => commandResult.CommandWaitHandle).ToArray();
            // WaitAll throws ArgumentException on an empty array, so the wait is skipped when no
            // module acknowledged its new ID.
            if (commandResults.Any())
            {
                WaitHandle.WaitAll(commandResults, 6000);
            }

            if (validateModuleChange)
            {
                // One successful reset is enough to trigger a rescan with the same gage, which
                // refills both found lists and sets the mode again. For example, after
                // ReconfigureLeftAsRight the moved modules should answer through the right-side
                // objects, giving Right.
                if (resetTasks.Any(result => result.CompletedSuccessfully))
                {
                    FindModules();
                }
                else if (resetTasks.FirstOrDefault(result => result.Exception != null) != null)
                {
                    var erroredResult = resetTasks.First(result => result.Exception != null);
                    ErrorStatusMessage = string.Format(Resource.AnErrorOccurred___0,erroredResult.Exception.Message);
                    RaiseErrorOccured(new ErrorEventArgs(ErrorStatusMessage,erroredResult.Exception));
                }
                else
                {
                    ErrorStatusMessage = Resource.AnUnkownErrorOccurred;
                    RaiseErrorOccured(new ErrorEventArgs(ErrorStatusMessage));
                }
            } 
            // Raised on every path, including after an error and when validation is turned off.
            RaiseConfigurationCompleted();
        }

        public void ReconfigureLeftAsRight()
        {
            // Each left module goes from its left address to a right-side address.
            // ReconfigureRightAsLeft uses the same numbers in reverse, so the two tables must stay
            // paired. _hm must already be set by a scan, or this line throws
            // NullReferenceException.
            var parameters = new List<ModuleConfiguratation>
                             {
                                 new ModuleConfiguratation
                                     {CurrentModuleAddress = HM800ModuleAddresses.Analog, NewModuleAddress = 49, Module = _hm.LeftGrainGage.AnalogModule},
                                 new ModuleConfiguratation
                                     {CurrentModuleAddress = HM800ModuleAddresses.Actuator1, NewModuleAddress = 72, Module = _hm.LeftGrainGage.ActuatorModule1},
                                 new ModuleConfiguratation
                                     {CurrentModuleAddress = HM800ModuleAddresses.Console, NewModuleAddress = 33, Module = _hm.LeftGrainGage.ConsoleModule}
                             };

            // Actuator 2 is moved only when it is enabled on the left gage object.
            if (_hm.LeftGrainGage.ActuatorModule2.IsEnabled)
            {
                parameters.Add(new ModuleConfiguratation{
                    CurrentModuleAddress = HM800ModuleAddresses.Actuator2,
                    NewModuleAddress = 73,
                    Module = _hm.LeftGrainGage.ActuatorModule2});
            }

            // The BDS module is moved only for HighCapBds, and its cast relies on the BDS left
            // side that CreateSelectedDevice builds for that type.
            if (CurrentGraingageModuleConfigurationType == ModuleConfigurationType.HighCapBds)
            {
                var bdsModule = ((BDSDevice)_hm.LeftGrainGage).BDSModule;
                parameters.Add(new ModuleConfiguratation
                               {
                                   CurrentModuleAddress = HM800ModuleAddresses.BDSHybrid,
                                   NewModuleAddress = 81,
                                   Module = bdsModule
                               });
            }

            Reconfigure(parameters,true);
        }

        public void ReconfigureRightAsLeft()
        {
            // Mirror of ReconfigureLeftAsRight: each right-side address goes back to its left
            // counterpart, for example 49 becomes the Analog address.
            var parameters = new List<ModuleConfiguratation>
                             {
                                 new ModuleConfiguratation
                                     {CurrentModuleAddress = 49, NewModuleAddress = HM800ModuleAddresses.Analog, Module = _hm.RightGrainGage.AnalogModule},
                                 new ModuleConfiguratation
                                     {CurrentModuleAddress = 72, NewModuleAddress = HM800ModuleAddresses.Actuator1, Module = _hm.RightGrainGage.ActuatorModule1},
                                 new ModuleConfiguratation
                                     {CurrentModuleAddress = 33, NewModuleAddress = HM800ModuleAddresses.Console, Module = _hm.RightGrainGage.ConsoleModule}
                             };

            // As on the left, actuator 2 is moved only when it is enabled on the right gage
            // object.
            if (_hm.RightGrainGage.ActuatorModule2.IsEnabled)
            {
                parameters.Add(new ModuleConfiguratation
                {
                    CurrentModuleAddress = 73,
                    NewModuleAddress = HM800ModuleAddresses.Actuator2,
                    Module = _hm.RightGrainGage.ActuatorModule2
                });
            }

            if (CurrentGraingageModuleConfigurationType == ModuleConfigurationType.HighCapBds)
            {
                var bdsModule = ((BDSDevice)_hm.RightGrainGage).BDSModule;
                parameters.Add(new ModuleConfiguratation
                               {
                                   CurrentModuleAddress = 81,
                                   NewModuleAddress = HM800ModuleAddresses.BDSHybrid,
                                   Module = bdsModule
                               });
            }

            Reconfigure(parameters,true);
        }

        public event EventHandler OnErrorOccured;
        public event EventHandler OnScanCompleted;
        public event EventHandler OnConfigurationCompleted;

        private void RaiseConfigurationCompleted()
        {
            // Copying the delegate to a local means a subscriber removed between the null check
            // and the call cannot cause a null invocation.
            var handler = OnConfigurationCompleted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void RaiseScanCompleted()
        {
            var handler = OnScanCompleted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void RaiseErrorOccured(ErrorEventArgs args)
        {
            var handler = OnErrorOccured;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Builds a gage for HighCap, H2 or HighCapBds, and only when none exists yet. Setup steps
        /// are skipped because the gage is used only to reach modules by address. The CAN
        /// communication object is created even on paths that build no gage.
        /// </summary>
        private void CreateSelectedDevice()
        {
            var hm800CanCommunication = new CanCommunication(_logger);

            switch (CurrentGraingageModuleConfigurationType)
            {
                    default :
                    return;
                    case ModuleConfigurationType.H2:
                    // An existing gage is reused, so repeated scans share the same module objects
                    // until a type change disposes it.
                    if (_hm == null)
                    {
                        _hm = new DoubleGrainGage(hm800CanCommunication, new SingleH2LeftBuilder(), new SingleH2RightBuilder(), _logger) {SkipModuleValidation = true, SkipInitialization = true};
                        _hm.SkipSettingsRefresh = true;
                    }
                    return;

                    case ModuleConfigurationType.HighCap :
                    if (_hm == null)
                    {
                        _hm = new DoubleGrainGage(hm800CanCommunication, new SingleHiCapLeftBuilder(), new SingleHiCapRightBuilder(), _logger) {SkipModuleValidation = true, SkipInitialization = true};
                        _hm.SkipSettingsRefresh = true;
                    }
                    return;

                    case ModuleConfigurationType.HighCapBds:
                    if (_hm == null)
                    {
                        _hm = new DoubleGrainGage(hm800CanCommunication, new SingleBdsLeftBuilder(), new SingleBdsRightBuilder(), _logger) {SkipModuleValidation = true, SkipInitialization = true};
                        _hm.SkipSettingsRefresh = true;
                    }
                    return;
            }
        }
    }
}
