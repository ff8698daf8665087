using GalaSoft.MvvmLight;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800
{
    #region ModuleViewModel

    /// <summary>
    /// ModuleViewModel
    /// </summary>
    /// <remarks>
    /// Inherits from 
    /// GalaSoft.MvvmLight.ViewModelBase
    /// </remarks>
    public class ModuleViewModel : ViewModelBase
    {
        #region Attributes

        private readonly HM800Module _module;
        private byte _nodeId;
        private bool _isLeftModule;
        private bool _isSecondModule;
        private int _count;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleViewModel"/> class.
        /// </summary>
        /// <param name="module">The module.</param>
        public ModuleViewModel(HM800Module module)
        {
            _module = module;
            NodeId = _module.Address;
            byte lowNibble = NodeId.GetLowNibble();
            // Actuators in low nibble 0 to 7 count as left and 8 to 15 as right; other modules
            // count as left only at nibble 0. Example: actuator 0x4A has nibble 10, so it is right
            // and second.
            if (IsSecondConfigurable)
            {
                IsLeftModule = lowNibble < 8;
            }
            else
            {
                IsLeftModule = lowNibble == 0;
            }

            // "Second" means any nibble other than 0 or 8, that is, not the first address of its
            // bank.
            IsSecondModule = lowNibble != 0 && lowNibble != 8;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the module.
        /// </summary>
        /// <value>
        /// The module.
        /// </value>
        public HM800Module Module
        {
            get
            {
                return _module;
            }
        }

        /// <summary>
        /// Gets or sets the node id.
        /// </summary>
        /// <value>
        /// The node id.
        /// </value>
        public byte NodeId
        {
            get
            {
                return _nodeId;
            }

            set
            {
                _nodeId = value;
                RaisePropertyChanged("NodeId");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the module is read only.
        /// </summary>
        /// <value>
        /// <c>true</c> if the module is not enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsReadonly
        {
            get
            {
                return !_module.IsEnabled;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this is a left module.
        /// </summary>
        /// <value>
        /// <c>true</c> if this is a left module; otherwise, <c>false</c>.
        /// </value>
        public bool IsLeftModule
        {
            get
            {
                return _isLeftModule;
            }

            set
            {
                _isLeftModule = value;
                RaisePropertyChanged("IsLeftModule");
                // NewAddress and HasChanges are computed from this flag, so bindings to them must
                // be told as well.
                RaisePropertyChanged(() => NewAddress);
                RaisePropertyChanged(() => HasChanges);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this is a second module.
        /// </summary>
        /// <value>
        /// <c>true</c> if this is a second module; otherwise, <c>false</c>.
        /// </value>
        public bool IsSecondModule
        {
            get
            {
                return _isSecondModule;
            }

            set
            {
                _isSecondModule = value;
                RaisePropertyChanged("IsSecondModule");
                RaisePropertyChanged(() => NewAddress);
                RaisePropertyChanged(() => HasChanges);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the second module setting can be configured.
        /// </summary>
        /// <value>
        /// <c>true</c> if the module is an actuator module; otherwise, <c>false</c>.
        /// </value>
        public bool IsSecondConfigurable
        {
            get
            {
                return Module is ActuatorModule;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has changes.
        /// </summary>
        /// <value>
        /// <c>true</c> if the new address differs from the node id; otherwise, <c>false</c>.
        /// </value>
        public bool HasChanges
        {
            get
            {
                // True only when the user-set flags differ from those NodeId implies.
                return NewAddress != NodeId;
            }
        }

        /// <summary>
        /// Gets the new address.
        /// </summary>
        /// <value>
        /// The new address.
        /// </value>
        public byte NewAddress
        {
            get
            {
                // Works out the flags NodeId implies and shifts the address by the difference from
                // the user-set flags.
                byte lowNibble = NodeId.GetLowNibble();
                bool isLeft;
                if (IsSecondConfigurable)
                {
                    isLeft = lowNibble < 8;
                }
                else
                {
                    isLeft = lowNibble == 0;
                }

                byte address = NodeId;
                // Changing side moves actuators by 8 and other modules by 1. Example: actuator
                // 0x40 set to right gives 0x48. Byte arithmetic wraps silently in the default
                // unchecked context.
                if (isLeft && !IsLeftModule)
                {
                    if (IsSecondConfigurable)
                    {
                        address += 8;
                    }
                    else
                    {
                        address++;
                    }
                }
                else if (!isLeft && IsLeftModule)
                {
                    if (IsSecondConfigurable)
                    {
                        address -= 8;
                    }
                    else
                    {
                        address--;
                    }
                }

                // For actuators, changing "second" then moves the address by one within the bank.
                // Example: 0x41 set to right and not second gives 0x41 + 8 - 1 = 0x48.
                if (IsSecondConfigurable)
                {
                    bool isSecond = lowNibble != 0 && lowNibble != 8;
                    if (isSecond && !IsSecondModule)
                    {
                        address--;
                    }
                    else if (!isSecond && IsSecondModule)
                    {
                        address++;
                    }
                }

                return address;
            }
        }

        /// <summary>
        /// Gets or sets the count.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public int Count
        {
            get
            {
                return _count;
            }

            set
            {
                _count = value;
                RaisePropertyChanged("Count");
            }
        }
        #endregion
    }
    #endregion
}
