using System;
using System.Threading;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Devices.HM800;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Properties;
using Mvvm.Overlay;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Devices.HM800
{
    #region NodeIdModuleViewModel

    /// <summary>
    /// NodeIdModuleViewModel
    /// </summary>
    /// <remarks>
    /// Inherits from 
    /// GalaSoft.MvvmLight.ViewModelBase
    /// </remarks>
    public class NodeIdModuleViewModel : ViewModelBase
    {
        #region Attributes

        private readonly byte _module;
        private readonly Version _firmwareVersion;
        /// <summary>
        /// Set by ProcessReply when the module answers under its new id; Update blocks on it.
        /// </summary>
        private readonly ManualResetEvent _waitForReply = new ManualResetEvent(false);

        private int _quantity;

        private int _newNodeId;

        private bool _hasChanges;
        private RelayCommand _changeNodeIdCommand;
        private ICommand _decrementCommand;
        private string _serial;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeIdModuleViewModel"/> class.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <param name="quantity">The quantity.</param>
        /// <param name="firmwareVersion">The firmware version.</param>
        /// <param name="serial"></param>
        public NodeIdModuleViewModel(byte module, int quantity, Version firmwareVersion, string serial)
        {
            _module = module;
            _firmwareVersion = firmwareVersion;
            // Address 0x10 always gets quantity 1, whatever is passed.
            Quantity = _module == HM800ModuleAddresses.CanConverter ? 1 : quantity;
            // The new id starts equal to the current address, so HasChanges starts false.
            NewNodeId = _module;
            Serial = serial;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the address.
        /// </summary>
        /// <value>
        /// The address.
        /// </value>
        public string Address
        {
            get
            {
                // Two upper-case hex digits, for example 0x41 gives "41".
                return _module.ToString("X2");
            }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName
        {
            get
            {
                // Exact addresses map to fixed names; any other address falls to the family checks
                // in the default branch.
                switch (_module)
                {
                    case HM800ModuleAddresses.Actuator1:
                        {
                            return Devices.Properties.Resource.ActuatorModule1Name;
                        }
                    case HM800ModuleAddresses.Actuator2:
                        {
                            return Devices.Properties.Resource.ActuatorModule2Name;
                        }
                    case HM800ModuleAddresses.Analog:
                        {
                            return Devices.Properties.Resource.AnalogModuleName;
                        }
                    case HM800ModuleAddresses.BDSHybrid:
                        {
                            return Devices.Properties.Resource.BDSModuleName;
                        }
                    case HM800ModuleAddresses.CanConverter:
                        {
                            return Devices.Properties.Resource.CanConverterModuleName;
                        }
                    case HM800ModuleAddresses.Console:
                        {
                            return Devices.Properties.Resource.ConsoleModuleName;
                        }
                    case 0x33:
                        {
                            return "Virtual CCI";
                        }
                    case 0x32:
                        {
                            return "Virtual CAN Gateway";
                        }
                    default:
                        {
                            string unknownFormat = Devices.Properties.Resource.UnknownFormatPrefix;
                            if (HM800ModuleAddresses.IsActuatorModule(_module))
                            {
                                // Other actuator addresses are numbered from 0x40, for example
                                // 0x43 gives number 4.
                                int actuatorNumber = _module - HM800ModuleAddresses.Actuator1 + 1;
                                return $"{Devices.Properties.Resource.Actuator} {actuatorNumber}";
                                
                            }

                            if (HM800ModuleAddresses.IsAnalogModule(_module))
                            {
                                // Other families fill the family name into UnknownFormatPrefix. An
                                // address in no known family returns the format string as it is,
                                // with its placeholders.
                                return string.Format(unknownFormat, Devices.Properties.Resource.AnalogModuleName);
                            }

                            if (HM800ModuleAddresses.IsConsoleModule(_module))
                            {
                                return string.Format(unknownFormat, Devices.Properties.Resource.ConsoleModuleName);
                            }

                            if (HM800ModuleAddresses.IsBDSModule(_module))
                            {
                                return string.Format(unknownFormat, Devices.Properties.Resource.BDSModuleName);
                            }
                            return unknownFormat;
                        }
                }
            }
        }

        /// <summary>
        /// Gets or sets the quantity.
        /// </summary>
        /// <value>
        /// The quantity.
        /// </value>
        public int Quantity
        {
            get
            {
                return _quantity;
            }

            set
            {
                Set(ref _quantity, value);
            }
        }

        /// <summary>
        /// Gets the firmware version.
        /// </summary>
        /// <value>
        /// The firmware version.
        /// </value>
        public Version FirmwareVersion
        {
            get
            {
                return _firmwareVersion;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can change node id.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can change node id; otherwise, <c>false</c>.
        /// </value>
        public bool CanChangeNodeId
        {
            get
            {
                // Only actuator addresses allow changing the node id.
                if (HM800ModuleAddresses.IsActuatorModule(_module))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets the new node id.
        /// </summary>
        /// <value>
        /// The new node id.
        /// </value>
        public int NewNodeId
        {
            get
            {
                return _newNodeId;
            }

            set
            {
                Set(ref _newNodeId, value);
            }
        }

        /// <summary>
        /// Gets the max id.
        /// </summary>
        /// <value>
        /// The max id.
        /// </value>
        public int MaxId
        {
            get
            {
                // A known family gets a 16-address window from its base, for example actuators
                // 0x40 to 0x4F. An unknown family gets 0 to 255.
                if (MinId > 0)
                {
                    return MinId + 16 - 1;
                }

                return 255;
            }
        }

        /// <summary>
        /// Gets the min id.
        /// </summary>
        /// <value>
        /// The min id.
        /// </value>
        public int MinId
        {
            get
            {
                // The window depends on the original address, so changing NewNodeId never moves
                // it.
                if (HM800ModuleAddresses.IsActuatorModule(OriginalAddress))
                {
                    return HM800ModuleAddresses.Actuator1;
                }

                if (HM800ModuleAddresses.IsAnalogModule(OriginalAddress))
                {
                    return HM800ModuleAddresses.Analog;
                }

                if (HM800ModuleAddresses.IsConsoleModule(OriginalAddress))
                {
                    return HM800ModuleAddresses.Console;
                }

                if (HM800ModuleAddresses.IsBDSModule(OriginalAddress))
                {
                    return HM800ModuleAddresses.BDSHybrid;
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has changes.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has changes; otherwise, <c>false</c>.
        /// </value>
        public bool HasChanges
        {
            get
            {
                return _hasChanges;
            }

            set
            {
                Set(ref _hasChanges, value);
            }
        }

        /// <summary>
        /// Gets the increment node id command.
        /// </summary>
        /// <value>
        /// The increment node id command.
        /// </value>
        public ICommand IncrementNodeIdCommand
        {
            get
            {
                return _changeNodeIdCommand ?? (_changeNodeIdCommand = new RelayCommand(IncrementNodeId));
            }
        }

        /// <summary>
        /// Gets the decrement node id command.
        /// </summary>
        /// <value>
        /// The decrement node id command.
        /// </value>
        public ICommand DecrementNodeIdCommand
        {
            get
            {
                return _decrementCommand ?? (_decrementCommand = new RelayCommand(DecrementNodeId));
            }
        }

        /// <summary>
        /// Gets the original address.
        /// </summary>
        /// <value>
        /// The original address.
        /// </value>
        public byte OriginalAddress
        {
            get
            {
                return _module;
            }
        }

        /// <summary>
        /// Gets the serial.
        /// </summary>
        /// <value>
        /// The serial.
        /// </value>
        public string Serial
        {
            get
            {
                return _serial;
            }

            set
            {
                Set(ref _serial, value);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Decrements the node identifier.
        /// </summary>
        private void DecrementNodeId()
        {
            // Clamped to MinId after each step. HasChanges compares with the original address, so
            // stepping back to it clears the flag.
            NewNodeId--;
            if (NewNodeId < MinId)
            {
                NewNodeId = MinId;
            }
            HasChanges = !(NewNodeId == _module);
        }

        /// <summary>
        /// Increments the node identifier.
        /// </summary>
        private void IncrementNodeId()
        {
            // Clamped to MaxId after each step, for example an actuator stops at 0x4F.
            NewNodeId++;
            if (NewNodeId > MaxId)
            {
                NewNodeId = MaxId;
            }

            HasChanges = !(NewNodeId == _module);
        }

        /// <summary>
        /// Processes the reply.
        /// </summary>
        /// <param name="args">The <see cref="HM800CommandReplyEventArgs"/> instance containing the event data.</param>
        public void ProcessReply(HM800CommandReplyEventArgs args)
        {
            // Only a command 5 reply from the new id releases the wait; replies from the old
            // address are ignored.
            if (args.CommandId == CanKernelCommandIds.SetNodeId && args.Address == NewNodeId)
            {
                _waitForReply.Set();
            }
        }

        /// <summary>
        /// Updates the specified can.
        /// </summary>
        /// <param name="can">The can.</param>
        public void Update(CanCommunication can)
        {
            // Moving an actuator above 0x41 needs confirmation. Wait() blocks until the
            // notification finishes, and continueUpdate stays false unless the Yes action runs.
            if (HM800ModuleAddresses.IsActuatorModule(OriginalAddress) && NewNodeId > HM800ModuleAddresses.Actuator2)
            {
                //NOTE:We are sending this warning from a ViewModel. This is a bad practice but ok for the moment
                bool continueUpdate = false;
                BlockingUserNotification.SendWarning(string.Format(Devices.Properties.Resource.AtypicalNodeIdConfiguration, NewNodeId),
                    Resource.AreYouSure,
                    UserNotificationAction.ForAction(() => { continueUpdate = true; }, Resource.Yes),
                    UserNotificationAction.ForAction(() => { continueUpdate = false; }, Resource.No)).Wait();

                if (continueUpdate == false)
                {
                    return;
                }
            }

            // Payload layout: bytes 0 to 7 hold the serial in ASCII, padded with spaces and cut to
            // 8 characters; byte 8 holds the new id. Example: "A12" is sent as "A12     " followed
            // by the id. A null Serial throws here, and non-ASCII characters become '?'.
            byte[] data = new byte[9];
            System.Text.Encoding.ASCII.GetBytes(Serial.PadRight(8, ' '), 0, 8, data, 0);
            data[8] = (byte)NewNodeId;
            // Reset before sending, so a signal left from an earlier change cannot end this wait
            // early.
            _waitForReply.Reset();
            // Sent to the original address, because the module still answers there until the
            // change takes effect.
            can.SendCommand(OriginalAddress, CanKernelCommandIds.SetNodeId, data, CanCommunication.DefaultCanCommandTimeout, CanCommandType.Normal);
            // Waits at most two seconds. The result is ignored, so Update returns the same way on
            // a timeout as on a reply.
            _waitForReply.WaitOne(TimeSpan.FromSeconds(2));
        }
        #endregion
    }
    #endregion
}
