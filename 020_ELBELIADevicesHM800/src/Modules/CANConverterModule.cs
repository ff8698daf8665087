/*
 * Represents a CAN converter module as eighteen integer properties describing CAN, USB and RS232
 * buffer levels. All of them are kept in the base class's property store under the string keys
 * declared at the top. The constructor takes a CANConverterCommandExecutor, registers those
 * properties and attaches reply handlers for the FIFO status and FIFO reset commands. Each
 * property's refresh action sends a FIFO status request through the executor, while ResetFifo,
 * RetrieveFifoStatus and ResetCommands forward straight to the executor. Values are written
 * through internal setters, so only code in this assembly can change them.
 */
using System;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.Commands.Executors;
using ELBELIA.Devices.HM800.Commands.Handlers;
using ELBELIA.Devices.Properties;
using JS.Common.Units;

namespace ELBELIA.Devices.HM800.Modules
{
   /// <summary>
   ///    Implementation of the Can Converter Module
   /// </summary>
   public class CANConverterModule : DeviceModule, ICanModule
   {
      #region Fields

      /// <summary>
      /// Property-store key for the current CAN receive level. The same string is used by the
      /// property, by its registration and by any lookup by name, so changing its text, including
      /// the spelling "Recieve", changes the key.
      /// </summary>
      public const string CANRecieveBufferCurrentPropertyName = "CANRecieveBufferCurrent";

      public const string CANRecieveBufferMaxPropertyName = "CANRecieveBufferMax";

      public const string CANRecieveBufferSizePropertyName = "CANRecieveBufferSize";

      /// <summary>
      /// The CAN transmit keys follow the same pattern as the receive keys above. All six CAN
      /// values are registered in packets.
      /// </summary>
      public const string CANTransmitBufferCurrentPropertyName = "CANTransmitBufferCurrent";

      public const string CANTransmitBufferMaxPropertyName = "CANTransmitBufferMax";

      public const string CANTransmitBufferSizePropertyName = "CANTransmitBufferSize";

      /// <summary>
      /// The six RS232 keys are registered with byte units, unlike the CAN keys, which count
      /// packets.
      /// </summary>
      public const string RS232RecieveBufferCurrentPropertyName = "RS232RecieveBufferCurrent";

      public const string RS232RecieveBufferMaxPropertyName = "RS232RecieveBufferMax";

      public const string RS232RecieveBufferSizePropertyName = "RS232RecieveBufferSize";

      public const string RS232TransmitBufferCurrentPropertyName = "RS232TransmitBufferCurrent";

      public const string RS232TransmitBufferMaxPropertyName = "RS232TransmitBufferMax";

      public const string RS232TransmitBufferSizePropertyName = "RS232TransmitBufferSize";

      /// <summary>
      /// The six USB keys are also registered in bytes and share the same validator and refresh
      /// action as every other key.
      /// </summary>
      public const string USBRecieveBufferCurrentPropertyName = "USBRecieveBufferCurrent";

      public const string USBRecieveBufferMaxPropertyName = "USBRecieveBufferMax";

      public const string USBRecieveBufferSizePropertyName = "USBRecieveBufferSize";

      public const string USBTransmitBufferCurrentPropertyName = "USBTransmitBufferCurrent";

      public const string USBTransmitBufferMaxPropertyName = "USBTransmitBufferMax";

      public const string USBTransmitBufferSizePropertyName = "USBTransmitBufferSize";

      private const int StatusPollThrottle = 1000;
      #endregion

      #region Constructors and Destructors

      /// <summary>
      ///    Initializes a new instance of the <see cref="CANConverterModule" /> class.
      /// </summary>
      /// <param name="commandExecutor">The command commandExecutor.</param>
      /// <param name="logger">The logger.</param>
      /// <exception cref="System.ArgumentNullException">Thrown when <paramref name="commandExecutor" /> is <c>null</c>.</exception>
      public CANConverterModule(CANConverterCommandExecutor commandExecutor, IDeviceLogger logger) : base(logger)
      {         
         // base(logger) has already run when this check fires, so the logger is handed to the base
         // class even if the executor turns out to be null.
         if (commandExecutor == null)
         {
            throw new ArgumentNullException("commandExecutor");
         }

         CommandExecutor = commandExecutor;

         // Properties are registered before any reply handler is attached, so every key exists
         // before a handler built around this module is in place.
         RegisterProperties();

         // register the reply handlers
         CommandExecutor.RegisterReplyHandler(Commands.CANConverterCommandIds.GetFifoStatus, new FifoBufferStatusCommandHandler(this));
         // The reset reply goes to a generic handler identified by the ResetFifo key cast to int,
         // while the status reply gets its own FIFO buffer status handler.
         CommandExecutor.RegisterReplyHandler(Commands.CANConverterCommandIds.ResetFifo, new SimpleCommandHandler((int)CANConverterCommandKey.ResetFifo, this));
      }
      #endregion

      #region ICanModule Members     

      /// <summary>
      ///     Returns the module address.
      /// </summary>
      public byte Address
      {
         get
         {
            // The address is read from the executor on every call rather than cached, so it always
            // matches the executor's current ModuleAddress.
            return CommandExecutor.ModuleAddress;
         }
      }

      /// <summary>
      ///     Returns the current CAN recieve buffer size in packets
      /// </summary>
      public int CANRecieveBufferCurrent
      {
         get
         {
            // Reads the value stored under the key. Registration gives it a range of 0 to 0x7fff,
            // packet units, and a refresh that sends a FIFO status request.
            return GetPropertyValue<int>(CANRecieveBufferCurrentPropertyName);
         }
         internal set
         {
            // The setter is internal, so outside callers can only read this value. It is written
            // through the base store under the same key as the getter.
            SetPropertyValue(CANRecieveBufferCurrentPropertyName, value);
         }
      }

      /// <summary>
      ///     Returns the maximum CAN recieve buffer size in packets
      /// </summary>
      public int CANRecieveBufferMax
      {
         get
         {
            return GetPropertyValue<int>(CANRecieveBufferMaxPropertyName);
         }
         internal set
         {
            SetPropertyValue(CANRecieveBufferMaxPropertyName, value);
         }
      }

      /// <summary>
      ///     Returns the CAN recieve buffer size in packets
      /// </summary>
      public int CANRecieveBufferSize
      {
         get
         {
            // Like every buffer property here, this getter reads only the stored value and sends
            // no command. The stored value changes only when something in this assembly writes it.
            return GetPropertyValue<int>(CANRecieveBufferSizePropertyName);
         }
         internal set
         {
            SetPropertyValue(CANRecieveBufferSizePropertyName, value);
         }
      }

      /// <summary>
      ///     Returns the current CAN transmit buffer size in packets
      /// </summary>
      public int CANTransmitBufferCurrent
      {
         get
         {
            return GetPropertyValue<int>(CANTransmitBufferCurrentPropertyName);
         }
         internal set
         {
            SetPropertyValue(CANTransmitBufferCurrentPropertyName, value);
         }
      }

      /// <summary>
      ///     Returns the maximum CAN transmit buffer size in packets
      /// </summary>
      public int CANTransmitBufferMax
      {
         get
         {
            return GetPropertyValue<int>(CANTransmitBufferMaxPropertyName);
         }
         internal set
         {
            SetPropertyValue(CANTransmitBufferMaxPropertyName, value);
         }
      }

      /// <summary>
      ///     Returns the CAN transmit buffer size in packets
      /// </summary>
      public int CANTransmitBufferSize
      {
         get
         {
            return GetPropertyValue<int>(CANTransmitBufferSizePropertyName);
         }
         internal set
         {
            SetPropertyValue(CANTransmitBufferSizePropertyName, value);
         }
      }

      /// <summary>
      ///     Gets or sets whether the Can converter is available
      /// </summary>
      public bool ConnectionAvailable { get; set; }

      /// <summary>
      ///     Returns the current RS232 recieve buffer size in bytes
      /// </summary>
      public int RS232RecieveBufferCurrent
      {
         get
         {
            // The RS232 getters read the same store as the CAN ones, but their registered unit is
            // bytes.
            return GetPropertyValue<int>(RS232RecieveBufferCurrentPropertyName);
         }
         internal set
         {
            SetPropertyValue(RS232RecieveBufferCurrentPropertyName, value);
         }
      }

      /// <summary>
      ///     Returns the maximum RS232 recieve buffer size in bytes
      /// </summary>
      public int RS232RecieveBufferMax
      {
         get
         {
            return GetPropertyValue<int>(RS232RecieveBufferMaxPropertyName);
         }
         internal set
         {
            SetPropertyValue(RS232RecieveBufferMaxPropertyName, value);
         }
      }

      /// <summary>
      ///     Returns the RS232 recieve buffer size in bytes
      /// </summary>
      public int RS232RecieveBufferSize
      {
         get
         {
            return GetPropertyValue<int>(RS232RecieveBufferSizePropertyName);
         }
         internal set
         {
            SetPropertyValue(RS232RecieveBufferSizePropertyName, value);
         }
      }

      /// <summary>
      ///     Returns the current RS232 transmit buffer size in bytes
      /// </summary>
      public int RS232TransmitBufferCurrent
      {
         get
         {
            return GetPropertyValue<int>(RS232TransmitBufferCurrentPropertyName);
         }
         internal set
         {
            SetPropertyValue(RS232TransmitBufferCurrentPropertyName, value);
         }
      }

      /// <summary>
      ///     Returns the maximum RS232 transmit buffer size in bytes
      /// </summary>
      public int RS232TransmitBufferMax
      {
         get
         {
            return GetPropertyValue<int>(RS232TransmitBufferMaxPropertyName);
         }
         internal set
         {
            SetPropertyValue(RS232TransmitBufferMaxPropertyName, value);
         }
      }

      /// <summary>
      ///     Returns the RS232 transmit buffer size in bytes
      /// </summary>
      public int RS232TransmitBufferSize
      {
         get
         {
            return GetPropertyValue<int>(RS232TransmitBufferSizePropertyName);
         }
         internal set
         {
            SetPropertyValue(RS232TransmitBufferSizePropertyName, value);
         }
      }

      /// <summary>
      ///     Returns the current USB recieve buffer size in bytes
      /// </summary>
      public int USBRecieveBufferCurrent
      {
         get
         {
            // The USB values are also counted in bytes and are refreshed by the same FIFO status
            // request as the CAN and RS232 values.
            return GetPropertyValue<int>(USBRecieveBufferCurrentPropertyName);
         }
         internal set
         {
            SetPropertyValue(USBRecieveBufferCurrentPropertyName, value);
         }
      }

      /// <summary>
      ///     Returns the maximum USB recieve buffer size in bytes
      /// </summary>
      public int USBRecieveBufferMax
      {
         get
         {
            return GetPropertyValue<int>(USBRecieveBufferMaxPropertyName);
         }
         internal set
         {
            SetPropertyValue(USBRecieveBufferMaxPropertyName, value);
         }
      }

      /// <summary>
      ///     Returns the USB recieve buffer size in bytes
      /// </summary>
      public int USBRecieveBufferSize
      {
         get
         {
            return GetPropertyValue<int>(USBRecieveBufferSizePropertyName);
         }
         internal set
         {
            SetPropertyValue(USBRecieveBufferSizePropertyName, value);
         }
      }

      /// <summary>
      ///     Returns the current USB transmit buffer size in bytes
      /// </summary>
      public int USBTransmitBufferCurrent
      {
         get
         {
            return GetPropertyValue<int>(USBTransmitBufferCurrentPropertyName);
         }
         internal set
         {
            SetPropertyValue(USBTransmitBufferCurrentPropertyName, value);
         }
      }

      /// <summary>
      ///     Returns the maximum USB transmit buffer size in bytes
      /// </summary>
      public int USBTransmitBufferMax
      {
         get
         {
            return GetPropertyValue<int>(USBTransmitBufferMaxPropertyName);
         }
         internal set
         {
            SetPropertyValue(USBTransmitBufferMaxPropertyName, value);
         }
      }

      /// <summary>
      ///     Returns the USB transmit buffer size in bytes
      /// </summary>
      public int USBTransmitBufferSize
      {
         get
         {
            return GetPropertyValue<int>(USBTransmitBufferSizePropertyName);
         }
         internal set
         {
            SetPropertyValue(USBTransmitBufferSizePropertyName, value);
         }
      }
      #endregion

      #region Properties

      /// <summary>
      /// The setter is private and is assigned only in the constructor, after the null check, so
      /// the executor stays non-null for the module's lifetime.
      /// </summary>
      protected internal CANConverterCommandExecutor CommandExecutor { get; private set; }

      /// <summary>
      ///   The description provider.
      /// </summary>
      public override IDescriptionProvider DescriptionProvider
      {
         get
         {
            // The description provider, display name and image path all return null, so callers of
            // these overrides must handle a null result for this module.
            return null;
         }
      }

      /// <summary>
      ///   The display name of this module
      /// </summary>
      public override string DisplayName
      {
         get
         {
            return null;
         }
      }

      /// <summary>
      ///     The path to this modules image.
      /// </summary>
      public override string ImagePath
      {
         get
         {
            return null;
         }
      }

      /// <summary>
      ///     The full name of this module
      /// </summary>
      public override string ModuleName
      {
         get
         {
            // The only name this module supplies comes from the resource table; DisplayName stays
            // null.
            return Resource.CanConverterModuleName;
         }
      }

      /// <summary>
      ///    The command executor for this module.
      /// </summary>
      IModuleCommandExecutor ICanModule.CommandExecutor
      {
         // The explicit interface member exposes the same executor as the typed property, viewed
         // as IModuleCommandExecutor for ICanModule callers.
         get { return CommandExecutor; }
      }
      #endregion

      #region Public Methods

      /// <summary>
      ///    Refreshes all IO settings on the module
      /// </summary>
      public override void RefreshSettings()
      {
      }

      /// <summary>
      ///    Saves all IO settings on the module
      /// </summary>
      public override void SaveSettings()
      {
      }

      /// <summary>
      ///    Resets the command sequence numbers to 0 on this module's next reply.
      /// </summary>
      public void ResetCommands()
      {
         // Delegates to the executor, which owns the command sequence state.
         CommandExecutor.ResetCommands();
      }

      public IDeviceCommandResult ResetFifo(DeviceCommandCallback callback = null)
      {
         // The callback defaults to null, and the executor's result object is returned unchanged
         // to the caller.
         return CommandExecutor.ResetFifo(callback);
      }

      public IDeviceCommandResult RetrieveFifoStatus(DeviceCommandCallback callback = null)
      {
         // Sends the status request whose reply is handled by the FIFO buffer status handler
         // registered in the constructor. Every property refresh action calls this with a null
         // callback.
         return CommandExecutor.RetrieveFifoStatus(callback);
      }
      #endregion

      #region Methods
      private void RegisterProperties()
      {
         // One validator instance is shared by all eighteen properties, accepting 0 through 0x7fff
         // (32767).
         var valueValidator = new NumericPropertyValueValidator(0, 0x7fff);

         // Each CAN property gets its display name from the resource table, packet units and a
         // refresh lambda. Refreshing any one of them sends the same full FIFO status request
         // rather than a query for that single value.
         RegisterProperty<int>(CANTransmitBufferSizePropertyName, new DevicePropertyMetadata(Resource.CANModuleTransmitBufferSizePropertyDisplayName), new DevicePropertyValueMetadata(valueValidator, () => RetrieveFifoStatus(null), new DevicePropertyUnits(Unit.Packets)));
         RegisterProperty<int>(CANTransmitBufferMaxPropertyName, new DevicePropertyMetadata(Resource.CANModuleTransmitBufferMaxPropertyDisplayName), new DevicePropertyValueMetadata(valueValidator, () => RetrieveFifoStatus(null), new DevicePropertyUnits(Unit.Packets)));
         RegisterProperty<int>(CANTransmitBufferCurrentPropertyName, new DevicePropertyMetadata(Resource.CANModuleTransmitBufferCurrentPropertyDisplayName), new DevicePropertyValueMetadata(valueValidator, () => RetrieveFifoStatus(null), new DevicePropertyUnits(Unit.Packets)));
         RegisterProperty<int>(CANRecieveBufferSizePropertyName, new DevicePropertyMetadata(Resource.CANModuleReceiveBufferSizePropertyDisplayName), new DevicePropertyValueMetadata(valueValidator, () => RetrieveFifoStatus(null), new DevicePropertyUnits(Unit.Packets)));
         RegisterProperty<int>(CANRecieveBufferMaxPropertyName, new DevicePropertyMetadata(Resource.CANModuleReceiveBufferMaxPropertyDisplayName), new DevicePropertyValueMetadata(valueValidator, () => RetrieveFifoStatus(null), new DevicePropertyUnits(Unit.Packets)));
         RegisterProperty<int>(CANRecieveBufferCurrentPropertyName, new DevicePropertyMetadata(Resource.CANModuleReceiveBufferCurrentPropertyDisplayName), new DevicePropertyValueMetadata(valueValidator, () => RetrieveFifoStatus(null), new DevicePropertyUnits(Unit.Packets)));

         // The USB properties register the same way as the CAN ones, but with byte units.
         RegisterProperty<int>(USBTransmitBufferSizePropertyName, new DevicePropertyMetadata(Resource.CANModuleUsbTransmitBufferSizePropertyDisplayName), new DevicePropertyValueMetadata(valueValidator, () => RetrieveFifoStatus(null), new DevicePropertyUnits(Unit.Bytes)));
         RegisterProperty<int>(USBTransmitBufferMaxPropertyName, new DevicePropertyMetadata(Resource.CANModuleUSBTransmitBufferMaxPropertyDisplayName), new DevicePropertyValueMetadata(valueValidator, () => RetrieveFifoStatus(null), new DevicePropertyUnits(Unit.Bytes)));
         RegisterProperty<int>(USBTransmitBufferCurrentPropertyName, new DevicePropertyMetadata(Resource.CANModuleUSBTransmitBufferCurrentPropertyDisplayName), new DevicePropertyValueMetadata(valueValidator, () => RetrieveFifoStatus(null), new DevicePropertyUnits(Unit.Bytes)));
         RegisterProperty<int>(USBRecieveBufferSizePropertyName, new DevicePropertyMetadata(Resource.CANModuleUSBReceiveBufferSizePropertyDisplayName), new DevicePropertyValueMetadata(valueValidator, () => RetrieveFifoStatus(null), new DevicePropertyUnits(Unit.Bytes)));
         RegisterProperty<int>(USBRecieveBufferMaxPropertyName, new DevicePropertyMetadata(Resource.CANModuleUsbReceiveBufferMaxPropertyDisplayName), new DevicePropertyValueMetadata(valueValidator, () => RetrieveFifoStatus(null), new DevicePropertyUnits(Unit.Bytes)));
         RegisterProperty<int>(USBRecieveBufferCurrentPropertyName, new DevicePropertyMetadata(Resource.CANModuleUsbReceiveBufferCurrentPropertyDisplayName), new DevicePropertyValueMetadata(valueValidator, () => RetrieveFifoStatus(null), new DevicePropertyUnits(Unit.Bytes)));

         // The RS232 properties close the list, also in bytes and with the same refresh request.
         // Adding a property here also needs a matching key constant and accessor above.
         RegisterProperty<int>(RS232TransmitBufferSizePropertyName, new DevicePropertyMetadata(Resource.CANModuleRSTransmitBufferSizePropertyDisplayName), new DevicePropertyValueMetadata(valueValidator, () => RetrieveFifoStatus(null), new DevicePropertyUnits(Unit.Bytes)));
         RegisterProperty<int>(RS232TransmitBufferMaxPropertyName, new DevicePropertyMetadata(Resource.CANModuleRSTransmitBufferMaxPropertyDisplayName), new DevicePropertyValueMetadata(valueValidator, () => RetrieveFifoStatus(null), new DevicePropertyUnits(Unit.Bytes)));
         RegisterProperty<int>(RS232TransmitBufferCurrentPropertyName, new DevicePropertyMetadata(Resource.CANModuleRSTransmitBufferCurrentPropertyDisplayName), new DevicePropertyValueMetadata(valueValidator, () => RetrieveFifoStatus(null), new DevicePropertyUnits(Unit.Bytes)));
         RegisterProperty<int>(RS232RecieveBufferSizePropertyName, new DevicePropertyMetadata(Resource.CANModuleRSReceiveBufferSizePropertyDisplayName), new DevicePropertyValueMetadata(valueValidator, () => RetrieveFifoStatus(null), new DevicePropertyUnits(Unit.Bytes)));
         RegisterProperty<int>(RS232RecieveBufferMaxPropertyName, new DevicePropertyMetadata(Resource.CANModuleRSReceiveBufferMaxPropertyDisplayName), new DevicePropertyValueMetadata(valueValidator, () => RetrieveFifoStatus(null), new DevicePropertyUnits(Unit.Bytes)));
         RegisterProperty<int>(RS232RecieveBufferCurrentPropertyName, new DevicePropertyMetadata(Resource.CANModuleRSReceiveBufferCurrentPropertyDisplayName), new DevicePropertyValueMetadata(valueValidator, () => RetrieveFifoStatus(null), new DevicePropertyUnits(Unit.Bytes)));
      }
      #endregion
   }
}
