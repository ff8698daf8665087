/*
 * Models one bus module for node-ID and firmware maintenance: it derives a display name and a
 * valid ID range from the module's address, lets the user step a pending node ID, and sends the
 * change as a command carrying the serial. Firmware flashing runs on a thread pool task over one
 * static CAN connection shared by all instances. A static address list lets the last flash to
 * finish disable the port. OnCanDataReceived forwards replies to the updater, and the updater's
 * status events drive progress, busy text and cleanup. Chassis and factory resets open their own
 * CAN connection and send fixed SDO writes chosen by firmware major version.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Devices;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.HM800;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Commands;
using ELBELIA.Devices.HM800.Commands.CAN;
using ELBELIA.Devices.HM800.Commands.Executors;
using ELBELIA.Devices.HM800.Modules;
using Microsoft.Win32;
using Mvvm.Overlay;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Samples.ViewModel
{
    /// <summary>
    /// Represents a single module and functions needed to update node IDs of that node
    /// </summary>
    public class NodeIdModuleViewModel : ViewModelBase
    {
       
        #region Private Values
        private readonly byte _module;
        private Version _firmwareVersion;
        private int _quantity;
        private int _newNodeId;
        private bool _hasChanges;
        private RelayCommand _changeNodeIdCommand;
        private ICommand _decrementCommand;
        /// <summary>
        /// Signalled by ProcessReply when the node ID change reply arrives from the new address;
        /// Update resets it before sending and then waits on it for up to two seconds.
        /// </summary>
        private readonly ManualResetEvent _waitForReply = new ManualResetEvent(false);
        /// <summary>
        /// Restarted at the start of each firmware update so that cleanup can log the total elapsed
        /// time.
        /// </summary>
        private readonly Stopwatch _timer = new Stopwatch();
        private string _serial;
        private ICommand _updateFirmwareCommand;
        private ICommand _resetChassisCommand;
        private ICommand _factoryResetCommand;
        private bool _canUpdateFirmware;

        /// <summary>
        /// Static, so every instance shares it: it holds the address each active flash uses. It is
        /// also the lock object guarding creation, enabling and disabling of the shared connection,
        /// and when its last entry is removed the port is disabled.
        /// </summary>
        private static readonly List<byte> ModulesUsingCanPort = new List<byte>();
        private bool _canChangeNodeId;
        private bool _isBusy;
        private double _progress;
        private string _busyStatus;
        /// <summary>
        /// Non-null only while a flash is running; CleanupFirmwareUpdater or Cleanup disposes it
        /// and sets it back to null.
        /// </summary>
        private HM800FirmwareUpdater _firmwareUpdater;
        /// <summary>
        /// The address actually flashed, which can differ from _module; replies are filtered by it,
        /// and it is the entry removed from the shared list on cleanup.
        /// </summary>
        private byte _flashModule;
        /// <summary>
        /// Created by the first firmware update of any instance and reused by all later ones;
        /// cleanup disables it but does not dispose it.
        /// </summary>
        private static CanCommunication _can;
        #endregion

        #region Constructor and Member Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeIdModuleViewModel"/> class.
        /// </summary>
        public NodeIdModuleViewModel(byte module,  int quantity,  Version firmwareVersion,  string serial,  IDeviceLogger logger)
        {
            _module = module;
            _firmwareVersion = firmwareVersion;
            Logger = logger;
            // The module at 0x10 always reports a quantity of 1, whatever was passed in.
            Quantity = _module == 0x10 ? 1 : quantity;
            // The pending node ID starts equal to the current address, so HasChanges stays false
            // until the user steps it.
            NewNodeId = _module;
            Serial = serial;
            InvalidateNodeIdChange();
            // Serial and the firmware version field are assigned above because DisplayName reads
            // them. With both null, addresses 0x32/0x3A are named VCG and 0x33/0x3B CCI, so those
            // and the 0x10 module start with flashing disabled.
            CanUpdateFirmware = _module != 0x10
                                && DisplayName != "CCI"
                                && DisplayName != "VCG";
        }

     

        /// <summary>
        /// Determine whether or not node id is allowed to change on this module
        /// </summary>
        private void InvalidateNodeIdChange()
        {
            // Node ID changes are allowed only for actuator addresses and for 0x30 and 0x38; this
            // runs again after a flash because UpdateFirmware turns the flag off.
            if (HM800ModuleAddresses.IsActuatorModule(_module) || _module == 0x30 || _module == 0x38)
            {
                CanChangeNodeId = true;
                return;
            }
            CanChangeNodeId = false;
        }

        #endregion

        #region Public Properties
        public IDeviceLogger Logger { get; }

        /// <summary>
        /// Gets the address.
        /// </summary>
        /// <value>The address.</value>
        public string Address
        {
            // Formats as two uppercase hex digits, so address 0x10 shows as "10".
            get { return _module.ToString("X2"); }
        }

        /// <summary>
        /// Gets the display name of the module.
        /// </summary>
        /// <value>The name of the module.</value>
        public string DisplayName
        {
            get
            {
                // Fixed addresses are matched first; any other address falls to the family checks
                // below, which number a module by its offset from the family's first constant.
                switch (_module)
                {
                    case HM800ModuleAddresses.HM800ModuleActuator1:
                        return "Actuator 1";
                    case 0x41:
                        return "Actuator 2";
                    case HM800ModuleAddresses.HM800ModuleDspAnalog:
                        return "Analog/DSP";
                    case HM800ModuleAddresses.HM800ModuleBds1:
                        return "BDS";
                    case 0x10:
                        return "CAN Converter";
                    case HM800ModuleAddresses.HM800ModuleConsole1:
                        return "Console";
                    default:
                        var name = "{0}";
                        if (HM800ModuleAddresses.IsActuatorModule(_module))
                        {
                            // Offset from the first actuator plus one, so an address two above
                            // HM800ModuleActuator1 shows as "Actuator 3".
                            var actuator = (_module - HM800ModuleAddresses.HM800ModuleActuator1) + 1;
                            return String.Format("{0} {1}", "Actuator", actuator);
                        }
                        if (HM800ModuleAddresses.IsAnalogModule(_module))
                        {
                            // The VCG/CCI names apply only when both serial and firmware version
                            // are null; if either is present, 0x38 becomes the secondary DSP, and
                            // every other analog address falls through to "Analog N".
                            if (Serial == null && FirmwareVersion == null)
                            {
                                //No serial or firmware version means it is vcg or cci
                                if (_module == 0x32 ||
                                    _module == 0x3A)
                                {
                                    return "VCG";
                                }
                                if (_module == 0x33 ||
                                    _module == 0x3B)
                                {
                                    return "CCI";
                                }
                            }
                            else if (_module == 0x38)
                            {
                                return "DSP (Secondary)";
                            }
                            // Numbered like the actuators, so the address one above
                            // HM800ModuleDspAnalog gives "Analog 2".
                            var analog = (_module - HM800ModuleAddresses.HM800ModuleDspAnalog) + 1;
                            return String.Format(name, string.Format("Analog {0}", analog));
                        }
                        if (HM800ModuleAddresses.IsConsoleModule(_module))
                        {
                            var console = (_module - HM800ModuleAddresses.HM800ModuleConsole1) + 1;
                            return String.Format(name, string.Format("Unknown Console {0}", console));
                        }
                        if (HM800ModuleAddresses.IsBDSModule(_module))
                        {
                            var bds = (_module - HM800ModuleAddresses.HM800ModuleBds1) + 1;
                            return String.Format(name, string.Format("BDS {0}", bds));
                        }
                        // The argument passed in is already a string, so the X2 specifier has no
                        // effect on it and the hex comes from the inner format; address 0x1F gives
                        // "Unknown Node ID: 1F".
                        name = "Unknown Node ID: {0:X2}";
                        return String.Format(name, string.Format("{0:X2}", _module));
                }
            }
        }

        /// <summary>
        /// Gets the quantity.
        /// </summary>
        /// <value>The quantity.</value>
        public int Quantity
        {
            get { return _quantity; }
            set { Set(ref _quantity, value); }
        }

        public Version FirmwareVersion
        {
            get { return _firmwareVersion; }
            set { Set(ref _firmwareVersion, value); }
        }

        public bool CanChangeNodeId
        {
            get { return _canChangeNodeId; }
            set { Set(ref _canChangeNodeId, value); }
        }

        /// <summary>
        /// Gets or sets the new node id.
        /// </summary>
        /// <value>The new node id.</value>
        public int NewNodeId
        {
            get { return _newNodeId; }
            set { Set(ref _newNodeId, value); }
        }

        /// <summary>
        /// Sixteen IDs are allowed from MinId upward, so the top is MinId + 15; when the address
        /// fits no known family, MinId is 0 and everything up to 255 is allowed.
        /// </summary>
        public int MaxId
        {
            get
            {
                if (MinId > 0)
                {
                    return MinId + 15;
                }
                return 255;
            }
        }

        /// <summary>
        /// Gets the min valid node id for this module type.
        /// </summary>
        /// <value>The min id.</value>
        public int MinId
        {
            // Based on the unchanging original address rather than the pending ID, so the range
            // stays fixed while the user steps; the families are checked in the order actuator,
            // analog, console, BDS.
            get
            {
                //0x40-0x4F actuators
                if (HM800ModuleAddresses.IsActuatorModule(OriginalAddress))
                {
                    return HM800ModuleAddresses.HM800ModuleActuator1;
                }
                //0x30-0x3F analog
                if (HM800ModuleAddresses.IsAnalogModule(OriginalAddress))
                {
                    return HM800ModuleAddresses.HM800ModuleDspAnalog;
                }
                //0x20 - 0x2F console
                if (HM800ModuleAddresses.IsConsoleModule(OriginalAddress))
                {
                    return HM800ModuleAddresses.HM800ModuleConsole1;
                }
                //0x50-0x57 fc's
                if (HM800ModuleAddresses.IsBDSModule(OriginalAddress))
                {
                    return HM800ModuleAddresses.HM800ModuleBds1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets or sets the module this viewModel represents has changes that need to be applied
        /// </summary>
        /// <value><c>true</c> if this instance has changes; otherwise, <c>false</c>.</value>
        public bool HasChanges
        {
            get { return _hasChanges; }
            set { Set(ref _hasChanges, value); }
        }

        /// <summary>
        /// Gets the next node ID command.
        /// </summary>
        /// <value>The next node ID command.</value>
        public ICommand IncrementNodeIdCommand
        {
            // Created on first access and cached, so bindings always get the same command
            // instance; the other command properties below follow the same pattern.
            get { return _changeNodeIdCommand ?? (_changeNodeIdCommand = new RelayCommand(IncrementNodeId)); }
        }

        /// <summary>
        /// Gets the previous node ID command.
        /// </summary>
        /// <value>The previous node ID command.</value>
        public ICommand DecrementNodeIdCommand
        {
            get { return _decrementCommand ?? (_decrementCommand = new RelayCommand(DecrementNodeId)); }
        }

        public byte OriginalAddress
        {
            get { return _module; }
        }

        public string Serial
        {
            get { return _serial; }
            set { Set(ref _serial, value); }
        }
        public ICommand UpdateFirmwareCommand
        {
            get { return _updateFirmwareCommand ?? (_updateFirmwareCommand = new RelayCommand(UpdateFirmware)); }
        }

        public ICommand ResetChassisCommand
        {
            get
            {
                return _resetChassisCommand ??
                       (_resetChassisCommand = new RelayCommand(ResetChassisWarning));
            }
        }

        public ICommand FactoryResetCommand
        {
            get
            {
                return _factoryResetCommand ??
                       (_factoryResetCommand = new RelayCommand(PerformFactoryResetWarning));
            }
        }

        public bool CanUpdateFirmware
        {
            get { return _canUpdateFirmware; }
            set { Set(ref _canUpdateFirmware, value); }
        }

        /// <summary>
        /// Requires the module at HM800ModuleDspAnalog, firmware major version 4 or higher, and the
        /// firmware-update flag, which UpdateFirmware clears when a flash starts.
        /// </summary>
        public bool CanResetChassis
        {
            get
            {
                return _module == HM800ModuleAddresses.HM800ModuleDspAnalog &&
                       FirmwareVersion.Major >= 4 &&
                       _canUpdateFirmware;

            }
        }

        public bool CanFactoryReset
        {
            get
            {
                // Offered for the HM800ModuleDspAnalog module at any firmware version;
                // PerformFactoryReset checks the version later and reports older firmware as an
                // error.
                return _module == HM800ModuleAddresses.HM800ModuleDspAnalog;

            }
        }

        /// <summary>
        /// Starts the back of reset chassis
        /// </summary>
        private void ResetChassisWarning()
        {
            // The reset runs only if the user picks the "Reset Chassis" action; the second action
            // does nothing.
            UserNotification.SendWarning("For the connected DSP Module, Are you sure you want to reset the chassis coefficients to default?\r\n" +
                                         "NOTE: This operation should only be performed by AllaLix.", 
                "Reset Chassis Coefficients", 
                UserNotificationAction.ForAction(ResetChassisAsync,"Reset Chassis"),UserNotificationAction.NoOp());
        }

        /// <summary>
        /// Resets the chassis asynchronous.
        /// </summary>
        private async void ResetChassisAsync()
        {
            // The overlay stays up while the CAN work runs on a thread pool thread and is hidden
            // when the work returns; ResetChassis catches and reports its own failures, so nothing
            // here observes an exception.
            var msg = ProgressOverlayMessage.Show();
            await Task.Run(()=> { ResetChassis(); });
            msg.RequestHide(OverlayMessageResult.None);
        }

        private void PerformFactoryResetWarning()
        {
            UserNotification.SendWarning("For the connected DSP Module, Are you sure you want to perform factory Reset?\r\n" +
                                         "NOTE: This operation should only be performed as instructed by AllaLix.",
                "Perform Factory Reset",
                UserNotificationAction.ForAction(PerformFactoryResetAsync, "Factory Reset"), UserNotificationAction.NoOp());
        }

        /// <summary>
        /// Performs the factory reset asynchronously.
        /// </summary>
        private async void PerformFactoryResetAsync()
        {
            // Same pattern as the chassis reset: show the overlay, run the work in the background,
            // then hide the overlay.
            var msg = ProgressOverlayMessage.Show();
            await Task.Run(() => { PerformFactoryReset(); });
            msg.RequestHide(OverlayMessageResult.None);
        }

        /// <summary>
        /// Performs the factory reset.
        /// </summary>
        private void PerformFactoryReset()
        {
            try
            {
                // A new connection is opened just for this operation and disposed when the block
                // ends; it is separate from the shared static connection used for flashing.
                using (var canPort = new CanCommunication(new Log4NetDeviceLogger("CAN")))
                {
                    var replies = new List<HM800CommandReplyEventArgs>();
                    var replyEvent =
                        new EventHandler<HM800CommandReplyEventArgs>(
                            (sender, args) =>
                            {
                                // The lock guards the list against concurrent handler calls, and
                                // null event args are skipped.
                                lock (replies)
                                {
                                    if (args != null)
                                    {
                                        replies.Add(args);
                                    }
                                }
                            });
                    canPort.CommandReplyReceived += replyEvent;
                    // Subscribed before enabling, so replies that arrive once the port is enabled
                    // reach the handler.
                    canPort.Enable();
                    // Firmware below version 7 has no factory reset request here, so it is reported
                    // as a failure, not as completed.
                    if (FirmwareVersion.Major >= 7)
                    {
                        var payload = new byte[]
                        {
                            0x27, //39
                            0x22  //34
                        };

                        // A single SDO write carrying the two-byte payload above; the returned
                        // result is only logged, not checked.
                        var canMessage = CanData.CreateSdoRequest(true, 20736, 3, 50, payload);
                        var result3 = canPort.SendCommand(canMessage);
                        Logger.DebugFormatted("Sending SDO Request, Result {0}", result3);
                        // The pause runs before the using block disposes the port.
                        Thread.Sleep(50);
                    }
                    else
                    {
                        throw new NotSupportedException("Factory Reset needs firmware version 7 or later on " + DisplayName);
                    }
                }
                // Reached only when the using block completes without throwing.
                ToastNotification.SendSuccess("Factory Reset Completed on " + DisplayName, "Factory Reset complete");

            }
            catch (Exception ex)
            {
                // Every failure, including the version check, is logged and shown to the user
                // instead of being thrown to the caller.
                Logger.WarnFormatted("Factory Reset failed {0}", ex);
                UserNotification.SendError(ex.Message, "Factory Reset Failed");
            }
        }

        /// <summary>
        /// Resets the chassis. Sends a reset chassis command to the current module
        /// </summary>
        private void ResetChassis()
        {
            try
            {
                using (var canPort = new CanCommunication(new Log4NetDeviceLogger("CAN")))
                {
                    var replies = new List<HM800CommandReplyEventArgs>();
                    var replyEvent =
                        new EventHandler<HM800CommandReplyEventArgs>(
                            (sender, args) =>
                            {
                                lock (replies)
                                {
                                    if (args != null)
                                    {
                                        replies.Add(args);
                                    }
                                }
                            });
                    canPort.CommandReplyReceived += replyEvent;
                    canPort.Enable();

                    // The major version selects the protocol: older firmware gets a single frame,
                    // and version 7 or later gets nine SDO writes.
                    if (FirmwareVersion.Major < 7)
                    {
                        //Sending old reset chassis command
                        var canMessage = new CanData(113, 1, 0, 255,
                                                       new byte[] { 0x04 });
                        // Only the first data frame built from the message is sent.
                        canPort.SendFrame(CanFrame.CreateDataFrames(canMessage).First());
                    }
                    else
                    {
                        byte[] payload;
                        CanData canMessage;
                        int result1;
                        int result2;
                        int result3;
                        int result4;
                        int result5;
                        int result6;
                        int result7;
                        int result8;

                        // Nine writes follow, all to the same object number, with the second
                        // numeric argument stepping from 0 to 8. The first eight are
                        // single-precision values in the pattern 1,0,0,0 twice, and the last is
                        // the integer 4660, all little-endian. Each write is followed by a 50 ms
                        // pause, and its result is only logged.
                        payload = EndianAwareBitConverter.GetBytes(Convert.ToSingle(1), Endianness.Little); // coefAlpha.x or Kp = 1.0
                        canMessage = CanData.CreateSdoRequest(true, 20792, 0, 50, payload);     //DSP.modspec[0].coefAlpha.x
                        result1 = canPort.SendCommand(canMessage);
                        Logger.DebugFormatted("Sending SDO Request, Result {0}", result1);
                        Thread.Sleep(50);
                        payload = EndianAwareBitConverter.GetBytes(Convert.ToSingle(0), Endianness.Little); // coefAlpha.y or Kd = 0.0
                        canMessage = CanData.CreateSdoRequest(true, 20792, 1, 50, payload);     //DSP.modspec[0].coefAlpha.y
                        result1 = canPort.SendCommand(canMessage);
                        Logger.DebugFormatted("Sending SDO Request, Result {0}", result1);
                        Thread.Sleep(50);
                        payload = EndianAwareBitConverter.GetBytes(Convert.ToSingle(0), Endianness.Little); // coefAlpha.a or Ki = 0.0
                        canMessage = CanData.CreateSdoRequest(true, 20792, 2, 50, payload);     //DSP.modspec[0].coefAlpha.z
                        result2 = canPort.SendCommand(canMessage);
                        Logger.DebugFormatted("Sending SDO Request, Result {0}", result2);
                        Thread.Sleep(50);
                        payload = EndianAwareBitConverter.GetBytes(Convert.ToSingle(0), Endianness.Little); // coefAlpha.b or wf = 0.0
                        canMessage = CanData.CreateSdoRequest(true, 20792, 3, 50, payload);     //DSP.modspec[0].coefAlpha.b
                        result3 = canPort.SendCommand(canMessage);
                        Logger.DebugFormatted("Sending SDO Request, Result {0}", result3);
                        Thread.Sleep(50);
                        payload = EndianAwareBitConverter.GetBytes(Convert.ToSingle(1), Endianness.Little); // coefBeta.x or Kp = 1.0
                        canMessage = CanData.CreateSdoRequest(true, 20792, 4, 50, payload);     //DSP.modspec[0].coefBeta.x
                        result4 = canPort.SendCommand(canMessage);
                        Logger.DebugFormatted("Sending SDO Request, Result {0}", result4);
                        Thread.Sleep(50);
                        payload = EndianAwareBitConverter.GetBytes(Convert.ToSingle(0), Endianness.Little); // coefBeta.y or Kd = 0.0
                        canMessage = CanData.CreateSdoRequest(true, 20792, 5, 50, payload);     //DSP.modspec[0].coefBeta.y
                        result5 = canPort.SendCommand(canMessage);
                        Logger.DebugFormatted("Sending SDO Request, Result {0}", result5);
                        Thread.Sleep(50);
                        payload = EndianAwareBitConverter.GetBytes(Convert.ToSingle(0), Endianness.Little); // coefBeta.z or Ki = 0.0
                        canMessage = CanData.CreateSdoRequest(true, 20792, 6, 50, payload);     //DSP.modspec[0].coefBeta.z
                        result6 = canPort.SendCommand(canMessage);
                        Logger.DebugFormatted("Sending SDO Request, Result {0}", result6);
                        Thread.Sleep(50);
                        payload = EndianAwareBitConverter.GetBytes(Convert.ToSingle(0), Endianness.Little); // coefBeta.b or wf = 0.0
                        canMessage = CanData.CreateSdoRequest(true, 20792, 7, 50, payload);     //DSP.modspec[0].coefBeta.b
                        result7 = canPort.SendCommand(canMessage);
                        Logger.DebugFormatted("Sending SDO Request, Result {0}", result7);
                        Thread.Sleep(50);
                        //DSP.modspec.postwd = 4660
                        payload = EndianAwareBitConverter.GetBytes(4660, Endianness.Little);
                        canMessage = CanData.CreateSdoRequest(true, 20792, 8, 50, payload);
                        result8 = canPort.SendCommand(canMessage);
                        Logger.DebugFormatted("Sending SDO Request, Result {0}", result8);
                        Thread.Sleep(50);

                    }
                    // The handler is detached before the using block disposes the port.
                    canPort.CommandReplyReceived -= replyEvent;
                }
                ToastNotification.SendSuccess("Reset Chassis Coefficients Completed on " + DisplayName, "Reset complete");
            
            }
            catch (Exception ex)
            {
                Logger.WarnFormatted("Reset Chassis coefficients failed {0}", ex);
                UserNotification.SendError(ex.Message, "Reset Chassis Failed");
            }
        }

        /// <summary>
        /// Updates the firmware. sets up the firmware update for the currently selected module
        /// </summary>
        private void UpdateFirmware()
        {
            // Only .enc files are offered; cancelling or closing the dialog leaves the module
            // untouched.
            var openFile = new OpenFileDialog {Filter = "Firmware Files|*.enc"};
            var result = openFile.ShowDialog();
            if (result.HasValue && result.Value)
            {
                // Open document 
                try
                {
                    // Loading the file and starting the update both happen inside this try, so an
                    // unreadable file reports an error instead of starting a flash.
                    var file = HM800Firmware.FromFile(openFile.FileName);
                    Logger.DebugFormatted("Starting firmware update with version {0} from file {1}.", file.Version, openFile.FileName);
                    UpdateFirmware(file);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                    UserNotification.SendError(ex.Message, "Update Failed");

                    // Opps, disconnect from CAN port so others can try
                    ModulesUsingCanPort.Remove(_module);
                }
            }
        }

        /// <summary>
        /// Updates the firmware.
        /// </summary>
        /// <param name="firmware">The firmware.</param>
        private async void UpdateFirmware(HM800Firmware firmware)
        {
            // The flags are changed on the calling thread before the await, and FirmwareVersion
            // takes the file's version before flashing begins.
            _timer.Restart();
            Logger.InfoFormatted("Beginning firmware update for {0} with version {1}", DisplayName, firmware.Version);
            CanUpdateFirmware = false;
            CanChangeNodeId = false;
            FirmwareVersion = firmware.Version;
            var module = _module;
            // Division module uses analog module address for flashing
            if (_module == 0x32 || DisplayName ==  "VCG")
            {
                // For 0x32 or a module named VCG, the flash is sent to HM800ModuleDspAnalog
                // instead of the module's own address.
                module = HM800ModuleAddresses.HM800ModuleDspAnalog;
            }
            _flashModule = module;
            IsBusy = true;
            await Task.Run(() =>
            {
                SerialCanPort.CANLoggingEnabled = false;//don't want lots of CAN logging while flashing
                // Creating the shared connection and registering the address happen together under
                // the list lock, so two updates starting at once create only one connection.
                lock (ModulesUsingCanPort)
                {
                    if (_can == null)
                    {
                        _can = new CanCommunication(Logger);
                    }
                    // Adds the flash address rather than _module, so the entry matches the one
                    // removed in CleanupFirmwareUpdater.
                    ModulesUsingCanPort.Add(module);
                }
                
                var deviceLogger = new Log4NetDeviceLogger(DisplayName);
                // The updater sends kernel commands for the flash address over the shared
                // connection and logs through a logger named after DisplayName.
                _firmwareUpdater = new HM800FirmwareUpdater(
                    new KernelCommandExecutor(
                        new CANKernelCommands(
                            module,
                            _can,
                            deviceLogger), 
                        module, DisplayName, 
                        deviceLogger), 
                    firmware,
                    deviceLogger);
                // Subscribed before the port is enabled and before StartUpdate, so replies to the
                // first kernel commands reach this instance.
                _can.CommandReplyReceived += OnCanDataReceived;
                lock (ModulesUsingCanPort)
                {
                    // Only the first update to get here enables the port; later ones find it
                    // already enabled.
                    if (!_can.IsEnabled)
                    {
                        _can.Enable();
                    }
                }
                _firmwareUpdater.UpdateStatusChanged += OnFirmwareUpdateStatusChanged;
                // CAN logging is on only around StartUpdate and is switched off afterwards; it
                // comes back on when the status reaches Resetting, or at cleanup.
                SerialCanPort.CANLoggingEnabled = true;
                _firmwareUpdater.StartUpdate();
                SerialCanPort.CANLoggingEnabled = false;
            });
        }

      
        /// <summary>
        /// Called when [device data received].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The args.</param>
        private void OnCanDataReceived(object sender, HM800CommandReplyEventArgs args)
        {
            // The shared connection delivers replies for every module, so each instance keeps only
            // those from its own flash address.
            if (args.Address == _flashModule)
            {
                // BusyStatus holds the status name set in OnFirmwareUpdateStatusChanged. Once it
                // reads Resetting, any reply from the flash address completes the update; before
                // that, reply data goes to the updater.
                if (BusyStatus == FirmwareUpdateStatus.Resetting.ToString())
                {
                    Logger.InfoFormatted("Received cmd ID: {0:X2} on {1:X2}", args.CommandId, args.Address);
                    ToastNotification.SendSuccess("Firmware update completed on "+DisplayName,"Firmware update complete");
                    CleanupFirmwareUpdater();
                }
                else
                {
                    // The null check covers replies that arrive after cleanup has released the
                    // updater.
                    if (_firmwareUpdater != null)
                        _firmwareUpdater.HandleFirmwareReply(args.GetData());
                }
            }
        }

        /// <summary>
        /// Called when [firmware update status changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="FirmwareUpdateStatusChangedEventArgs"/> instance containing the event data.</param>
        private void OnFirmwareUpdateStatusChanged(object sender, FirmwareUpdateStatusChangedEventArgs e)
        {
            // Progress is copied before the error check, so on failure the bar keeps the last
            // reported value.
            Progress = e.Progress;
            if (e.Error != null)
            {
                Logger.ErrorFormatted("Failed to update firmware on {0}", DisplayName);
                UserNotification.SendError(e.Error.Message, "Firmware update failed");
                Logger.Error(e.Error.Message, e.Error);
                CleanupFirmwareUpdater();
                return;
            }
            // The status is compared as text, and it is logged only when it changes.
            var status = e.Status.ToString();
            if (BusyStatus != status)
            {
                BusyStatus = status;
                Logger.InfoFormatted("{0} firmware update status: {1}", DisplayName, status);
            }
            // Finished ends the update here, whereas Resetting waits for the module's next reply
            // in OnCanDataReceived.
            if (e.Status == FirmwareUpdateStatus.Finished)
            {
                CleanupFirmwareUpdater();
            }
            else if (e.Status == FirmwareUpdateStatus.Resetting)
            {
                SerialCanPort.CANLoggingEnabled = true;
            }
        }

        /// <summary>
        /// Cleanups the firmware updater that was opened for the module
        /// </summary>
        private void CleanupFirmwareUpdater()
        {
            // Runs on Finished, on an error, or on the first reply after Resetting. It restores
            // the node ID permission and busy state, disposes the updater and removes the flash
            // address from the shared list.
            Logger.InfoFormatted("{0} finished firmware update after {1}", DisplayName, _timer.Elapsed);
            InvalidateNodeIdChange();
            IsBusy = false;
            _firmwareUpdater.UpdateStatusChanged -= OnFirmwareUpdateStatusChanged;

            _firmwareUpdater.Dispose();
            _firmwareUpdater = null;
            SerialCanPort.CANLoggingEnabled = true;

            lock (ModulesUsingCanPort)
            {
                ModulesUsingCanPort.Remove(_flashModule);
                // The port is disabled only when no other module is still flashing; the connection
                // object stays allocated for the next update.
                if (ModulesUsingCanPort.Count == 0)
                {
                    Logger.Debug("Disconnecting from CAN");
                    _can.Disable();
                }
            }

            // Unsubscribed after the list update; the connection itself remains for other
            // instances.
            _can.CommandReplyReceived -= OnCanDataReceived;
            Logger.Debug("Finished cleanup");
        }


        #region IDisposable implementation

        /// <summary>
        /// Called when [disposed].
        /// </summary>
        public override void Cleanup()
        {
            // Disposes a running updater when the view model is cleaned up; the shared connection
            // and this module's list entry are left as they are.
            base.Cleanup();
            if (_firmwareUpdater != null)
            {
                _firmwareUpdater.Dispose();
                _firmwareUpdater = null;
            }
           
        }
        #endregion

        /// <summary>
        /// Gets a value indicating whether [update firmware busy].
        /// </summary>
        /// <value><c>true</c> if [update firmware busy]; otherwise, <c>false</c>.</value>
        public bool IsBusy
        {
            get { return _isBusy; }
            set { Set(ref _isBusy, value); }
        }

        /// <summary>
        /// Gets or sets the update firmware progress.
        /// </summary>
        /// <value>The update firmware progress.</value>
        public double Progress
        {
            get { return _progress; }
            set { Set(ref _progress, value); }
        }

        /// <summary>
        /// Gets or sets the update firmware status.
        /// </summary>
        /// <value>The update firmware status.</value>
        public string BusyStatus
        {
            get { return _busyStatus; }
            set { Set(ref _busyStatus, value); }
        }
        #endregion

        #region Private Members

        private void NextNodeId()
        {
        
        }

        /// <summary>
        /// Decrements the node ID of this module
        /// </summary>
        private void DecrementNodeId()
        {
            // 0x30 and 0x38 swap with each other instead of stepping; any other ID moves down by
            // one and is clamped at MinId.
            if (NewNodeId == 0x38)
            {
                //0x38 to 0x30
                NewNodeId = 0x30;
            }
            else if (NewNodeId == 0x30)
            {
                NewNodeId = 0x38;
            }
            else
            {
                // If MinId were 0x40, stepping down from 0x40 would give 0x3F, which is below
                // MinId, so the ID is set back to 0x40.
                NewNodeId--;
                if (NewNodeId < MinId)
                {
                    //Hit the lower bound for this node ID so keep it at its minimum
                    NewNodeId = MinId;
                }
            }
            // HasChanges is true whenever the pending ID differs from the original address, so
            // stepping back to that address clears it.
            HasChanges = (NewNodeId != _module);
        }

        /// <summary>
        /// Increments the node ID of this module, or if at the upper bound it 
        /// keeps the node ID at its highest node ID
        /// </summary>
        private void IncrementNodeId()
        {
            // Mirror of DecrementNodeId: 0x30 and 0x38 swap, and any other ID moves up by one and
            // is clamped at MaxId.
            if (NewNodeId == 0x30)
            {
                //0x30 to 0x38
                NewNodeId = 0x38;
            }
            else if (NewNodeId == 0x38)
            {
                NewNodeId = 0x30;
            }
            else
            {
                NewNodeId++;
                // If MaxId were 0x4F, stepping up from 0x4F would give 0x50, which is put back to
                // 0x4F; a module whose MinId is 0 can reach 255 but not 256.
                if (NewNodeId > MaxId)
                {
                    //Hit the upper bound for this node ID so keep it at its maximum
                    NewNodeId = MaxId;
                }
            }
            HasChanges = (NewNodeId != _module);
        }

        /// <summary>
        /// Processes the reply from the console when a command is sent to change the node ID of
        /// this module
        /// </summary>
        /// <param name="args">The <see cref="ELBELIA.Devices.HM800.HM800CommandReplyEventArgs"/> instance containing the event data.</param>
        public void ProcessReply(HM800CommandReplyEventArgs args)
        {
            //Node ID change reply is command 0x05
            if (args.CommandId == 0x05 && args.Address == NewNodeId)
            {
                // Only a change reply from the new address releases the wait in Update.
                Logger.InfoFormatted("Received node ID change reply to new Node ID: {0:X2}", NewNodeId);
                _waitForReply.Set();
            }
            else if (args.CommandId == 0x05 && args.Address == OriginalAddress)
            {
                // A change reply still coming from the old address is only logged, so the wait in
                // Update runs to its two-second timeout.
                Logger.WarnFormatted("Node ID did not appear to reset correctly: {0}", BitConverter.ToString(args.GetData())); 
            }
        }

        /// <summary>
        /// Updates this module's node ID to the currently set node ID
        /// </summary>
        /// <param name="can">The can.</param>
        public void Update(CanCommunication can)
        {
            if ((HM800ModuleAddresses.IsActuatorModule(OriginalAddress) && NewNodeId > 0x41) || 
                (HM800ModuleAddresses.IsDspAnalogModule(OriginalAddress) && NewNodeId > 0x30))
            {
                //Node IDs past 0x41 on an actuator module or past 0x30 on a DSP analog
                //module are not typical, so the user has to confirm the change
                var continueUpdate = false;
                // The dialog blocks this thread through Wait until the user chooses, and the two
                // actions set the flag read below.
                BlockingUserNotification.SendWarning(string.Format("Not a typical node id: {0:X2}. " +
                                                                   "Do you continue with node ID update?", NewNodeId),
                    "Are you sure",
                UserNotificationAction.ForAction(()=> continueUpdate = true, "Update Node ID"),
                UserNotificationAction.ForAction(() => continueUpdate = false, "Cancel")).Wait();
                if (!continueUpdate)
                {
                    //User doesn't want to continue
                    return;
                }
            }
            // The message is nine bytes: the serial as eight ASCII characters, padded with spaces
            // or cut to eight, followed by the new node ID. A serial "AB12" becomes "AB12" plus
            // four spaces.
            var message = new byte[9];
            Logger.InfoFormatted("Updating node id on serial {0} from {1:X2} to {2:X2}", Serial, OriginalAddress, NewNodeId);
            Encoding.ASCII.GetBytes(Serial.PadRight(8, ' '), 0, 8, message, 0);
            // The cast keeps only the low byte; MaxId keeps stepped IDs at or below 255.
            message[8] = (byte)NewNodeId;
            // The event is reset before sending, so a reply left over from an earlier change
            // cannot release this wait.
            _waitForReply.Reset();
            // The command goes to the original address, while ProcessReply expects the confirming
            // reply from the new one.
            can.SendCommand(OriginalAddress, 0x05, message, 1250, CanCommandType.Normal);
            // The wait result is ignored, so Update returns after the reply or after two seconds
            // in either case.
            _waitForReply.WaitOne(2000);
        }
        #endregion

     
    }
}
